/*
 * Builds the menu bar at runtime from a serialized list of menu descriptors. For each descriptor
 * the application accepts, it clones a template button into the bar and a template menu controller
 * into the panel, then links the two. Each item's action and validation events are wired to the
 * application's command execution and validation handlers, and the items are registered with the
 * application. The created buttons are kept so that RecreateMenu can destroy them, strip the
 * listeners from the descriptor events and run InitMenu again. Static helpers build standalone
 * context menu items from delegates, and MenuDescriptor holds the editable item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Création des menus sur base de l'application et de la configuration voulue (MenuDescriptor)
    /// </summary>
    [Serializable]
    public class MenuCreator
    {
        [SerializeField]
        private DesktopMenu m_menuData;

        [SerializeField]
        private GameObject m_menuBar;

        [SerializeField]
        private GameObject m_menuPanel;

        [SerializeField]
        private MainMenuButton m_mainButton;

        [SerializeField]
        private MenuController m_menuController;

        /// <summary>
        /// Initialisation des menus dans l'application
        /// </summary>
        /// <param name="p_application"></param>
        public void InitMenu(DesktopApplication p_application)
        {
            // Without this guard, a second build would duplicate the buttons and add another pair
            // of listeners to each item's events; RecreateMenu clears the flag before calling back
            // in.
            if (m_initialized)
            {
                Debug.LogError("[" + GetType().Name + "] Cannot initialize menu that is already initialized");
                return;
            }

            // Instantiate copies the active state, so with the templates turned off every clone
            // starts inactive. The clone's Awake and OnEnable then run only at SetActive(true),
            // after MenuController has been assigned.
            bool mainButtonActive = m_mainButton.gameObject.activeSelf;
            bool menuControllerActive = m_menuController.gameObject.activeSelf;

            m_mainButton.gameObject.SetActive(false);
            m_menuController.gameObject.SetActive(false);

            foreach (MenuDescriptor menuDesc in m_menuData.Menus)
            {
                // A descriptor the application rejects by name gets no button, no controller and
                // no listeners.
                if (p_application.CanCreateMenu(menuDesc.name))
                {
                    MainMenuButton menuButton = CreateMenu(menuDesc.name);

                    MenuController menuController = CreateItems(menuDesc.name, menuDesc.Items, p_application);
                    menuButton.MenuController = menuController;

                    // Only the button is turned on here; the cloned controller stays inactive, as
                    // it was cloned from the switched-off template.
                    menuButton.gameObject.SetActive(true);

                    m_menus.Add(menuButton);
                }
            }

            m_menuController.gameObject.SetActive(menuControllerActive);
            m_mainButton.gameObject.SetActive(mainButtonActive);

            m_initialized = true;
        }

        /// <summary>
        /// Reconstruction des menus sans modifier la configuration, sert après un enlèvement/ajout de RegionWindow
        /// </summary>
        /// <param name="p_application"></param>
        public void RecreateMenu(DesktopApplication p_application)
        {
            foreach (MainMenuButton menuButton in m_menus)
            {
                MenuController menuController = menuButton.MenuController;
                // Unity defers Destroy to the end of the frame, so the old objects still exist
                // while InitMenu builds their replacements.
                GameObject.Destroy(menuController.gameObject);
                GameObject.Destroy(menuButton.gameObject);
            }

            m_menus.Clear();

            // The event objects are shared between the descriptor items and the wrappers made in
            // CreateItems. Without this cleanup the rebuild would add a second execute and
            // validate listener, and each click would run its command twice.
            foreach (MenuDescriptor menuDesc in m_menuData.Menus)
            {
                foreach (IMenuItem info in menuDesc.Items)
                {
                    info.Info.m_action.RemoveAllListeners();
                    info.Info.m_validate.RemoveAllListeners();
                }
            }

            // Clearing the flag lets InitMenu's guard pass for the rebuild.
            m_initialized = false;
            InitMenu(p_application);
        }

        /// <summary>
        /// Builds an item that belongs to no descriptor and sets no validation event. The path
        /// argument raised with the event is ignored and the plain Action runs.
        /// </summary>
        public static IMenuItem CreateContextMenuItem(string p_name, Action p_action, string p_tooltip = null)
        {
            MenuItemInfo info = new MenuItemInfo
            {
                m_path = p_name,
                m_isOn = false,
                m_isVisible = true,
                m_action = new MenuItemEvent(),
                m_tooltip = p_tooltip
            };
            info.m_action.AddListener(p_path =>
            {
                p_action.Invoke();
            });

            return new MenuItem { Info = info };
        }

        /// <summary>
        /// Each time validation is raised, the listener writes the delegate's current result into
        /// the args' IsValid flag.
        /// </summary>
        public static IMenuItem CreateContextMenuItem(string p_name, Action p_action, Func<bool> p_validation, string p_tooltip = null)
        {
            MenuItemInfo info = new MenuItemInfo
            {
                m_path = p_name,
                m_isOn = false,
                m_isVisible = true,
                m_action = new MenuItemEvent(),
                m_validate = new MenuItemValidationEvent(),
                m_tooltip = p_tooltip
            };

            info.m_action.AddListener(p_path =>
            {
                p_action.Invoke();
            });

            info.m_validate.AddListener(p_args =>
            {
                p_args.IsValid = p_validation.Invoke();
            });

            return new MenuItem { Info = info };
        }

        #region Private

        private bool m_initialized = false;
        /// <summary>
        /// Each button holds its own controller, which is how RecreateMenu reaches both to destroy
        /// them.
        /// </summary>
        private List<MainMenuButton> m_menus = new List<MainMenuButton>();

        private MainMenuButton CreateMenu(string p_menuName)
        {
            // With worldPositionStays false, the clone takes its place in the bar's layout rather
            // than keeping the template's world position.
            MainMenuButton button = GameObject.Instantiate(m_mainButton, m_menuBar.transform, false);
            button.name = p_menuName;

            button.Text = p_menuName;

            // includeInactive must be true because the clone is still inactive here, and a plain
            // search would find no Text.
            Text textComponent = button.GetComponentInChildren<Text>(true);
            if (textComponent != null)
            {
                textComponent.text = p_menuName;
            }

            return button;
        }

        private MenuController CreateItems(string p_name, IEnumerable<IMenuItem> p_infos, DesktopApplication p_application)
        {
            // Fresh wrappers are made on each build, and the controller and the application
            // receive the same array. The Info value comes from the descriptor item.
            IMenuItem[] itemsClone = p_infos.Select(x => new MenuItem { Info = x.Info }).ToArray();
            MenuController menuController = GameObject.Instantiate(m_menuController, m_menuPanel.transform, false);
            menuController.name = p_name;

            menuController.Items = itemsClone;
            foreach (IMenuItem item in itemsClone)
            {
                MenuItemInfo info = item.Info;
                // The listener forwards the item's command name rather than the raised path. For
                // example, an item made by CreateItem("File/Open") runs "OpenCmd".
                info.m_action.AddListener(p_item => p_application.OnExecuteCommand(p_item.Info.m_command));
                info.m_validate.AddListener(p_application.OnValidateCommand);

                item.Info = info;
            }

            p_application.AddMenuItems(p_name, itemsClone);
            return menuController;
        }
        #endregion
    }

    /// <summary>
    /// Création des informations nécessaires pour construire des menus
    /// </summary>
    [Serializable]
    public class MenuDescriptor
    {
        public const string DEFAULT_ITEM_ENTRY = "MenuItem";

        /// <summary>
        /// The same name is used for the created button and controller, and is the key passed to
        /// CanCreateMenu and AddMenuItems.
        /// </summary>
        public string name;
        public List<MenuItem> items;
        public IEnumerable<IMenuItem> Items
        {
            get { return items; }
        }

        public MenuDescriptor()
        {
            name = null;
            items = new List<MenuItem>();
        }

        public MenuDescriptor(string p_name) : this()
        {
            name = p_name;
        }

        public MenuItem CreateItem(string p_path)
        {
            // A null or empty path falls back to DEFAULT_ITEM_ENTRY. The text is the path's last
            // segment and the command appends "Cmd": "Edit/Undo" gives "Undo" and "UndoCmd", while
            // an empty path gives "MenuItem" and "MenuItemCmd".
            string path = string.IsNullOrEmpty(p_path) ? DEFAULT_ITEM_ENTRY : p_path;
            string text = System.IO.Path.GetFileName(path);
            MenuItem item = new MenuItem
            {
                Info = new MenuItemInfo
                {
                    m_path = path,
                    m_text = text,
                    m_command = text + "Cmd",
                    m_isOn = false,
                    m_isVisible = true
                }
            };

            items.Add(item);

            return item;
        }
        
        public bool DestroyItem(MenuItem p_menuItem)
        {
            // Removes the first equal entry and returns false when the item is not in the list.
            return items.Remove(p_menuItem);
        }

        public void ReorderItem(int p_oldIndex, int p_newIndex)
        {
            // p_newIndex is counted after the removal. For example, moving index 0 to 2 in [A,B,C]
            // gives [B,C,A]. An index out of range throws ArgumentOutOfRangeException.
            MenuItem item = items[p_oldIndex];
            items.RemoveAt(p_oldIndex);

            items.Insert(p_newIndex, item);
        }
    }
}
