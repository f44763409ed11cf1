/*
 * Model over a forest of hierarchical items whose top-level nodes are stored in m_data.
 * InitializeModel walks every tree depth-first. For each node it subscribes the model's
 * OnSelectionChanged to the node's SelectionChanged and numbers it through SetIndex with one
 * shared counter. Lookups and collection methods then search the whole forest, not just the roots.
 */
using System.Collections.Generic;

namespace GARTATRO.Utility.Data
{
    public abstract class HierarchicalDataModel : AbstractModel<IHierarchicalData>
    {
        #region Properties

        /// <summary>
        /// Finds a node by ID, not by position, using an explicit stack over all trees. A missing
        /// ID returns null after every node has been visited. The search is depth-first, and the
        /// stack pops the last root first.
        /// </summary>
        public override IHierarchicalData this[int p_index]
        {
            get
            {
                var l_stack = new Stack<IHierarchicalData>(m_data);
                while (l_stack.Count != 0)
                {
                    var l_data = l_stack.Pop();
                    if (l_data.ID == p_index)
                        return l_data;

                    foreach (var child in l_data.Children)
                    {
                        l_stack.Push(child);
                    }
                }

                return null;
            }
        }

        #endregion Properties

        /// <summary>
        /// Collects every node whose Check is not NONE, including partially selected ones, with
        /// each parent ahead of its children.
        /// </summary>
        public List<IHierarchicalData> GetAllSelectedData()
        {
            var l_list = new List<IHierarchicalData>();
            foreach (var data in m_data)
            {
                GetAllSelectedData(data, l_list);
            }
            return l_list;
        }

        /// <summary>
        /// Unlike GetAllSelectedData, matches one exact state, for example UNDEFINED alone.
        /// </summary>
        public List<IHierarchicalData> GetAllDataWithCheck(SelectionState p_state)
        {
            var l_list = new List<IHierarchicalData>();
            foreach (var data in m_data)
            {
                GetAllDataWithCheck(data, p_state, l_list);
            }
            return l_list;
        }

        #region Protected methods

        protected void InitializeModel()
        {
            var l_index = 0;
            foreach (var data in m_data)
            {
                data.SelectionChanged += OnSelectionChanged;
                ComputeIdentifier(data, ref l_index);
            }
        }

        /// <summary>
        /// p_index is passed by ref, so whatever SetIndex does to it carries into each child and on
        /// to later siblings and roots. A parent is handled before its children, in pre-order.
        /// </summary>
        protected void ComputeIdentifier(IHierarchicalData p_data, ref int p_index)
        {
            SetIndex(p_data, ref p_index);
            foreach (var l_child in p_data.Children)
            {
                l_child.SelectionChanged += OnSelectionChanged;
                ComputeIdentifier(l_child, ref p_index);
            }
        }

        protected void GetAllSelectedData(IHierarchicalData p_data, List<IHierarchicalData> p_result)
        {
            if (p_data.Check != SelectionState.NONE)
            {
                p_result.Add(p_data);
            }

            foreach (var data in p_data.Children)
            {
                GetAllSelectedData(data, p_result);
            }
        }

        protected void GetAllDataWithCheck(IHierarchicalData p_data, SelectionState p_state, List<IHierarchicalData> p_result)
        {
            if (p_data.Check == p_state)
            {
                p_result.Add(p_data);
            }

            foreach (var data in p_data.Children)
            {
                GetAllDataWithCheck(data, p_state, p_result);
            }
        }

        #endregion Protected methods
    }
}
