using System;
using System.Collections.Generic;

namespace LS.Undo
{
    /// <summary>
    /// Undo and redo over a bounded history of records. The actions that revert, reapply and
    /// release a record are registered per record type; the saved state marks the record the
    /// document was last saved at, so IsDirty tells whether the history moved since.
    /// </summary>
    public class UndoService
    {
        protected readonly History m_history = new History();

        private readonly Dictionary<Type, Action<IRecord>> m_undoActions = new Dictionary<Type, Action<IRecord>>();
        private readonly Dictionary<Type, Action<IRecord>> m_redoActions = new Dictionary<Type, Action<IRecord>>();
        private readonly Dictionary<Type, Action<IRecord>> m_removedActions = new Dictionary<Type, Action<IRecord>>();

        private bool m_hasSavedState;
        private IRecord m_savedRecord;

        /// <summary>
        /// Raised whenever the history or its position changes.
        /// </summary>
        public event Action HistoryStateChanged;

        /// <summary>
        /// Maximum number of records kept; 0 or less keeps none.
        /// </summary>
        public int LimitSize { get; set; }

        /// <summary>
        /// While disabled, records are not added and nothing can be undone or redone.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool CanUndo => IsEnabled && m_history.Position > 0;

        public bool CanRedo => IsEnabled && m_history.Position < m_history.Count;

        /// <summary>
        /// True when no state is saved or the history has moved from the saved one.
        /// </summary>
        public bool IsDirty => !m_hasSavedState || m_history.GetPrevious() != m_savedRecord;

        public void RegisterUndoAction<T>(Action<T> p_action) where T : IRecord => m_undoActions[typeof(T)] = p_record => p_action((T)p_record);

        public void RegisterRedoAction<T>(Action<T> p_action) where T : IRecord => m_redoActions[typeof(T)] = p_record => p_action((T)p_record);

        public void RegisterRemovedAction<T>(Action<T> p_action) where T : IRecord => m_removedActions[typeof(T)] = p_record => p_action((T)p_record);

        public void Add(IRecord p_record)
        {
            if (!IsEnabled || p_record == null)
                return;

            Release(m_history.Push(p_record));
            Release(m_history.Trim(LimitSize));
            OnHistoryStateChanged();
        }

        public void Undo()
        {
            if (!CanUndo)
                return;

            IRecord l_record = m_history.StepBack();
            Invoke(m_undoActions, l_record);
            OnHistoryStateChanged();
        }

        public void Redo()
        {
            if (!CanRedo)
                return;

            IRecord l_record = m_history.StepForward();
            Invoke(m_redoActions, l_record);
            OnHistoryStateChanged();
        }

        /// <summary>
        /// Empties the history; the empty history counts as the saved state.
        /// </summary>
        public void Reset()
        {
            Release(m_history.Clear());
            m_hasSavedState = true;
            m_savedRecord = null;
            OnHistoryStateChanged();
        }

        public void SaveState()
        {
            m_hasSavedState = true;
            m_savedRecord = m_history.GetPrevious();
        }

        public void ClearSavedState()
        {
            m_hasSavedState = false;
            m_savedRecord = null;
        }

        protected virtual void OnHistoryStateChanged()
        {
            HistoryStateChanged?.Invoke();
        }

        private void Release(List<IRecord> p_records)
        {
            foreach (IRecord l_record in p_records)
            {
                if (m_savedRecord == l_record)
                    ClearSavedState();
                Invoke(m_removedActions, l_record);
            }
        }

        private static void Invoke(Dictionary<Type, Action<IRecord>> p_actions, IRecord p_record)
        {
            if (p_actions.TryGetValue(p_record.GetType(), out Action<IRecord> l_action))
                l_action(p_record);
        }
    }
}
