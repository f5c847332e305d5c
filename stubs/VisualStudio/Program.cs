// Stand-in for the Visual Studio 2010 IDE (devenv.exe) as the add-in and the debugger package see
// it. It opens a solution and its C++ projects, loads the add-ins that .AddIn files name and calls
// them as the IDE does (connect, startup complete, shutdown, disconnect), sites a package when the
// shell is asked for it, runs IDE and add-in commands named on its command line (as the IDE's
// /Command switch does) with the command events the add-in hooks, opens Tools>Options pages, and
// prints the Output window panes to stdout. The automation objects are plain classes given the
// IDE's COM interfaces by Com.cs; a member they lack fails loudly.
//
// devenv.exe [x.sln] /AddIn <file.AddIn> [/ConnectMode UISetup|Startup|AfterStartup|CommandLine]
//            [/Config "Debug|PS3"] [/Command "<name> [args]"]... [/ListCommands]
//            [/OptionsPage <assembly> <class>] [/ToolsOptions "<Category>\<SubCategory>"]
//            [/Script "<step>;<step>..."] [/Macro <assembly> <Class.Method>] [/SnDbsAgent]
//            [/Edit <file>[:line[:col]]] [/Select "<file>;..."] [/StartupProject <name>] [/WaitFor <text>]
//            [/<Option> <value>]...
// Actions (/Command, /ListCommands, /OptionsPage, /ToolsOptions, /Macro, /Edit, /Select,
// /StartupProject, /WaitFor) run in the order given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;

namespace VisualStudioStandIn
{
    static class Program
    {
        private static int _exitCode;
        private static Ide _ide;
        private static readonly List<AddInHost> AddIns = new List<AddInHost>();

        public static Ide Ide { get { return _ide; } }
        public static Form MainWindow { get; private set; }

        public static void Fail(string message)
        {
            Console.WriteLine("[IDE] error: " + message);
            _exitCode = 1;
        }

        [STAThread]
        static int Main(string[] args)
        {
            string solution = null, connectMode = null, config = null, script = null;
            var addins = new List<string>();
            var actions = new List<Action>();
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                Func<string> next = () => i + 1 < args.Length ? args[++i] : throw new ArgumentException(a + " needs a value");
                if (!a.StartsWith("/") || a.EndsWith(".sln", StringComparison.OrdinalIgnoreCase)) { solution = a; continue; }
                switch (a.Substring(1).ToLowerInvariant())
                {
                    case "addin": addins.Add(next()); break;
                    case "connectmode": connectMode = next(); break;
                    case "config": config = next(); break;
                    case "script": script = next(); break;
                    case "command": { string c = next(); actions.Add(() => RunCommandLine(c)); break; }
                    case "listcommands": actions.Add(ListCommands); break;
                    case "macro": { string asm = next(), method = next(); actions.Add(() => Macros.Run(asm, method)); break; }
                    case "sndbsagent": Builder.HoldSnDbsAgentMutex(); break;
                    case "optionspage": { string asm = next(), cls = next(); actions.Add(() => OptionsPages.Open(asm, cls)); break; }
                    case "toolsoptions": { string page = next(); actions.Add(() => OptionsPages.OpenNamed(page, AddIns)); break; }
                    case "edit": { string file = next(); actions.Add(() => EditorModel.Edit(file)); break; }
                    case "select": { string files = next(); actions.Add(() => EditorModel.Select(files)); break; }
                    case "startupproject": { string name = next(); actions.Add(() => EditorModel.SetStartup(name)); break; }
                    case "waitfor": { string text = next(); actions.Add(() => EditorModel.WaitFor(text)); break; }
                    default:
                        options[a.Substring(1)] = i + 1 < args.Length && (!args[i + 1].StartsWith("/") || System.IO.File.Exists(args[i + 1])) && !args[i + 1].EndsWith(".sln") ? args[++i] : "";
                        break;
                }
            }

            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Trace.AutoFlush = true;
            MainWindow = new Form { Text = "IDE stand-in", Size = new Size(640, 200), StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            var outputBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            MainWindow.Controls.Add(outputBox);
            MainWindow.Shown += delegate
            {
                try
                {
                    _ide = new Ide(string.Join(" ", args), options, MainWindow.Handle) { CommandRunner = RunCommand };
                    // Panes are also written from the threads that read a running program's output:
                    // the box is updated on the window's own thread.
                    Action<string> append = text => outputBox.AppendText(text.Replace("\n", Environment.NewLine));
                    _ide.Output.Written += (pane, text) => { if (!outputBox.IsDisposed) outputBox.BeginInvoke(append, text); };
                    if (script != null) UiScript.Start(script);
                    Session(solution, config, addins, connectMode, actions);
                }
                catch (Exception e)
                {
                    Fail(e.ToString());
                }
                MainWindow.Close();
            };
            Application.Run(MainWindow);
            return _exitCode;
        }

