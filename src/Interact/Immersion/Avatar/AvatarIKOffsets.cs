/*
 * Stores serialized Vector3 offsets for right and left, in Xde, Hand and Controller variants,
 * grouped in the Inspector with spacing and a header. The component has no behaviour of its own,
 * so its values only take effect through code that reads these public fields.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Interact.Immersion.Avatar
{
    public class AvatarIKOffsets : MonoBehaviour
    {
#pragma warning disable 0649
        [Space]
        [Header("Hand Offsets")]
        public Vector3 m_posXdeRight = new Vector3(-0.10f, -0.022f, -0.035f);
        public Vector3 m_rotXdeRight = new Vector3(-11.2f, 86.8f, 7.2f);
        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under m_posXdeManusRight, so dropping
        /// it would reset existing scenes and prefabs to this default.
        /// </summary>
        [FormerlySerializedAs("m_posXdeManusRight")]
        public Vector3 m_posXdeHandRight = new Vector3(0.13f, -0.03f, -0.01f);

        [Space]
        public Vector3 m_posXdeLeft = new Vector3(-0.10f, -0.007f, 0.035f);
        public Vector3 m_rotXdeLeft = new Vector3(-9.2f, -267.2f, -9.35f);
        /// <summary>
        /// Same as the right side: keeps data saved under m_posXdeManusLeft.
        /// </summary>
        [FormerlySerializedAs("m_posXdeManusLeft")]
        public Vector3 m_posXdeHandLeft = new Vector3(0.03f, -0.03f, 0.005f);

        [Space]
        public Vector3 m_posControllerRight = new Vector3(0.04f, 0f, -0.14f);
        public Vector3 m_rotControllerRight = new Vector3(25f, 0f, -70f);


        [Space]
        public Vector3 m_posControllerLeft = new Vector3(-0.04f, 0f, -0.14f);
        public Vector3 m_rotControllerLeft = new Vector3(25f, 0f, 70f);
#pragma warning restore 0649
    }
}
