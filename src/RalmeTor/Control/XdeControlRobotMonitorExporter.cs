/*
 * Exports robot monitor data to exportFile through an injected component. Each export action
 * returns early unless a client config exists, that config is primary, and the component was
 * injected. The file is created empty if it is missing before an export begins or a line is
 * written. The async void wrappers start the Task versions; exceptions in them cannot be caught by
 * the caller.
 */
using UnityEngine;
using System.IO;
using System.Threading.Tasks;
using Zenject;
using System;
using RalmeTor.Core;

namespace RalmeTor.Control
{
    [AddComponentMenu("XDE/Control/Robot Monitor Exporter")]
    public class XdeControlRobotMonitorExporter : XdeBehaviour
    {
        [Inject]
        private Component.UCControlRobotMonitorExporter m_component;
        [Inject]
        private XdeNetwork.ClientConfig m_config;

        [HideInInspector]
        public string exportFile = "";
        public double samplingPeriod = 0.05;

        public XdeControlRobotMonitor monitor;

        public override Core.Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public Component.UCControlRobotMonitorExporter Component
        {
            get { return m_component; }
        }

        /// <summary>
        /// Called by Zenject after injection; only behaviours enabled in the hierarchy register
        /// with the component.
        /// </summary>
        [Inject]
        void Register()
        {
            if(XdeBehaviour.EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }
        }

        bool isExporting;
        public bool IsExporting { get { return isExporting ; } }

        /// <summary>
        /// Unity calls this when the component is added or reset, filling monitor from the same
        /// GameObject.
        /// </summary>
        public void Reset() {
            monitor = GetComponent<XdeControlRobotMonitor>();
        }

        public async void BeginExport() { await BeginExportAsync(); }
        public async Task BeginExportAsync() {

            if(m_config == null || !m_config.isPrimary || m_component == null) {
                return;
            }

            if(!File.Exists(exportFile)) {
                // File.Create returns an open stream, which is disposed at once so the file is not
                // left held open.
                File.Create(exportFile).Dispose();
            }
            // IsExporting reflects whether the component reports the export as started.
            isExporting = await m_component.BeginExport(exportFile);
        }

        public async void EndExport() { await EndExportAsync(); }
        public async Task EndExportAsync() {
            if(m_config == null || !m_config.isPrimary || m_component == null) {
                return;
            }
            await m_component.EndExportAsync();
            // Cleared only after the end call has completed.
            isExporting = false;
        }

        public async void WriteLine() { await WriteLineAsync(); }
        public async Task WriteLineAsync() {
            if(m_config == null || !m_config.isPrimary || m_component == null) {
                return;
            }

            if(!File.Exists(exportFile)) {
                File.Create(exportFile).Dispose();
            }

            await m_component.WriteLineAsync(exportFile, 0);
        }
    }
}
