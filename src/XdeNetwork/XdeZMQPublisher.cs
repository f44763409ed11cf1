/*
 * Binds a PUB socket on the configured publisher port, or on a system-chosen port when that is 0,
 * and reports through usable whether the bind worked.
 */
using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    public class XdeZMQPublisher : IInitializable, System.IDisposable
    {

        [Inject] private XdeZMQContext m_context;
        [Inject] private ClientConfig m_config;
        private ZMQ.Socket PUB;
        private int publishing_port;

        public bool usable { get; private set; }

        public ZMQ.Socket pub { get { return PUB; } }

        public XdeZMQPublisher()
        {
            usable = false;
        }

        private void BindPublisher()
        {
            try
            {
                PUB = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.PUB);
                // A "*" port lets ZMQ pick one, and the real number is parsed after the last colon
                // of LAST_ENDPOINT.
                PUB.Bind("tcp://*:" + (m_config.desc.publisherPort == 0 ? "*" : m_config.desc.publisherPort.ToString()));
                publishing_port = m_config.desc.publisherPort;

                if (publishing_port == 0)
                {
                    string localEndpoint = PUB.LAST_ENDPOINT;
                    int portIndex = localEndpoint.LastIndexOf(":");
                    publishing_port = int.Parse(localEndpoint.Substring(portIndex + 1));
                }
                Debug.Log("Unity publisher port : " + publishing_port.ToString());
                usable = true;
            }
            catch (ZMQ.ZMQException e)
            {
                // A failed bind leaves usable false and pub null.
                Debug.LogError(e.ToString());
                usable = false;
                PUB = null;
            }

        }

        public void Initialize()
        {
            // With no context there is no networking, so the publisher stays unusable.
            if (m_context.ctx != null) BindPublisher();
        }

        public void Dispose()
        {
            if (this.PUB != null)
            {
                // A linger of 0 stops disposal from waiting on queued messages.
                PUB.Linger = 0;
                this.PUB.Dispose();
            }
            this.usable = false;
        }

    }
}
