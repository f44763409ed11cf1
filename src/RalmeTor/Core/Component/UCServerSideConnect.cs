/*
 * Sends the server a link between a source and a target component, with the source's publish
 * setting, the target's subscribe setting and a connect-at-startup flag, then lets the link be
 * connected or disconnected at runtime through async calls that do nothing before the remote
 * component exists.
 */
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    public class UCServerSideConnect : UnityComponent<xde.client.core.ServerSideConnect, XdeServerSideConnect>
    {
        public override void Configure()
        {
            // Endpoints disabled in the hierarchy are sent as null, so no connection is made to
            // inactive objects.
            m_icc.source = XdeBehaviour.EnabledInHierarchy(m_behaviour.source) ? m_behaviour.source.UnityComponent.ICComponent : null;
            m_icc.p_source_publish = m_behaviour.sourcePublish;
            m_icc.target = XdeBehaviour.EnabledInHierarchy(m_behaviour.target) ? m_behaviour.target.UnityComponent.ICComponent : null;
            m_icc.p_target_subscribe = m_behaviour.targetSubscribe;
            m_icc.p_connected_at_startup = m_behaviour.connectOnStart;
        }

        //--------------------------------------------------------------------------
        public async Task ConnectAsync()
        {
            // Returns at once with no remote call when the component was never created;
            // DisconnectAsync below keeps the same rule.
            if (m_icc is not null) await m_icc.call_connectAsync();
        }
        public async Task DisconnectAsync()
        {
            if (m_icc is not null) await m_icc.call_disconnectAsync();
        }
    }
}
