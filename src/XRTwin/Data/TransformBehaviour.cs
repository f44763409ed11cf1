/*
 * Records an entity's local position, Euler rotation and scale; a new instance starts at the
 * origin, unrotated and at unit scale, Init overwrites these from the bound scene part, and Copy
 * and Clone transfer all three vectors.
 */
using System;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// The local placement of an entity's scene part: position, rotation (Euler angles) and scale.
    /// </summary>
    [Serializable]
    public class TransformBehaviour : Behaviour
    {
        [BinaryField(0), SerializeField] public Vector3 position;
        [BinaryField(1), SerializeField] public Vector3 rotation;
        [BinaryField(2), SerializeField] public Vector3 scale;

        public TransformBehaviour(Feature p_feature) : base(p_feature)
        {
            position = Vector3.zero;
            rotation = Vector3.zero;
            scale = Vector3.one;
        }

        public override void Init(SceneEntity p_entity)
        {
            // An entity without a scene part keeps whatever values it already has.
            if (p_entity.ScenePart == null) { return; }

            Transform l_transform = p_entity.ScenePart.transform;
            position = l_transform.localPosition;
            // Unity returns local Euler angles in the 0 to 360 range, so a rotation set as -90
            // degrees is stored as 270.
            rotation = l_transform.localEulerAngles;
            scale = l_transform.localScale;
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not TransformBehaviour l_behaviour) { return; }

            position = l_behaviour.position;
            rotation = l_behaviour.rotation;
            scale = l_behaviour.scale;
        }

        public override Behaviour Clone()
        {
            TransformBehaviour l_behaviour = new TransformBehaviour(Feature);
            l_behaviour.Copy(this);
            return l_behaviour;
        }
    }
}
