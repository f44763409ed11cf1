/*
 * Maps the editor's transform tools to toggle indices and back, and on a toggle change sets the
 * chosen tool on the editor passed to the constructor. Indices 0, 1 and 2 map to move, rotate and
 * scale in both directions, and every other index or tool goes to the fallback of each method.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
    /// <summary>
    /// Toggle widget choosing the editor's transform tool: move, rotate or scale.
    /// </summary>
    public class RuntimeToolBehaviour : WidgetBehaviour<RuntimeTool>
    {
        private readonly IRTE m_editor;

        public RuntimeToolBehaviour(IRTE p_editor)
        {
            m_editor = p_editor;
        }

        /// <summary>
        /// Index 0 is move, 1 rotate, 2 scale; any other tool maps to -1.
        /// </summary>
        public override int FromEnumToInt(RuntimeTool p_tool)
        {
            switch (p_tool)
            {
                case RuntimeTool.Move:
                    return 0;
                case RuntimeTool.Rotate:
                    return 1;
                case RuntimeTool.Scale:
                    return 2;
                default:
                    return -1;
            }
        }

        public override RuntimeTool FromIntToEnum(int p_index)
        {
            switch (p_index)
            {
                case 0:
                    return RuntimeTool.Move;
                case 1:
                    return RuntimeTool.Rotate;
                case 2:
                    return RuntimeTool.Scale;
                // Any other index, including the -1 given for an unmapped tool, sets no tool
                // (None).
                default:
                    return RuntimeTool.None;
            }
        }

        public override void OnToggleChanged(int p_index)
        {
            // An index outside 0 to 2 sets the current tool to None.
            m_editor.Tools.Current = FromIntToEnum(p_index);
        }
    }
}