        private static void Session(string solution, string config, List<string> addinFiles, string connectMode, List<Action> actions)
        {
            foreach (string file in addinFiles) AddIns.Add(new AddInHost(file, _ide));
            Func<AddInHost, ext_ConnectMode> modeOf = h => connectMode != null
                ? (ext_ConnectMode)Enum.Parse(typeof(ext_ConnectMode), "ext_cm_" + connectMode, true)
                : ((h.LoadBehavior & 1) != 0 ? ext_ConnectMode.ext_cm_Startup : ext_ConnectMode.ext_cm_AfterStartup);
            bool uiSetup = connectMode != null && modeOf(null) == ext_ConnectMode.ext_cm_UISetup;

            if (uiSetup)
            {
                foreach (var h in AddIns) h.Connect(ext_ConnectMode.ext_cm_UISetup);
                foreach (Action action in actions) action();
                foreach (var h in AddIns) h.Disconnect(ext_DisconnectMode.ext_dm_UISetupComplete);
                Console.WriteLine("[IDE] UI set up; add-in commands still registered: "
                                  + string.Join(", ", _ide.Table.All.Where(c => c.AddIn != null).Select(c => c.Name).DefaultIfEmpty("none")));
                return;
            }

            foreach (var h in AddIns.Where(h => modeOf(h) != ext_ConnectMode.ext_cm_AfterStartup)) h.Connect(modeOf(h));
            _ide.Shell.LoadCommandLinePackages(_ide.CommandLineOptions);
            foreach (var h in AddIns.Where(h => h.Loaded)) h.StartupComplete();
            Raise("DTEEvents.OnStartupComplete", () => _ide.EventSet.Dte.RaiseStartupComplete());
            if (solution != null) OpenSolution(solution, config);
            foreach (var h in AddIns.Where(h => !h.Loaded)) h.Connect(ext_ConnectMode.ext_cm_AfterStartup);

            foreach (Action action in actions) action();

            if (_ide.TheSolution.IsOpen)
            {
                Raise("SolutionEvents.BeforeClosing", () => _ide.EventSet.Solution.RaiseBeforeClosing());
                _ide.TheSolution.Close();
                Raise("SolutionEvents.AfterClosing", () => _ide.EventSet.Solution.RaiseAfterClosing());
                Console.WriteLine("[IDE] closed solution");
            }
            Raise("DTEEvents.OnBeginShutdown", () => _ide.EventSet.Dte.RaiseBeginShutdown());
            foreach (var h in AddIns) h.BeginShutdown();
            foreach (var h in AddIns) h.Disconnect(ext_DisconnectMode.ext_dm_HostShutdown);
            Console.WriteLine("[IDE] shut down; add-in commands still registered: "
                              + string.Join(", ", _ide.Table.All.Where(c => c.AddIn != null).Select(c => c.Name).DefaultIfEmpty("none")));
        }

        private static void OpenSolution(string path, string config)
        {
            _ide.TheSolution.Open(path);
            if (config != null) _ide.TheSolution.SetActive(config);
            Builder.LoadProjects(_ide.TheSolution);
            var s = _ide.TheSolution;
            Console.WriteLine("[IDE] opened solution " + s.FullName + ": " + string.Join(", ", s.ProjectList.Select(p => p.Name + " (" + string.Join(", ", p.ConfigList.Select(c => c.FullName)) + ")"))
                              + "; active configuration " + (s.Active == null ? "none" : s.Active.FullName));
            Raise("SolutionEvents.Opened", () => _ide.EventSet.Solution.RaiseOpened());
        }

        /// <summary>Raises an IDE event; an exception from an add-in's handler is reported.</summary>
        public static void Raise(string what, Action raise)
        {
            AddInHost.Guard(what, raise);
        }

        private static void RunCommandLine(string commandLine)
        {
            string name = commandLine.Trim(), args = "";
            int space = name.IndexOf(' ');
            if (space > 0) { args = name.Substring(space + 1).Trim(); name = name.Substring(0, space); }
            try
            {
                RunCommand(name, args);
            }
            catch (ArgumentException e)
            {
                Fail(e.Message);
            }
        }

