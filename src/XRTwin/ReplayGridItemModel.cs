/*
 * Grid model for replay rows that turns each row's own Deleted event into one ItemDeleted event
 * with no arguments. Whenever Data is replaced, it unhooks from the old rows before storing the
 * new ones and then hooks into those, so only the current rows can raise the event.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;

namespace XRTwin
{
    public class ReplayGridItemModel : BaseGridItemModel<ReplayItemData>
    {
        #region EVENTS

        public event System.Action ItemDeleted;
        #endregion

        #region PROPERTIES

        public override IEnumerable<ReplayItemData> Data
        {
            get => base.Data;
            set
            {
                // Done before the base store so it still reads the old rows; otherwise rows that
                // were replaced would keep the model subscribed.
                UnsubscribeItems();
                base.Data = value;
                SubscribeItems();
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// A null Data is skipped so that clearing the model does not throw.
        /// </summary>
        private void SubscribeItems()
        {
            if (Data is null)
            {
                return;
            }

            foreach (var data in Data)
            {
                data.Deleted += OnItemDeleted;
            }
        }

        private void UnsubscribeItems()
        {
            if (Data is null)
            {
                return;
            }

            foreach (var data in Data)
            {
                data.Deleted -= OnItemDeleted;
            }
        }

        /// <summary>
        /// The deleted row is dropped; listeners only learn that some row was deleted and must
        /// reload to see which one.
        /// </summary>
        private void OnItemDeleted(ReplayItemData p_itemData)
        {
            ItemDeleted?.Invoke();
        }
        #endregion
    }
}
