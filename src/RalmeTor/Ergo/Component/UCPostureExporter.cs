/*
 * Links a PostureExporter behaviour to its XdePostureExporter client component, connects it to the
 * posture's client component and sets an empty export file name. Write sends the behaviour's
 * NewExportTime on each update, while SetExportFile, BeginExport and EndExport pass through to
 * async client calls.
 */
using System.Threading.Tasks;
using xde.client.ergo;
using RalmeTor.Core.Component;

namespace RalmeTor.Ergo.Component
{
    public class UCPostureExporter : UnityComponent<PostureExporter, XdePostureExporter>
    {
        public override void Configure()
        {
            m_icc.posture = m_behaviour.posture.Component.ClientComponent;
            //Configure exporter
            m_icc.p_name = "PostureExporter" + m_behaviour.GetInstanceID();
            m_icc.p_export_file = "";
        }

        public override void Write()
        {
            m_icc.write_time_stamp(m_behaviour.NewExportTime, false);
        }

        public async Task SetExportFile(string fileName)
        {
            if (m_icc != null)
                await m_icc.call_setExportFileAsync(fileName);
        }

        public async Task<bool> BeginExport()
        {
            var res = false;
            // When no client component is set, no call is made and the method returns false.
            if (m_icc != null)
                res = await m_icc.call_beginExportAsync();
            return res;
        }

        public async Task EndExport()
        {
            if (m_icc != null)
                await m_icc.call_endExportAsync();
        }
    }
}
