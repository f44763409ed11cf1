using System;
using System.Collections.Generic;
using Battlehub.RTCommon;
using Battlehub.UIControls.DockPanels;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The windows of the shell: creates windows and dialogs from the window library and lays them
    /// out in the dock panel.
    /// </summary>
    public interface IWindowManager
    {
        event Action<IWindowManager> AfterLayout;
        event Action<Transform> WindowCreated;
        event Action<Transform> WindowDestroyed;
        event Action<Dialog> DialogCreated;
        event Action<Dialog> DialogDestroyed;

        Workspace ActiveWorkspace { get; }
        Transform ActiveWindow { get; }

        Transform CreateWindow(string p_windowTypeName, out WindowDescriptor p_descriptor, out GameObject p_content, out bool p_isDialog);
        Dialog CreateDialogWindow(string p_windowTypeName);
        LayoutInfo CreateLayoutInfo(Transform p_content, string p_header, Sprite p_icon);
        void SetLayout(Func<IWindowManager, LayoutInfo> p_buildLayout, string p_activateWindowOfType = null, Region p_region = null);
        void OverrideDefaultLayout(Func<IWindowManager, LayoutInfo> p_buildLayout, string p_activateWindowOfType = null);
        void SetDefaultLayout();
        Transform[] GetWindows();
        Transform GetWindow(string p_windowTypeName);
        void ActivateWindow(Transform p_window);
    }

    /// <summary>The dock panel of the shell, its dialogs and the data of the open sub-windows.</summary>
    public class Workspace
    {
        public DockPanel DockPanel { get; private set; }
        public DialogManager DialogManager { get; private set; }
        public Dictionary<RuntimeWindow, SubWindow> SubWindowDatas { get; } = new Dictionary<RuntimeWindow, SubWindow>();

        public Workspace(DockPanel p_dockPanel, DialogManager p_dialogManager)
        {
            DockPanel = p_dockPanel;
            DialogManager = p_dialogManager;
        }
    }
}
