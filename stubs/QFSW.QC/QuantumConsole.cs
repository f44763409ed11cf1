// Stand-in for the Quantum Console asset (QFSW.QC): the in-game developer console. The console keeps its log storage,
// made by CreateLogStorage when it is enabled, and its shown or hidden state; it runs no commands and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace QFSW.QC
{
    public interface ILog
    {
        string Text { get; }
        bool NewLine { get; }
    }

    public interface ILogStorage
    {
        int MaxStoredLogs { get; set; }
        IReadOnlyList<ILog> Logs { get; }
        void AddLog(ILog log);
        void RemoveLog();
        void Clear();
        string GetLogString();
    }

    public class QuantumConsole : MonoBehaviour
    {
        public ILogStorage LogStorage { get; private set; }
        public bool IsActive { get; private set; }

        protected virtual void OnEnable() { if (LogStorage == null) LogStorage = CreateLogStorage(); }
        protected virtual void OnDisable() { }

        protected virtual ILogStorage CreateLogStorage() { return null; }

        public void Activate() { IsActive = true; }
        public void Deactivate() { IsActive = false; }
    }
}
