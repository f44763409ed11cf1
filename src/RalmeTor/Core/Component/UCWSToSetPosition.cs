/*
 * Configures a client component that moves a part to one of a list of world poses chosen from a
 * web-service value, with pointer, scale and offset. SetPosition forwards a pose index and returns
 * false when m_icc is absent.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
public class UCWSToSetPosition : UnityComponent<xde.client.core.WsToSetPosition, XdeWSToSetPosition>
{
  public override void Configure()
  {
    m_icc.part = m_behaviour.part.Component.ClientComponent;
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    if(!string.IsNullOrEmpty(m_behaviour.posPointer) && m_behaviour.posPointer[0] != '/')
    {
      UnityEngine.Debug.LogError("XdeWSToSetPosition.posPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_pos_state_pointer = m_behaviour.posPointer;
    m_icc.p_pos_state_scale = m_behaviour.posScale;
    m_icc.p_pos_state_offset = m_behaviour.posOffset;
    // A null entry adds the identity pose instead of being skipped, so each index still matches
    // its slot in partPositions.
    for (int i=0; i<m_behaviour.partPositions.Count; ++i)
    {
      if(m_behaviour.partPositions[i] != null)
      {
        m_icc.p_part_positions.positions.Add(Displacementd.FromTransformWorld(m_behaviour.partPositions[i]));
      }
      else
      {
        m_icc.p_part_positions.positions.Add(Displacementd.identity);
      }
    }
  }

  public async Task<bool> SetPosition(int posId)
  {
    bool result = m_icc != null;
    // posId indexes the configured pose list.
    if(result) { result = await m_icc.call_setPositionAsync(posId); }
    return result;
  }
}
}
