using System;
using UnityEngine;
using xde.client.core;
using almedor;

namespace RalmeTor.Core.Component
{
  /// <summary>
  /// Unity component for a weldable joint accept a pose for its parent body
  /// from a web service.
  /// </summary>
  public class UCWSToWeldableJoint : UnityComponent<WsToWeldableJoint, XdeWSToWeldableJoint>
  {
    /// <summary>
    /// Configure the corresponding client object (WsToWeldableJoint)
    /// </summary>
    public override void Configure()
    {
      m_icc.part = m_behaviour.part.Component.ClientComponent;
      m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
      // A non-empty pointer not starting with '/' is only logged; configuration still continues
      // and the value is passed on unchanged.
      if (!String.IsNullOrEmpty(m_behaviour.partPointer) && (m_behaviour.partPointer[0] != '/'))
      {
        Debug.LogError("XdeWSToWeldableJoint.partPointer " + m_behaviour.name +
          " shall be null or start with '/'");
      }
      m_icc.p_part_state_pointer = m_behaviour.partPointer;
      m_icc.p_part_state_scale = m_behaviour.partScale;
      m_icc.p_part_state_offset = m_behaviour.partOffset;
      m_icc.p_part_tolerance = m_behaviour.partTolerance;

      // Null entries in the inspector list are skipped, so the client list can be shorter than
      // assemblyParts.
      for (int k = 0; k < m_behaviour.assemblyParts.Count; k++)
      {
        if (m_behaviour.assemblyParts[k] != null)
        {
          m_icc.assemblyParts.Add(m_behaviour.assemblyParts[k].Component);
        }
      }
    }

    /// <summary>
    /// Weld when the part is moved to its pose given by a web service
    /// </summary>
    public async System.Threading.Tasks.Task<bool> Weld()
    {
      // Without a client object the call reports false instead of throwing.
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_weldAsync();
      }
      return task_return;
    }

    /// <summary>
    /// Unweld when the part is moved to its pose given by a web service
    /// </summary>
    public async System.Threading.Tasks.Task<bool> Unweld()
    {
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_unweldAsync();
      }
      return task_return;
    }
  }
}
