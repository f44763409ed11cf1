using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;

namespace XRTwin
{
    /// <summary>
    /// The side panels of the XR Twin main window, with the hierarchy and the inspector driven on their
    /// own (windows named after their type).
    /// </summary>
    public class XRPanelManager : PanelManager
    {
        private static readonly string HIERARCHY = RuntimeWindowType.Hierarchy.ToString();
        private static readonly string INSPECTOR = RuntimeWindowType.Inspector.ToString();

        public XRPanelManager(IWindowManager p_windowManager, SubWindow[] p_subwindows) : base(p_windowManager, p_subwindows)
        {
        }

        public void CloseHierarchy()
        {
            if (m_openingPanels.TryGetValue(HIERARCHY, out PanelOpening l_panel))
            {
                l_panel.Close();
            }
        }

        public void OpenInspector(XRApplicationMode p_mode)
        {
            if (m_openingPanels.TryGetValue(INSPECTOR, out PanelOpening l_panel))
            {
                l_panel.Open(p_mode, true);
            }
        }
    }
}