        /// <summary>
        /// DTE.ExecuteCommand: an add-in command runs only when its add-in says it is enabled; every
        /// command raises BeforeExecute (a handler may cancel the default) and AfterExecute.
        /// </summary>
        public static void RunCommand(string name, string args)
        {
            NamedCommand command = _ide.Table.Item(name);
            AddInHost owner = command.AddIn == null ? null : AddIns.FirstOrDefault(h => h.Instance == command.AddIn);
            if (owner != null)
            {
                vsCommandStatus status = owner.QueryStatus(command.Name);
                if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                {
                    Console.WriteLine("[IDE] command " + command.Name + " is not enabled (" + status + ")");
                    // A disabled add-in command is only reported and the method returns, whereas
                    // the IDE's ExecuteCommand throws a COMException saying the command is not
                    // available.
                    return;
                }
            }
            Console.WriteLine("[IDE] command " + command.Name + (args != "" ? " " + args : ""));
            bool cancel = false;
            Raise("CommandEvents.BeforeExecute", () => cancel = _ide.EventSet.Commands.RaiseBefore(command.Guid, command.ID, args, null));
            if (cancel)
                Console.WriteLine("[IDE] command " + command.Name + " was taken over by an add-in");
            else if (owner != null)
                owner.Exec(command.Name, args);
            else if (Builder.RunCommand(command.Name)) { }
            else
                Console.WriteLine("[IDE] command " + command.Name + " ran (the stand-in does nothing more for it)");
            Raise("CommandEvents.AfterExecute", () => _ide.EventSet.Commands.RaiseAfter(command.Guid, command.ID, args, null));
        }

        private static string Flags(vsCommandStatus status)
        {
            var names = Enum.GetValues(typeof(vsCommandStatus)).Cast<vsCommandStatus>()
                .Where(f => f != 0 && (status & f) == f).Select(f => f.ToString().Replace("vsCommandStatus", ""));
            return status == 0 ? "none" : string.Join("|", names);
        }

        // The IDE takes a command's bitmap by its id from the add-in assembly's own resources.
        private static string BitmapFound(AddInHost owner, string bitmap)
        {
            if (owner == null || bitmap == "") return "";
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom(owner.AssemblyPath);
                var image = new System.Resources.ResourceManager(assembly.GetName().Name, assembly).GetObject(bitmap) as Image;
                return image == null ? " (missing)" : " (" + image.Width + "x" + image.Height + ")";
            }
            catch (Exception e)
            {
                return " (missing: " + e.Message + ")";
            }
        }

        /// <summary>Prints the add-ins' commands, where their controls are, and the toolbars they made.</summary>
        private static void ListCommands()
        {
            var paths = new Dictionary<CommandBarModel, string>();
            Action<CommandBarModel, string> walk = null;
            walk = (bar, path) => { paths[bar] = path; foreach (var c in bar.Items) if (c.Popup != null) walk(c.Popup, path + " > " + c.Caption); };
            foreach (var bar in _ide.Bars.TopBars) walk(bar, bar.Name);
            foreach (NamedCommand c in _ide.Table.All.Where(c => c.AddIn != null))
            {
                AddInHost owner = AddIns.FirstOrDefault(h => h.Instance == c.AddIn);
                string status = owner != null && owner.Loaded ? Flags(owner.QueryStatus(c.Name)) : "add-in not loaded";
                Console.WriteLine("[Commands] " + c.Name + " \"" + c.ButtonText + "\" bitmap=" + (c.Bitmap == "" ? "none" : c.Bitmap)
                                  + BitmapFound(owner, c.Bitmap) + " style=" + c.Style.ToString().Replace("vsCommandStyle", "") + " status=" + status);
                foreach (var entry in paths)
                    foreach (var control in entry.Key.Items.Where(x => x.Command == c))
                        Console.WriteLine("[Commands]     on " + entry.Value + " at " + control.Index);
            }
            foreach (var bar in _ide.Bars.TopBars.Where(b => b.Temporary))
                Console.WriteLine("[Toolbar] " + bar.Name + " position=" + bar.Position + " row=" + bar.RowIndex + " visible=" + bar.Visible
                                  + " buttons=" + string.Join(", ", bar.Items.Select(i => i.Command != null ? i.Command.Name : i.Caption)));
        }
    }
}
