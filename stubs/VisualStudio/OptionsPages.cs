// Part of the IDE stand-in (see Program.cs): the Tools>Options dialog for one page. Any page class
// that implements EnvDTE.IDTToolsOptionsPage can be opened, by its assembly and class
// (/OptionsPage <assembly> <class>) or by the Category\SubCategory an .AddIn file's
// ToolsOptionsPage entry gives it (/ToolsOptions "<Category>\<SubCategory>"). As in the IDE, a new
// page object is created for each opening, OnAfterCreated gets the DTE before the page is shown,
// OK calls OnOK and Cancel calls OnCancel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudioStandIn
{
    static class OptionsPages
    {
        public static void OpenNamed(string name, IEnumerable<AddInHost> addIns)
        {
            foreach (AddInHost host in addIns)
            {
                Tuple<string, string> page;
                if (host.OptionPages.TryGetValue(name, out page)) { Open(page.Item1, page.Item2, name); return; }
            }
            Program.Fail("no loaded add-in has a Tools>Options page " + name);
        }

        public static void Open(string assemblyPath, string className, string title = null)
        {
            string path = File.Exists(assemblyPath) ? Path.GetFullPath(assemblyPath)
                : Path.Combine(Path.GetDirectoryName(typeof(OptionsPages).Assembly.Location), assemblyPath);
            Control page;
            try
            {
                page = (Control)Activator.CreateInstance(Assembly.LoadFrom(path).GetType(className, true));
            }
            catch (Exception e)
            {
                Program.Fail("cannot create the options page " + className + " from " + assemblyPath + ": " + e.Message);
                return;
            }
            var target = (IDTToolsOptionsPage)page;
            Console.WriteLine("[IDE] Tools>Options page " + className + " opened");
            bool created = false;
            AddInHost.Guard(className + ".OnAfterCreated", () => { target.OnAfterCreated(Com.Wrap<DTE>(Program.Ide)); created = true; });
            if (!created) return;

            using (var dialog = new Form())
            {
                dialog.Text = "Options - " + (title ?? className);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.MinimizeBox = dialog.MaximizeBox = false;
                var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
                page.Location = new Point(8, 8);
                dialog.ClientSize = new Size(Math.Max(page.Width, 200) + 16, page.Height + 52);
                ok.Location = new Point(dialog.ClientSize.Width - 170, page.Bottom + 12);
                cancel.Location = new Point(dialog.ClientSize.Width - 85, page.Bottom + 12);
                dialog.Controls.Add(page);
                dialog.Controls.Add(ok);
                dialog.Controls.Add(cancel);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // OK keeps the dialog open if the page throws, as the IDE shows the error and stays.
                ok.Click += delegate
                {
                    dialog.DialogResult = DialogResult.None;
                    bool saved = false;
                    AddInHost.Guard(className + ".OnOK", () => { target.OnOK(); saved = true; });
                    Console.WriteLine("[IDE] Tools>Options page " + className + (saved ? ": OK" : ": OK failed"));
                    dialog.DialogResult = DialogResult.OK;
                };
                if (dialog.ShowDialog(Program.MainWindow) != DialogResult.OK)
                {
                    AddInHost.Guard(className + ".OnCancel", () => target.OnCancel());
                    Console.WriteLine("[IDE] Tools>Options page " + className + ": Cancel");
                }
            }
        }
    }
}
