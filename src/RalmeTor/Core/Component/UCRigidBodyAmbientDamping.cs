/*
 * Mirrors an ambient damping setting for one rigid body onto its client component. Configure
 * copies the target body, both gains and the start flag once, and Write pushes the current gains
 * each cycle when permitted. The async methods forward gain changes and enable or disable calls,
 * and skip them when no component exists.
 */
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    public class UCRigidBodyAmbientDamping : UnityComponent<xde.client.core.RigidBodyAmbientDamping, XdeRigidBodyAmbientDamping>
    {
        //--------------------------------------------------------------------------
        public override void Configure()
        {
            // A target body that is not enabled in the hierarchy is passed as null rather than as
            // its component.
            m_icc.body = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetBody) ? m_behaviour.targetBody.Component : null;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_enable_at_start = m_behaviour.enableOnStart;
        }

        //--------------------------------------------------------------------------
        public override void Write()
        {
            // Skips the write when no component was created, when the behaviour is missing, or
            // when CheckPermission refuses.
            if (m_icc is null || m_behaviour == null || !m_behaviour.CheckPermission())
                return;
            m_icc.write_br(m_behaviour.br);
            m_icc.write_bt(m_behaviour.bt);
        }
        public async Task<bool> SetGainsAsync(double bt, double br)
        {
            // Short-circuits to false without any remote call when no component exists.
            return (m_icc is not null) && (await m_icc.call_set_gainsAsync(bt, br));
        }
        public async Task EnableDampingAsync()
        {
            if (m_icc is not null) await m_icc.call_enableAsync();
        }
        public async Task DisableDampingAsync()
        {
            if (m_icc is not null) await m_icc.call_disableAsync();
        }
    }
} //end namespace RalmeTor.Core.Component
