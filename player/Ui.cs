// The user's eyes, keyboard and mouse on what the application shows, where Unity would draw it: "dialog" tells what
// the dialog on top shows (its header, texts, inputs with their values, toggles, choices and buttons), "type <name>
// <text>" types into one of its inputs (or picks a choice, sets a toggle on or off, moves a slider), "press <name>"
// clicks one of its buttons ("press <name> <n>" the n-th of that name); with no dialog shown, "type" and "press" work on
// the windows shown (the launcher's actions, the inspector's fields...), and "press" on the context menu open (its
// items). A control is named by its label or its object's name; a control that is off says so.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>The dialog on top: the last one opened that still shows.</summary>
        static Dialog TopDialog => Object.FindObjectsOfType<Dialog>().LastOrDefault();

        /// <summary>The label a control shows (its first text), else its object's name.</summary>
        static string Label(Component p_control)
        {
            string label = p_control is Selectable && !(p_control is InputField || p_control is TMPro.TMP_InputField || p_control is Dropdown || p_control is TMPro.TMP_Dropdown)
                ? p_control.GetComponentsInChildren<Component>().Select(Text).FirstOrDefault(t => !string.IsNullOrEmpty(t)) : null;
            return string.IsNullOrEmpty(label) ? p_control.name : label;
        }

        static string Text(Component p_text) => p_text is TMPro.TMP_Text tmp ? tmp.text : (p_text as UnityEngine.UI.Text)?.text;

        static void ShowDialog()
        {
            Dialog dialog = TopDialog;
            // else the popup on top (the reporting mode's popups, under the GUI canvas)
            XRTwin.LSPopup popup = dialog == null ? Object.FindObjectsOfType<XRTwin.LSPopup>().LastOrDefault() : null;
            if (dialog == null && popup == null) { Debug.Log("[player] no dialog"); return; }
            Debug.Log("[player] dialog: " + (dialog != null ? dialog.HeaderText : popup.m_popupTitle.text));
            Transform root = popup != null ? popup.transform : dialog.Content != null ? dialog.Content : dialog.transform;
            foreach (Component part in root.GetComponentsInChildren<Component>())
            {
                string off = part is Selectable s && !s.IsInteractable() ? " (off)" : "";
                if (part is TMPro.TMP_InputField tmpInput) Debug.Log("[player]   input " + part.name + ": " + tmpInput.text + off);
                else if (part is InputField input) Debug.Log("[player]   input " + part.name + ": " + input.text + off);
                else if (part is Toggle toggle) Debug.Log("[player]   toggle " + Label(part) + ": " + (toggle.isOn ? "on" : "off") + off);
                else if (part is Slider slider) Debug.Log("[player]   slider " + part.name + ": " + slider.value + off);
                else if (part is Dropdown || part is TMPro.TMP_Dropdown)
                {
                    List<string> options = Options(part);
                    int value = (int)part.GetType().GetProperty("value").GetValue(part);
                    Debug.Log("[player]   choice " + part.name + ": " + (value < options.Count ? options[value] : "") + " [" + string.Join(" | ", options) + "]" + off);
                }
                else if (part is Button) Debug.Log("[player]   button " + Label(part) + off);
                else if (!string.IsNullOrEmpty(Text(part)) && !part.GetComponentsInParent<Selectable>().Any())
                    Debug.Log("[player]   text: " + Text(part));
            }
            if (dialog == null) return;
            if (dialog.IsOkVisible) Debug.Log("[player]   button " + dialog.OkText + (dialog.IsOkInteractable ? "" : " (off)"));
            if (dialog.IsCancelVisible) Debug.Log("[player]   button " + dialog.CancelText);
        }

        static List<string> Options(Component p_choice) =>
            ((IList)p_choice.GetType().GetProperty("options").GetValue(p_choice)).Cast<object>().Select(o => (string)o.GetType().GetProperty("text").GetValue(o)).ToList();

        /// <summary>The dialog's control of that name (the p_index-th of them), or the windows' ones where no dialog shows.</summary>
        static T Find<T>(string p_name, int p_index = 0) where T : Component
        {
            Dialog dialog = TopDialog;
            IEnumerable<T> controls = dialog != null ? dialog.GetComponentsInChildren<T>() : Object.FindObjectsOfType<T>();
            return controls.Where(c => string.Equals(Label(c), p_name, System.StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(p_index)
                ?? controls.Where(c => string.Equals(c.name, p_name, System.StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(p_index);
        }

        static void TypeInto(string p_line)
        {
            string[] words = p_line.Split(new[] { ' ' }, 2);
            string value = words.Length > 1 ? words[1] : "";
            Selectable control = Find<Selectable>(words[0]);
            if (control == null) { Debug.Log("[player] no input " + words[0]); return; }
            if (!control.IsInteractable()) { Debug.Log("[player] " + words[0] + " is off"); return; }
            switch (control)
            {
                // a user's typing: the click selects the field and gives it the focus, its text changes, it loses the focus (its
                // end of edit) and stays the one selected
                case TMPro.TMP_InputField tmpInput: tmpInput.Select(); tmpInput.ActivateInputField(); tmpInput.text = value; tmpInput.DeactivateInputField(); break;
                case InputField input: input.Select(); input.ActivateInputField(); input.text = value; input.DeactivateInputField(); break;
                case Toggle toggle: toggle.isOn = value == "on"; break;
                case Slider slider: slider.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                case Dropdown _:
                case TMPro.TMP_Dropdown _:
                    int index = Options(control).FindIndex(o => string.Equals(o, value, System.StringComparison.OrdinalIgnoreCase));
                    if (index < 0) { Debug.Log("[player] no choice " + value); return; }
                    control.GetType().GetProperty("value").SetValue(control, index);
                    break;
                default: Debug.Log("[player] no input " + words[0]); return;
            }
        }

        static void Press(string p_name)
        {
            Dialog dialog = TopDialog;
            if (dialog != null && dialog.IsOkVisible && string.Equals(p_name, dialog.OkText, System.StringComparison.OrdinalIgnoreCase))
            {
                if (dialog.IsOkInteractable) dialog.Close(true);
                else Debug.Log("[player] " + p_name + " is off");
                return;
            }
            if (dialog != null && dialog.IsCancelVisible && string.Equals(p_name, dialog.CancelText, System.StringComparison.OrdinalIgnoreCase)) { dialog.Close(false); return; }
            // the item of the context menu open (Hierarchy.cs)
            if (Battlehub.RTCommon.IOC.Resolve<IContextMenu>() is GARTATRO.RuntimeEditor.ContextMenu menu && menu.IsOpened && menu.Select(p_name)) return;
            Selectable control = (Selectable)Find<Button>(p_name) ?? Find<Toggle>(p_name);
            // else "press <name> <n>": the n-th button of that name, in the order "dialog" prints them (a replay list's tiles)
            int space = p_name.LastIndexOf(' ');
            if (control == null && space > 0 && int.TryParse(p_name.Substring(space + 1), out int n)) control = Find<Button>(p_name.Substring(0, space), n - 1);
            if (control == null) { Debug.Log("[player] no button " + p_name); return; }
            if (!control.IsInteractable()) { Debug.Log("[player] " + p_name + " is off"); return; }
            ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(EventSystem.current));
        }
    }
}
