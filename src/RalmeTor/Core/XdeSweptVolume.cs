/*
 * Computes and shows the volume swept by a robot's kinematic chain through a simulation component.
 * With a connected client, each call is forwarded to the injected component, and the result is
 * loaded as a mesh after CheckMeshes has prepared the renderer and filter. Without one,
 * ComputeSweptVolumeAsync goes through RunInLocalServerAsync, using a separate component built by
 * GetComponentForResolve. GetDependenciesForResolve collects the behaviours that computation
 * needs. Each Async method has an async void wrapper that gives the caller no task to await.
 */
using System;

using UnityEngine;

using System.Threading.Tasks;
using System.Collections.Generic;

using Zenject;
using xde.client;
using System.Linq;

namespace RalmeTor.Core
{

  [AddComponentMenu("XDE/Bodies/Xde Swept Volume")]
  public class XdeSweptVolume : XdeSuperBehaviour, IXdeEditorBehaviour
  {
    public float voxelRes = 0.01f;
    public string meshName = "swept_volume";
    public XdeRigidBody robotTopPart;
    public bool onlyConsiderTopPart = false;

    public MeshRenderer sweptVolumeMeshRenderer;
    public MeshFilter sweptVolumeMeshFilter;
    public Material sweptVolumeMaterial = null;

    /// <summary>
    /// isRecording is cleared by a stop, while hasRecord stays set and is cleared only when a later
    /// start fails.
    /// </summary>
    private bool isRecording = false;
    private bool hasRecord = false;

    public bool IsRecording { get { return isRecording; } }
    public bool HasRecord { get { return hasRecord; } }

    [Inject]
    private RalmeTor.Core.Component.UCSweptVolume m_component;

    public override RalmeTor.Core.Component.IUnityComponent UnityComponent
    {
      get
      {
        return m_component;
      }
    }

