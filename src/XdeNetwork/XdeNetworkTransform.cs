using xde.unity.math;
using UnityEngine;
using Zenject;
using RalmeTor.Core;

namespace XdeNetwork
{
[RequireComponent(typeof(XdeIdentity))]
[AddComponentMenu("XDE/Network/Xde Network Transform")]
public class XdeNetworkTransform : MonoBehaviour
{

  [XdeSyncVar("OnPosModified")]
  private Displacement m_pos;

  [XdeSyncVar("OnScaleModified")]
  private Vector3 m_scale;

  [Inject] private ClientConfig m_config;

  private XdeIdentity m_identity = null;

  [Inject]
  private void Init() {
    m_identity = GetComponent<XdeIdentity>();
  }

  //! Responsible for handling updates to Transform.transformLocal
  public void OnPosModified(Displacement d) {
    if(!m_identity.HasPermission()) {
      m_pos = d;
      m_pos.ToTransformLocal(this.transform);
    }
  }

  public void OnScaleModified(Vector3 scale) {
    if(!m_identity.HasPermission()) {
      m_scale = scale;
      this.transform.localScale = m_scale;
    }
  }

  //! Send RPC to other peers to deactivate their GameObject when we're deactivated
  void OnDisable() {
    // A null config means injection has not run, so no RPC is sent.
    if(m_config == null)
      return;
    // Only the owning peer mirrors its active state to others, passing false so their copies
    // deactivate too.
    if(m_identity.HasPermission())
      m_identity.CallRPC<bool>(ActivateGameObject, XdeRPCMode.Others, null, false);
  }

  //! Send RPC to other peers to activate their GameObject when we're activated
  void OnEnable() {
    if(m_config == null)
      return;
    if(m_identity.HasPermission())
      m_identity.CallRPC<bool>(ActivateGameObject, XdeRPCMode.Others, null, true);
  }

  //! RPC triggered on other peers when the user deactivate/activate their GameObject
  [XdeRPC]
  private void ActivateGameObject(bool activate) {
    gameObject.SetActive(activate);
  }

  void Update() {
    if(m_config == null || m_identity == null)
      return;
    // The owner samples local position and scale each frame; the sync fields carry them to peers.
    if(m_identity.HasPermission()) {
      m_pos = Displacement.FromTransformLocal(this.transform);
      m_scale = this.transform.localScale;
    }
  }
}

}
