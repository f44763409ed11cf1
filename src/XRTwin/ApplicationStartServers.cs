/*
 * Prepares and starts the XDE physics server when the application launches. Awake reads the
 * command line into an XdeArgs value, which is an embedded server on port 5555 unless -xdeExe or
 * -xdePort say otherwise. It also sets the time-based signature on XsmZMQServer, and writes the
 * embedded-or-exe choice and the port into both the injected ClientConfig and the XdeServer client
 * description. Start, which Unity calls after Awake, reads that choice back and either connects to
 * the embedded server or launches the server process, logging an error if the launch reports
 * failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Interact.Server;
using UnityEngine;
using XdeNetwork;
using almedor.wamp;
using Debug = UnityEngine.Debug;
using Zenject;

namespace XRTwin
{
    public class ApplicationStartServers : MonoBehaviour
    {
        /// <summary>
        /// Struct describing launch options for the xde server program
        /// </summary>
        private struct XdeArgs
        {
            /// <summary>
            /// XDE server port
            /// </summary>
            public int port;
            /// <summary>
            /// Specify whether to start the xde-server exe\n
            /// If false, an embedded server will be spawned
            /// </summary>
            public bool useExe;

            private XdeArgs(int p_port, bool p_useExe)
            {
                port = p_port;
                useExe = p_useExe;
            }

            /// <summary>
            /// Get the default arguments for starting the xde-server, using the embedded server at the XDE Port 5555
            /// </summary>
            /// <returns></returns>
            public static XdeArgs Default()
            {
                return new XdeArgs(5555, false);
            }

            public override string ToString()
            {
                return string.Format("XdeArgs[port: {0}; useExe: {1}]", port, useExe);
            }
        }
        
        [SerializeField]
        private XRApplication m_application;

        [SerializeField]
        private XdeServer m_xdeServer;

        [Inject]
        private ClientConfig m_clientConfig;

        void Awake()
        {
            XdeArgs args = ParseCommandArgs();

            // The key bytes are turned back into ASCII text and passed to
            // ClientSession.TimeBasedSignature; the result is stored in a static field, so it
            // applies to XsmZMQServer as a whole.
            XsmZMQServer.s_totp = ClientSession.TimeBasedSignature(
                Encoding.ASCII.GetString(m_key));
            Debug.Log(
                $"[XRTWIN] {nameof(ApplicationStartServers)}::{nameof(Awake)} : Command args parsed : {args}");
            
            if (!args.useExe)
            {
                Debug.Log($"[XRTWIN] {nameof(ApplicationStartServers)}::{nameof(Awake)} : Start configuration clientConfig and clientDescription for embedded mode");
                // In embedded mode the server log is written under Application.persistentDataPath.
                XsmZMQServer.s_embeddedServerLog = Path.Combine(Application.persistentDataPath, "embedded_server.log");
                // The flag is set on both objects; Start later branches on the m_clientConfig
                // copy.
                m_clientConfig.desc.useEmbeddedServer = true;
                m_xdeServer.ClientDescription.useEmbeddedServer = true;
            }
            else
            {
                Debug.Log($"[XRTWIN] {nameof(ApplicationStartServers)}::{nameof(Awake)} : Start configuration clientConfig and clientDescription for exe mode");
                m_clientConfig.desc.useEmbeddedServer = false;
                m_xdeServer.ClientDescription.useEmbeddedServer = false;
            }

            // The port is written in both modes.
            m_xdeServer.ClientDescription.connection.serverPort = args.port;
        }

        /// <summary>
        /// Declared async void, so Unity starts it without waiting and the scene keeps running
        /// while the server connects or starts.
        /// </summary>
        private async void Start()
        {
            bool showConsole = m_application.SettingsController.ApplicationSettings.ShowPhysicsConsole;
            m_xdeServer.ShowConsole = showConsole;
            // When the physics console is shown, the server also gets a -v argument.
            if (showConsole)
                m_xdeServer.AdditionalArguments = "-v";
            
            bool validOperation = false;

            if (m_clientConfig.desc.useEmbeddedServer)
            {
                Debug.Log($"[XRTWIN] {nameof(ApplicationStartServers)}::{nameof(Start)} : Connect to embedded server");
                // ConnectToServer returns no status, so the embedded path is counted as successful
                // once the await completes.
                await m_xdeServer.ConnectToServer();
                validOperation = true;
            }
            else
            {
                Debug.Log($"[XRTWIN] {nameof(ApplicationStartServers)}::{nameof(Start)} : Start exe server");
                validOperation = await m_xdeServer.StartProcess();
            }

            if (!validOperation)
            {
                Debug.LogError($"{nameof(ApplicationStartServers)}::{nameof(Start)}: Start XDE Server operation failed.");
                return;
            }
        }

        /// <summary>
        /// Function to parse the commmand args and create a corresponding xde server config
        /// </summary>
        /// <returns>XdeArgs structure where all needed data for the xde server configuration are parsed</returns>
        private XdeArgs ParseCommandArgs()
        {
            // Starts from the defaults, so absent flags leave port 5555 and the embedded server.
            XdeArgs args = XdeArgs.Default();

            string[] commandArgs = Environment.GetCommandLineArgs();

            bool expectPortNumber = false;
            foreach (string arg in commandArgs)
            {
                // -xdeExe is checked on every argument, before the port handling, so it can appear
                // anywhere.
                if (arg.Equals("-xdeExe")) args.useExe = true;
                
                // Sets a flag so that the next argument is read as the port. For example,
                // '-xdePort 6000' gives port 6000, while '-xdePort abc' logs a warning and keeps
                // 5555. When -xdePort is given more than once, the last valid number wins.
                if (arg.Equals("-xdePort"))
                {
                    expectPortNumber = true;
                    continue;
                }

                if (expectPortNumber)
                {
                    if (int.TryParse(arg, out int portResult))
                    {
                        args.port = portResult;
                        expectPortNumber = false;
                    }
                    else
                    {
                        Debug.LogWarning($"{nameof(ApplicationStartServers)}::{nameof(ParseCommandArgs)}: Found -xdePort command args but {arg} is not a valid port.");
                        expectPortNumber = false;
                    }
                }
            }

            return args;
        }

        /// <summary>
        /// Created together with the instance, so it is ready before Awake reads it.
        /// </summary>
        private readonly byte[] m_key = Encoding.ASCII.GetBytes("TOTP_SHARED_KEY_PLACEHOLDER");
    }
}
