/*
 * Flat item that stores its own selection changes and reports selection and activation changes
 * through events that carry the item.
 */
namespace GARTATRO.Utility.Data
{
    public class DataItem : AbstractItem, IData
    {
        #region Events

        public event System.Action<IData> SelectionChanged;

        public event System.Action<IData> ActivationChanged;

        #endregion Events

        #region Constructors

        public DataItem(string p_label, int p_flag) : base(p_label, p_flag)
        { }

        #endregion Constructors

        #region Events Handlers

        protected override void OnSelectionChanged(SelectionState p_state)
        {
            // Returns early when the item is not selectable or already in that state, so
            // SelectionChanged fires only on a real change.
            if (!IsSelectable || Check == p_state)
                return;

            Check = p_state;
            SelectionChanged?.Invoke(this);
        }

        protected override void OnActivationChanged()
        {
            ActivationChanged?.Invoke(this);
        }

        #endregion Event Handlers
    }
}
