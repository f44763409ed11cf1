/*
 * Inspector asset that holds the list of shortcuts and resets or polls them as a group, with one
 * shared cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin
{
    [CreateAssetMenu(fileName = "ShortcutSettings", menuName = "LS/Shortcut Settings", order = 2)]
    public class ShortcutSettings : ScriptableObject
    {
        #region ATTRIBUTES

        /// <summary>
        /// Default cooldown in seconds; a shortcut with its own override uses that value instead.
        /// </summary>
        protected const float COOLDOWN = 0.5f;

        [SerializeField]
        protected List<Shortcut> m_shortcuts;
        #endregion

        #region METHODS

        public void Init()
        {
            for (int i = 0; i < m_shortcuts.Count; i++)
            {
                m_shortcuts[i].Reset();
            }
        }

        /// <summary>
        /// Each shortcut is checked on its own, so several can fire in the same frame.
        /// </summary>
        public void DetectAndExecuteAll(Shortcut.ExecutingContext p_context)
        {
            for (int i = 0; i < m_shortcuts.Count; i++)
            {
                m_shortcuts[i].DetectAndExecute(p_context, COOLDOWN);
            }
        }
        #endregion
    }
}
