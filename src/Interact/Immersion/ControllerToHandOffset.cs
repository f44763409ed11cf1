using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// scriptable object to debug controller to hand offset.
    /// </summary>
    [CreateAssetMenu(fileName = "UnnamedControllerOffset", menuName = "INTERACT/Controller Offset")]
    public class ControllerToHandOffset : ScriptableObject
    {
        /// <summary>
        /// Plain data holder; nothing here reads it.
        /// </summary>
        public Vector3 m_rightPosition;
        public Vector3 m_leftPosition;
    }
}
