// The main window's bars as the scene file holds them, and the menu commands typed: the menu bar is the object the menus are
// built in (by the window's and its mode controller's menu creators) and the one the window's layouts show or hide (the
// launcher's full-screen layout hides it with the top bar, the default layout shows them); the dock panel's modal layer, where
// the dialogs go, stands apart from both. A line typed is handed on as a menu command only where the application shows its
// menu; where the launcher shows, its own commands (its projects page's, its sessions') are handed on, and always the window's
// own (its close, reduce and maximize buttons).
using System.Linq;
using Battlehub.UIControls.DockPanels;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin;

namespace XRTwinPlayer
{
    static partial class Program
    {
        static GameObject s_menuBar;

        /// <summary>The menu bar, the top bar's own rectangle and the dock panel with its modal layer.</summary>
        static DockPanel Bars(MainWindow p_window, MainWindowController p_controller, XRTopBar p_topBar)
        {
            s_menuBar = Scene.Root("MenuBar");
            Scene.Set(p_window.LayoutController, "m_menuBar", Scene.Add<RectTransform>(s_menuBar));
            Scene.Set(p_window.LayoutController, "m_topBar", Scene.Add<RectTransform>(p_topBar.gameObject));
            Scene.Set(Scene.Get(p_window, "m_menuCreator"), "m_menuBar", s_menuBar);
            var menuCreator = new MenuCreator();
            Scene.Set(menuCreator, "m_menuBar", s_menuBar);
            Scene.Set(p_controller, "m_menuCreator", menuCreator);
            DockPanel dockPanel = Scene.Add<DockPanel>(Scene.Root("DockPanel"));
            Scene.Set(dockPanel, "m_modal", Scene.Add<RectTransform>(Scene.Child(dockPanel.gameObject, "Modal")));
            return dockPanel;
        }

        /// <summary>
        /// Whether the application shows what the typed command stands for: its menu, else where the launcher shows the commands of
        /// its projects page and of its sessions (its create and join buttons, the lobby's), and always the window's own buttons.
        /// </summary>
        static bool MenuShown(string p_command)
        {
            XRLauncherController launcher = Object.FindObjectOfType<XRLauncherController>();
            ICommandHandler[] own = { launcher, launcher != null ? Object.FindObjectOfType<XRTwin.Network.NetworkLobbyController>() : null, Object.FindObjectOfType<XRNativeWindowController>() };
            return s_menuBar.activeInHierarchy || own.Any(p_handler => p_handler != null && p_handler.Commands.Contains(p_command));
        }
    }
}
