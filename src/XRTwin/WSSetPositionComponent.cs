/*
 * Inspector panel for the web-service set-position settings of the selected scene entities.
 * Activation gathers each entity's NetworkSubscriberHandler and binds five editors to that array:
 * pointer, scale, offset and two target objects. Clicking either target focuses its scene entity
 * through the SceneObjectController resolved in Start. The remove button passes the whole
 * selection to the WebserviceController.
 */
using Battlehub.RTCommon;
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
    public class WSSetPositionComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private Button m_openContextMenu;

        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("SetPosition")]

        [SerializeField]
        private GameObject m_setPosition;
        [SerializeField]
        private StringEditor m_setPositionPointer;
        [SerializeField]
        private FloatEditor m_setPositionScale;
        [SerializeField]
        private FloatEditor m_setPositionOffset;
        [SerializeField]
        private ObjectEditor m_setPositionTarget0;
        [SerializeField]
        private ObjectEditor m_setPositionTarget1;

        int m_index;
        SceneObjectController m_scene;
        WebserviceController m_webserviceController;
        SceneEntity[] m_entities;
        NetworkSubscriberHandler[] m_subHandler;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // This is an exact runtime type match, so it is null when no WebserviceController is
            // registered.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();

            // An empty selection leaves the earlier handlers bound but still applies the menu
            // option and light mode.
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray();

                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();

                m_setPositionPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.SetPositionPointer));
                m_setPositionScale.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.SetPositionScale));
                m_setPositionOffset.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.SetPositionOffset));
                // Both target editors share FocusOnClick, so clicking either one focuses the
                // matching entity.
                m_setPositionTarget0.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.SetPositionTarget0), null, FocusOnClick);
                m_setPositionTarget1.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.SetPositionTarget1), null, FocusOnClick);
            }
            // The option is created for the context-menu button, and the instance is not stored.
            new ComponentOption(m_application, Feature.WS_SETPOSITION, m_openContextMenu);
            m_componentBehaviour.SetMode(true, Theme.Light);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_scene = IOC.Resolve<SceneObjectController>();
        }

        void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }

        void RemoveComponent()
        {
            // This acts on the entities from the latest non-empty activation.
            m_webserviceController.RemoveWSSetPosition(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Restricted reuses the deactivated mode and dark theme; unrestricted reuses the
            // activated mode and light theme.
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Dark);
            }
            else
            {
                m_componentBehaviour.SetMode(true, Theme.Light);
            }
        }

        private void FocusOnClick(object p_object)
        {
            // Only Transforms are handled; any other value, including null, does nothing. The
            // entity is looked up from the transform's GameObject before focusing, so the scene
            // controller from Start must already be set.
            Transform transform = p_object as Transform;
            if (transform != null)
            {
                SceneEntity entity = m_application.DataModel.GetEntityFromObject(transform.gameObject);
                m_scene.Focus(entity);
            }
        }
    }
}
