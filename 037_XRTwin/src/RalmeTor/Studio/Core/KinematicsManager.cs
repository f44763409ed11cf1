using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Turns scene parts into simulated bodies: a part of any type but NONE gets an XdeRigidBody, a
    /// NONE part loses it. The Studio modules follow the parts physicalized (TargetPhysicalized) and
    /// the checks of the scene objects (ObjectsChecked).
    /// </summary>
    public class KinematicsManager : MonoBehaviour
    {
        public enum PartType
        {
            NONE,
            FIXED,
            MOVING,
            HINGE,
            PRISMATIC,
            HELICAL,
            MIMIC,
            WELDABLE
        }

        public delegate void TargetPhysicalizedHandler(Transform target, PartType type);
        public static event TargetPhysicalizedHandler TargetPhysicalized;

        public delegate void ObjectsCheckedHandler();
        public static event ObjectsCheckedHandler ObjectsChecked;

        static readonly Dictionary<Transform, PartType> partTypes = new Dictionary<Transform, PartType>();

        public static bool IsPartPhysicalized(Transform part)
        {
            return part != null && part.GetComponent<XdeRigidBody>() != null;
        }

        public static PartType GetPartType(Transform part)
        {
            PartType type;
            return IsPartPhysicalized(part) && partTypes.TryGetValue(part, out type) ? type : IsPartPhysicalized(part) ? PartType.MOVING : PartType.NONE;
        }

        /// <summary>Gives the target (and its children when asked) the type, then tells the listeners.</summary>
        public void PhysicalizeTarget(Transform target, PartType designatedType, bool updateChildren)
        {
            if (target == null)
                return;
            XdeRigidBody body = target.GetComponent<XdeRigidBody>();
            if (designatedType == PartType.NONE)
            {
                if (body != null)
                    DestroyImmediate(body);
                partTypes.Remove(target);
            }
            else
            {
                if (body == null)
                    target.gameObject.AddComponent<XdeRigidBody>();
                partTypes[target] = designatedType;
            }
            TargetPhysicalized?.Invoke(target, designatedType);
            if (updateChildren)
                foreach (Transform child in target)
                    PhysicalizeTarget(child, designatedType, true);
        }

        /// <summary>Lets the modules drop what refers to parts that are no longer simulated.</summary>
        public void CheckObjects()
        {
            ObjectsChecked?.Invoke();
        }
    }
}
