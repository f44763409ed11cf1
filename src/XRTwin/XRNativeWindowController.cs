/*
 * Handles the close, minimize and maximize commands for the native application window and guards
 * closing against unsaved work. Start registers this class as a command handler and shows the
 * window control buttons only in full screen, and MaximizeWindow refreshes that after each change.
 * Closing goes through TryCloseApplication, which does nothing while the application is locked,
 * closes at once from the launcher, and otherwise opens a dialog whose save and exit choices lead
 * to OnSaveAndExit or OnExit. InitializeWindowControl must supply the scene serialization
 * controller before the save choice can work.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.RuntimeEditor.NativeWindow;
using System;
using System.Linq;
using UnityEngine;
using RalmeTor.Core;

namespace XRTwin
{
    public class XRNativeWindowController : NativeWindowController, ICommandHandler
    {
        // Serialized variable
        [SerializeField] private XRApplication m_application;
        [SerializeField] private GameObject m_windowControlButtons;

        // Private variables
        private AppLogic.Scene.SceneSerializationController m_sceneSerializationController;
        private XRTwinProjectManager m_projectManager;

        /// <summary>
        /// A new array of the three command names is built on each read.
        /// </summary>
        public string[] Commands => new string[] { CLOSEAPPLICATION_CMD, REDUCEAPPLICATION_CMD, MAXIMIZEAPPLICATION_CMD };

        // Constants
        private const string CLOSEAPPLICATION_CMD = "closeapplication";
        private const string REDUCEAPPLICATION_CMD = "reduceapplication";
        private const string MAXIMIZEAPPLICATION_CMD = "maximizeapplication";

        //------------------------------------------------------------------------------------------
        protected override void Start()
        {
            base.Start();

            m_application.RegisterHandler(this);

            m_windowControlButtons.SetActive(IsFullScreen);
        }

        //------------------------------------------------------------------------------------------
        public void InitializeWindowControl(AppLogic.Scene.SceneSerializationController p_sceneController, XRTwinProjectManager p_projectManager)
        {
            // Stored for OnSaveAndExit, which saves through this controller.
            m_sceneSerializationController = p_sceneController;
            m_projectManager = p_projectManager;
        }

        //------------------------------------------------------------------------------------------
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Every command is always reported as available.
            return true;
        }

        //------------------------------------------------------------------------------------------
        public void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case CLOSEAPPLICATION_CMD:
                    CloseWindow();
                    break;
                case REDUCEAPPLICATION_CMD:
                    MinimizeWindow();
                    break;
                case MAXIMIZEAPPLICATION_CMD:
                    MaximizeWindow();
                    break;
                // Unknown commands are ignored.
                default:
                    break;
            }
        }

        //------------------------------------------------------------------------------------------
        public override void MaximizeWindow()
        {
            base.MaximizeWindow();

            // The buttons are updated after the base call so they match the new full-screen state.
            m_windowControlButtons.SetActive(IsFullScreen);
        }

        //------------------------------------------------------------------------------------------
        public override void CloseWindow()
        {
            // The base close is not called, so every close request goes through the lock and mode
            // checks.
            TryCloseApplication();
        }

        /// <summary>
        /// Close application if possible otherwise prompt the user to save
        /// </summary>
        //------------------------------------------------------------------------------------------
        private async void TryCloseApplication()
        {
            // While the application is locked, close requests are dropped without a dialog.
            if (m_application.IsLocked)
                return;

            // From the launcher the application closes without a dialog; any other mode asks
            // first.
            if (m_application.ApplicationModeMachine.CurrentState.Mode == XRApplicationMode.LAUNCHER)
            {
                await m_application.CloseApplication();
            }
            else
                OpenCloseDialog();
        }

        /// <summary>
        /// Open Dialog window
        /// </summary>
        //------------------------------------------------------------------------------------------
        private void OpenCloseDialog()
        {
            Dialog dialog = m_application.WindowManager.CreateDialogWindow(CLOSEAPPLICATION_CMD);
            dialog.HeaderText = "Close";

            // The first CloseApplicationManager in the dialog content receives both handlers, and
            // each opened dialog adds its own pair.
            var content = dialog.GetDialogContent<CloseApplicationManager>().FirstOrDefault();

            content.SaveAndExit += OnSaveAndExit;
            content.CloseWithoutSaving += OnExit;
        }

        // handlers ------------------------------------------------------------------------------
        /// <summary>
        /// On save and exit: if the save is aborted, don't close the window
        /// </summary>
        //------------------------------------------------------------------------------------------
        private void OnSaveAndExit()
        {
            // Closing is passed as the completion callback, so it runs only when SaveScene invokes
            // it.
            m_sceneSerializationController.SaveScene(() => m_application.CloseApplication());
        }

        //------------------------------------------------------------------------------------------
        private async void OnExit()
        {
            await m_application.CloseApplication();
        }
    }
}
