/*
 * Builds the shell's pieces the way a loaded scene or asset would, with private fields set by
 * reflection before OnEnable or the first PlayerLoop step, and then checks them through their
 * public calls. The application is a DesktopApplication made by Application<T> over an empty
 * WindowLibrary; handlers registered on it decide which commands validate and run, and the menu
 * tests build menus over that application. The other tests cover dialogs shown through a
 * DialogManager, a context menu resolved from the IOC container, and a hierarchy controller over a
 * flat list model. The context menu test is the only one that touches shared state, the IOC
 * registration, and it unregisters that at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Gartatro
{
    /// <summary>
    /// The shell's command model, menus and dialogs, set up as a scene and its assets would set them
    /// (serialized fields first, then OnEnable and Start).
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// Claims two commands but validates only one, so the tests can tell a command no handler
        /// claims apart from one a handler claims and refuses.
        /// </summary>
        private class Handler : ICommandHandler
        {
            /// <summary>
            /// Validate returns false for every command when this is cleared.
            /// </summary>
            public bool Allowed = true;
            /// <summary>
            /// Each executed command name in call order; the tests compare it to the commands they
            /// expect to have run.
            /// </summary>
            public readonly List<string> Executed = new List<string>();
            public string[] Commands => new[] { "OpenCmd", "SaveCmd" };
            /// <summary>
            /// True only for OpenCmd, so SaveCmd is claimed but never valid.
            /// </summary>
            public bool Validate(MenuItemValidationArgs p_args) { return Allowed && p_args.Command == "OpenCmd"; }
            public void Execute(string p_command) { Executed.Add(p_command); }
        }

        /// <summary>
        /// Refuses to build the menu named "Webservice", which lets the menu test check that a menu
        /// the application rejects is skipped.
        /// </summary>
        private class WebApplication : DesktopApplication
        {
            public override bool CanCreateMenu(string p_menu) { return p_menu != "Webservice"; }
        }

        private class Content : DialogContent
        {
            /// <summary>
            /// Counts calls to OnRejected; the dialog test expects exactly one after CloseDialog.
            /// </summary>
            public int Rejections;
            /// <summary>
            /// Calls the base after counting so the dialog's own rejection handling still runs.
            /// </summary>
            protected override void OnRejected() { Rejections++; base.OnRejected(); }
        }

        /// <summary>
        /// Items under the root, moved as the entity model moves them (taken out, then inserted); any
        /// but a can be removed.
        /// </summary>
        private class ListModel : BaseGridItemModel<string>, IItemModel<string>
        {
            /// <summary>
            /// The expected orders in the move test are traced from this start: a, b, c, d.
            /// </summary>
            public readonly List<string> Items = new List<string> { "a", "b", "c", "d" };
            /// <summary>
            /// Ignores the parent, because every item sits directly under the root.
            /// </summary>
            int IItemModel<string>.GetChildIndex(string p_item, string p_parent) { return Items.IndexOf(p_item); }
            /// <summary>
            /// Removes the item before inserting it, so p_index counts positions in the list
            /// without the item. For example, moving a next to c in a, b, c, d leaves b, c, d,
            /// where c is at 1, and inserting at 2 gives b, c, a, d.
            /// </summary>
            void IItemModel<string>.InsertChildWithoutNotify(string p_item, string p_parent, int p_index) { Items.Remove(p_item); Items.Insert(p_index, p_item); }
            /// <summary>
            /// Only "a" is refused, so a removal that includes it keeps it.
            /// </summary>
            bool IItemModel<string>.CanRemoveItem(string p_item) { return p_item != "a"; }
        }

        /// <summary>
        /// Walks from the runtime type up through its base types, because GetField on a derived
        /// type does not return private fields declared on a base class.
        /// </summary>
        private static void Set(object p_target, string p_field, object p_value)
        {
            for (Type t = p_target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) { f.SetValue(p_target, p_value); return; }
            }
            // No type in the chain declares the field; throwing makes a renamed field fail the
            // test instead of leaving it unset.
            throw new MissingFieldException(p_field);
        }

        /// <summary>An asset as Unity loads it: fields set, then OnEnable.</summary>
        private static T Asset<T>(params (string, object)[] p_fields) where T : ScriptableObject
        {
            // The instance is made directly and its fields are set before this helper runs any
            // OnEnable, so OnEnable sees the serialized values.
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            foreach ((string field, object value) in p_fields) Set(asset, field, value);
            // Invokes the OnEnable declared on each type in the chain, from the most derived type
            // to its bases; DeclaredOnly stops one declaration from being found again through a
            // subclass.
            for (Type t = typeof(T); t != null; t = t.BaseType)
                t.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.Invoke(asset, null);
            return asset;
        }

        private static T Application<T>() where T : DesktopApplication
        {
            // Each collection is an empty array rather than null, so code that walks the library
            // sees nothing to load.
            WindowLibrary library = Asset<WindowLibrary>(("m_subwindows", new SubWindow[0]), ("m_subviews", new SubView[0]),
                ("m_layouts", new LibraryItem<WindowLayout>[0]), ("m_dialogInfo", new LibraryItem<DialogInfo>[0]));
            // The application also gets an empty list of debug keys.
            return Asset<T>(("m_windowDatas", library), ("m_debugModeKeyCode", new List<KeyCode>()));
        }

        [Fact]
        public void ApplicationValidatesAndExecutesTheCommandsOfItsHandlers()
        {
            DesktopApplication app = Application<DesktopApplication>();
            Handler handler = new Handler();
            app.RegisterHandler(handler);

            MenuItemValidationArgs open = new MenuItemValidationArgs("OpenCmd", false);
            app.OnValidateCommand(open);
            Assert.True(open.IsValid);
            // SaveCmd is in the handler's Commands but its Validate refuses it, so the result is
            // invalid.
            MenuItemValidationArgs save = new MenuItemValidationArgs("SaveCmd", true);
            app.OnValidateCommand(save);
            Assert.False(save.IsValid);
            // No handler claims QuitCmd, so it is invalid too.
            MenuItemValidationArgs unknown = new MenuItemValidationArgs("QuitCmd", true);
            app.OnValidateCommand(unknown);
            Assert.False(unknown.IsValid);

            app.OnExecuteCommand("OpenCmd");
            // Running an unclaimed command changes nothing; only OpenCmd is recorded.
            app.OnExecuteCommand("QuitCmd");
            Assert.Equal(new[] { "OpenCmd" }, handler.Executed);

            // Once the handler is unregistered, OpenCmd neither runs nor validates, and Executed
            // keeps its single entry.
            app.UnregisterHandler(handler);
            app.OnExecuteCommand("OpenCmd");
            MenuItemValidationArgs gone = new MenuItemValidationArgs("OpenCmd", true);
            app.OnValidateCommand(gone);
            Assert.False(gone.IsValid);
            Assert.Single(handler.Executed);
        }

        [Fact]
        public void MenuBuiltFromADesktopMenuRunsTheApplicationCommands()
        {
            WebApplication app = Application<WebApplication>();
            Handler handler = new Handler();
            app.RegisterHandler(handler);

            // Two menus: File with two items, and Webservice with one, which WebApplication
            // refuses.
            DesktopMenu data = ScriptableObject.CreateInstance<DesktopMenu>();
            MenuDescriptor file = data.CreateDescriptor("File");
            file.CreateItem("File/Open");
            file.CreateItem("File/Save");
            data.CreateDescriptor("Webservice").CreateItem("Webservice/Settings");

            GameObject bar = new GameObject("MenuBar");
            GameObject panel = new GameObject("MenuPanel");
            MenuCreator creator = new MenuCreator();
            Set(creator, "m_menuData", data);
            Set(creator, "m_menuBar", bar);
            Set(creator, "m_menuPanel", panel);
            Set(creator, "m_mainButton", new GameObject("Button").AddComponent<MainMenuButton>());
            Set(creator, "m_menuController", new GameObject("Menu").AddComponent<MenuController>());
            // InitMenu builds the bar under m_menuBar, so the buttons are looked up below that
            // object.
            creator.InitMenu(app);

            // The licence-gated menu is skipped; the File menu is built with its two items.
            MainMenuButton button = bar.GetComponentsInChildren<MainMenuButton>(true).Single();
            Assert.Equal("File", button.Text);
            // The command the application records for the File/Open item is OpenCmd, the name the
            // handler claims.
            Assert.Equal("OpenCmd", app.GetMenuItemInfo("File", "File/Open").m_command);

            // A click with no pointer event data opens the button's menu.
            button.OnPointerClick(null);
            MenuController menu = button.MenuController;
            Assert.True(menu.IsOpened);
            // Selecting Save fails because the handler validates only OpenCmd; Open then runs
            // once.
            Assert.False(menu.Select("File/Save"));
            Assert.True(menu.Select("File/Open"));
            Assert.Equal(new[] { "OpenCmd" }, handler.Executed);

            // Rebuilding the menu does not run a command twice.
            creator.RecreateMenu(app);
            // The predicate picks the button whose controller differs from the first menu's, which
            // is the one built by RecreateMenu.
            MenuController rebuilt = bar.GetComponentsInChildren<MainMenuButton>(true).Single(b => b.MenuController != menu).MenuController;
            rebuilt.Open();
            rebuilt.Select("File/Open");
            // A count of two means the rebuilt menu added exactly one run of OpenCmd.
            Assert.Equal(2, handler.Executed.Count);
        }

        [Fact]
        public void DialogShownAndClosedThroughTheDialogManager()
        {
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            // The dock panel sits under a canvas, and every object carries a RectTransform as UI
            // layout expects.
            DockPanel dock = new GameObject("DockPanel", typeof(RectTransform)).AddComponent<DockPanel>();
            dock.transform.SetParent(canvas.transform, false);
            Dialog template = new GameObject("Dialog", typeof(RectTransform)).AddComponent<Dialog>();
            DialogTemplateLibrary templates = ScriptableObject.CreateInstance<DialogTemplateLibrary>();
            // One template named "default", which the DialogInfo below asks for by name.
            Set(templates, "m_dialogTemplate", new[] { new LibraryItem<Dialog> { Name = "default", Item = template } });

            DialogManager manager = new GameObject("Dialogs").AddComponent<DialogManager>();
            Set(manager, "m_dockPanels", dock);
            Set(manager, "m_dialogTemplates", templates);
            // Runs the manager's startup with its fields already set.
            PlayerLoop.Step();

            var opened = new List<Dialog>();
            var destroyed = new List<Dialog>();
            manager.DialogOpened += opened.Add;
            manager.DialogDestroyed += destroyed.Add;

            Content content = new GameObject("Content", typeof(RectTransform)).AddComponent<Content>();
            Dialog dialog = manager.ShowDialog(content.transform, new DialogInfo("default", 100, 100, 300, 200, false, true, true));
            Assert.Equal(new[] { dialog }, opened);
            Assert.True(manager.IsDialogOpened);
            // Showing the dialog reparents the content under it.
            Assert.Equal(dialog, content.GetComponentInParent<Dialog>());

            // Closing rejects the content once and raises DialogDestroyed with the same dialog.
            manager.CloseDialog();
            Assert.False(manager.IsDialogOpened);
            Assert.Equal(new[] { dialog }, destroyed);
            Assert.Equal(1, content.Rejections);
            // The dialog object is gone only after a frame; Unity's == null reports a destroyed
            // object as null.
            PlayerLoop.Step();
            Assert.True(dialog == null);
        }

        [Fact]
        public void ContextMenuRunsTheChosenItemWhenItsValidationAcceptsIt()
        {
            // The context menu is registered in the IOC container and resolved back, as the shell
            // would resolve it.
            Battlehub.RTCommon.IOC.Register<IContextMenu>(new GameObject("Deps").AddComponent<GARTATRO.RuntimeEditor.ContextMenu>());
            IContextMenu menu = Battlehub.RTCommon.IOC.Resolve<IContextMenu>();
            List<string> run = new List<string>();
            ContextMenuItem<string> copy = new ContextMenuItem<string> { Context = "cube" };
            copy.Info.m_path = "Copy";
            // Copy is valid only while its context is "cube".
            copy.Info.m_validate.AddListener(p_args => p_args.IsValid = (p_args.Context as ContextMenuItem<string>)?.Context == "cube");
            copy.Info.m_action.AddListener(p_item => run.Add(((ContextMenuItem<string>)p_item).Context));
            // Paste's validation always fails, so its action must never run.
            IMenuItem paste = MenuCreator.CreateContextMenuItem("Paste", () => run.Add("paste"), () => false);

            menu.Open(new[] { copy, paste });
            Assert.True(menu.IsOpened);
            var contextMenu = (GARTATRO.RuntimeEditor.ContextMenu)menu;
            // Paste is refused; Copy runs and closes the menu, after which a further selection
            // fails.
            Assert.False(contextMenu.Select("Paste"));
            Assert.True(contextMenu.Select("Copy"));
            Assert.False(menu.IsOpened);
            Assert.False(contextMenu.Select("Copy"));
            // Only Copy's action ran, once.
            Assert.Equal(new[] { "cube" }, run);
            // Removes the registration so it does not carry over into other tests.
            Battlehub.RTCommon.IOC.Unregister(menu);
        }

        [Fact]
        public void RemovingTreeItemsKeepsThoseTheModelCannotRemove()
        {
            var hierarchy = new BaseHierarchyController<string>(new ListModel(), null);
            var args = new Battlehub.UIControls.ItemsCancelArgs(new List<object> { "a", "b" });
            // The model refuses "a", so the controller drops it from the removal and only "b"
            // remains.
            hierarchy.OnItemsRemoving(null, args);
            Assert.Equal(new object[] { "b" }, args.Items);
        }

        [Fact]
        public void TreeItemsDroppedAsNextSiblingFollowTheDestinationAndAsPreviousSiblingPrecedeIt()
        {
            var model = new ListModel();
            var hierarchy = new BaseHierarchyController<string>(model, null);
            // Each step is traced from the previous list. Here, moving a after c turns a, b, c, d
            // into b, c, a, d; then d after b gives b, d, c, a; a before b gives a, b, d, c; and b
            // before c gives a, d, b, c.
            hierarchy.MoveItems("c", new[] { "a" }, Battlehub.UIControls.ItemDropAction.SetNextSibling);
            Assert.Equal(new[] { "b", "c", "a", "d" }, model.Items);
            hierarchy.MoveItems("b", new[] { "d" }, Battlehub.UIControls.ItemDropAction.SetNextSibling);
            Assert.Equal(new[] { "b", "d", "c", "a" }, model.Items);
            hierarchy.MoveItems("b", new[] { "a" }, Battlehub.UIControls.ItemDropAction.SetPrevSibling);
            Assert.Equal(new[] { "a", "b", "d", "c" }, model.Items);
            hierarchy.MoveItems("c", new[] { "b" }, Battlehub.UIControls.ItemDropAction.SetPrevSibling);
            Assert.Equal(new[] { "a", "d", "b", "c" }, model.Items);
        }
    }
}
