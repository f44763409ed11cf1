/*
 * Generic holder for a list of items with two notification events. Subclasses fill m_data, define
 * integer indexing and index assignment, and raise DataChanged or SelectionChanged through the
 * protected virtual handlers.
 */
using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.Utility.Data
{
    /// <summary>
    /// Abstract <c>AbstractModel</c> class.
    /// </summary>
    public abstract class AbstractModel<T> where T : IItem, ISelectable<T>, IActivatable<T>
    {
        #region Properties

        public event System.Action DataChanged;

        public event System.Action<T> SelectionChanged;

        public abstract T this[int p_index] { get; }

        protected readonly List<T> m_data;

        public IEnumerable<T> Data => m_data;

        /// <summary>
        /// Any state other than NONE counts as selected, so partially selected (UNDEFINED) items
        /// are included. The query is evaluated again on each enumeration.
        /// </summary>
        public IEnumerable<T> Selection => m_data.Where(p_data => p_data.Check != SelectionState.NONE);

        #endregion Properties

        #region Constructors

        protected AbstractModel()
        {
            m_data = new List<T>();
        }

        #endregion Constructors

        #region Events handlers

        protected virtual void OnDataChanged()
        {
            DataChanged?.Invoke();
        }

        protected virtual void OnSelectionChanged(T p_data)
        {
            SelectionChanged?.Invoke(p_data);
        }

        #endregion Events handlers

        #region Protected methods

        protected abstract void SetIndex(T p_data, ref int p_index);

        #endregion
    }
}
