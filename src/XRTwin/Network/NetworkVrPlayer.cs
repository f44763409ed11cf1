using UnityEngine;

namespace XRTwin.Network
{
    /// <summary>
    /// The hands of a VR avatar follow its owner's tracked controllers. On a remote copy, whose
    /// device nodes are culled, the hands are moved under the avatar's hands root, keeping their
    /// world pose, so they stay with the synchronized avatar.
    /// </summary>
    public class NetworkVrPlayer : MonoBehaviour
    {
        [SerializeField] private Transform[] m_hands = new Transform[0];
        [SerializeField] private Transform m_handsRoot;

        public void ReorganizeHandsHierarchy()
        {
            Transform l_root = m_handsRoot != null ? m_handsRoot : transform;
            foreach (Transform l_hand in m_hands)
            {
                if (l_hand != null) l_hand.SetParent(l_root, true);
            }
        }
    }
}
