/*
 * Builds default controllers around Model and the editor resolved through IOC, then lets base
 * Start subscribe them.
 */
using Battlehub.RTCommon;

namespace GARTATRO.RuntimeEditor
{
    public class BaseTreeViewController<T> : AbstractTreeViewController<T> where T : class
    {
        /// <summary>
        /// Model must already be set, because the hierarchy controller captures it in its
        /// constructor.
        /// </summary>
        protected override void Start()
        {
            IRTE l_editor = IOC.Resolve<IRTE>();
            Hierarchy = new BaseHierarchyController<T>(Model, m_treeView);
            DragController = new BaseItemDragController(l_editor, m_treeView);
            DropController = new BaseItemDropController<T>(l_editor, Hierarchy);
            SelectionController = new BaseItemSelectionController(m_treeView);
            EditionController = new BaseItemEditionController();

            base.Start();
        }
    }
}
