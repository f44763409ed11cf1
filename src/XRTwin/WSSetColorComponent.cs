/*
 * Inspector panel that sets a pointer and two colours, one for false and one for true, on the
 * NetworkSubscriberHandler of each selected scene entity. The pointer goes through a bound
 * StringEditor, but the colours are handled by hand. Activation shows the first handler's values,
 * and the ColorChanged handlers hooked in OnEnable copy any picked colour into every handler. The
 * colour dialogs are created through the MainWindow resolved in Start, so Start must run before a
 * dialog opens.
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
    public class WSSetColorComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private Button m_openContextMenu;

        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("SetColor")]

        [SerializeField]
        private GameObject m_color;
        [SerializeField]
        private StringEditor m_colorPointer;
        [SerializeField]
        private ColorEditor m_falseColorEditor;
        [SerializeField]
        private ColorEditor m_trueColorEditor;

        int m_index;
        MainWindow m_editor;
        WebserviceController m_webserviceController;
        SceneEntity[] m_entities;
        NetworkSubscriberHandler[] m_subHandler;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // This is an exact-type lookup, and it is null when no WebserviceController is
            // registered.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers.FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();

            // An empty selection skips binding and leaves the previous handlers in place.
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray();

                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();

                m_colorPointer.Init(m_subHandler, Strong.MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.ColorPointer));
                // The non-notifying setter keeps the display of the first handler's colours apart
                // from the ColorChanged path that writes into all handlers.
                m_falseColorEditor.SetColorWithoutNotify(m_subHandler.First().FalseColorValue);
                m_trueColorEditor.SetColorWithoutNotify(m_subHandler.First().TrueColorValue);
            }
            new ComponentOption(m_application, Feature.WS_SETCOLOR, m_openContextMenu);
            m_componentBehaviour.SetMode(true, Theme.Light);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled panel does not write
        /// colours. The Dialog factories stay assigned across a disable.
        /// </summary>
        private void OnEnable()
        {
            m_falseColorEditor.ColorChanged += OnFalseColorChanged;
            m_falseColorEditor.Dialog = CreateSelectColorDialog;

            m_trueColorEditor.ColorChanged += OnTrueColorChanged;
            m_trueColorEditor.Dialog = CreateSelectColorDialog;
        }
        private void OnDisable()
        {
            m_falseColorEditor.ColorChanged -= OnFalseColorChanged;
            m_trueColorEditor.ColorChanged -= OnTrueColorChanged;
        }

        void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_editor = IOC.Resolve<MainWindow>();
        }

        void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }

        void RemoveComponent()
        {
            m_webserviceController.RemoveWSSetColor(m_entities);
        }

        /// <summary>
        /// Restriction maps onto the same mode and theme pairs that deactivation and activation
        /// use.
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

        Dialog CreateSelectColorDialog(out IColorDialog p_content)
        {
            // Builds the picker window through the MainWindow from Start and hands back the
            // IColorDialog found under its content for the ColorEditor to use.
            Dialog dialog = m_editor.CreateDialogWindow("selectcolor");
            dialog.HeaderText = "Select Color";

            p_content = dialog.Content.GetComponentInChildren<IColorDialog>();
            return dialog;
        }

        private void OnFalseColorChanged(Color p_color)
        {
            // Every selected handler receives the same colour, so a selection with differing
            // colours becomes uniform after one pick.
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                subHandler.FalseColorValue = p_color;
            }
        }

        private void OnTrueColorChanged(Color p_color)
        {
            // The true colour is applied to every handler in the same way as the false colour.
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                subHandler.TrueColorValue = p_color;
            }
        }

        private void EnableEditor()
        {
            m_editor.DeferUpdate(false);
        }

        private void DisableEditor()
        {
            m_editor.DeferUpdate(true);
            m_editor.DisableRaycasts();
        }
    }
}
