/*
 * Base state for items that can be selected and activated. The label and flag are fixed at
 * construction, and ID, Check and IsActivated start at 0, NONE and true. Selection requests only
 * pass the target state to the abstract OnSelectionChanged, which must store Check and notify.
 * Activation is stored here, and Enable and Disable call OnActivationChanged only when the value
 * actually changes.
 */
namespace GARTATRO.Utility.Data
{
    public abstract class AbstractItem
    {
        #region Properties

        public int ID { get; set; }
        public string Label { get; }
        public int Flag { get; }
        public bool IsSelectable { get; set; }
        public SelectionState Check { get; set; }
        public bool IsActivated { get; set; }

        #endregion Properties

        #region Events

        protected abstract void OnSelectionChanged(SelectionState p_state);

        protected abstract void OnActivationChanged();

        #endregion Events

        #region Constructeurs

        protected AbstractItem(string p_label, int p_flag)
        {
            ID = 0;
            Label = p_label;
            Flag = p_flag;
            IsSelectable = true;
            Check = SelectionState.NONE;
            IsActivated = true;
        }

        #endregion Constructeurs

        #region Public methods

        public void Select()
        {
            OnSelectionChanged(SelectionState.SELECTED);
        }

        public void SelectPartially()
        {
            OnSelectionChanged(SelectionState.UNDEFINED);
        }

        public void Unselect()
        {
            OnSelectionChanged(SelectionState.NONE);
        }

        /// <summary>
        /// With the default ShouldToggleCheck, NONE becomes SELECTED, and both SELECTED and
        /// UNDEFINED become NONE.
        /// </summary>
        public void ToggleSelection()
        {
            OnSelectionChanged(ShouldToggleCheck());
        }

        public void Enable()
        {
            if (IsActivated)
                return;

            IsActivated = true;
            OnActivationChanged();
        }

        public void Disable()
        {
            if (!IsActivated)
                return;

            IsActivated = false;
            OnActivationChanged();
        }

        /// <summary>
        /// Unlike Enable and Disable, always flips the value and notifies.
        /// </summary>
        public void ToggleActivation()
        {
            IsActivated = !IsActivated;
            OnActivationChanged();
        }

        #endregion Public methods

        #region Protected methods

        protected virtual SelectionState ShouldToggleCheck()
        {
            return Check == SelectionState.NONE ? SelectionState.SELECTED : SelectionState.NONE;
        }

        #endregion Protected methods
    }
}
