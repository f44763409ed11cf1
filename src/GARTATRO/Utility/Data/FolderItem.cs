/*
 * Folder node whose selection controls its sub-folders' activation. Unselecting a folder
 * reactivates every nested folder. Selecting or partially selecting it deactivates and unselects
 * them, all the way down the folder tree. Both walks skip children that are not folders, but those
 * children still receive the selection propagated by the base handler.
 */
namespace GARTATRO.Utility.Data
{
    /// <summary>
    /// Class <c>FolderItem</c> derived from <c>HierarchicalDataItem</c> class.
    /// </summary>
    public class FolderItem : HierarchicalDataItem
    {
        #region Constructors.

        public FolderItem(string p_name, int p_flag) : base(p_name, p_flag)
        {
        }

        #endregion Constructors

        #region Events Handlers

        protected override void OnSelectionChanged(SelectionState p_state)
        {
            base.OnSelectionChanged(p_state);

            // This runs even when the base handler returned early because the item is not
            // selectable or already in that state.
            if (p_state == SelectionState.NONE)
                EnableChildren();
            else
                DisableChildren();
        }

        #endregion Events Handlers

        #region Actions

        /// <summary>
        /// Enable all the children data.
        /// </summary>
        private void EnableChildren()
        {
            foreach (var data in m_children.Values)
            {
                if (!(data is FolderItem))
                    continue;

                var subfolder = (FolderItem) data;
                // Setting IsActivated directly skips OnActivationChanged, so the sub-folders raise
                // no ActivationChanged event.
                subfolder.IsActivated = true;
                subfolder.EnableChildren();
            }
        }

        /// <summary>
        /// Disable all the children data.
        /// </summary>
        private void DisableChildren()
        {
            foreach (var data in m_children.Values)
            {
                if (!(data is FolderItem))
                    continue;

                var subfolder = (FolderItem) data;
                subfolder.IsActivated = false;
                subfolder.Unselect();
                subfolder.DisableChildren();
            }
        }

        #endregion Actions
    }
}
