// Part of the IDE stand-in (see Program.cs): the IDE debugger. DTE.Debugger (transports, the
// processes a transport lists on a target, attach, stop, the mode) and the SVsShellDebugger
// service that packages launch through (IVsDebugger.LaunchDebugTargets). Nothing is really
// debugged: each launch and attach is printed as "[Debugger] ..." and puts the IDE in debug mode.
// The transports are "Default" and the port suppliers registered as Visual Studio 2010 keeps them
// (HKLM SOFTWARE\Microsoft\VisualStudio\10.0\AD7Metrics\PortSupplier\{guid}, value Name); a launch
// through a port supplier that is not registered fails as the IDE's does. The processes running on
// a target are given to the IDE with the option /TargetProcesses "<target> <pid> <name>;...".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace VisualStudioStandIn
{
    partial class Ide
    {
        private DebuggerModel _debugger;
        public DebuggerModel Debugger { get { return _debugger; } }
        public Dictionary<string, string> CommandLineOptions { get; private set; }

        private void AddDebugger(Dictionary<string, string> options)
        {
            CommandLineOptions = options;
            string processes;
            options.TryGetValue("TargetProcesses", out processes);
            _debugger = new DebuggerModel(this, processes);
            _services[typeof(SVsShellDebugger).GUID] = _debugger.Shell;
            _services[typeof(IVsDebugger).GUID] = _debugger.Shell;
        }
    }

    [Com(typeof(Debugger2), typeof(EnvDTE.Debugger))]
    class DebuggerModel
    {
        public static readonly Guid DefaultPort = new Guid("708C1ECA-FF48-11D2-904F-00C04FA302A1");
        private const string Metrics = @"SOFTWARE\Microsoft\VisualStudio\10.0\AD7Metrics";
        private readonly Ide _ide;
        private readonly List<TargetProcess> _running = new List<TargetProcess>();

        public DebuggerModel(Ide ide, string processes)
        {
            _ide = ide;
            Shell = new ShellDebugger(this);
            foreach (string entry in (processes ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 2) throw new ArgumentException("/TargetProcesses entry \"" + entry + "\" is not \"<target> <pid> <name>\"");
                int pid = p[1].StartsWith("0x") ? int.Parse(p[1].Substring(2), NumberStyles.HexNumber) : int.Parse(p[1]);
                _running.Add(new TargetProcess(this, p[0], pid, p.Length > 2 ? p[2] : ""));
            }
        }

        public ShellDebugger Shell { get; }

        // The name a component is registered under, or null when it is not registered.
        public static string Registered(string kind, Guid id)
        {
            if (kind == "PortSupplier" && id == DefaultPort) return "Default";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Metrics + "\\" + kind + "\\" + id.ToString("B")))
                return key == null ? null : (key.GetValue("Name") as string ?? "");
        }

        public TransportList Transports
        {
            get
            {
                var list = new List<TransportModel> { new TransportModel(DefaultPort, "Default") };
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Metrics + "\\PortSupplier"))
                    foreach (string name in key == null ? new string[0] : key.GetSubKeyNames())
                    {
                        Guid id;
                        if (Guid.TryParse(name, out id) && id != DefaultPort) list.Add(new TransportModel(id, Registered("PortSupplier", id)));
                    }
                return new TransportList(list);
            }
        }

        public ProcessList GetProcesses(TransportModel Transport, string TransportQualifier)
        {
            // The Default transport lists no processes in this stub, unlike the IDE, which lists
            // the local machine's running processes through it.
            var found = Transport.Guid == DefaultPort ? new List<TargetProcess>()
                : _running.Where(p => string.Equals(p.Target, TransportQualifier, StringComparison.OrdinalIgnoreCase)).ToList();
            Console.WriteLine("[Debugger] processes on \"" + TransportQualifier + "\" through " + Transport.Name + ": "
                              + (found.Count == 0 ? "none" : string.Join(", ", found.Select(p => "0x" + p.ProcessID.ToString("x") + " " + p.Name))));
            return new ProcessList(found);
        }

        public dbgDebugMode CurrentMode
        {
            // Never gives dbgBreakMode in this stub, while the IDE's CurrentMode reports break
            // mode whenever the debuggee is stopped at a breakpoint or exception.
            get { return _ide.IdeMode == vsIDEMode.vsIDEModeDebug ? dbgDebugMode.dbgRunMode : dbgDebugMode.dbgDesignMode; }
        }

        /// <summary>
        /// WaitForDesignMode is ignored here: the mode switches at once, while the IDE waits for
        /// design mode when it is true.
        /// </summary>
        public void Stop(bool WaitForDesignMode = true)
        {
            if (_ide.IdeMode != vsIDEMode.vsIDEModeDebug) return;
            _ide.IdeMode = vsIDEMode.vsIDEModeDesign;
            Console.WriteLine("[Debugger] stopped debugging; the IDE is in design mode");
        }

        internal void Started(string what)
        {
            _ide.IdeMode = vsIDEMode.vsIDEModeDebug;
            Console.WriteLine("[Debugger] " + what + "; the IDE is in debug mode");
        }
    }

    [Com(typeof(Transports))]
    class TransportList : IEnumerable
    {
        private readonly List<TransportModel> _list;
        public TransportList(List<TransportModel> list) { _list = list; }
        public int Count { get { return _list.Count; } }
        public TransportModel Item(object index) { return index is int n ? _list[n - 1] : _list.First(t => t.Name == index.ToString() || t.ID == index.ToString()); }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    [Com(typeof(Transport))]
    class TransportModel
    {
        public TransportModel(Guid id, string name) { Guid = id; Name = name; }
        public Guid Guid { get; }
        public string ID { get { return Guid.ToString("B").ToUpperInvariant(); } }
        public string Name { get; }
    }

    [Com(typeof(Processes))]
    class ProcessList : IEnumerable
    {
        private readonly List<TargetProcess> _list;
        public ProcessList(List<TargetProcess> list) { _list = list; }
        public int Count { get { return _list.Count; } }
        public TargetProcess Item(object index) { return _list[(int)index - 1]; }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    [Com(typeof(EnvDTE.Process), typeof(Process2))]
    class TargetProcess
    {
        private readonly DebuggerModel _debugger;
        public TargetProcess(DebuggerModel debugger, string target, int pid, string name) { _debugger = debugger; Target = target; ProcessID = pid; Name = name; }
        public string Target { get; }
        public int ProcessID { get; }
        public string Name { get; }
        public void Attach() { _debugger.Started("attached to process 0x" + ProcessID.ToString("x") + " " + Name + " on " + Target); }
    }

    /// <summary>SVsShellDebugger: records each launch it is handed.</summary>
    [Com(typeof(IVsDebugger))]
    class ShellDebugger
    {
        private readonly DebuggerModel _debugger;
        public ShellDebugger(DebuggerModel debugger) { _debugger = debugger; }

        public int LaunchDebugTargets(uint cTargets, IntPtr rgDebugTargetInfo)
        {
            int size = Marshal.SizeOf(typeof(Microsoft.VisualStudio.Shell.DebugTargetBlock));
            for (uint i = 0; i < cTargets; i++)
            {
                var block = (Microsoft.VisualStudio.Shell.DebugTargetBlock)Marshal.PtrToStructure(new IntPtr(rgDebugTargetInfo.ToInt64() + i * size), typeof(Microsoft.VisualStudio.Shell.DebugTargetBlock));
                VsDebugTargetInfo info = block.ToInfo();
                string engine = Registered("Engine", info.clsidCustom), port = Registered("PortSupplier", info.clsidPortSupplier);
                if (port == null)
                {
                    Console.WriteLine("[Debugger] launch of " + info.bstrExe + " failed: port supplier " + info.clsidPortSupplier.ToString("B") + " is not registered");
                    return unchecked((int)0x80004005);
                }
                _debugger.Started("launch " + info.dlo + ": exe=" + info.bstrExe + " args=" + info.bstrArg + " dir=" + info.bstrCurDir
                                  + " engine=" + info.clsidCustom.ToString("B") + " (" + (engine ?? "not registered") + ")"
                                  + " portsupplier=" + info.clsidPortSupplier.ToString("B") + " (" + port + ") port=" + info.bstrPortName
                                  + " env=" + info.bstrEnv + " flags=" + info.grfLaunch);
            }
            return 0;
        }

        private static string Registered(string kind, Guid id) { return DebuggerModel.Registered(kind, id); }
    }
}
