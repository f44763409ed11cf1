/*
 * Connects a swept-volume behaviour to its client component, held in m_icc. Configure, or
 * ConfigureInNoPlayMode in edit mode, copies the behaviour's top part and voxel resolution onto
 * m_icc. The async wrappers forward compute, trajectory recording and target requests.
 * LoadSweptVolumeMesh fetches a mesh batch and passes it to BuildMesh, which rebuilds the
 * behaviour's MeshFilter mesh in the renderer's local frame. CreateInNoPlayModeAsync creates
 * m_icc, so it must run before ConfigureInNoPlayMode.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
public class UCSweptVolume: UnityComponent<xde.client.core.SweptVolume, XdeSweptVolume>, IUnityEditorComponent
{
  public async Task<bool> ComputeSweptVolume(float voxelRes, bool onlyConsiderTopPart)
  {
    // retVal first records whether m_icc exists, then takes the call's result, so false means
    // either no component or a reported failure.
    bool retVal = m_icc != null;
    if(retVal) { retVal = await m_icc.call_computeAsync(voxelRes, onlyConsiderTopPart); }
    return retVal;
  }

  public async Task<bool> StartTrajectoryRecording(bool append)
  {
    bool retVal = m_icc != null;
    if(retVal) { retVal = await m_icc.call_start_recordingAsync(append); }
    return retVal;
  }

  public async Task<bool> StopTrajectoryRecording()
  {
    bool retVal = m_icc != null;
    if(retVal) { retVal = await m_icc.call_stop_recordingAsync(); }
    return retVal;
  }

  /// <summary>
  /// Returns nothing, unlike the other wrappers, and does nothing when m_icc is null.
  /// </summary>
  public async Task ComputeTrajectorySweptVolume(float voxelRes, bool onlyConsiderTopPart)
  {
    if(m_icc != null)
    {
      await m_icc.call_computeFromTrajectoryAsync(voxelRes, onlyConsiderTopPart);
    }
  }

  public async Task<bool> SetTarget(XdeRigidBody target)
  {
    bool retVal = m_icc != null;
    // Only the target's id is sent, so target and its Component must be non-null.
    if(retVal) { retVal = await m_icc.call_set_targetAsync(target.Component.getId()); }
    return retVal;
  }

  public override void Configure()
  {
    // With no top part, rb_leaf becomes null; the warning is logged but configuration continues.
    m_icc.rb_leaf = m_behaviour.robotTopPart != null ? m_behaviour.robotTopPart.Component : null;
    if(m_behaviour.robotTopPart == null || m_behaviour.robotTopPart.Component == null)
    {
      Debug.LogWarning("Invalid SweptVolume target");
    }
    m_icc.p_voxel_res = m_behaviour.voxelRes;
    m_icc.p_only_consider_target = m_behaviour.onlyConsiderTopPart;
  }

  public async Task LoadSweptVolumeMesh()
  {
    xde_types.mesh_batch batch = await m_icc.call_getSweptVolumeMeshAsync(m_behaviour.meshRes);
    BuildMesh(m_behaviour, ref batch);
  }

  public void BuildMesh(XdeSweptVolume behaviour, ref xde_types.mesh_batch batch)
  {
    MeshFilter filter = behaviour.sweptVolumeMeshFilter;
    if (filter.sharedMesh == null)
    {
      filter.sharedMesh = new UnityEngine.Mesh();
    }
    UnityEngine.Mesh mesh = filter.sharedMesh;
    // 32-bit indices let the mesh hold more than the 65535 vertices that Unity's default 16-bit
    // index format allows.
    mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
    Vector3[] vertices = new Vector3[batch.vertices.Count];
    for (int i = 0; i < batch.vertices.Count; ++i)
    {
      vertices[i] = batch.vertices[i];
    }
    // Each triangle fills three consecutive slots, so triangle 2 writes indices 6, 7 and 8.
    int[] triangles = new int[batch.triangles.Count * 3];
    for (int i = 0; i < batch.triangles.Count; ++i)
    {
      triangles[3 * i] =  (int)batch.triangles[i].i;
      triangles[3 * i + 1] =  (int)batch.triangles[i].j;
      triangles[3 * i + 2] =  (int)batch.triangles[i].k;
    }
    mesh.name = behaviour.name;
    System.Collections.Generic.List<Vector3> verticesInLocalFrame = new System.Collections.Generic.List<Vector3>();
    for (int i = 0; i < vertices.Length; ++i)
    {
      // Batch vertices are treated as world positions and mapped into the local frame of
      // m_behaviour's renderer transform.
      verticesInLocalFrame.Add(m_behaviour.sweptVolumeMeshRenderer.transform.InverseTransformPoint(vertices[i]));
    }
    // Triangles are cleared first, so Unity does not reject the new vertex array when old indices
    // point past its end.
    mesh.triangles = new int[0];
    mesh.vertices = verticesInLocalFrame.ToArray();
    mesh.triangles = triangles;

    mesh.RecalculateBounds();
    mesh.RecalculateNormals();
  }

  public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
  {
    // Creation is synchronous; the completed task exists only to fit the async signature.
    m_icc = (xde.client.core.SweptVolume) client.CreateComponent(xde.client.core.SweptVolume.Type);
    return Task.FromResult<int>(0);
  }

  public void ConfigureInNoPlayMode()
  {
    // Unlike Configure, a missing top part aborts with an exception here.
    if (m_behaviour.robotTopPart == null)
    {
      throw new System.InvalidOperationException("SweptVolume operation aborted: invalid robotTopPart");
    }
    // The "as" cast yields null when the resolved component is not a RigidBody.
    m_icc.rb_leaf = m_behaviour.robotTopPart.GetClientComponentForResolve() as xde.client.core.RigidBody;
    m_icc.p_voxel_res = m_behaviour.voxelRes;
  }
}
}
