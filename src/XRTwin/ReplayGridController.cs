using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
    /// <summary>
    /// The grid of the replay dialog: one item per replay of its model. ItemDeleted is raised when
    /// a listed replay is deleted.
    /// </summary>
    public class ReplayGridController : BaseGridViewController<ReplayItemData>
    {
        public event Action ItemDeleted;

        protected override void Awake()
        {
            ReplayGridModel l_model = new ReplayGridModel();
            l_model.ItemDeleted += () => ItemDeleted?.Invoke();
            Model = l_model;
            base.Awake();
        }

        /// <summary>
        /// Assigning Data moves the delete subscriptions from the old items to the new ones.
        /// </summary>
        private class ReplayGridModel : BaseGridItemModel<ReplayItemData>
        {
            public event Action ItemDeleted;

            public override IEnumerable<ReplayItemData> Data
            {
                get => base.Data;
                set
                {
                    foreach (ReplayItemData l_item in base.Data ?? Enumerable.Empty<ReplayItemData>())
                        l_item.Deleted -= OnItemDeleted;
                    foreach (ReplayItemData l_item in value ?? Enumerable.Empty<ReplayItemData>())
                        l_item.Deleted += OnItemDeleted;
                    base.Data = value;
                }
            }

            private void OnItemDeleted(ReplayItemData p_item) => ItemDeleted?.Invoke();
        }
    }
}