    /// <summary>
    /// Zenject calls this after injection; a behaviour disabled in the hierarchy is never
    /// registered.
    /// </summary>
    [Inject]
    private void Register() 
    {
      if(XdeBehaviour.EnabledInHierarchy(this))
        m_component.RegisterBehaviour(this);
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, giving the same
    /// half-transparent blue material CheckMeshes builds when none is set.
    /// </summary>
    private void Reset() 
    {
      sweptVolumeMaterial = new Material(Shader.Find("Transparent/Diffuse"));
      sweptVolumeMaterial.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
    }

    public async void ComputeSweptVolume(Action<string,float> progressAction = null)
    {
      await ComputeSweptVolumeAsync(progressAction);
    }

    /// <summary>
    /// Returns true after the connected component computes and loads the mesh; otherwise the result
    /// comes from RunInLocalServerAsync running ComputeSweptVolumeInternalAsync.
    /// </summary>
    public async Task<bool> ComputeSweptVolumeAsync(Action<string,float> progressAction = null)
    {
      if (HasComponent())
      {
        CheckMeshes();
        await m_component.ComputeSweptVolume(voxelRes, onlyConsiderTopPart);
        await m_component.LoadSweptVolumeMesh();
        return true;
      }
      return await RunInLocalServerAsync(ComputeSweptVolumeInternalAsync, progressAction);
    }

    public async void LaunchTrajectoryRecording(bool append)
    {
      await LaunchTrajectoryRecordingAsync(append);
    }

    public async Task LaunchTrajectoryRecordingAsync(bool append)
    {
      // The && skips the start when disconnected, and hasRecord follows the outcome, so a failed
      // start drops an earlier record; the message tells a refused start from missing physics.
      isRecording = HasComponent() && await m_component.StartTrajectoryRecording(append);
      hasRecord = isRecording;
      if (!isRecording) Debug.LogError("Unable to start the trajectory recording: " +
        (HasComponent()? "is the robot top part specified?" : "physics not started."));
    }

    public async void StopTrajectoryRecording()
    {
      await StopTrajectoryRecordingAsync();
    }

    public async Task StopTrajectoryRecordingAsync()
    {
      await m_component.StopTrajectoryRecording();
      isRecording = false;
    }

    public async void ComputeTrajectorySweptVolume() 
    {
      await ComputeTrajectorySweptVolumeAsync();
    }

    /// <summary>
    /// Does nothing when disconnected, as there is no local-server path here.
    /// </summary>
    public async Task ComputeTrajectorySweptVolumeAsync()
    {
      if (HasComponent())
      {
        CheckMeshes();
        await m_component.ComputeTrajectorySweptVolume(voxelRes, onlyConsiderTopPart);
        await m_component.LoadSweptVolumeMesh();
      }
    }

    /// <summary>
    /// Uses m_component_for_resolve, so GetComponentForResolve must have run first.
    /// </summary>
    private async Task ComputeSweptVolumeInternalAsync()
    {
        CheckMeshes();
        await m_component_for_resolve.ComputeSweptVolume(voxelRes, onlyConsiderTopPart);
        await m_component_for_resolve.LoadSweptVolumeMesh();
    }
 
    public async void SetTarget(XdeRigidBody target) 
    {
      await SetTargetAsync(target);
    }

    /// <summary>
    /// With no injected component the target is stored directly; otherwise robotTopPart changes
    /// only when the component accepts it.
    /// </summary>
    public async Task SetTargetAsync(XdeRigidBody target)
    {
      if(m_component == null || (m_component != null && await m_component.SetTarget(target)))
        robotTopPart = target;
    }

    /// <summary>
    /// Reuses or adds the MeshRenderer and MeshFilter. The material is set only when the renderer
    /// reference was missing, and a failing shader lookup is swallowed, leaving it unset. A new
    /// empty mesh is given only when the filter is first found or added.
    /// </summary>
    private void CheckMeshes()
    {
      // setup the sweptVolumeMeshRenderer and the sweptVolumeMeshFilter if not already setup
      if (sweptVolumeMeshRenderer == null)
      {
        sweptVolumeMeshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (sweptVolumeMeshRenderer == null)
          sweptVolumeMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        
        if (sweptVolumeMaterial == null)
        {
          try
          {
            sweptVolumeMaterial = new Material(Shader.Find("Transparent/Diffuse"));
            sweptVolumeMaterial.color = new Color(0.0f, 0.0f, 1.0f, 0.5f);
          }
          catch (Exception)
          {
            // The shader is probably not usable in a build
          }
        }
        if (sweptVolumeMeshRenderer != null && sweptVolumeMaterial != null)
        {
          sweptVolumeMeshRenderer.sharedMaterial = sweptVolumeMaterial;
        }
      }

      if (sweptVolumeMeshFilter == null)
      {
        sweptVolumeMeshFilter = gameObject.GetComponent<MeshFilter>();
        if (sweptVolumeMeshFilter == null)
          sweptVolumeMeshFilter = gameObject.AddComponent<MeshFilter>();
        sweptVolumeMeshFilter.mesh = new Mesh();
      }
    }

    private bool HasComponent() { return m_component != null && m_component.ClientComponent != null; }

    
    private RalmeTor.Core.Component.UCSweptVolume m_component_for_resolve;
    
    public RalmeTor.Core.Component.UCSweptVolume ComponentForResolve
    {
      get {return m_component_for_resolve; }
    }
    
    /// <summary>
    /// Each call builds and registers a new component for resolve, replacing the previous one.
    /// </summary>
    public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
    {
      m_component_for_resolve = new RalmeTor.Core.Component.UCSweptVolume();
      m_component_for_resolve.RegisterBehaviour(this);
      return m_component_for_resolve;
    }

    public xde.client.IClientComponent GetClientComponentForResolve()
    {
      return m_component_for_resolve.ClientComponent;
    }
    
    /// <summary>
    /// Walks from robotTopPart through each joint's parentBody, collecting the body, its joint, a
    /// mapped joint's controlling body and joint, and colliders whose nearest XdeRigidBody is that
    /// body. It stops at the root or at a weldable joint not welded at start.
    /// </summary>
    public override IXdeEditorBehaviour[] GetDependenciesForResolve()
    {
      HashSet<XdeBehaviour> deps = new HashSet<XdeBehaviour>();
      // collect all dependencies for a swept volume
      // that is, joints in the kinematic tree of the robot (starting from robotTopPart), and
      // collision shapes attached to robot links
      
      XdeRigidBody currentBody = robotTopPart;
      while (currentBody != null)
      {
        deps.Add(currentBody);
        var joint = currentBody.GetComponent<XdeJoint>();
        // A body without an XdeJoint adds null and ends the walk; that null is later logged, not
        // returned.
        deps.Add(joint);
        var mimic = joint as XdeMappedJoint;
        if (mimic != null)
        {
          // must add the controlling joint since we're using a mimic joint
          deps.Add(mimic.controllingJoint.GetComponent<XdeRigidBody>());
          deps.Add(mimic.controllingJoint.GetComponent<XdeJoint>());
        }
        foreach (var meshColl in currentBody.GetComponentsInChildren<XdeMeshCollider>())
        {
          // adding a collider only if it's attached directly to the body
          if (meshColl.GetComponentInParent<XdeRigidBody>()==currentBody)
            deps.Add(meshColl);
        }
        var weldableJoint = joint as XdeWeldableJoint;
        if (weldableJoint != null && !weldableJoint.weldAtStart)
          currentBody = null; // don't go further in the kinematic tree
        else
          currentBody = joint != null ? joint.parentBody : null;

      }
      List<IXdeEditorBehaviour> result = new List<IXdeEditorBehaviour>();
      // The HashSet has removed duplicates; entries that are not IXdeEditorBehaviour are logged
      // and dropped.
      foreach (var xb in deps)
      {
        if (xb is IXdeEditorBehaviour)
          result.Add(xb as IXdeEditorBehaviour);
        else if (xb == null)
          Debug.LogWarning("xb is null ");
        else
          Debug.LogWarning($"{xb.name}: {xb.GetType()} is no IXdeEditorBehaviour", xb);
      }
      // For a generated top part, every XdeSuperBehaviour on it or its ancestors is added, and
      // their own dependencies are appended only if absent.
      if (robotTopPart!=null && robotTopPart.generated)
      {
        var surroundings = robotTopPart.GetComponentsInParent<XdeSuperBehaviour>();
        for(int i=0; i<surroundings.Length; i++)
        {
          if (surroundings[i] is IXdeEditorBehaviour)
          {
            result.Add(surroundings[i] as IXdeEditorBehaviour );
            foreach(var dep2 in surroundings[i].GetDependenciesForResolve())
            {
              if(!result.Contains(dep2))
              result.Add(dep2);
            }
          }
        }
      }
      
      return result.ToArray();
    }
    
    public override RalmeTor.Core.Component.IUnitySuperComponent GetSuperComponentForResolve()
    {
      return null;
    }
  }
}
