/*
 * Inspector panel for the web-service sensor settings of the selected scene entities. Activation
 * gathers each entity's NetworkPublisherHandler and binds the pointer and length editors to that
 * array. The remove button hands the whole selection to the WebserviceController, and restriction
 * changes switch the panel between its active light look and its inactive dark look.
 */
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    public class WSSensorComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private Button m_openContextMenu;

        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Sensor")]

        [SerializeField]
        private GameObject m_sensor;
        [SerializeField]
        private StringEditor m_sensorPointer;
        [SerializeField]
        private FloatEditor m_sensorLength;

        int m_index;
        SceneEntity[] m_entities;
        NetworkPublisherHandler[] m_pubHandler;
        WebserviceController m_webserviceController;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // This is an exact runtime type match, so the field is null when no
            // WebserviceController is registered.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();

            // An empty selection leaves the previous handlers bound, yet the menu option and light
            // mode are still applied.
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray();

                // These are publisher handlers, unlike the subscriber handlers that the gripper,
                // colour and position panels bind.
                m_pubHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkPublisherHandler).ToArray();

                m_sensorPointer.Init(m_pubHandler, Strong.MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.SensorPointer));
                m_sensorLength.Init(m_pubHandler, Strong.MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.SensorLength));
            }
            // The option is built for the context-menu button, and the instance is not kept.
            new ComponentOption(m_application, Feature.WS_SENSOR, m_openContextMenu);
            m_componentBehaviour.SetMode(true, Theme.Light);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
        }

        void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }

        void RemoveComponent()
        {
            m_webserviceController.RemoveWSSensor(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Restricted uses the same mode and theme as deactivation; unrestricted matches
            // activation.
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Dark);
            }
            else
            {
                m_componentBehaviour.SetMode(true, Theme.Light);
            }
        }
    }
}
