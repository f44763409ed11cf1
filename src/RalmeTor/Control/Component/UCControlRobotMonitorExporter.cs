/*
 * Binds a robot-monitor exporter behaviour to its client component, linking it to the monitor's
 * client component with a per-instance name and a sampling period. BeginExport, WriteLineAsync and
 * EndExportAsync forward to remote calls. They return false when no client component exists, and
 * the remote result otherwise. Destroy asks the behaviour to end its export before base
 * destruction.
 */
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.client;
using xde.client.control;
using System.Threading.Tasks;

namespace RalmeTor.Control.Component
{
  public class UCControlRobotMonitorExporter :
  UnityComponent<RobotMonitorExporter, XdeControlRobotMonitorExporter>
  {

    //  =================================
    //  Implementation
    //  =================================
    public override void Configure()
    {
      m_icc.monitor = m_behaviour.monitor.Component.ClientComponent;
      m_icc.p_name = "RobotMonitorExporter" + m_behaviour.GetInstanceID().ToString();
      m_icc.p_samplingPeriod = m_behaviour.samplingPeriod;
    }

    public override void Destroy()
    {
      // EndExport on the behaviour runs before base.Destroy tears this component down.
      if (m_behaviour != null)
        m_behaviour.EndExport();

      base.Destroy();
    }

    public async Task<bool> BeginExport(string fileName)
    {
      if (m_icc == null)
        return false;

      return await m_icc.call_beginExportAsync(fileName);
    }

    public async Task<bool> EndExportAsync()
    {
      if (m_icc == null)
        return false;

      return await m_icc.call_endExportAsync();
    }

    public async Task<bool> WriteLineAsync(string fileName, float timestamp = 0.0f)
    {
      if (m_icc == null)
        return false;

      // The timestamp is 0 when the caller gives none.
      return await m_icc.call_writeLineAsync(fileName, timestamp);
    }
    //  =================================
  }
}
