// Part of the IDE stand-in (see Program.cs): the automation object (DTE) the add-in is given, with
// its events, options, Output window and the services the shell answers through QueryService.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioStandIn
{
    [Com(typeof(DTE2), typeof(DTE), typeof(IOleServiceProvider))]
    partial class Ide
    {
        private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();

        public Ide(string commandLine, Dictionary<string, string> options, IntPtr mainWindow)
        {
            CommandLineArguments = commandLine;
            Bars = new CommandBarSet();
            Table = new CommandTable(this);
            EventSet = new EventHub();
            Output = new OutputWindowModel();
            TheSolution = new SolutionModel(this);
            Window = new MainWindowModel(mainWindow);
            Shell = new ShellModel(this);
            var cmdline = new AppCommandLine(options);
            _services[typeof(SVsShell).GUID] = Shell;
            _services[typeof(IVsShell).GUID] = Shell;
            _services[typeof(SVsAppCommandLine).GUID] = cmdline;
            _services[typeof(IVsAppCommandLine).GUID] = cmdline;
            _services[typeof(Microsoft.VisualStudio.Shell.Interop.SDTE).GUID] = this;
            AddDebugger(options);
        }

        public CommandBarSet Bars { get; }
        public CommandTable Table { get; }
        public EventHub EventSet { get; }
        public OutputWindowModel Output { get; }
        public SolutionModel TheSolution { get; }
        public MainWindowModel Window { get; }
        public ShellModel Shell { get; }
        public Action<string, string> CommandRunner { get; set; }
        public vsIDEMode IdeMode { get; set; } = vsIDEMode.vsIDEModeDesign;

        public string Name { get { return "Microsoft Visual Studio"; } }
        public string Version { get { return "10.0"; } }
        public string CommandLineArguments { get; }
        public CommandTable Commands { get { return Table; } }
        public CommandBarSet CommandBars { get { return Bars; } }
        public EventHub Events { get { return EventSet; } }
        public SolutionModel Solution { get { return TheSolution; } }
        public MainWindowModel MainWindow { get { return Window; } }
        public ToolWindowSet ToolWindows { get { return new ToolWindowSet(Output); } }
        public vsIDEMode Mode { get { return IdeMode; } }
        public EditorModel Editor { get; } = new EditorModel();
        public object ActiveSolutionProjects { get { return Editor.SelectedProjects(TheSolution); } }
        public SelectionList SelectedItems { get { return new SelectionList(Editor); } }
        public DocumentList Documents { get { return new DocumentList(Editor); } }
        public DocumentModel ActiveDocument { get { return Editor.Active; } }
        public FileOpener ItemOperations { get { return new FileOpener(Editor); } }
        /// <summary>
        /// Only the name VCProjects is answered here, and any other name throws ArgumentException,
        /// whereas the IDE's GetObject also answers other project-model names such as
        /// CSharpProjects and VBProjects.
        /// </summary>
        public object GetObject(string Name) { return Name == "VCProjects" ? new VCProjectsObject(TheSolution) : throw new ArgumentException("No object " + Name); }

        // DTE.Properties["Environment", page]: the IDE's own options.
        public OptionPage get_Properties(string Category, string Page)
        {
            return OptionPage.Get(Category + "\\" + Page);
        }

        public void ExecuteCommand(string CommandName, string CommandArgs = "")
        {
            CommandRunner(CommandName, CommandArgs);
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service;
            ppvObject = IntPtr.Zero;
            if (!_services.TryGetValue(guidService, out service)) return unchecked((int)0x80004002);
            // The riid argument is ignored and the IUnknown of the wrapped service is handed back,
            // whereas a COM service provider returns the interface that riid asks for.
            ppvObject = Marshal.GetIUnknownForObject(Com.Wrap(service));
            return 0;
        }
    }

    [Com(typeof(Events), typeof(Events2))]
    class EventHub
    {
        public CommandEventSource Commands { get; } = new CommandEventSource();
        public BuildEventSource Build { get; } = new BuildEventSource();
        public SolutionEventSource Solution { get; } = new SolutionEventSource();
        public DteEventSource Dte { get; } = new DteEventSource();

        // Events.CommandEvents[guid, id]: one source; the GUID of zeros with id 0 means every command.
        public CommandEventSource get_CommandEvents(string Guid = "{00000000-0000-0000-0000-000000000000}", int ID = 0) { return Commands; }
        public BuildEventSource BuildEvents { get { return Build; } }
        public SolutionEventSource SolutionEvents { get { return Solution; } }
        public DteEventSource DTEEvents { get { return Dte; } }
    }

    [Com(typeof(CommandEvents))]
    class CommandEventSource
    {
        public event _dispCommandEvents_BeforeExecuteEventHandler BeforeExecute;
        public event _dispCommandEvents_AfterExecuteEventHandler AfterExecute;

        public bool RaiseBefore(string guid, int id, object customIn, object customOut)
        {
            bool cancel = false;
            BeforeExecute?.Invoke(guid, id, customIn, customOut, ref cancel);
            return cancel;
        }

        public void RaiseAfter(string guid, int id, object customIn, object customOut)
        {
            AfterExecute?.Invoke(guid, id, customIn, customOut);
        }
    }

    [Com(typeof(BuildEvents))]
    class BuildEventSource
    {
        public event _dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;
        public event _dispBuildEvents_OnBuildProjConfigBeginEventHandler OnBuildProjConfigBegin;
        public event _dispBuildEvents_OnBuildProjConfigDoneEventHandler OnBuildProjConfigDone;

        public void RaiseBegin(vsBuildScope scope, vsBuildAction action) { OnBuildBegin?.Invoke(scope, action); }
        public void RaiseDone(vsBuildScope scope, vsBuildAction action) { OnBuildDone?.Invoke(scope, action); }
        public void RaiseProjBegin(string project, string projectConfig, string platform, string solutionConfig) { OnBuildProjConfigBegin?.Invoke(project, projectConfig, platform, solutionConfig); }
        public void RaiseProjDone(string project, string projectConfig, string platform, string solutionConfig, bool success) { OnBuildProjConfigDone?.Invoke(project, projectConfig, platform, solutionConfig, success); }
    }

    [Com(typeof(SolutionEvents))]
    class SolutionEventSource
    {
        public event _dispSolutionEvents_OpenedEventHandler Opened;
        public event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
        public event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
        /// <summary>
        /// Of these events only Opened, BeforeClosing and AfterClosing have a Raise method, so
        /// handlers on QueryCloseSolution and on the project and rename events are never called by
        /// this stub, unlike the IDE, which raises them as solutions and projects change.
        /// </summary>
        public event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
        public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
        public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;
        public event _dispSolutionEvents_ProjectRenamedEventHandler ProjectRenamed;
        public event _dispSolutionEvents_RenamedEventHandler Renamed;

        public void RaiseOpened() { Opened?.Invoke(); }
        public void RaiseBeforeClosing() { BeforeClosing?.Invoke(); }
        public void RaiseAfterClosing() { AfterClosing?.Invoke(); }
    }

    [Com(typeof(DTEEvents))]
    class DteEventSource
    {
        public event _dispDTEEvents_OnStartupCompleteEventHandler OnStartupComplete;
        public event _dispDTEEvents_OnBeginShutdownEventHandler OnBeginShutdown;
        /// <summary>
        /// ModeChanged and OnMacrosRuntimeReset have no Raise method, so setting IdeMode raises
        /// nothing here, while the IDE raises ModeChanged when it enters or leaves debugging.
        /// </summary>
        public event _dispDTEEvents_ModeChangedEventHandler ModeChanged;
        public event _dispDTEEvents_OnMacrosRuntimeResetEventHandler OnMacrosRuntimeReset;

        public void RaiseStartupComplete() { OnStartupComplete?.Invoke(); }
        public void RaiseBeginShutdown() { OnBeginShutdown?.Invoke(); }
    }

    [Com(typeof(Window))]
    class MainWindowModel
    {
        private readonly IntPtr _handle;
        public MainWindowModel(IntPtr handle) { _handle = handle; }
        public int HWnd { get { return _handle.ToInt32(); } }
        public string Caption { get { return "IDE stand-in"; } }
        public bool Visible { get { return true; } }
        /// <summary>
        /// Activate does nothing, and Caption and Visible are fixed values, unlike the IDE's main
        /// window, which is brought to the front and reports its real title and state.
        /// </summary>
        public void Activate() { }
    }

    /// <summary>The IDE's options pages (Tools>Options>Environment), with the IDE's defaults.</summary>
    [Com(typeof(Properties))]
    class OptionPage : IEnumerable
    {
        private static readonly Dictionary<string, OptionPage> Pages = new Dictionary<string, OptionPage>(StringComparer.OrdinalIgnoreCase);
        private readonly List<OptionValue> _values = new List<OptionValue>();

        public static OptionPage Get(string name)
        {
            OptionPage page;
            if (!Pages.TryGetValue(name, out page))
            {
                // An unknown Category\Page gives a new empty page, kept for later calls, whereas
                // the IDE's Properties throws for a category or page it does not have.
                page = new OptionPage();
                if (name.Equals("Environment\\ProjectsAndSolution", StringComparison.OrdinalIgnoreCase))
                {
                    page._values.Add(new OptionValue("ConcurrentBuilds", Environment.ProcessorCount));
                    page._values.Add(new OptionValue("OnRunWhenOutOfDate", 4));
                    page._values.Add(new OptionValue("OnRunWhenErrors", 4));
                }
                Pages[name] = page;
            }
            return page;
        }

        public OptionValue Item(object index)
        {
            OptionValue v = index is int n ? _values.ElementAtOrDefault(n - 1) : _values.FirstOrDefault(p => p.Name == index.ToString());
            if (v == null) throw new ArgumentException("Property \"" + index + "\" not found.");
            return v;
        }

        public int Count { get { return _values.Count; } }
        public IEnumerator GetEnumerator() { return _values.ToList().GetEnumerator(); }
    }

    [Com(typeof(Property))]
    class OptionValue
    {
        private object _value;
        public OptionValue(string name, object value) { Name = name; _value = value; }
        public string Name { get; }
        public object Value { get { return _value; } set { _value = value; Console.WriteLine("[IDE] option " + Name + " = " + value); } }
    }

    [Com(typeof(ToolWindows))]
    class ToolWindowSet
    {
        private readonly OutputWindowModel _output;
        public ToolWindowSet(OutputWindowModel output) { _output = output; }
        public OutputWindowModel OutputWindow { get { return _output; } }
    }

    /// <summary>The Output window: each pane's text is printed to stdout as it is written.</summary>
    [Com(typeof(OutputWindow))]
    class OutputWindowModel
    {
        private readonly List<OutputPane> _panes = new List<OutputPane>();
        public event Action<string, string> Written;

        public OutputWindowModel()
        {
            _panes.Add(new OutputPane(this, "Build"));
            _panes.Add(new OutputPane(this, "Debug"));
        }

        public OutputPaneList OutputWindowPanes { get { return new OutputPaneList(this); } }
        public List<OutputPane> Panes { get { return _panes; } }

        internal void Write(OutputPane pane, string text)
        {
            pane.Text.Append(text);
            foreach (string line in text.TrimEnd('\n').Split('\n'))
                Console.WriteLine("[Output " + pane.Name + "] " + line.TrimEnd('\r'));
            Written?.Invoke(pane.Name, text);
        }
    }

    [Com(typeof(OutputWindowPanes))]
    class OutputPaneList : IEnumerable
    {
        private readonly OutputWindowModel _window;
        public OutputPaneList(OutputWindowModel window) { _window = window; }

        public OutputPane Item(object index)
        {
            OutputPane pane = index is int n ? _window.Panes.ElementAtOrDefault(n - 1) : _window.Panes.FirstOrDefault(p => p.Name == index.ToString());
            if (pane == null) throw new ArgumentException("Output pane \"" + index + "\" not found.");
            return pane;
        }

        public OutputPane Add(string Name)
        {
            var pane = new OutputPane(_window, Name);
            _window.Panes.Add(pane);
            return pane;
        }

        public int Count { get { return _window.Panes.Count; } }
        public IEnumerator GetEnumerator() { return _window.Panes.ToList().GetEnumerator(); }
    }

    [Com(typeof(OutputWindowPane))]
    class OutputPane
    {
        private readonly OutputWindowModel _window;
        public OutputPane(OutputWindowModel window, string name) { _window = window; Name = name; }
        public string Name { get; }
        public System.Text.StringBuilder Text { get; } = new System.Text.StringBuilder();
        public void OutputString(string Text) { _window.Write(this, Text); }
        public void Clear() { Text.Clear(); Console.WriteLine("[Output " + Name + "] (cleared)"); }
        /// <summary>
        /// Activate does nothing here, while the IDE's OutputWindowPane.Activate makes that pane
        /// the one shown in the Output window.
        /// </summary>
        public void Activate() { }
    }

    /// <summary>IVsAppCommandLine: the /Name value options the IDE was started with.</summary>
    [Com(typeof(IVsAppCommandLine))]
    class AppCommandLine
    {
        private readonly Dictionary<string, string> _options;
        public AppCommandLine(Dictionary<string, string> options) { _options = options; }

        public int GetOption(string pszOptionName, out int pfPresent, out string pbstrOptionValue)
        {
            string value;
            pfPresent = _options.TryGetValue(pszOptionName, out value) ? 1 : 0;
            pbstrOptionValue = value;
            return 0;
        }
    }
}
