using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The main window of the shell and its window manager: it hands itself to the application,
    /// builds the menu bar, creates windows and dialogs from the application's window library and
    /// lays them out in its dock panel.
    /// </summary>
    public class MainWindow : MonoBehaviour, IWindowManager
    {
        [SerializeField] private DesktopApplication m_application;
        [SerializeField] private DockPanel m_dockPanel;
        [SerializeField] private DialogManager m_dialogManager;
        [SerializeField] private MenuCreator m_menuCreator = new MenuCreator();
        [SerializeField] private LayoutController m_layoutController = new LayoutController();

        private readonly List<Transform> m_windows = new List<Transform>();
        private Func<IWindowManager, LayoutInfo> m_defaultLayout;
        private Workspace m_workspace;

        public event Action<IWindowManager> AfterLayout;
        public event Action<Transform> WindowCreated;
        public event Action<Transform> WindowDestroyed;
        public event Action<Dialog> DialogCreated;
        public event Action<Dialog> DialogDestroyed;

        public DesktopApplication Application => m_application;
        public LayoutController LayoutController => m_layoutController;
        public Workspace ActiveWorkspace => m_workspace ?? (m_workspace = new Workspace(m_dockPanel, m_dialogManager));
        public Transform ActiveWindow { get; private set; }
        public bool IsUpdateDeferred { get; private set; }

        protected virtual void Awake()
        {
            IOC.Register(this);
            m_application.InitMainWindow(this);
            m_layoutController.InitController(m_application);
        }

        protected virtual void Start()
        {
            m_menuCreator.InitMenu(m_application);
            // The window library's first layout is the default one.
            m_layoutController.SetDefaultLayout(this);
        }

        protected virtual void OnDestroy()
        {
            IOC.Unregister(this);
        }

        public void LoadLauncher()
        {
            m_layoutController.SetFullScreenLayout(this);
        }

        public void SetDefaultLayout()
        {
            m_layoutController.SetDefaultLayout(this);
        }

        /// <summary>While deferred, the window under the pointer is not activated; ending it lets the windows take pointer rays again.</summary>
        public void DeferUpdate(bool p_value)
        {
            IsUpdateDeferred = p_value;
            if (!p_value)
            {
                SetRaycasts(true);
            }
        }

        /// <summary>The windows stop taking pointer rays until the update is no longer deferred.</summary>
        public void DisableRaycasts()
        {
            SetRaycasts(false);
        }

        private void SetRaycasts(bool p_enabled)
        {
            foreach (GraphicRaycaster raycaster in GetComponentsInChildren<GraphicRaycaster>(true))
            {
                raycaster.enabled = p_enabled;
            }
        }

        public Transform CreateWindow(string p_windowTypeName, out WindowDescriptor p_descriptor, out GameObject p_content, out bool p_isDialog)
        {
            p_content = null;
            p_descriptor = m_layoutController.GetWindowDescriptor(p_windowTypeName, out p_isDialog);
            if (p_descriptor == null || p_descriptor.m_created >= p_descriptor.m_maxWindows)
            {
                Debug.LogWarning("[" + GetType().Name + "] Cannot create window " + p_windowTypeName);
                return null;
            }

            p_content = p_descriptor.m_contentPrefab != null
                ? Instantiate(p_descriptor.m_contentPrefab)
                : new GameObject(p_windowTypeName, typeof(RectTransform));
            p_content.name = p_windowTypeName;
            p_descriptor.m_created++;

            if (!p_isDialog)
            {
                m_windows.Add(p_content.transform);
                RuntimeWindow runtimeWindow = p_content.GetComponentInChildren<RuntimeWindow>(true);
                SubWindow subWindow = m_layoutController.TryGetSubWindow(p_windowTypeName);
                if (runtimeWindow != null && subWindow != null)
                {
                    ActiveWorkspace.SubWindowDatas[runtimeWindow] = subWindow;
                }
                WindowCreated?.Invoke(p_content.transform);
            }
            return p_content.transform;
        }

        /// <summary>
        /// Opens the library's view of this name as a dialog, sized by the library's dialog info of
        /// the same name.
        /// </summary>
        public Dialog CreateDialogWindow(string p_windowTypeName)
        {
            Transform content = CreateWindow(p_windowTypeName, out WindowDescriptor descriptor, out GameObject _, out bool _);
            if (content == null)
            {
                return null;
            }

            DialogInfo info = m_application.WindowDatas.DialogInfoInfo?.GetItem(p_windowTypeName)
                ?? new DialogInfo(null, 350, 115, 350, 100, false, true, true);
            Dialog dialog = m_dialogManager.ShowDialog(content, info);
            dialog.HeaderText = descriptor.m_header;
            dialog.Icon = descriptor.m_icon;
            dialog.Closed += (p_dialog, p_result) =>
            {
                descriptor.m_created--;
                DialogDestroyed?.Invoke(p_dialog);
            };
            DialogCreated?.Invoke(dialog);
            return dialog;
        }

        public LayoutInfo CreateLayoutInfo(Transform p_content, string p_header, Sprite p_icon)
        {
            return new LayoutInfo(p_content, p_header, p_icon);
        }

        /// <summary>
        /// Destroys the open windows, builds the new layout (which creates its windows) and puts it in
        /// the dock panel, or in the given region.
        /// </summary>
        public void SetLayout(Func<IWindowManager, LayoutInfo> p_buildLayout, string p_activateWindowOfType = null, Region p_region = null)
        {
            foreach (Transform window in m_windows.ToArray())
            {
                DestroyWindow(window);
            }

            LayoutInfo layout = p_buildLayout(this);
            if (p_region != null)
            {
                m_dockPanel.SetLayout(p_region, layout);
            }
            else
            {
                m_dockPanel.SetLayout(layout);
            }

            if (!string.IsNullOrEmpty(p_activateWindowOfType))
            {
                ActivateWindow(GetWindow(p_activateWindowOfType));
            }
            AfterLayout?.Invoke(this);
        }

        public void OverrideDefaultLayout(Func<IWindowManager, LayoutInfo> p_buildLayout, string p_activateWindowOfType = null)
        {
            m_defaultLayout = p_buildLayout;
        }

        public Transform[] GetWindows()
        {
            return m_windows.ToArray();
        }

        public Transform GetWindow(string p_windowTypeName)
        {
            return m_windows.FirstOrDefault(p_window => p_window != null && p_window.name == p_windowTypeName);
        }

        public void ActivateWindow(Transform p_window)
        {
            if (!IsUpdateDeferred)
            {
                ActiveWindow = p_window;
            }
        }

        private void DestroyWindow(Transform p_window)
        {
            m_windows.Remove(p_window);
            if (p_window == null)
            {
                return;
            }
            WindowDescriptor descriptor = m_layoutController.GetWindowDescriptor(p_window.name, out bool _);
            if (descriptor != null)
            {
                descriptor.m_created--;
            }
            // the window leaves the editor's windows now, not when it is destroyed at the frame's end: the layout laid next
            // looks its windows up in the same frame
            foreach (RuntimeWindow runtimeWindow in p_window.GetComponentsInChildren<RuntimeWindow>(true))
            {
                ActiveWorkspace.SubWindowDatas.Remove(runtimeWindow);
                (IOC.Resolve<IRTE>() as RTEBase)?.UnregisterWindow(runtimeWindow);
            }
            WindowDestroyed?.Invoke(p_window);
            Destroy(p_window.gameObject);
        }
    }
}
