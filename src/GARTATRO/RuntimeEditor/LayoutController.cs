/*
 * Registers the sub windows and views from an application's window library by name, and builds
 * dock panel layouts from the library's layout presets. InitController must run first: it creates
 * the lookup tables and resets both layout indexes to 0. Each Apply, Set and Switch call passes
 * the window manager a callback, and the manager calls it to build the layout. That callback walks
 * a persistent layout tree through ToLayoutInfo. Inner nodes become split panels, and each leaf's
 * WindowType is looked up as a registered zone. The manager then creates the matching view. The
 * full screen and default layout calls also show or hide the menu bar and top bar.
 */
using System;
using Battlehub.UIControls.DockPanels;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Contain the window, zone registration along with the open state of the window and presets of layouts opening
    /// </summary>
    [Serializable]
    public class LayoutController
    {
        /// <summary>
        /// Menu bar root. ApplyLayout and SetDefaultLayout show it, and SetFullScreenLayout hides
        /// it. Every use first tests it with Unity's implicit bool check, so it can be left
        /// unassigned.
        /// </summary>
        [SerializeField]
        private RectTransform m_menuBar;

        [SerializeField]
        private RectTransform m_topBar;

        private Vector2 m_defaultLayoutRootOffset;

        /// <summary>
        /// Referencing the Window Library to find preset before the workspace loading
        /// </summary>
        private WindowLibrary m_windowLibrary;

        /// <summary>Subwindow dictionary</summary>
        private Dictionary<string, SubWindow> m_dictionary;

        /// <summary>Prefabs view</summary>
        private Dictionary<string, SubView> m_views;

        /// <summary>Default windows</summary>
        private Dictionary<string, SubView> m_defaultZones;

        /// <summary>The current layout for editor active layout shifting</summary>
        private int m_currentLayout;

        private int m_defaultLayout;

        /// <summary>
        /// Reads the entry at m_currentLayout from the library's Layouts array. SwitchLayout keeps
        /// this index in range by wrapping it.
        /// </summary>
        private WindowLayout CurrentLayout
        {
            get
            {
                int layoutCount = m_windowLibrary.Layouts.Length;
                WindowLayout result = m_windowLibrary.Layouts[m_currentLayout].Item;
                return m_currentLayout < layoutCount ? result : null;
            }
        }
        /// <summary>
        /// Reads the entry at m_defaultLayout. SetAsDefault changes this index only to a position
        /// found in Layouts.
        /// </summary>
        private WindowLayout DefaultLayout
        {
            get
            {
                int layoutCount = m_windowLibrary.Layouts.Length;
                WindowLayout result = m_windowLibrary.Layouts[m_defaultLayout].Item;
                return m_defaultLayout < layoutCount ? result : null;
            }
        }
        /// <summary>
        /// Returns null for a name that was never registered, the same as TryGetSubWindow.
        /// </summary>
        public SubWindow this[string p_window]
        {
            get
            {
                m_dictionary.TryGetValue(p_window, out SubWindow result);
                return result;
            }
        }

        /// <summary>
        /// Initialize controller from application workspace window library, and add all the full window preset to the library dictionary.
        /// </summary>
        /// <param name="p_application">application</param>
        public void InitController(DesktopApplication p_application)
        {
            m_windowLibrary = p_application.WindowDatas;
            m_dictionary = new Dictionary<string, SubWindow>();
            m_views = new Dictionary<string, SubView>();
            m_defaultZones = new Dictionary<string, SubView>();

            // all the sub windows will be registered to the dictionary
            foreach (SubWindow window in p_application.WindowDatas.Windows)
            {
                // Entries that are null or have no descriptor are skipped, so they can never be
                // looked up by name or zone.
                if (window?.descriptor != null)
                {
                    RegisterWindow(window);
                    // Only the first zone of each window is registered. Windows are processed
                    // before views, and RegisterZone keeps the first owner of a zone name, so a
                    // window wins a zone name it shares with a view.
                    if (window.zones != null && window.zones.Length != 0)
                        RegisterZone(window, window.zones[0]);
                }
            }

            foreach (SubView window in p_application.WindowDatas.Views)
            {
                if (window?.descriptor != null)
                {
                    RegisterView(window);
                    if (window.zones != null && window.zones.Length != 0)
                        RegisterZone(window, window.zones[0]);
                }
            }

            // InitController always starts on the first preset, as both the current and the
            // default layout.
            m_currentLayout = 0;
            m_defaultLayout = 0;
        }

        /// <summary>
        /// Get windown descriptor from the library directionary
        /// </summary>
        /// <param name="p_window">Window</param>
        /// <param name="p_isDialog">Is over the window</param>
        /// <returns>the subwindow of the library</returns>
        public WindowDescriptor GetWindowDescriptor(string p_window, out bool p_isDialog)
        {
            p_isDialog = false;
            if (string.IsNullOrEmpty(p_window))
                return null;

            WindowDescriptor descriptor = null;
            // Windows are searched before views. A name found only among the views sets p_isDialog
            // to true. An unknown name leaves the descriptor null and p_isDialog false.
            if (m_dictionary.ContainsKey(p_window))
            {
                descriptor = m_dictionary[p_window].descriptor;
            }
            else if (m_views.ContainsKey(p_window))
            {
                p_isDialog = true;
                descriptor = m_views[p_window].descriptor;
            }

            return descriptor;
        }

        public SubWindow TryGetSubWindow(string p_window)
        {
            return m_dictionary.TryGetValue(p_window, out SubWindow subWindow) ? subWindow : null;
        }

        public void ApplyLayout(IWindowManager p_manager)
        {
            p_manager.SetLayout(
                GetLayout, null, null);
        }

        public void ApplyLayout(IWindowManager p_manager, WindowLayout p_layout, bool p_enableMenuBar = true, bool p_enableTopBar = true, Region p_region = null)
        {                       
            if (m_menuBar && p_enableMenuBar) m_menuBar.gameObject.SetActive(true);
            if (m_topBar && p_enableTopBar)   m_topBar.gameObject.SetActive(true);
            // Both bars can only be switched on here, never off. The lambda captures p_layout, so
            // CreateLayout runs only when the manager invokes the callback, and p_region is passed
            // through to the manager.
            p_manager.SetLayout(
                (IWindowManager p_mgr) => ToLayoutInfo(p_layout.CreateLayout(), p_mgr), null, p_region);
        }

        public void ApplyDefaultLayout(IWindowManager p_manager)
        {
            p_manager.SetLayout(
                GetDefaultLayout, null, null);
        }
        public void SetAsDefault(IWindowManager p_manager, WindowLayout p_layout)
        {
            var layouts = m_windowLibrary.Layouts.Select(x => x.Item).ToArray();

            // IndexOf compares the preset against the Item of each library entry. When the preset
            // is not in the library, the previous default index stays, but the override below is
            // still applied.
            int idx = Array.IndexOf(layouts, p_layout);
            if(idx >= 0)
            {
                m_defaultLayout = idx;
            }

            p_manager.OverrideDefaultLayout(
                GetDefaultLayout, "3dviewer");
        }
        public void SwitchLayout(IWindowManager p_manager)
        {
            // The index is advanced and then wrapped. For example, with 3 layouts and index 2, ++
            // gives 3 and 3 % 3 gives 0, so the first preset is applied next.
            m_currentLayout = ++m_currentLayout % m_windowLibrary.Layouts.Length;
            ApplyLayout(p_manager);
        }

        /// <summary>
        /// Register window to dictionary
        /// </summary>
        /// <param name="p_window">subview descriptor</param>
        /// <returns>registered</returns>
        public bool RegisterWindow(SubWindow p_window)
        {
            // Registration is by name, and the first registration wins. A duplicate name returns
            // false and leaves the existing entry in place.
            if (m_dictionary.ContainsKey(p_window.name))
            {
                return false;
            }
            m_dictionary.Add(p_window.name, p_window);
            return true;
        }
        /// <summary>
        /// Register view to vew dictionary
        /// </summary>
        /// <param name="p_view">Subview prefabs</param>
        /// <returns>registered</returns>
        public bool RegisterView(SubView p_view)
        {
            if (m_views.ContainsKey(p_view.name))
            {
                return false;
            }
            m_views.Add(p_view.name, p_view);
            return true;
        }
        /// <summary>
        /// Register zone as window preset
        /// </summary>
        /// <param name="p_window">window subview</param>
        /// <param name="p_zone">zone descriptor</param>
        /// <returns>registered</returns>
        public bool RegisterZone(SubView p_window, string p_zone)
        {
            // The zone name is the key that ToLayoutInfo later looks up from a leaf's WindowType.
            if (m_defaultZones.ContainsKey(p_zone))
            {
                return false;
            }
            m_defaultZones.Add(p_zone, p_window);
            return true;
        }

        // set layout
        /// <summary>
        /// ApplyLayout preset info
        /// </summary>
        /// <param name="p_manager">layout descriptor</param>
        /// <returns>List of window library with properties</returns>
        private LayoutInfo GetLayout(IWindowManager p_manager)
        {
            return ToLayoutInfo(CurrentLayout.CreateLayout(), p_manager);
        }
        /// <summary>
        /// ApplyLayout preset info
        /// </summary>
        /// <param name="p_manager">layout descriptor</param>
        /// <returns>List of window library with properties</returns>
        private LayoutInfo GetDefaultLayout(IWindowManager p_manager)
        {
            return ToLayoutInfo(DefaultLayout.CreateLayout(), p_manager);
        }
        /// <summary>
        /// Convert window library to layout
        /// </summary>
        /// <param name="p_info">persistent layoutInfo</param>
        /// <param name="p_manager">Window manager</param>
        /// <returns>layoutinfo for editor</returns>
        private LayoutInfo ToLayoutInfo(PersistentLayoutInfo p_info, IWindowManager p_manager)
        {
            // An empty WindowType marks an inner node. Both of its children are converted
            // recursively, and the split direction, ratio and flags are copied from it.
            if (string.IsNullOrEmpty(p_info.WindowType))
            {
                return new LayoutInfo(
                    p_info.IsVertical,
                    ToLayoutInfo(p_info.Child0, p_manager),
                    ToLayoutInfo(p_info.Child1, p_manager),
                    p_info.Ratio)
                {
                    CanDrag = p_info.CanDrag,
                    CanClose = p_info.CanClose,
                    CanMaximize = p_info.CanMaximize,
                    IsHeaderVisible = p_info.IsHeaderVisible,
                    IsOn = p_info.IsOn
                };
            }
            else
            {
                // Leaf case: WindowType must be a zone registered in InitController, or the
                // dictionary indexer throws KeyNotFoundException. The manager then creates the
                // window from the zone owner's name. Its view transform, header and icon become
                // the panel content, and the flags are copied from the persistent node.
                var _zone = m_defaultZones[p_info.WindowType];

                p_manager.CreateWindow(_zone.name, out WindowDescriptor _descriptor, out GameObject _view, out bool _isDialog);

                var layoutInfo = p_manager.CreateLayoutInfo(_view.transform, _descriptor.m_header, _descriptor.m_icon);
                layoutInfo.CanDrag = p_info.CanDrag;
                layoutInfo.CanClose = p_info.CanClose;
                layoutInfo.CanMaximize = p_info.CanMaximize;
                layoutInfo.IsHeaderVisible = p_info.IsHeaderVisible;
                layoutInfo.IsOn = p_info.IsOn;

                return layoutInfo;
            }
        }
        /// <summary>
        /// LayoutInfo FullScreen view preset
        /// </summary>
        /// <param name="p_manager">current window manager</param>
        /// <returns>list of openned window with properties</returns>
        private LayoutInfo GetFullScreenLayout(IWindowManager p_manager)
        {
            // A single leaf with ratio 1 that cannot be dragged, closed or maximized and has no
            // header. It needs a zone registered under the name "L".
            var viewZone = new PersistentLayoutInfo
            {
                WindowType = "L",
                Ratio = 1f,
                CanDrag = false,
                CanClose = false,
                CanMaximize = false,
                IsHeaderVisible = false,
                IsOn = true,
            };
            return ToLayoutInfo(viewZone, p_manager);
        }
        public void SetFullScreenLayout(IWindowManager p_manager)
        {
            // Full screen hides both bars before the single panel layout is built.
            // SetDefaultLayout shows them again.
            if (m_topBar)  m_topBar.gameObject.SetActive(false);
            if (m_menuBar) m_menuBar.gameObject.SetActive(false);

            p_manager.SetLayout(
                GetFullScreenLayout, null, null);
        }
        public void SetDefaultLayout(IWindowManager p_manager)
        {
            if (m_topBar) m_topBar.gameObject.SetActive(true);
            if (m_menuBar) m_menuBar.gameObject.SetActive(true);

            p_manager.SetLayout(
                GetDefaultLayout, null, null);
        }
    }
}
