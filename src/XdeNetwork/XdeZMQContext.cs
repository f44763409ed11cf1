using System;
using System.Collections.Generic;
using Zenject;

namespace XdeNetwork
{
    /// <summary>
    /// Holds the ZMQ context shared by all networking classes. A null ctx means networking is
    /// disabled.
    /// </summary>
    public class XdeZMQContext : IInitializable, IDisposable
    {

        private List<IDisposable> m_disposables = new List<IDisposable>();

        [Inject] private ClientConfig client_config;
        [Inject] public XsmServer xsmServer;

        public ZMQ.Context ctx = null;

        public void registerContextUser(IDisposable user)
        {
            m_disposables.Add(user);
        }

        public void Initialize()
        {

            bool embedded_server_available = XsmServer.IsEmbeddedServerAvailable();

            // XSM is available with this build
            if (embedded_server_available && client_config != null && client_config.desc.useEmbeddedServer)
            {
                // The embedded server owns this context, so Dispose leaves it and its users alone.
                ctx = xsmServer?.GetContext() as ZMQ.Context;

            }
            // The XsmServer is available with this build, but a distant server is used
            else if (embedded_server_available)
            {
                ctx = new ZMQ.Context();
            }
            // no server available with this build, XDE DISABLED
            else
            {
                ctx = null;
            }


        }
        public void Dispose()
        {

            // if XDE was enabled
            if (ctx != null)
            {

                //If we've created our own context :
                if (!( XsmServer.IsEmbeddedServerAvailable() && client_config != null && client_config.desc.useEmbeddedServer))
                {

                    foreach (IDisposable d in m_disposables)
                    {
                        d.Dispose();
                    }
                    ctx.Dispose();
                    ctx = null;
                }
            }


        }

    }

}
