/*
 * Switches which avatar object is active for the player. The default avatar is the one shown again
 * after calibration.
 */
using UnityEngine;
using RalmeTor.Human;

namespace Interact.Ergonomics
{
    public class ManikinManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_defaultAvatar;

        [SerializeField]
        private XdeHumanManager m_xdeHumanManager;

        public GameObject DefaultAvatar => m_defaultAvatar;

        public void HidePlayer()
        {
            m_defaultAvatar.SetActive(false);
        }

        public void ShowOnly(GameObject p_avatar)
        {
            // The default avatar is deactivated first, so passing DefaultAvatar itself leaves it
            // active.
            m_defaultAvatar.SetActive(false);

            p_avatar.SetActive(true);
        }
    }
}
