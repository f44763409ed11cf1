/*
 * Creates viewer bodies with cameras for the simulation and reporting modes and removes them when
 * those modes exit. Entering simulation creates only a desktop viewer, and only when the current
 * player's display device is VR. Entering reporting creates a desktop viewer at the actor editor
 * camera's position and a VR viewer at the origin. Each viewer is registered in the camera
 * inventory as a VIEWER camera for editor and play modes, with settings copied from the actor's
 * desktop editor camera. Active-camera changes only show or hide the viewers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;

namespace XRTwin.AppLogic.Users
{
  public class ViewerController : MonoBehaviour
  {
    [SerializeField] XRApplication m_application = default;
    [SerializeField] Transform m_parent = default;
    [SerializeField] GameObject m_desktopViewerPrefab = default;
    [SerializeField] GameObject m_vrViewerPrefab = default;
    /// <summary>
    /// Unity's overloaded == reports destroyed objects as null. After DestroyViewer runs, both
    /// DestroyViewer and OnActivatedCameraChanged therefore treat these viewers as absent, even
    /// though the fields are never reset.
    /// </summary>
    GameObject m_desktopViewer = default;
    GameObject m_vrViewer = default;

    Camera m_desktopViewerCamera = default;
    Camera m_vrViewerCamera = default;

    /// <summary>
    /// Fallback spawn point used when the actor desktop editor camera is missing.
    /// </summary>
    readonly Vector3 m_defaultPosition = new Vector3( 11f, 4f,  -12f );

    void OnEnable()
    {
      m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
      m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited  += OnSimulationExited;
      m_application.ApplicationModeMachine[XRApplicationMode.REPORTING ].Entered += OnReportingEntered;
      m_application.ApplicationModeMachine[XRApplicationMode.REPORTING ].Exited  += OnReportingExited;
      m_application.SceneCameraManager.CameraSelector.ActivatedCameraChanged     += OnActivatedCameraChanged;
    }

    void OnDisable()
    {
      m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
      m_application.ApplicationModeMachine[XRApplicationMode.SIMULATION].Exited  -= OnSimulationExited;
      m_application.ApplicationModeMachine[XRApplicationMode.REPORTING ].Entered -= OnReportingEntered;
      m_application.ApplicationModeMachine[XRApplicationMode.REPORTING ].Exited  -= OnReportingExited;
      m_application.SceneCameraManager.CameraSelector.ActivatedCameraChanged     -= OnActivatedCameraChanged;
    }

    void OnSimulationEntered()
    {
      // show only if the user is in VR mode
      if ( m_application.DataModel.Managers.Players.CurrentPlayer.PlayerInfo.playerRule.DisplayDevice == PlayerDevice.DisplayDevice.VR )
      {
        var scenePosition = GetSceneCameraPosition();
        m_desktopViewer   = InstantiateDesktopViewer( scenePosition, out m_desktopViewerCamera );
        AddCameraToInventory( ViewType.DESKTOP, m_desktopViewerCamera, m_desktopViewer );
      }
    }

    void OnSimulationExited()
    {
      // Does nothing when simulation created no viewer or the viewer was already destroyed.
      DestroyViewer( m_desktopViewer, m_desktopViewerCamera );
    }

    void OnReportingEntered()
    {
        var scenePosition = GetSceneCameraPosition();
        m_desktopViewer   = InstantiateDesktopViewer( scenePosition, out m_desktopViewerCamera );
        // The VR viewer always spawns at the world origin, not at the scene camera.
        m_vrViewer        = InstantiateVRViewer     ( Vector3.zero,    out m_vrViewerCamera      );
        AddCameraToInventory( ViewType.DESKTOP, m_desktopViewerCamera, m_desktopViewer );
        AddCameraToInventory( ViewType.VR     , m_vrViewerCamera     , m_vrViewer      );
    }

    void OnReportingExited()
    {
      DestroyViewer( m_desktopViewer, m_desktopViewerCamera );
      DestroyViewer( m_vrViewer     , m_vrViewerCamera      );
    }

    GameObject InstantiateDesktopViewer( Vector3 p_position, out Camera p_camera )
    {
      var viewer = Instantiate( m_desktopViewerPrefab, p_position, Quaternion.identity, m_parent );
      // The true argument includes inactive children, so a camera on a disabled child object is
      // still found.
      p_camera   = viewer.GetComponentInChildren<Camera>( true );
      // The desktop viewer starts hidden; OnActivatedCameraChanged shows it once its camera is
      // among the activated ones.
      viewer.SetActive(false);
      
      if ( p_camera == null )
      {
        throw new NullReferenceException( $"[{GetType().Name}] Instantiate Desktop viewer : No Camera component found on desktop viewer instance, check prefab." );
      }

      return viewer;
    }

    GameObject InstantiateVRViewer( Vector3 p_position, out Camera p_camera )
    {
      // Unlike the desktop viewer, the VR viewer is left active when created.
      var viewer = Instantiate( m_vrViewerPrefab, p_position, Quaternion.identity, m_parent );
      p_camera   = viewer.GetComponentInChildren<Camera>( true );

      if ( p_camera == null )
      {
        throw new NullReferenceException( $"[{GetType().Name}] Instantiate VR viewer : No Camera component found on VR viewer instance, check prefab." );
      }

      return viewer;
    }

    void AddCameraToInventory( ViewType p_type, Camera p_camera, GameObject p_body )
    {
      // Every viewer is registered as VIEWER in EDITOR | PLAY mode; only the view type differs.
      var cameraData = new CameraData( p_body, p_camera, p_type, Mode.EDITOR | Mode.PLAY, Role.VIEWER );

      // Both desktop and VR viewers take their configuration from the actor desktop editor camera.
      // Whatever the lookup leaves in cameraConfig is set for the viewer's key.
      var viewerKey = Tuple.Create( Role.ACTOR, Mode.EDITOR, ViewType.DESKTOP);
      var camConfig = m_application.NavigationController.Configuration;
      camConfig.TryGetCameraConfiguration( viewerKey, out var cameraConfig );

      var cameraDataKeyTuple = Tuple.Create( cameraData.Role, cameraData.Mode, cameraData.ViewType );
      // The viewer's key is added for configuration restore before its configuration is set.
      camConfig.AddCameraForConfigRestore( cameraDataKeyTuple );
      camConfig.SetCameraConfiguration   ( cameraDataKeyTuple, cameraConfig );

      m_application.SceneCameraManager.CameraInventory.AddCameraData( cameraData );
    }

    void DestroyViewer( GameObject p_viewer, Camera p_camera )
    {
      if ( p_viewer == null )
      {
        return;
      }
      
      // The restore key always uses the DESKTOP view type, including when a VR viewer is
      // destroyed.
      var viewerKey = Tuple.Create( Role.VIEWER, Mode.EDITOR | Mode.PLAY, ViewType.DESKTOP );
      m_application.NavigationController.Configuration.RemoveCameraForConfigRestore(viewerKey);
      m_application.SceneCameraManager.CameraInventory.RemoveCameraData( p_camera );
      Destroy( p_viewer );
    }

    Vector3 GetSceneCameraPosition()
    {
      // A missing camera logs a warning and falls back to m_defaultPosition.
      var sceneCamera = m_application.SceneCameraManager.CameraInventory.GetCamera( Role.ACTOR, Mode.EDITOR, ViewType.DESKTOP );
      if ( sceneCamera == null )
      {
        Debug.LogWarning( $"ViewerController : Camera {Role.ACTOR} {Mode.EDITOR} {ViewType.DESKTOP} not found" );
        return m_defaultPosition;
      }

      return sceneCamera.transform.position;
    }

    // on active camera change -> enable or disable viewer representations without destroying them (ie can not destroy / instantiate them on active camera change
    // cause it breaks the playback system
    void OnActivatedCameraChanged( IReadOnlyCollection<CameraData> p_cameraData )
    {
      if ( m_desktopViewer == null )
      {
        Debug.LogWarning( $"[{GetType().Name}] OnActivatedCameraChange : viewer desktop camera is null, doing nothing" );
        return;
      }
      // A viewer is shown only while its own camera is among the activated cameras.
      m_desktopViewer.SetActive(p_cameraData.Any(p_value => p_value.Camera == m_desktopViewerCamera));
      
      // In simulation no VR viewer exists, so this warning is logged on every camera change, after
      // the desktop viewer has been updated.
      if ( m_vrViewer == null )
      {
        Debug.LogWarning( $"[{GetType().Name}] OnActivatedCameraChange : viewer vr camera is null, doing nothing" );
        return;
      }
      m_vrViewer.SetActive(p_cameraData.Any(p_value => p_value.Camera == m_vrViewerCamera));
    }
  }
}
