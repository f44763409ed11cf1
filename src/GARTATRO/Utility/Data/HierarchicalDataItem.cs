using System;
using System.Linq;
using System.Collections.Generic;
using GARTATRO.Utility.Data;

namespace GARTATRO.Utility.Data
{
    /// <summary>
    /// Class <c>HierarchicalDataItem</c> derived from <c>AbstractItem</c> class.
    /// </summary>
    public class HierarchicalDataItem : AbstractItem, IHierarchicalData
    {
        #region Properties

        /// <summary>
        /// Path separator. A label containing ':' would split into extra components in FindChild
        /// and CreateHierarchy.
        /// </summary>
        private const char SEPARATOR = ':';

        /// <summary>
        /// FullName from itself until the top parent.
        /// </summary>
        public string Path
        {
            // Built from the root down, for example "root:child:leaf". A root's path is just its
            // label.
            get
            {
                var l_path = string.Empty;
                if (Parent != null)
                {
                    l_path = $"{Parent.Path}{SEPARATOR}";
                }

                return l_path + Label;
            }
        }

        /// <summary>
        /// Parent
        /// </summary>
        public IHierarchicalData Parent { get; set; }

        /// <summary>
        /// Children
        /// </summary>
        public IHierarchicalData[] Children => m_children.Values.ToArray();

        /// <summary>
        /// Direct access to child IHierarchicalData using its label.
        /// Returned value will be null if child is not found.
        /// </summary>
        public IHierarchicalData this[string p_label] => m_children.ContainsKey(p_label) ? m_children[p_label] : null;

        #endregion Properties

        #region Events

        public event System.Action<IHierarchicalData> SelectionChanged;

        public event System.Action<IHierarchicalData> ActivationChanged;

        #endregion Events

        #region Private variables

        /// <summary>
        /// Children are keyed by label, so labels must be unique among siblings.
        /// </summary>
        protected readonly Dictionary<string, IHierarchicalData> m_children;

        #endregion Private variables

        #region Constructors

        public HierarchicalDataItem(string p_name, int p_flag) : base(p_name, p_flag)
        {
            m_children = new Dictionary<string, IHierarchicalData>();
            Parent = null;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Set this item as unselected AND all its children.
        /// </summary>
        public void UnselectAll()
        {
            // Unselect already cascades when the state changes. The recursion also reaches
            // children of an item whose Unselect returned early because it was non-selectable or
            // already NONE.
            Unselect();
            foreach (var child in m_children.Values.OfType<HierarchicalDataItem>())
            {
                child.UnselectAll();
            }
        }

        /// <summary>
        /// Add a child to this item with compulsory parenting.
        /// </summary>
        public void AddChild(IHierarchicalData p_data)
        {
            // A duplicate label throws ArgumentException before Parent is set, leaving both items
            // unchanged.
            m_children.Add(p_data.Label, p_data);
            p_data.Parent = this;
        }

        /// <summary>
        /// Find a child using its path.
        /// </summary>
        public IHierarchicalData FindChild(string p_path)
        {
            // The path must start with this item's label. On root "a", "a:b:c" resolves b and then
            // c. A path naming only this item returns null, not the item itself.
            var l_path = new List<string>(GetPathComponents(p_path));
            if (l_path.Count == 0)
                return null;

	        // In our implementation, the path root is the root of the tree. We must ensure that we are dealing with this
	        // tree and not another one !
	        if (l_path.First().Equals(Label))
	        {
		        l_path.RemoveAt(0);
		        return FindChild(l_path);
	        }

	        return null;
        }

        /// <summary>
        /// Clear all children.
        /// </summary>
        public void ClearChildren()
        {
            m_children.Clear();
        }

        /// <summary>
        /// Validation of all children & update its check states.
        /// </summary>
        public void ValidateChildrenCheck()
        {
            // Becomes SELECTED only when every child is non-NONE, with partial counting. With no
            // children, All is true, so the result is SELECTED. Check is set directly, so nothing
            // cascades and no event is raised.
            Check = m_children.Values.All(p_asm => p_asm.Check != SelectionState.NONE)
                ? SelectionState.SELECTED
                : SelectionState.NONE;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Consumes one component per level and mutates the list it is given. A non-hierarchical
        /// item in the middle of the path ends the search with null.
        /// </summary>
        private IHierarchicalData FindChild(List<string> p_path)
        {
            if (p_path.Count == 0)
                return null;

            var l_child = this[p_path.First()];
            if (l_child == null)
            {
                return null;
            }

            if (p_path.Count == 1)
            {
                return l_child;
            }

            if (!(l_child is HierarchicalDataItem))
                return null;

            var l_asChild = (HierarchicalDataItem)l_child;
            p_path.RemoveAt(0);
            return l_asChild.FindChild(p_path);
        }

        #endregion Protected methods

        #region Static Methods

        /// <summary>
        /// Create a HierarchicalDataItem tree using a path.
        /// Return null if p_path is null or empty.
        /// </summary>
        public static HierarchicalDataItem CreateHierarchy(string p_path)
        {
            // Returns the deepest item, not the root. "a:b:c" returns c, whose Path is "a:b:c",
            // and the root is reached through Parent.
            if (string.IsNullOrEmpty(p_path))
                return null;

            var l_path = GetPathComponents(p_path);
            var l_top = new HierarchicalDataItem(l_path[0], 0);
            for (var i = 1; i < l_path.Length; ++i)
            {
                var l_new = new HierarchicalDataItem(l_path[i], 0);
                l_top.AddChild(l_new);
                l_top = l_new;
            }
            return l_top;
        }

        /// <summary>
        /// Turns "a:b" into "a/b".
        /// </summary>
        public static string FixPath(string p_path)
        {
            return p_path.Replace(SEPARATOR.ToString(), "/");
        }

        protected static string[] GetPathComponents(string p_path)
        {
            return p_path.Split(SEPARATOR);
        }

        #endregion Static Methods

        #region Events Handlers

        /// <summary>
        /// Check is set before cascading, so children see the parent's new state. The event is
        /// raised only after all children are updated. Each child applies its own IsSelectable
        /// rule.
        /// </summary>
        protected override void OnSelectionChanged(SelectionState p_state)
        {
            if (!IsSelectable || Check == p_state)
                return;

            Check = p_state;
            switch (Check)
            {
                case SelectionState.NONE:
                    m_children.Values.ForEach((IHierarchicalData p_data) => p_data.Unselect());
                    break;
                case SelectionState.SELECTED:
                    m_children.Values.ForEach((IHierarchicalData p_data) => p_data.Select());
                    break;
                case SelectionState.UNDEFINED:
                    m_children.Values.ForEach((IHierarchicalData p_data) => p_data.SelectPartially());
                    break;
                default:
                    // Only reached for values outside the three defined states.
                    throw new ArgumentOutOfRangeException();
            }
            SelectionChanged?.Invoke(this);
        }

        protected override void OnActivationChanged()
        {
            ActivationChanged?.Invoke(this);
        }

        #endregion Events Handlers
    }
}
