using System;
using UnityEngine;

namespace RalmeTor.Core.Collision
{
    ///Used to create and name a collision group.
    [CreateAssetMenu(fileName = "CollisionGroup", menuName = "XDE/CollisionGroup", order = 1)]
    [System.Serializable]
    public class XdeCollisionGroup : ScriptableObject
    {
        /// The id of the collision group, generated from its instance id.
        public String Id {
            // Instance IDs differ between sessions, so this id must not be saved and compared
            // across runs.
            get { return this.GetInstanceID().ToString(); }
        }
    }
}
