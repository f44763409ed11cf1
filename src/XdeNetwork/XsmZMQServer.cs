/*
 * Drives an embedded native server through P/Invoke calls into the xde_server library. A native
 * ZeroMQ context is created lazily, wrapped in a managed Context, and shared by the in-process
 * server thread, which is started and stopped through an opaque handle. Both Initialize overloads
 * first check that the embedded server is available. One starts this object's own thread; the
 * other builds an XdeZMQContext bound to a given XsmServer. Dispose stops a running thread before
 * deleting the context.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

using xde;
using xde.core;
using ZMQ;
using System.IO;
using Plugin = RalmeTor.Core.Utils.Plugins;


namespace XdeNetwork
{
    public class XsmZMQServer : XsmServerImpl
    {
        const string dllName = "xde_server";

        /// <summary>
        /// Write-only from outside. StartServerThread reads it once and then clears it, so a later
        /// start passes an empty string unless it is set again.
        /// </summary>
        public static string s_totp { private get; set; }

        public static string s_embeddedServerLog = "embedded_server.log";
        public static bool s_IsEmbeddedServerStarted { get; private set; }

        [DllImport(dllName)]
        private static extern IntPtr xde_create_zmq_context_t();

        [DllImport(dllName)]
        private static extern IntPtr xde_get_zmq_context_ptr(IntPtr ctx);

        [DllImport(dllName)]
        private static extern void xde_delete_zmq_context_t(IntPtr ctx);

        [DllImport(dllName)]
        private static extern IntPtr xde_start_server_thread(Int32 port, string path, string totp, string embedded_server_log);

        [DllImport(dllName)]
        private static extern bool xde_is_server_started(IntPtr thread_handle);

        [DllImport(dllName)]
        private static extern IntPtr xde_server_error_message(IntPtr thread_handle);

        [DllImport(dllName)]
        private static extern Int32 xde_server_error_message_length(IntPtr thread_handle);

        [DllImport(dllName)]
        private static extern void xde_stop_server_thread(IntPtr thread_handle);


        public override bool Initialize(int serverPort)
        {
            if (XsmServer.IsEmbeddedServerAvailable())
            {
                return StartServerThread(serverPort);
            }
            else
            {
                Debug.LogError("The embedded server is not installed");
                return false;
            }
        }

        public override bool Initialize(XsmServer xsmServer, int serverPort)
        {
            if (!XsmServer.IsEmbeddedServerAvailable())
            {
                Debug.LogError("The embedded server is not installed");
                return false;
            }

            m_ctx = new XdeZMQContext();
            m_ctx.xsmServer = xsmServer;
            m_ctx.Initialize();
            // The thread is started only outside play mode, and Dispose(ref client) stops it under
            // the same condition, so the two calls stay paired.
            if (!Application.isPlaying)
            {
                xsmServer.StartServerThread(serverPort);
            }


            return true;
        }

        public override void Dispose()
        {
            if (XsmServer.IsEmbeddedServerAvailable() && m_thread_handle != IntPtr.Zero)
            {
                StopServerThread();
            }
            DeleteContext();
        }

        /// <summary>
        /// Acts only after the two-argument Initialize has set m_ctx. The order is: the client's
        /// XsmClient, then the editor-only server thread, then the client, then the context.
        /// </summary>
        public override void Dispose(ref xde.client.XdeClient client)
        {
            if (m_ctx != null)
            {
                client.XsmClient.Dispose();
                if (XsmServer.IsEmbeddedServerAvailable())
                {
                    if (!Application.isPlaying)
                    {
                            m_ctx.xsmServer.StopServerThread();
                    }
                }
                client.Dispose();
                m_ctx.Dispose();
            }
        }

        public override object GetContext()
        {
            // The native context is created on the first call only, and every later call returns
            // the same managed wrapper.
            if (m_native_ctx == IntPtr.Zero)
            {
                m_native_ctx = xde_create_zmq_context_t();
                IntPtr zmqptr = xde_get_zmq_context_ptr(m_native_ctx);
                m_context = new Context(zmqptr);
            }

            return m_context;
        }

        public override bool StartServerThread(Int32 port)
        {
            if (m_thread_handle == IntPtr.Zero)
            {
                Debug.Log("start inprocess server port=" + port);
                GetContext();
                // A null value becomes an empty string before it crosses into native code.
                string s = s_totp != null ? s_totp : "";
                s_totp = null;
                // A null, empty or whitespace-only log name is passed as an empty string.
                string l = !string.IsNullOrWhiteSpace(s_embeddedServerLog) ? s_embeddedServerLog : "";
                m_thread_handle = xde_start_server_thread(port, Plugin.Path, s, l);

                // Failure is detected either by a zero handle or by the native side reporting that
                // it has not started. In the second case the non-zero handle is kept, so
                // IsServerThreadStarted and Dispose still use it.
                if ((m_thread_handle == IntPtr.Zero) || !xde_is_server_started(m_thread_handle))
                {
                    Debug.LogError("inprocess server start failed. Check your license and the embedded_server.log file");
                    s_IsEmbeddedServerStarted = false;
                    return false;
                }
                else
                {
                    s_IsEmbeddedServerStarted = true;
                }
            }
            else
            {
                // A second start without an intervening StopServerThread throws rather than
                // launching another thread.
                throw new Exception("server thread already started");
            }
            return true;
        }

        public override void StopServerThread()
        {
            if (m_thread_handle != IntPtr.Zero)
            {
                Debug.Log("stop inprocess server");
                xde_stop_server_thread(m_thread_handle);
                // Clearing the handle lets Dispose skip the stop and lets a later
                // StartServerThread proceed.
                m_thread_handle = IntPtr.Zero;
            }
            else
            {
                throw new Exception("no serverthread to be stopped");
            }

        }

        public override bool IsServerThreadStarted
        {
            get
            {
                if (m_thread_handle != IntPtr.Zero)
                {
                    return xde_is_server_started(m_thread_handle);
                }
                else
                {
                    return false;
                }
            }
        }

        public override void DeleteContext()
        {
            if (m_native_ctx != IntPtr.Zero)
            {
                // The managed wrapper is disposed before the native context it points into is
                // deleted.
                m_context.Dispose();
                xde_delete_zmq_context_t(m_native_ctx);
            }
        }

        IntPtr m_native_ctx = IntPtr.Zero;
        private XdeZMQContext m_ctx;

        private Context m_context;
        IntPtr m_thread_handle = IntPtr.Zero;
    }
}
