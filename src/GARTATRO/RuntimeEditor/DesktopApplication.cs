/*
 * Holds application-wide state as an asset: the camera manager, menu items, command handlers,
 * application lockers, UI appearance, the debug-mode toggle and the background progress display.
 * OnEnable rebuilds this state, and InitMainWindow hooks the main window's layout, window and
 * dialog events. Commands are routed by name: each registered ICommandHandler lists its commands,
 * a lookup maps each name to its handlers, and validation and execution go through that lookup.
 * Locking is counted per locker object, and quitting the application is refused while any lock is
 * held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    [CreateAssetMenu(fileName = "Application", menuName = "GARTATRO/Desktop Application", order = 1)]
    public class DesktopApplication : ScriptableObject
    {
        [SerializeField]
        private WindowLibrary m_windowDatas;

        [SerializeField]
        private UITheme m_theme;

        [SerializeField]
        protected List<KeyCode> m_debugModeKeyCode;

        /// <summary>
        /// Main window to provide to application
        /// </summary>
        protected MainWindow m_window;

        #region Commands

        public event Action<bool> DebugModeEnabled;

        public IWindowManager WindowManager => m_window;
        public WindowLibrary WindowDatas => m_windowDatas;
        public UITheme Theme => m_theme;
        public UIAppearance UIAppearance => m_uiAppearance;

        /// <summary>
        /// True if Debug/Edit mode is enabled
        /// </summary>
        public bool IsDebugModeEnabled
        {
            get => m_isDebugModeEnabled;
            protected set
            {
                // Raises DebugModeEnabled only on an actual change, so setting the same value
                // twice notifies once.
                if (m_isDebugModeEnabled == value)
                {
                    return;
                }

                m_isDebugModeEnabled = value;
                OnDebugModeEnabled(value);
            }
        }

        public bool IsLocked { get; private set; }

        public CameraManager CameraManager => m_cameraManager;

        #endregion

        protected HashSet<ICommandHandler> m_commands; // All registered commands in this app
        protected const float DEBUGMODE_COOLDOWN = 0.5f; // Cooldown between two debug mode change
        protected float m_debugModeTimestamp; // Last time a debug mode change occured
        protected Dictionary<string, IMenuItem[]> m_menuItems;
        protected RaycastController m_raycastController;
        protected ILookup<string, ICommandHandler> Commands { get; set; } // Quicker lookup between Commands

        public RaycastController RaycastController => m_raycastController;
        private BackgroundProgress m_backgroundProgress;
        private bool m_isDebugModeEnabled;

        private void OnEnable()
        {
            // The manager is exclusive, so activating a camera deactivates the previous one and at
            // most one camera is active at a time.
            m_cameraManager = new CameraManager(true);
            m_menuItems = new Dictionary<string, IMenuItem[]>();
            m_commands = new HashSet<ICommandHandler>();
            m_lockers = new HashSet<object>();
            m_uiAppearance = new UIAppearance(m_theme);
            m_raycastController = new RaycastController();
            IsLocked = false;

            ResetWindowCreated();

            InternalEnable();
            // Unity cancels a quit when a wantsToQuit handler returns false, which happens here
            // while locked.
            Application.wantsToQuit += () => !IsLocked;
        }

        /// <summary>
        /// Locks are counted by distinct objects: with lockers A and B, locking A fires
        /// ApplicationLockChanged(true), locking B fires nothing, unlocking A fires nothing, and
        /// unlocking B fires (false). Locking twice with one object, or unlocking an unknown
        /// object, only logs a warning.
        /// </summary>
        public void LockApplication(object p_locker, bool p_value)
		{
            if (p_value)
            {
                if (m_lockers.Add(p_locker))
                {
                    if (m_lockers.Count == 1)
                    {
                        OnApplicationLocked(true);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("The object of type " + p_locker + " is already locking the application");
                }
            }
            else
            {
                if (m_lockers.Remove(p_locker))
                {
                    if (m_lockers.Count == 0)
                    {
                        OnApplicationLocked(false);
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("The object of type " + p_locker + " was not found among the lockers");
                }
            }
        }

        private void OnApplicationLocked(bool p_value)
		{
            IsLocked = p_value;
            ApplicationLockChanged?.Invoke(p_value);
        }

        /// <summary>
        /// Sets the m_created field of every window and view descriptor in the library back to 0 on
        /// each enable.
        /// </summary>
        private void ResetWindowCreated()
        {
            foreach (SubWindow w in m_windowDatas.Windows)
            {
                w.descriptor.m_created = 0;
            }
            foreach (SubView w in m_windowDatas.Views)
            {
                w.descriptor.m_created = 0;
            }
        }

        protected virtual void InternalEnable()
        {
        }

        /// <summary>
        /// Replaces any array already stored under the same menu name.
        /// </summary>
        public void AddMenuItems(string p_menu, IMenuItem[] p_menuItems)
        {
            if (m_menuItems.ContainsKey(p_menu))
            {
                m_menuItems[p_menu] = p_menuItems;
            }
            else
            {
                m_menuItems.Add(p_menu, p_menuItems);
            }
        }

        /// <summary>
        /// Returns the first item whose path matches; an unknown menu or path gives a default
        /// MenuItemInfo.
        /// </summary>
        public MenuItemInfo GetMenuItemInfo(string p_menu, string p_path)
        {
            if (m_menuItems.TryGetValue(p_menu, out var menu))
            {
                foreach (IMenuItem item in menu)
                {
                    if (item.Info.m_path.Equals(p_path))
                    {
                        return item.Info;
                    }
                }
            }

            return new MenuItemInfo();
        }

        /// <summary>
        /// Unlike GetMenuItemInfo, assigns the info to every item with a matching path.
        /// </summary>
        public void SetMenuItemInfo(string p_menu, string p_path, MenuItemInfo p_info)
        {
            if (m_menuItems.TryGetValue(p_menu, out var menu))
            {
                foreach (IMenuItem item in menu)
                {
                    if (item.Info.m_path.Equals(p_path))
                    {
                        item.Info = p_info;
                    }
                }
            }
        }


        /// <summary>
        /// Writes the backing field directly, so resetting debug mode here raises no
        /// DebugModeEnabled event. A zero timestamp means the first toggle is allowed once
        /// Time.time passes the cooldown.
        /// </summary>
        public void InitMainWindow(MainWindow p_mainWindow)
        {
            m_window = p_mainWindow;
            RegisterMainWindow(p_mainWindow);
            m_isDebugModeEnabled = false;
            m_debugModeTimestamp = 0;
        }

        /// <summary>
        /// Rebuilds the command lookup after the subclass reset, so handler changes made there are
        /// picked up.
        /// </summary>
        public void Reset()
        {
            InternalReset();
            UpdateHandlers();
        }

        /// <summary>
        /// Detect if any of the Keycode are clicked and trigger the IsDebugModeEnable if it's the case
        /// </summary>
        public void DetectAndFireDebugModeChange() 
        {
            // Every key in the list must be held at once; with an empty list the check always
            // passes, so each call past the cooldown toggles the mode.
            bool validity = true;
            foreach (var keycode in m_debugModeKeyCode)
            {
                validity = validity && Input.GetKey(keycode);
            }

            if (validity)
            {
                // The cooldown stops a held key combination from toggling every frame: after a
                // toggle at 3.0 s, the next one is possible only after 3.5 s.
                if (Time.time > m_debugModeTimestamp + DEBUGMODE_COOLDOWN)
                {
                    m_debugModeTimestamp = Time.time;
                    IsDebugModeEnabled = !IsDebugModeEnabled;
                }
            }
        }

        /// <summary>
        /// Apply the current UIAppearance on every UIControl on this parent. Should be used after creating a GameObject with UIControl(s)
        /// </summary>
        /// <param name="p_parent">Transform of the parent</param>
        public void ApplyUiAppearance(Transform p_parent)
        {
            // Includes inactive children, so hidden controls are styled too.
            var controls = p_parent.GetComponentsInChildren<UIControl>(true);
            UIControl.InitControls(controls, UIAppearance);
        }

        public virtual bool CanCreateMenu(string p_menu)
        {
            return true;
        }

        protected virtual void InternalReset()
        {
        }

        #region Commands

        /// <summary>
        /// The set ignores a handler that is already registered; either way the lookup is rebuilt.
        /// </summary>
        public void RegisterHandler(ICommandHandler p_commands)
        {
            m_commands.Add(p_commands);
            UpdateHandlers();
        }

        public void UnregisterHandler(ICommandHandler p_commands)
        {
            m_commands.Remove(p_commands);
            UpdateHandlers();
        }

        /// <summary>
        /// Flattens handlers into (command, handler) pairs and groups them by command: if H1 lists
        /// Save and Open and H2 lists Save, then Save maps to H1 and H2, and Open maps to H1 only.
        /// </summary>
        protected void UpdateHandlers()
        {
            Commands = (from handlers in m_commands
                        from cmd in handlers.Commands
                        let tuple = (cmd, handlers)
                        select tuple).ToLookup(p_tuple => p_tuple.cmd,
                p_tuple => p_tuple.handlers);
        }

        public void OnValidateCommand(MenuItemValidationArgs p_args)
        {
            // A command is valid only when it has at least one handler and any of them validates.
            // Before any handler is registered, Commands is null and the result is false.
            p_args.IsValid = Commands != null && Commands.Contains(p_args.Command) && Commands[p_args.Command]
                .Any(p_handler => p_handler.Validate(p_args));
        }

        public void OnExecuteCommand(string p_command)
        {
            if (Commands == null || !Commands.Contains(p_command))
            {
                return;
            }

            // Every handler for the command executes, not only the first one that would validate.
            IEnumerable<ICommandHandler> handlers = Commands[p_command];

            foreach (ICommandHandler handler in handlers)
            {
                handler.Execute(p_command);
            }
        }

		#endregion
		#region UI Events METHODS

        /// <summary>
        /// Runs after the main window has laid out; it needs an IRTE registered in IOC by then, and
        /// it styles the whole window.
        /// </summary>
        protected virtual void OnAfterLayout(IWindowManager p_manager)
        {
            IRTE editor = IOC.Resolve<IRTE>();
            editor.Selection.SelectionChanged += OnSceneSelectionChanged;

            ApplyUiAppearance(m_window.transform);
        }

        protected virtual void OnWindowCreated(Transform p_window)
        {
            Debug.Log("OnWindowCreated " + p_window.name);
        }

        protected virtual void OnWindowDestroyed(Transform p_window)
        {
        }

        protected virtual void OnDialogCreated(Dialog p_dialog)
        {
            // The HashSet drops duplicates so each content is initialised once. Contents whose
            // controls are still null are asked to build them, and only those that then have
            // controls are styled.
            IEnumerable<DialogContent> contents = p_dialog.GetComponentsInChildren<DialogContent>(true).ToHashSet();

            List<UIControl> controls = new List<UIControl>();
            foreach (DialogContent content in contents)
            {
                if (content.Controls == null)
                    content.InitUIControls();
                if (content.Controls != null)
                    controls.AddRange(content.Controls);
            }

            UIControl.InitControls(controls, m_uiAppearance);
        }

        protected virtual void OnDialogDestroyed(Dialog p_dialog)
        {
        }

        protected virtual void OnSceneSelectionChanged(UnityEngine.Object[] p_unselected)
        {
        }

        /// <summary>
        /// Register the main window in (needed to register events)
        /// </summary>
        /// <param name="p_mainWindow">MainWindow to register</param>
        private void RegisterMainWindow(MainWindow p_mainWindow)
        {
            p_mainWindow.AfterLayout += OnAfterLayout;
            p_mainWindow.WindowCreated += OnWindowCreated;
            p_mainWindow.WindowDestroyed += OnWindowDestroyed;
            p_mainWindow.DialogCreated += OnDialogCreated;
            p_mainWindow.DialogDestroyed += OnDialogDestroyed;
        }

        private void UnregisterMainWindow(MainWindow p_mainWindow)
        {
            p_mainWindow.AfterLayout -= OnAfterLayout;
            p_mainWindow.WindowCreated -= OnWindowCreated;
            p_mainWindow.WindowDestroyed -= OnWindowDestroyed;
            p_mainWindow.DialogCreated -= OnDialogCreated;
            p_mainWindow.DialogDestroyed -= OnDialogDestroyed;
        }

        #endregion

        public void SetBackgroundProgress(BackgroundProgress p_backgroundProgress)
        {
            m_backgroundProgress = p_backgroundProgress;
        }

        /// <summary>
        /// All background progress methods do nothing until a BackgroundProgress has registered
        /// itself through SetBackgroundProgress.
        /// </summary>
        public void BackgroundTitle(string p_title, string p_subtitle)
        {
            if (m_backgroundProgress == null)
                return;
            m_backgroundProgress.Title = p_title;
            m_backgroundProgress.Subtitle = p_subtitle;
        }

        public void AddMaxToBackgroundProgress(int p_maxAdded)
        {
            if (m_backgroundProgress == null)
                return;
            m_backgroundProgress.AddMax(p_maxAdded);
        }

        public void IncrementBackgroundProgress()
        {
            if (m_backgroundProgress == null)
                return;

            m_backgroundProgress.IncrementProgress();
        }

        private void OnDebugModeEnabled(bool p_isEnabled)
        {
            DebugModeEnabled?.Invoke(p_isEnabled);
        }

        public event Action<bool> ApplicationLockChanged;
        private UIAppearance m_uiAppearance;
        private HashSet<object> m_lockers;
        private CameraManager m_cameraManager;
    }
}
