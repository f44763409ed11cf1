/*
 * Inspector panel for the web-service trigger on selected scene entities. On activation it
 * collects each entity's network publisher handler and binds the trigger pointer and value editors
 * to those handlers, showing the min and max of the first one. It also sets up the context-menu
 * option for the WS_TRIGGER feature. The remove button asks the web service controller to remove
 * the trigger from the entities of the last non-empty activation. Restriction changes switch the
 * component's mode between on with the black theme and off with the white theme.
 */
using System.Linq;
using Battlehub.RTEditor;
using Battlehub.Utils;
using Interact.UI;
using GARTATRO.RuntimeEditor;
using GARTATRO.String;
using GARTATRO.XRSuite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;
using Color32 = UnityEngine.Color32;
using Image = UnityEngine.UIElements.Image;

namespace XRTwin
{
    public class WSTriggerComponent : InspectorEditor
    {
        [SerializeField] private XRApplication m_application;

        [SerializeField] private Button m_openContextMenu;
        [SerializeField] private Button m_removeComponent;
        
        [SerializeField] private ComponentBehaviour m_componentBehaviour;

        [Header("Trigger")]
        [SerializeField] private GameObject m_trigger;
        [SerializeField] private GARTATRO.RuntimeEditor.StringEditor m_triggerPointer;
        [SerializeField] private FloatEditor m_triggerValue;
        [SerializeField] private TMP_Text m_triggerMinValue;
        [SerializeField] private TMP_Text m_triggerMaxValue;
        
        private int m_index = 0;
        /// <summary>
        /// Entities from the last activation that had any; RemoveComponent acts on these.
        /// </summary>
        private SceneEntity[] m_entities;

        private WebserviceController m_webserviceController;

        /// <summary>
        /// One publisher handler per entity, in entity order; both editors bind to the whole array.
        /// </summary>
        private NetworkPublisherHandler[] m_pubHandler;

        protected override void OnActivation(System.Collections.Generic.IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Looks up the command handler by exact runtime type, so a subclass of
            // WebserviceController would not match.
            m_webserviceController = m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController)) as WebserviceController;
            // Avoids a copy when the input is already an array. On empty input, the entities,
            // handlers and editors keep their values from the previous activation.
            var sceneEntities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            if(sceneEntities.Length != 0)
            {
                m_index = p_index;

                // Copied so the stored array does not follow later changes to the caller's array.
                m_entities = sceneEntities.ToArray();

                m_pubHandler = m_entities
                    .Select(p_sceneEntity => p_sceneEntity.NetworkPublisherHandler).ToArray();
                
                m_triggerPointer.Init(m_pubHandler, 
                    Strong.MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.TriggerPointer));
                m_triggerValue.Init(m_pubHandler, 
                    Strong.MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.TriggerValue));
                // Min and max come from the first handler only; with several entities, the others'
                // limits are not shown.
                m_triggerMinValue.text = m_pubHandler.First().TriggerMinValue.ToString();
                m_triggerMaxValue.text = m_pubHandler.First().TriggerMaxValue.ToString();
            }
            
            // Created even when no entities were given.
            new ComponentOption(m_application, Data.Feature.WS_TRIGGER, m_openContextMenu);
        }

        protected override void OnDeactivation()
        {
            // Deactivation always sets the off state with the white theme, as a restricted panel
            // does.
            m_componentBehaviour.SetMode(false, Theme.White);
        }

        // Start is called before the first frame update
        void Start()
        {
            // Added in Start and removed in OnDestroy, so each instance adds the remove listener
            // once.
            m_removeComponent.onClick.AddListener(RemoveComponent);
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }
        
        /// <summary>
        /// Remove the trigger component from the selected entities
        /// </summary>
        private void RemoveComponent()
        {
            m_webserviceController.RemoveWSTrigger(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
                m_componentBehaviour.SetMode(false, Theme.White);
            else
                m_componentBehaviour.SetMode(true, Theme.Black);
        }
    }
}
