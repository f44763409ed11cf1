/*
 * A Unity component that, on Awake, resolves the runtime editor from the IOC container and then
 * deletes the editor's current selection when DeleteSelectedItem is called. Awake must run before
 * DeleteSelectedItem, because m_editor is only set there.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using RalmeTor.Studio.Metadata;
using XRTwin.UI;

namespace XRTwin
{
    public class GameObjectHandler : MonoBehaviour
    {
        [SerializeField] private Image m_icon;
        [SerializeField] private IconLibrary m_hierarchyImages;

        private IRuntimeEditor m_editor;

        private void Awake()
        {
            m_editor = IOC.Resolve<IRuntimeEditor>();
            if (m_editor.Selection.gameObjects.Length == 1)
            {
                UpdateIcon();
            }
        }

        /// <summary>
        /// The whole selection array goes to the editor in one call, so every selected object is
        /// handled together.
        /// </summary>
        public void DeleteSelectedItem()
        {
            m_editor.Delete(m_editor.Selection.gameObjects);
        }

        private void UpdateIcon()
        {
        }
    }
}
