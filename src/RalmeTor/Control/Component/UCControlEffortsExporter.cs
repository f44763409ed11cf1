/*
 * Connects a TorquesExporter behaviour to its client component, which is linked to the efforts
 * client component and starts with an empty export file. Write pushes the behaviour's export time
 * stamp each cycle. The async methods forward file and export control to the client, and they do
 * nothing when no client exists.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client.control;
using Zenject;

namespace RalmeTor.Control.Component
{
    public class UCControlEffortsExporter : UnityComponent<TorquesExporter, XdeControlEffortsExporter> 
    {
        public override void Configure()
        {
            // The exporter reads from the client component of the efforts behaviour it references.
            m_icc.torques = m_behaviour.efforts.Component.ClientComponent;
            m_icc.p_name = "TorquesExporter" + m_behaviour.GetInstanceID().ToString();
            m_icc.p_export_file = "";
        }

        public override void Write()
        {
            m_icc.write_time_stamp(m_behaviour.NewExportTime, false);
        }

        public async Task SetExportFileAsync(string fileName) {
            if(m_icc != null) {
                await m_icc.call_setExportFileAsync(fileName);
            }
        }

        public async Task<bool> BeginExport() {
            if(m_icc != null) {
                return await  m_icc.call_beginExportAsync();
            }
            // With no client component, the export is reported as not started.
            return false;
        }

        public async Task EndExportAsync() {
            if(m_icc != null) {
                await m_icc.call_endExportAsync();;
            }
        }
    }
}
