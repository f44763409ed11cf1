// Stand-in for the CAD Exchanger SDK: strings, exceptions, settings, progress and the licence manager.
using System;
using System.Collections.Generic;

namespace cadex
{
    public class Base_UTF16String
    {
        private readonly string m_value;
        public Base_UTF16String(string p_value) { m_value = p_value ?? string.Empty; }
        public bool IsEmpty() { return m_value.Length == 0; }
        public override string ToString() { return m_value; }
    }

    public class Base_Exception : Exception
    {
        public Base_Exception(string p_message) : base(p_message) { }
    }

    public class BaseError_ReaderNullPointer : Base_Exception
    {
        public BaseError_ReaderNullPointer(Base_UTF16String p_message, string p_format) : base(p_format + ": " + p_message) { }
    }

    /// <summary>The licence is checked by a server that can't be had here: every key is refused.</summary>
    public static class LicenseManager
    {
        public static bool Activate(string p_key) { return false; }
    }

    public class Base_Settings
    {
        public enum Id { TransmitFileReadingCommands_SM }
        private static readonly Base_Settings s_default = new Base_Settings();
        private readonly Dictionary<Id, bool> m_values = new Dictionary<Id, bool>();
        public static Base_Settings Default() { return s_default; }
        public bool BoolValue(Id p_id, bool p_default) { lock (m_values) return m_values.TryGetValue(p_id, out var v) ? v : p_default; }
        public void SetValue(Id p_id, bool p_value) { lock (m_values) m_values[p_id] = p_value; }
    }

    /// <summary>Progress from 0 to 100, shared out to nested scopes, reported to registered observers.</summary>
    public class Base_ProgressStatus
    {
        public abstract class Observer
        {
            public void SetAllNotifyingThreads() { }
            public virtual void ChangedValue(Base_ProgressStatus p_status) { }
            public virtual void Completed(Base_ProgressStatus p_status) { }
            public virtual void Canceled(Base_ProgressStatus p_status) { }
        }

        private readonly List<Observer> m_observers = new List<Observer>();
        private float m_value;
        private bool m_canceled;

        public void Register(Observer p_observer) { lock (m_observers) if (!m_observers.Contains(p_observer)) m_observers.Add(p_observer); }
        public void Unregister(Observer p_observer) { lock (m_observers) m_observers.Remove(p_observer); }
        public float Value() { return m_value; }
        public bool WasCanceled() { return m_canceled; }

        public void Cancel()
        {
            if (m_canceled) return;
            m_canceled = true;
            foreach (var o in Observers()) o.Canceled(this);
        }

        internal void SetValue(float p_value)
        {
            p_value = Math.Min(100f, Math.Max(m_value, p_value));
            if (p_value == m_value) return;
            m_value = p_value;
            foreach (var o in Observers()) o.ChangedValue(this);
            if (m_value >= 100f) foreach (var o in Observers()) o.Completed(this);
        }

        private Observer[] Observers() { lock (m_observers) return m_observers.ToArray(); }
    }

    /// <summary>
    /// Takes a share of its owner's progress: of the status (a weight in percent, or the rest when
    /// negative) or of a parent scope (a weight in the parent's range). Disposing it completes its share.
    /// </summary>
    public class Base_ProgressScope : IDisposable
    {
        private readonly Base_ProgressStatus m_status;
        private readonly Base_ProgressScope m_parent;
        private readonly float m_start, m_span, m_weight;
        private float m_min, m_max = 100f, m_done;

        public Base_ProgressScope(Base_ProgressStatus p_status, float p_weight = -1f)
        {
            m_status = p_status;
            m_start = p_status.Value();
            m_span = p_weight < 0 ? 100f - m_start : Math.Min(p_weight, 100f - m_start);
        }

        public Base_ProgressScope(Base_ProgressScope p_parent, float p_weight = -1f)
        {
            m_parent = p_parent;
            m_status = p_parent.m_status;
            float range = p_parent.m_max - p_parent.m_min;
            m_weight = p_weight < 0 ? range - p_parent.m_done : p_weight;
            m_start = p_parent.Position;
            m_span = range > 0 ? p_parent.m_span * m_weight / range : 0f;
        }

        private float Position => m_start + (m_max > m_min ? m_span * m_done / (m_max - m_min) : 0f);

        public void SetRange(float p_min, float p_max) { m_min = p_min; m_max = p_max; m_done = 0; }

        public void Dispose()
        {
            m_done = m_max - m_min;
            m_status.SetValue(m_start + m_span);
            if (m_parent != null) m_parent.m_done += m_weight;
        }
    }
}
