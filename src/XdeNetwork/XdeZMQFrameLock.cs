/*
 * A Unity component that sets up frame sync for this machine's role on its first Update. A replica
 * gets an InternalZMQSyncClient, run by a coroutine once per frame. A primary gets an
 * InternalZMQSyncServerAsynchronous, ticked from Update while sync is enabled. OpenGL windows can
 * register for the sync-established event before or after the client exists. Toggling sync flips a
 * local flag and, through an RPC, switches replicas between synchronous and asynchronous modes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace XdeNetwork
{
    [RequireComponent(typeof(XdeIdentity))]
    public class XdeZMQFrameLock : MonoBehaviour
    {

        [Inject] private ClientConfig m_config;
        [Inject] private XdeZMQContext m_context;
        private NetworkSettings m_settings;

        [Inject]private XdeInterConnection m_interconnection;
        [Inject]private XdeTime m_time;

        public float minimumFramerate = 10;
        public float syncTimeout = 2;
        public float reconnectionInterval = 5;

        public Text uiText;
        bool sync_enabled = true;

        InternalZMQSyncClient m_syncClient;
        public InternalZMQSyncClient SyncClient { get { return m_syncClient; } }
        InternalZMQSyncServerAsynchronous m_asyncServer;

        /// <summary>
        /// Reads from the sync client on a replica and from the async server otherwise, so it needs
        /// Init to have run.
        /// </summary>
        public int frame_number
        {
            get
            {
                if (m_config.isReplica)
                {
                    return m_syncClient.frame;
                }
                else
                {
                    return m_asyncServer.frame;
                }
            }
        }

        /// <summary>
        /// Windows registered before the client exists wait here and are attached in Init.
        /// </summary>
        List<XdeStereo.XdeZMQOpenGlWindow> glwindows = new List<XdeStereo.XdeZMQOpenGlWindow>();

        private void Init()
        {

            m_settings = NetworkSettings.getNetworkSettings();

            if (m_config.isReplica)
            {
                m_syncClient = new InternalZMQSyncClient(m_context, m_config, m_interconnection, m_time);
                // The replica's timeout is twice syncTimeout and is set before Init; e.g. 2 gives
                // 4 s, or 4000 ms on the socket.
                m_syncClient.sync_timeout = 2 * syncTimeout;
                for (int i = 0; i < glwindows.Count; i++)
                {
                    m_syncClient.SyncEstablished += glwindows[i].OnSyncEstablished;
                }
                m_syncClient.Init();

                // Overwrites the interconnection's hello retry period with this component's value.
                m_interconnection.retry_interval = reconnectionInterval;

                // Started by name so that OnDestroy can stop it by the same name.
                this.StartCoroutine("ClientRequest");
            }
            else if (m_config.isPrimary)
            {
                m_asyncServer = new InternalZMQSyncServerAsynchronous(m_config, m_settings, m_context, m_interconnection, m_time, uiText);
                m_asyncServer.sync_timeout = syncTimeout;
                // The framerate is clamped so step_timeout stays at most 10 s; e.g. 10 fps gives
                // 0.1 s.
                if (minimumFramerate < 0.1f) minimumFramerate = 0.1f;
                m_asyncServer.step_timeout = 1 / minimumFramerate;
                m_asyncServer.Init();
            }
        }

        public void RegisterGlWindow(XdeStereo.XdeZMQOpenGlWindow gl)
        {
            if (m_syncClient != null)
            {
                m_syncClient.SyncEstablished += gl.OnSyncEstablished;
            }
            else
            {
                glwindows.Add(gl);
            }
        }

        public void ToggleSynchro()
        {
            sync_enabled = !sync_enabled;
            Debug.LogWarning("SYNC " + sync_enabled);
            // The local machine only flips its flag, and the RPC goes to the other machines.
            GetComponent<XdeIdentity>().CallRPC<bool>(RpcToggleSynchro, XdeRPCMode.Others, null, sync_enabled);
        }


        [XdeRPC]
        public void RpcToggleSynchro(bool enabled)
        {
            // Only replicas change mode; on the primary, the flag set by ToggleSynchro is what
            // pauses Tick.
            if (this.m_config.isReplica)
            {
                if (enabled)
                {
                    m_syncClient.SetSynchronous();
                }
                else
                {
                    m_syncClient.SetAsynchronous();
                    Debug.LogError("ASYNCHRONOUS MODE");
                }
            }
        }

        void Reset()
        {
            // Copies settings from an XdeFrameLock on the same GameObject, if there is one.
            CopyFrom(GetComponent<XdeFrameLock>());
        }

        public void CopyFrom(XdeFrameLock frameLock)
        {
            if (frameLock != null)
            {
                minimumFramerate = frameLock.minimum_framerate;
                syncTimeout = frameLock.sync_timeout;
                reconnectionInterval = frameLock.reconnection_interval;
                uiText = frameLock.gui_text;
            }
        }

        void OnDestroy()
        {
            StopCoroutine("ClientRequest");
        }

        public void Freeze(int length)
        {
            // Blocks the calling thread for length milliseconds.
            System.Threading.Thread.Sleep(length);
        }

        bool initialized;
        void Update()
        {

            // Setup is put off until the first Update and runs only once.
            if (!initialized)
            {
                initialized = true;
                Init();
            }

            if (m_config.isPrimary && sync_enabled)
            {
                m_asyncServer.Tick();
            }

        }

        IEnumerator ClientRequest()
        {
            return m_syncClient.Request();
        }





    }

}
