/*
 * Optionally hosts an embedded XDE server through an implementation found at runtime, so this
 * assembly needs no reference to the ZMQ module. The implementation type is looked up by name and
 * created by reflection. When it is absent or of the wrong type, pimpl stays null, and every
 * forwarding member then does nothing or returns false or null. It also builds a standalone
 * XdeClient with plugins for callers that pass their own ClientDescription.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

using System.IO;

using xde.client;


using Zenject;

using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Linq;
using RalmeTor.Core.Utils;

namespace XdeNetwork
{
    // interface with server dep to avoid dependence of zmq module in framework
    public abstract class XsmServerImpl
    {
        public abstract bool Initialize(int serverPort);
        /// <summary>
        /// This overload, which takes the owning XsmServer, is the one Initialize(desc, out client)
        /// uses, and it reports failure through its return value.
        /// </summary>
        public abstract bool Initialize(XsmServer xsmServer, int serverPort);
        public abstract void Dispose();
        public abstract void Dispose(ref xde.client.XdeClient client);
        public abstract object GetContext();
        public abstract void DeleteContext();
        public abstract bool StartServerThread(int serverPort);
        public abstract void StopServerThread();
        public abstract bool IsServerThreadStarted { get; }
    }

    public class XsmServer : IInitializable, IDisposable
    {

        //server configuration
        [Inject]
        ClientConfig client_config;


        private XsmServerImpl pimpl;

        public string InprocAddress => "inproc://xde_server_command";


        /// <summary>
        /// The name is assembly-qualified: the type must be XdeNetwork.XsmZMQServer in an assembly
        /// named xsm_zmq_unity, or this returns null.
        /// </summary>
        static Type GetZmqServerType()
        {
            return Type.GetType("XdeNetwork.XsmZMQServer,xsm_zmq_unity");
        }

        XsmServerImpl CreatePimpl()
        {
            var t = GetZmqServerType();
            if (t == null)
            {
                Debug.LogError("Unable to initialize a client connection without the zmq module");
                return null;
            }
            var instance = t == null ? null : Activator.CreateInstance(t);
            // A type that exists but does not derive from XsmServerImpl is logged, and the as cast
            // turns it into null.
            if( !(instance is XsmServerImpl) )
            {
                Debug.LogError("Unable to create a connection using zmq");
            }
            return instance as XsmServerImpl;
        }


        /// <summary>
        /// Zenject entry point. It creates the server only when the injected config asks for the
        /// embedded one, and it ignores the result of the implementation's Initialize.
        /// </summary>
        public void Initialize()
        {
            if(client_config.desc.useEmbeddedServer)
            {
                pimpl = CreatePimpl();
                if (pimpl != null)
                {
                    pimpl.Initialize(client_config.desc.connection.serverPort);
                }
            }
        }

        /// <summary>
        /// If the embedded server fails, client is null and the result is false. Otherwise, with or
        /// without an embedded server, a new xsm2 client, XdeClient and plugin set are built and
        /// true is returned. Unlike XsmClient.Initialize, the plugin folder load here has no
        /// platform or path checks.
        /// </summary>
        public bool Initialize(ClientDescription desc, out XdeClient client)
        {
            

            if (desc.useEmbeddedServer)
            {
                pimpl = CreatePimpl();
                if (pimpl == null || !pimpl.Initialize(this, desc.connection.serverPort))
                {
                    client = null;
                    return false;
                }
            }

            xsm2.XsmClient xsmClient = new xsm2.XsmClient(desc.id);
            xsmClient.Logger = new UnityLogger();
            client = new XdeClient(xsmClient);

            List<string> plugins = client.loadPlugins();

            List<string> rejected, assemblies_plugins;
            assemblies_plugins = client.LoadPluginsInFolder(Assemblies.Path, out rejected, false);
            plugins.AddRange(assemblies_plugins);

            if (plugins.Count > 0)
            {
                Debug.Log("plugin loaded : " + string.Join(", ", plugins));
            }

            return true;
        }

        /// <summary>
        /// Clears pimpl, so a second Dispose or any later forwarding call finds nothing to act on.
        /// </summary>
        public void Dispose()
        {
            if (pimpl != null)
            {
                pimpl.Dispose();
                pimpl = null;
            }                
        }

        /// <summary>
        /// Passes the client by reference so the implementation can change the caller's variable;
        /// when no implementation exists, the client is left as it is.
        /// </summary>
        public void Dispose(ClientDescription desc, ref XdeClient client)
        {
            if (pimpl != null)
            {
                pimpl.Dispose(ref client);
                pimpl = null;
            }
        }


        /// <summary>
        /// check if server plugin is available on current platform
        /// </summary>
        /// <returns></returns>
        public static bool IsEmbeddedServerAvailable()
        {
            if (Application.platform == RuntimePlatform.Android)
                return false; // not available on Android
            // Both the native xde_server library and the ZMQ implementation type must be present.
            return Plugins.CheckDll("xde_server") && GetZmqServerType() != null;
        }

        public object GetContext()
        {
            return pimpl == null ? null : pimpl.GetContext();
        }


        public bool StartServerThread(int port)
        {
            return pimpl == null ? false : pimpl.StartServerThread(port);
        }

        public void StopServerThread()
        {
            if (pimpl != null)
                pimpl.StopServerThread();
        }

        public bool IsServerThreadStarted => pimpl == null ? false : pimpl.IsServerThreadStarted;

        public void DeleteContext()
        {
            if (pimpl != null)
                pimpl.DeleteContext();
        }


        

    }

}
