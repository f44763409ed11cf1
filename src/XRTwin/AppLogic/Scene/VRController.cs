/*
 * Turns the XR runtime and the VR input maps on when the active cameras include a VR view, and off
 * when they no longer do. m_isVRActive records the current state, so repeated notifications in the
 * same state do nothing. Init must supply the UI input module before the first camera change,
 * because the first VR camera's body becomes that module's XR tracking origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interact.Immersion.Navigation;
using Calnelix.SDK.Projects.Tools.Extensions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.XR.Management;
using UnityEngine.XR;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;

namespace XRTwin.AppLogic.Scene
{
  [Serializable]
  public class VRController
  {
    [SerializeField] InputActionAsset m_menuInputs   = default;
    [SerializeField] InputActionAsset m_navigationVR = default;
    [SerializeField] InputActionAsset m_playerInputs = default;
    
    InputSystemUIInputModule m_inputModule = default;
    bool m_isVRActive = false;

    public void OnActiveCameraChanged( IReadOnlyList<CameraData> p_cameraData )
    {
      // When several VR cameras are active, only the first one is used.
      var vrCameras = p_cameraData.Where( p_camera => p_camera.ViewType == ViewType.VR ).ToList();
      if ( !vrCameras.IsNullOrEmpty() )
      {
        if ( m_isVRActive )
        {
          return;
        }
        // The origin is set before EnableVR is called, so it changes even when EnableVR finds a
        // loader already running.
        SetXRTrackingOrigin( vrCameras[ 0 ].Body.transform );
        EnableVR( vrCameras[ 0 ] );
      }
      else
      {
        if ( !m_isVRActive )
        {
          return;
        }
        DisableVR();
      }
    }
    
    public void Init(InputSystemUIInputModule p_inputModule)
    {
      m_inputModule = p_inputModule;
      
    }

    void EnableVR( CameraData p_cameraData )
    {
      var navigationController          = p_cameraData.Body.GetComponentInChildren<NavigationController>(); 
      // Everything below runs only when no loader is active. If one already is, the inputs stay
      // off and m_isVRActive stays false, so the next VR camera change tries again.
      if ( XRGeneralSettings.Instance.Manager.activeLoader == null )
      {
        XRGeneralSettings.Instance.Manager.InitializeLoaderSync();
        XRGeneralSettings.Instance.Manager.StartSubsystems();
        if ( XRGeneralSettings.Instance.Manager.activeLoader != null )
        {
          // The mirror mode is set only when initialization actually produced a loader.
          XRGeneralSettings.Instance.Manager.activeLoader.GetLoadedSubsystem< XRDisplaySubsystem >()
                            .SetPreferredMirrorBlitMode( XRMirrorViewBlitMode.SideBySide );
        }
        m_menuInputs.FindActionMap( "Menu" ).Enable();
        m_playerInputs.Enable();
        m_navigationVR.Enable();
        // Navigation is reset to strategy index 0, and only that strategy is enabled.
        navigationController.CurrentNavigation = 0;
        navigationController.EnableOnlyCurrentStrategy();
        m_isVRActive                           = true;
      }
    }

    void DisableVR()
    {
      // The loader is stopped only if one is active; the inputs and the flag are reset either way,
      // so a failed start that left no loader is retried at the next VR camera.
      if ( XRGeneralSettings.Instance.Manager.activeLoader != null )
      {
        XRGeneralSettings.Instance.Manager.StopSubsystems();
        XRGeneralSettings.Instance.Manager.DeinitializeLoader();
      }
      m_menuInputs.FindActionMap( "Menu" ).Disable();
      m_playerInputs.Disable();
      m_navigationVR.Disable();
      m_isVRActive = false;
    }

    void SetXRTrackingOrigin( Transform p_transform )
    {
      m_inputModule.xrTrackingOrigin = p_transform;
    }
  }
}
