/*
 * Drives the inspector's top row for the current selection: a visibility toggle, a name editor and
 * an icon. OnActivation caches the selected entities and sets the toggle from their visibility
 * without firing its listener. It then binds the name editor to all targets at once and picks an
 * icon. OnDeactivation dims the icon and switches the name editor off. Toggling the checkbox
 * pushes the new visibility to every cached target, and restriction changes choose between a
 * read-only combined mode and the normal mode.
 */
using System.Linq;
using static Battlehub.Utils.Strong;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI.Inspector
{
    public class InspectorHeader : InspectorEditor
    {
        [SerializeField] private XRToggle m_isActiveEditor;

        [SerializeField] private StringEditor m_stringEditor;

        [SerializeField] private Image m_icon;

        [SerializeField] private IconLibrary m_library;

        private Battlehub.RTCommon.IRTE m_editor;
        private InspectorSprite m_currentIcon;

        /// <summary>
        /// Set by OnActivation. The visibility handler and OnRestrictionChanged both read it, so
        /// they rely on an activation having run first.
        /// </summary>
        private Data.Entity[] m_targets;

        [SerializeField] private ComponentBehaviour m_baseBehaviour;

        [SerializeField] private ComponentBehaviour m_combinedBehaviour;

        private void Awake()
        {
            m_editor = Battlehub.RTCommon.IOC.Resolve<Battlehub.RTCommon.IRTE>();
            // OnDestroy removes this subscription, checking for null because the editor or its
            // Object may be gone by then.
            m_editor.Object.ComponentAdded += OnComponentAdded;

            m_isActiveEditor.onValueChanged.AddListener(OnVisibilityValueChange);
        }

        private void OnDestroy()
        {
            if (m_editor?.Object != null)
            {
                m_editor.Object.ComponentAdded -= OnComponentAdded;
            }
        }

        protected override void OnActivation(System.Collections.Generic.IEnumerable<Data.SceneEntity> p_entities, int p_index)
        {
            // Reuses the array when the caller already passes one; otherwise copies the sequence.
            m_targets = p_entities as Data.Entity[] ?? p_entities.ToArray();

            // An empty selection clears the icon and skips binding. With m_currentIcon null,
            // OnDeactivation then leaves the sprite alone.
            if (m_targets.Length == 0)
            {
                m_currentIcon = null;
                m_icon.sprite = null;
                return;
            }

            // Init receives the targets as an object array.
            var entity = m_targets.OfType<object>().ToArray();

            if (m_targets != null && m_targets.Length > 0)
            {
                // The toggle is usable only when every target's parent is visible; an entity
                // without a parent counts as visible.
                m_isActiveEditor.interactable = m_targets.All(p_entity => p_entity.Parent?.IsVisible ?? true);
            }

            // SetOnWithoutNotify shows the state without calling OnVisibilityValueChange, so no
            // visibility gets rewritten. For example, two targets with one hidden show the toggle
            // off.
            m_isActiveEditor.SetOnWithoutNotify(m_targets.All(p_entity => p_entity.IsVisible));

            m_stringEditor.enabled = true;
            m_stringEditor.SetState(true);
            ((Battlehub.RTEditor.PropertyEditor) m_stringEditor).Init(entity,
                MemberInfo<Data.SceneEntity, string>(p_entity => p_entity.Name), string.Empty, true,
                null, null, null, null);

            m_icon.sprite = GetIcon(m_targets);
        }

        private bool CheckCanRename(Data.Entity[] p_entities)
        {
            return p_entities.All(p_entity => p_entity.InspectorConfiguration.canRename);
        }

        private bool CheckCanHide(Data.Entity[] p_entities)
        {
            return p_entities.All(p_entity => p_entity.InspectorConfiguration.canHide);
        }

        protected override void OnDeactivation()
        {
            if (m_currentIcon != null)
            {
                m_icon.sprite = m_currentIcon.disabled;
            }

            m_stringEditor.enabled = false;
            m_stringEditor.SetState(false);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            var theme = p_isRestricted ? Theme.READ_ONLY : Theme.DEFAULT;

            // Any combined target forces the combined behaviour into read-only, whatever
            // p_isRestricted is.
            if (m_targets.Any(p_entity => p_entity.IsCombined))
            {
                m_combinedBehaviour.SetMode(false, Theme.READ_ONLY);
            }
            else
            {
                m_baseBehaviour.SetMode(!p_isRestricted, theme);
            }
        }

        private void OnVisibilityValueChange(bool p_value)
        {
            foreach (var target in m_targets)
            {
                target.SetVisibility(p_value);
            }
        }

        private Sprite GetIcon(Data.Entity[] p_entities)
        {
            // The caller guarantees at least one entity. The first entity picks the enabled or
            // disabled sprite. When all targets share its type, its Icon key is used; mixed types
            // fall back to the "Node" key.
            Data.Entity pEntity = p_entities[0];

            if (p_entities.All(p_entity => p_entity.EntityType == pEntity.EntityType))
            {
                m_currentIcon = m_library.FetchInspector(pEntity.Icon);

                return pEntity.IsVisible ? m_currentIcon.enabled : m_currentIcon.disabled;
            }

            m_currentIcon = m_library.FetchInspector("Node");

            return pEntity.IsVisible ? m_currentIcon.enabled : m_currentIcon.disabled;
        }

        private void OnComponentAdded(Battlehub.RTCommon.ExposeToEditor p_obj, Component p_component)
        {
        }
    }
}
