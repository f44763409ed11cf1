/*
 * Captures an entity's id and, when the entity has a game object, that object's name, instance id
 * and own active flag, so they can be serialized and copied. Until Init runs, name is empty,
 * scenePart and id are -1, and the object counts as visible.
 */
using System;
using UnityEngine;

namespace XRTwin.Data
{
    [Serializable]
    public class IdentityBehaviour : Behaviour
    {
        [BinaryField(0), SerializeField] public string name;
        [BinaryField(1), SerializeField] public int scenePart;
        [BinaryField(2), SerializeField] public bool isSelfVisible;
        [BinaryField(3), SerializeField] public int id;

        public IdentityBehaviour(Feature p_feature) : base(p_feature)
        {
            name = string.Empty;
            scenePart = -1;
            isSelfVisible = true;
            this.id = -1;
        }

        public IdentityBehaviour(IdentityBehaviour p_behaviour) : base(p_behaviour)
        {
            name = p_behaviour.name;
            scenePart = p_behaviour.scenePart;
            isSelfVisible = p_behaviour.isSelfVisible;
            this.id = p_behaviour.id;
        }

        #region Override Methods
        /// <summary>
        /// The id is always taken. The other three fields keep their earlier values when the entity
        /// has no scene object.
        /// </summary>
        public override void Init(SceneEntity p_entity)
        {
            this.id = p_entity.Id;

            if (p_entity.ScenePart != null)
            {
                this.name = p_entity.ScenePart.name;
                // Unity instance ids are not kept across sessions, so this value only identifies
                // the object while it is loaded.
                this.scenePart = p_entity.ScenePart.GetInstanceID();
                this.isSelfVisible = p_entity.ScenePart.activeSelf;
            }
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if(p_behaviour is not IdentityBehaviour l_behaviour)
            {
                return;
            }

            this.name = l_behaviour.name;
            this.scenePart = l_behaviour.scenePart;
            this.isSelfVisible = l_behaviour.isSelfVisible;
            this.id = l_behaviour.id;
        }

        public override Behaviour Clone()
        {
            IdentityBehaviour l_behaviour = new IdentityBehaviour(this.Feature);
            l_behaviour.Copy(this);

            return l_behaviour;
        }
        #endregion
    }
}
