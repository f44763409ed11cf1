/*
 * Binds five conveyor editors (velocity, direction, pointer, scale, offset) to the network
 * subscriber handlers of the selected scene entities. On activation it finds the
 * WebserviceController among the application's command handlers and stores the entities and their
 * handlers. It then initialises each editor against the matching handler property and puts the
 * component behaviour into its light, active mode. Deactivation and restriction switch that
 * behaviour between light/active and dark/inactive. The remove button is wired in Start and
 * cleared in OnDestroy, and asks the web service controller to drop the conveyor from the entities
 * stored at the last non-empty activation.
 */
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    public class WSConveyorComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private Button m_openContextMenu;
        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Conveyor")]
        [SerializeField]
        private GameObject m_conveyor;
        [SerializeField]
        private FloatEditor m_conveyorVelocity;
        [SerializeField]
        private Vector3Editor m_conveyorDirection;
        [SerializeField]
        private StringEditor m_conveyorPointer;
        [SerializeField]
        private FloatEditor m_conveyorScale;
        [SerializeField]
        private FloatEditor m_conveyorOffset;

        private SceneEntity[] m_entities;
        private SceneObjectController m_scene;       
        private NetworkSubscriberHandler[] m_subHandler;       
        private WebserviceController m_webserviceController;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Matches on the exact runtime type, so a subclass of WebserviceController would not
            // be found; with no match FirstOrDefault leaves the field null.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));
            // Reuses the argument when it already is an array, so the sequence is enumerated at
            // most once.
            var entities = p_entities as SceneEntity[] ?? p_entities.ToArray();

            // With an empty selection the editors keep their previous binding and m_entities keeps
            // its old value, but the option and light theme below are still applied.
            if (entities.Length > 0)
            {
                m_entities = entities.ToArray();                
                // Handlers are in the same order as the entities, so index i of both arrays refers
                // to the same selected object.
                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();
               
                // Each editor gets the whole handler array plus the member picked by the lambda,
                // rather than a property name string.
                m_conveyorVelocity.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ConveyorVelocity));
                m_conveyorDirection.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ConveyorDirection));
                m_conveyorPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ConveyorPointer));
                m_conveyorScale.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ConveyorScale));
                m_conveyorOffset.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ConveyorOffset));
            }

            new ComponentOption(m_application, Feature.WS_CONVEYOR, m_openContextMenu);
            m_componentBehaviour.SetMode(true, Theme.Light);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        private void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }

        private void RemoveComponent()
        {
            // Uses the entities stored by the last activation that had a non-empty selection.
            m_webserviceController.RemoveWSConveyor(m_entities);
        }    

        /// <summary>
        /// A restricted panel gets the same dark, inactive mode as a deactivated one.
        /// </summary>
        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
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
