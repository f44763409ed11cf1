/*
 * Adapts the application's colour picker tool to the runtime editor's eye dropper contract.
 * StartPicking defers main window updates and runs the colorpicker command; if the active tool is
 * then PICKCOLOR, it forwards colour changes to ColorChanged, ends the pick on ColorPicked and
 * listens for tool changes. StopPicking and CancelPicking resume updates and raise their event,
 * and the handlers are detached only in OnToolChanged. Start must have resolved the controllers
 * before StartPicking is called.
 */
using UnityEngine;

using GARTATRO.RuntimeEditor;

using Battlehub.RTCommon;

namespace XRTwin.UI
{
    /// <summary>
    /// RuntimeEditor eye dropper implementation for XRTwin.
    /// </summary>
    public class XRTwinEyeDropper : MonoBehaviour, IEyeDropper
    {
        /// <inheritdoc cref="IEyeDropper.PickStarted" />
        public event System.Action PickStarted;
        /// <inheritdoc cref="IEyeDropper.PickEnded" />
        public event System.Action PickEnded;
        /// <inheritdoc cref="IEyeDropper.PickCanceled" />
        public event System.Action PickCanceled;
        /// <inheritdoc cref="IEyeDropper.ColorChanged" />
        public event IEyeDropper.EyeDropperHandler ColorChanged;

        [SerializeField]
        private XRApplication m_application;

        private ToolsController m_toolsController;
        private XRTwin.Tools.ColorPickerController m_colorPickerController;
        private MainWindow m_mainWindow;
        private bool m_isPicking;

        private void Start()
        {
            m_isPicking = false;
            m_colorPickerController = IOC.Resolve<XRTwin.Tools.ColorPickerController>();
            m_toolsController = IOC.Resolve<ToolsController>();
            m_mainWindow = IOC.Resolve<MainWindow>();
        }

        /// <inheritdoc cref="IEyeDropper.StartPicking" />
        public void StartPicking()
        {
            m_isPicking = true;
            DisableEditor();
            m_application.OnExecuteCommand("colorpicker");
            // If the command did not switch to the picker tool, no handlers are attached, yet
            // picking is still flagged and PickStarted still fires.
            if (m_toolsController.CurrentTool == InteractiveTool.PICKCOLOR)
            {
                m_toolsController.ToolChanged += OnToolChanged;
                m_colorPickerController.ColorChanged += OnColorChanged;
                m_colorPickerController.ColorPicked += StopPicking;
            }
            PickStarted?.Invoke();
        }

        /// <inheritdoc cref="IEyeDropper.StopPicking" />
        public void StopPicking()
        {
            m_isPicking = false;
            EnableEditor();
            PickEnded?.Invoke();
        }

        /// <inheritdoc cref="IEyeDropper.CancelPicking" />
        public void CancelPicking()
        {
            m_isPicking = false;
            EnableEditor();
            PickCanceled?.Invoke();
        }

        /// <summary>
        /// Cancel picking when changing tool.
        /// </summary>
        /// <param name="p_tool">The new tool.</param>
        private void OnToolChanged(InteractiveTool p_tool)
        {
            // Leaving the picker tool mid-pick counts as a cancel; after a completed pick only the
            // unsubscription below happens.
            if (m_isPicking)
            {
                CancelPicking();
            }
            // Detaching here ends the subscriptions made in StartPicking, whether the pick was
            // finished or canceled.
            m_colorPickerController.ColorChanged -= OnColorChanged;
            m_toolsController.ToolChanged -= OnToolChanged;
            m_colorPickerController.ColorPicked -= StopPicking;
        }

        private void OnColorChanged(Color p_color)
        {
            ColorChanged?.Invoke(p_color);
        }

        private void EnableEditor()
        {
            m_mainWindow.DeferUpdate(false);
        }
        private void DisableEditor()
        {
            m_mainWindow.DeferUpdate(true);
        }
    }
}
