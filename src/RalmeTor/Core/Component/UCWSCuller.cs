/*
 * Configures a client web-service culler from its behaviour: the HTTP getter, the enabled
 * web-service components and the filter pointer, scale and offset. Cull forwards the request and
 * returns false when m_icc is absent.
 */
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
public class UCWSCuller : UnityComponent<xde.client.core.WsCuller, XdeWSCuller>
{
  public override void Configure()
  {
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    for (int i = 0; i < m_behaviour.wsComponents.Count; ++i)
    {
      // Components disabled in the hierarchy are skipped, so the list can be shorter than
      // wsComponents.
      if (XdeBehaviour.EnabledInHierarchy(m_behaviour.wsComponents[i]))
      {
        m_icc.ws_components.Add(m_behaviour.wsComponents[i].WsComponent);
      }
    }
    m_icc.p_filter_id = m_behaviour.filterId;
    // A malformed pointer is only logged; it is still assigned below.
    if(!string.IsNullOrEmpty(m_behaviour.filterPointer) && m_behaviour.filterPointer[0] != '/') 
    {
      UnityEngine.Debug.LogError("XdeWSToSetPosition.filterPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_filter_state_pointer = m_behaviour.filterPointer;
    m_icc.p_filter_state_scale = m_behaviour.filterScale;
    m_icc.p_filter_state_offset = m_behaviour.filterOffset;
  }

  public async Task<bool> Cull(bool cull)
  {
    bool result = m_icc != null;
    if(result) { result = await m_icc.call_cullAsync(cull); }
    return result;
  }
}
}
