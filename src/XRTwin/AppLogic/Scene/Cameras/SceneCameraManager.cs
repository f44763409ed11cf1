/*
 * Runs the scene cameras by owning an inventory, a selector and render settings that reads the
 * inventory. Each state-entry method reads the selector's Parameters, sets the application mode,
 * clears the transition flag, sets the requested view type and writes the value back through the
 * setter. Inventory add and remove events push the whole inventory into the same parameters. The
 * selector reports its choice through the ActivateCameras callback, which switches camera
 * GameObjects on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XRTwin.Data;
namespace XRTwin.AppLogic.Scene.Cameras
{
    public class SceneCameraManager
    {
        private readonly CameraInventory m_cameraInventory;
        private readonly CameraSelector m_cameraSelector;
        private readonly CameraRenderSettings m_cameraRenderSettings;

        /// <summary>
        /// Called only when simulation starts, so it returns the player entity current at that
        /// time; it may return null.
        /// </summary>
        private readonly Func<PlayerEntity> m_getPlayerEntity;

        public CameraInventory CameraInventory => m_cameraInventory;
        public CameraSelector CameraSelector => m_cameraSelector;
        public CameraRenderSettings CameraRenderSettings => m_cameraRenderSettings;

        public SceneCameraManager(Func<PlayerEntity> p_getPlayerEntity)
        {
            this.m_getPlayerEntity = p_getPlayerEntity;
            this.m_cameraInventory = new CameraInventory();
            // The selector decides which cameras are active, and the manager switches their
            // GameObjects through this callback.
            this.m_cameraSelector = new CameraSelector(ActivateCameras);
            this.m_cameraRenderSettings = new CameraRenderSettings(this.m_cameraInventory);
            // Add and remove can share one handler because it rereads the whole inventory and
            // ignores the list it is passed.
            this.m_cameraInventory.CameraDataAdded += OnCameraDataChange;
            this.m_cameraInventory.CameraDataRemoved += OnCameraDataChange;
        }
        public void OnRequestedViewTypeChange(ViewType p_requestedViewType)
        {
            var cameraSelectorParameters = this.m_cameraSelector.Parameters;
            cameraSelectorParameters.RequestedViewType = p_requestedViewType;
            this.m_cameraSelector.Parameters = cameraSelectorParameters;
        }
        public void OnLauncherEnter()
        {
            var cameraSelectorParameters = this.m_cameraSelector.Parameters;
            cameraSelectorParameters.ApplicationMode = XRApplicationMode.LAUNCHER;
            cameraSelectorParameters.IsInStateTransition = false;
            cameraSelectorParameters.RequestedViewType = ViewType.DESKTOP;
            this.m_cameraSelector.Parameters = cameraSelectorParameters;
            // Only launcher entry also empties the inventory, and it does so after the new
            // parameters are assigned.
            this.CameraInventory.Clear();
        }
        public void OnDesignEnter()
        {
            var cameraSelectorParameters = this.m_cameraSelector.Parameters;
            cameraSelectorParameters.ApplicationMode = XRApplicationMode.DESIGN;
            cameraSelectorParameters.IsInStateTransition = false;
            cameraSelectorParameters.RequestedViewType = ViewType.DESKTOP;
            this.m_cameraSelector.Parameters = cameraSelectorParameters;
        }
        public void OnSimulationEnter()
        {
            var cameraSelectorParameters = this.m_cameraSelector.Parameters;
            cameraSelectorParameters.ApplicationMode = XRApplicationMode.SIMULATION;
            cameraSelectorParameters.IsInStateTransition = false;

            //The requested view type follows the display device of the player entity on the current map.
            PlayerEntity playerRigEntity = m_getPlayerEntity();
            // With no player entity, RequestedViewType keeps whatever value the selector already
            // held.
            if (playerRigEntity != null)
            {
                // Every display device other than DESKTOP maps to STEREO.
                cameraSelectorParameters.RequestedViewType = playerRigEntity.PlayerInfo.playerRule.DisplayDevice == PlayerDevice.DisplayDevice.DESKTOP ? ViewType.DESKTOP : ViewType.STEREO;
            }

            this.m_cameraSelector.Parameters = cameraSelectorParameters;
        }
        public void OnReportingEnter()
        {
            var cameraSelectorParameters = this.m_cameraSelector.Parameters;
            cameraSelectorParameters.ApplicationMode = XRApplicationMode.REPORTING;
            cameraSelectorParameters.IsInStateTransition = false;
            cameraSelectorParameters.RequestedViewType = ViewType.DESKTOP;
            this.m_cameraSelector.Parameters = cameraSelectorParameters;
        }
        public void OnStateExit()
        {
            this.m_cameraSelector.OnStateExit();
        }
        private void OnCameraDataChange(IReadOnlyList<CameraData> p_cameraDatas)
        {
            CameraSelector.CameraSelectorParameters cameraSelectorParameters = m_cameraSelector.Parameters;
            cameraSelectorParameters.CameraDatas = this.CameraInventory.Inventory;
            this.m_cameraSelector.Parameters = cameraSelectorParameters;
        }
        /// <summary>
        /// SYSTEM-role cameras are never switched. Every other camera in the inventory is active
        /// exactly when it appears in the selector's list, so a camera missing from that list is
        /// turned off.
        /// </summary>
        private void ActivateCameras(IReadOnlyList<CameraData> p_activatedCameras)
        {
            foreach(var cameraData in m_cameraInventory.Inventory)
            {
                if(cameraData.Role!=Role.SYSTEM)
                    cameraData.Camera.gameObject.SetActive(p_activatedCameras.Contains(cameraData));
            }
        }
    }
}
