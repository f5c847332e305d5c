// Part of the IDE stand-in (see Program.cs): plays the user at the dialogs, for runs without a
// person (/Script "step;step;..."). Each step acts on the topmost open dialog, one step at a time:
//   dump              print the dialog's title and its controls (texts, check marks, list items)
//   set:<name>=<v>    set a text box's text, a check box (true/false) or a combo box (item text or index)
//   click:<name>      press the button with that name or text
//   clipboard         print the clipboard's text
//   close             close the dialog as its title bar would
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace VisualStudioStandIn
{
    static class UiScript
    {
        private static readonly Queue<string> Steps = new Queue<string>();
        private static Timer _timer;

        public static void Start(string script)
        {
            foreach (string step in script.Split(';').Select(s => s.Trim()).Where(s => s != "")) Steps.Enqueue(step);
            _timer = new Timer { Interval = 300 };
            _timer.Tick += delegate { Tick(); };
            _timer.Start();
        }

        private static Form TopDialog()
        {
            return Application.OpenForms.Cast<Form>().Reverse().FirstOrDefault(f => f != Program.MainWindow && f.Visible);
        }

        private static void Tick()
        {
            Form dialog = TopDialog();
            if (Steps.Count == 0) { _timer.Stop(); return; }
            if (dialog == null) return;
            string step = Steps.Dequeue();
            try
            {
                Do(dialog, step);
            }
            catch (Exception e)
            {
                Program.Fail("script step \"" + step + "\": " + e.Message);
            }
        }

        private static void Do(Form dialog, string step)
        {
            string verb = step.Split(':')[0].ToLowerInvariant();
            string arg = step.Contains(":") ? step.Substring(step.IndexOf(':') + 1) : "";
            switch (verb)
            {
                case "dump":
                    Console.WriteLine("[Dialog] \"" + dialog.Text + "\"");
                    if (!dialog.GetType().Name.Contains("MessageBox")) Dump(dialog, "  ");
                    else foreach (string text in MessageTexts(dialog)) Console.WriteLine("[Dialog]   message: " + text);
                    break;
                case "set":
                {
                    string name = arg.Substring(0, arg.IndexOf('=')), value = arg.Substring(arg.IndexOf('=') + 1);
                    Control c = Find(dialog, name) ?? throw new ArgumentException("no control " + name);
                    if (c is CheckBox cb) cb.Checked = bool.Parse(value);
                    else if (c is ComboBox combo)
                    {
                        int index = combo.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(value);
                        combo.SelectedIndex = index >= 0 ? index : int.Parse(value);
                    }
                    else c.Text = value;
                    Console.WriteLine("[Dialog] set " + name + " = " + value);
                    break;
                }
                case "click":
                {
                    var button = Find(dialog, arg) as Button ?? throw new ArgumentException("no button " + arg);
                    Console.WriteLine("[Dialog] click " + arg);
                    dialog.BeginInvoke(new Action(button.PerformClick));
                    break;
                }
                case "clipboard":
                    Console.WriteLine("[Clipboard] " + Clipboard.GetText().Replace("\r\n", "\n").TrimEnd().Replace("\n", "\n[Clipboard] "));
                    break;
                case "close":
                    Console.WriteLine("[Dialog] close");
                    dialog.BeginInvoke(new Action(dialog.Close));
                    break;
                default:
                    throw new ArgumentException("unknown step " + step);
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        private static Control Find(Form dialog, string name)
        {
            return All(dialog).FirstOrDefault(c => c.Name == name) ?? All(dialog).FirstOrDefault(c => c.Text.Replace("&", "") == name);
        }

        private static void Dump(Control parent, string indent)
        {
            foreach (Control c in parent.Controls.Cast<Control>().OrderBy(c => c.Top).ThenBy(c => c.Left))
            {
                if (!c.Visible) continue;
                string line = c.GetType().Name + " " + c.Name;
                if (c is CheckBox cb) line += ": [" + (cb.Checked ? "x" : " ") + "] " + cb.Text;
                else if (c is ListBox lb) line += ": " + string.Join(" | ", lb.Items.Cast<object>());
                else if (c is ComboBox combo) line += ": " + combo.Text + " (of " + string.Join(" | ", combo.Items.Cast<object>()) + ")";
                else if (!(c is UserControl) && c.Text != "") line += ": " + c.Text;
                if (!c.Enabled) line += " (disabled)";
                Console.WriteLine("[Dialog] " + indent + line);
                if (!(c is ListBox) && !(c is ComboBox) && !(c is TextBoxBase)) Dump(c, indent + "  ");
            }
        }

        // A message box draws its text itself; the text is kept in a field of the form.
        private static IEnumerable<string> MessageTexts(Form box)
        {
            return box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(string) && f.DeclaringType != typeof(Control) && f.DeclaringType != typeof(Form))
                .Select(f => f.GetValue(box) as string).Where(s => !string.IsNullOrEmpty(s) && s != box.Text);
        }
    }
}
