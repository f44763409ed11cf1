using UnityEngine;
using XdeNetwork;

namespace Interact.Immersion.Avatar
{
    /// <summary>
    /// Fits the avatar to its user. CalibrateAvatar (called on every peer through XdeRPC) scales the avatar so
    /// that its eye height is the tracked head's height above the avatar root, as the ergonomic calibration does.
    /// </summary>
    public class AvatarIK : MonoBehaviour
    {
        [SerializeField] private Transform m_head;
        [Tooltip("Eye height of the unscaled avatar, in meters")]
        [SerializeField] private float m_referenceEyeHeight = 1.72f;

        [XdeRPC]
        public void CalibrateAvatar()
        {
            if (m_head == null)
            {
                return;
            }
            float l_eyeHeight = m_head.position.y - transform.position.y;
            transform.localScale = Vector3.one * (l_eyeHeight / m_referenceEyeHeight);
        }
    }
}
