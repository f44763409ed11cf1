// The same lines on a modal WinForms dialog (the file and folder pickers, a message box), which holds the main
// thread while it shows: a watch hands it the lines typed meanwhile, on its own thread. "dialog" tells its title,
// texts, inputs, toggles and buttons; "type <name> <text>" types into an input named by the label before it (its
// letters and digits: "filename" for "File name:"); "press <name>" clicks a button. The end of the input cancels it.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Forms = System.Windows.Forms;

namespace XRTwinPlayer
{
    static partial class Program
    {
        static volatile bool s_inCommand, s_answering;

        /// <summary>Each moment, a modal WinForms dialog that holds the command running gets the next line.</summary>
        static void WatchWindows(BlockingCollection<string> p_lines)
        {
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(300);
                    if (s_inCommand && !s_answering && AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "System.Windows.Forms")) AnswerWindow(p_lines);
                }
            }) { IsBackground = true }.Start();
        }

        static void AnswerWindow(BlockingCollection<string> p_lines)
        {
            Forms.Form form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null) return;
            s_answering = true;
            try
            {
                form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (p_lines.TryTake(out string line)) WindowLine(form, line.Trim());
                        else if (p_lines.IsCompleted) form.DialogResult = Forms.DialogResult.Cancel;
                    }
                    finally { s_answering = false; }
                }));
            }
            catch (InvalidOperationException) { s_answering = false; }
        }

        static string Key(string p_name) => new string(p_name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

        static void WindowLine(Forms.Form p_form, string p_line)
        {
            if (p_line.Length == 0) return;
            Debug.Log("> " + p_line);
            string[] words = p_line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            // in the order a reader sees them: row by row, left to right
            Forms.Control[] controls = All(p_form).Where(c => c.Visible).OrderBy(c => c.PointToScreen(System.Drawing.Point.Empty).Y).ThenBy(c => c.PointToScreen(System.Drawing.Point.Empty).X).ToArray();
            switch (words[0])
            {
                case "dialog":
                    Debug.Log("[player] dialog: " + p_form.Text + " " + p_form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(p_form));
                    for (int i = 0; i < controls.Length; i++)
                    {
                        Forms.Control c = controls[i];
                        if (c is Forms.TextBox || c is Forms.ComboBox) Debug.Log("[player]   input " + Key(InputName(controls, i)) + ": " + c.Text);
                        else if (c is Forms.CheckBox box) Debug.Log("[player]   toggle " + box.Text + ": " + (box.Checked ? "on" : "off"));
                        else if (c is Forms.ButtonBase || c.GetType().Name == "PopupButton") Debug.Log("[player]   button " + c.Text.Replace("&", ""));
                        else if (c is Forms.Label && c.Text.Length > 0) Debug.Log("[player]   text: " + c.Text);
                    }
                    return;
                case "type":
                    string[] input = rest.Split(new[] { ' ' }, 2);
                    int at = Array.FindIndex(controls, c => (c is Forms.TextBox || c is Forms.ComboBox) && Key(InputName(controls, Array.IndexOf(controls, c))) == Key(input[0]));
                    if (at < 0) Debug.Log("[player] no input " + input[0]);
                    else controls[at].Text = input.Length > 1 ? input[1] : "";
                    return;
                case "press":
                    Forms.Control button = controls.FirstOrDefault(c => (c is Forms.ButtonBase || c.GetType().Name == "PopupButton") && Key(c.Text) == Key(rest));
                    if (button == null) Debug.Log("[player] no button " + rest);
                    else button.GetType().GetMethod("PerformClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(button, null);
                    return;
            }
            Debug.Log("[player] " + p_line + ": not available now (" + p_form.Text + " is open)");
        }

        /// <summary>An input's name: the label on its left, on its row, else its own name.</summary>
        static string InputName(Forms.Control[] p_controls, int p_index)
        {
            Forms.Control input = p_controls[p_index];
            Forms.Control label = p_controls.Take(p_index).LastOrDefault(c => c is Forms.Label && c.Parent == input.Parent && c.Right <= input.Left && Math.Abs(c.Top - input.Top) < input.Height);
            return label?.Text ?? input.Name;
        }

        static System.Collections.Generic.IEnumerable<Forms.Control> All(Forms.Control p_control) =>
            p_control.Controls.Cast<Forms.Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
