/*
 * Inspector panel for the web-service gripper settings of the selected scene entities. Activation
 * collects each entity's NetworkSubscriberHandler and binds the pointer, tolerance and target
 * editors to that array. It also subscribes to the first handler's GripperTargetsChanged event, so
 * the target text and dropdown are rebuilt from that handler's list. The clear and remove buttons
 * act on every handler. Start wires the buttons and resolves the scene controller that target
 * focusing needs.
 */
using Battlehub.RTCommon;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    public class WSGripperComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private Button m_openContextMenu;

        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Gripper")]

        [SerializeField]
        private StringEditor m_gripperPointer;
        [SerializeField]
        private FloatEditor m_gripperTolerance;
        [SerializeField]
        private ObjectEditor m_gripperTarget;
        [SerializeField]
        private TMP_Text m_gripperTargetList;
        [SerializeField]
        private Button m_gripperClearTargetsBtn;
        [SerializeField]
        private Button m_gripperRemoveTargetBtn;
        [SerializeField]
        private TMP_Dropdown m_gripperTargetDropdown;

        int m_index;
        SceneEntity[] m_entities;
        SceneObjectController m_scene;
        WebserviceController m_webserviceController;

        NetworkSubscriberHandler[] m_subHandler;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Only a handler whose runtime type is exactly WebserviceController matches, so a
            // derived type would not. The field is null when none is registered.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();

            // With an empty selection, the handlers and editors keep what the previous activation
            // set, but the context-menu option and light mode below are still applied.
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray();

                // There is one handler per selected entity, in selection order; index 0 is the one
                // whose targets drive the list and dropdown.
                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();

                m_gripperPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.GripperPointer));
                m_gripperTolerance.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.GripperTolerance));
                // The extra callback lets a clicked target be focused in the scene through
                // FocusOnClick.
                m_gripperTarget.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.GripperTarget), null, FocusOnClick);
                // Only the first handler is observed; the direct call below fills the text and
                // dropdown at once rather than waiting for the first change.
                m_subHandler.First().GripperTargetsChanged += GripperTargetsChanged;
                GripperTargetsChanged();
            }
            new ComponentOption(m_application, Feature.WS_GRIPPER, m_openContextMenu);
            m_componentBehaviour.SetMode(true, Theme.Light);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
            // This stays null until an activation with at least one entity, so an inspector that
            // never bound handlers skips the unsubscribe.
            if (m_subHandler != null)
            {
                m_subHandler.First().GripperTargetsChanged -= GripperTargetsChanged;
            }
        }

        void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_gripperClearTargetsBtn.onClick.AddListener(ClearGripperTargets);
            m_gripperRemoveTargetBtn.onClick.AddListener(RemoveGripperTarget);
            m_scene = IOC.Resolve<SceneObjectController>();
        }

        void OnDestroy()
        {
            // RemoveAllListeners also drops any listener added to these buttons outside Start.
            m_removeComponent.onClick.RemoveAllListeners();
            m_gripperClearTargetsBtn.onClick.RemoveAllListeners();
            m_gripperRemoveTargetBtn.onClick.RemoveAllListeners();
        }

        void RemoveComponent()
        {
            m_webserviceController.RemoveWSGripper(m_entities);
        }

        private void FocusOnClick(object p_object)
        {
            // Values that are not a Transform, including null, are ignored.
            Transform transform = p_object as Transform;
            if (transform != null)
            {
                SceneEntity entity = m_application.DataModel.GetEntityFromObject(transform.gameObject);
                m_scene.Focus(entity);
            }

        }

        void ClearGripperTargets()
        {
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                subHandler.GripperClearTargets();
            }
        }

        void RemoveGripperTarget()
        {
            List<string> firstTargets = m_subHandler.First().GripperTargets;
            int selected = m_gripperTargetDropdown.value;
            // Guards against an empty dropdown or a stale value: with targets [A, B], a value of 2
            // returns without removing anything.
            if (selected < 0 || selected >= firstTargets.Count)
            {
                return;
            }
            // The target is resolved to its string before the loop. For example, value 1 on [A, B,
            // C] gives B; a handler holding [B, D] removes index 0, and one without B is skipped.
            string target = firstTargets[selected];
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                // The dropdown index is a position in the first handler's list; the same target
                // is looked up and removed from every selected handler.
                int index = subHandler.GripperTargets.IndexOf(target);
                if (index >= 0)
                {
                    subHandler.GripperRemoveTarget(index);
                }
            }
        }

        void GripperTargetsChanged()
        {
            // The summary text and the dropdown both show only the first handler's targets, and
            // the options are rebuilt from scratch on each change.
            m_gripperTargetList.text = m_subHandler.First().GripperTargetList;

            List<string> targetList = m_subHandler.First().GripperTargets;
            List<TMP_Dropdown.OptionData> optionList = new List<TMP_Dropdown.OptionData>();
            foreach (string target in targetList)
            {
                optionList.Add(new TMP_Dropdown.OptionData(target));
            }
            m_gripperTargetDropdown.options = optionList;
        }
    }
}
