/*
 * Runs a Visual Studio package that connects the IDE's debugger to a custom debug engine for
 * projects built for the NGP_PLATFORM platform. On Initialize it caches the IDE's DTE automation
 * object and registers itself in the running object table under a fresh GUID. Launch requests
 * arriving through IVSIAddinSite are checked against that platform, read their settings from the
 * project configuration through NGPDebuggerProperties, are recorded in a DebugSessionData and then
 * handed to the debugger with a custom engine and port supplier. The glue interfaces read back the
 * recorded session, the startup project's current settings and a shared ProDGModeChangeNotify that
 * carries mode changes to COM subscribers.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;

namespace BELRAVEL
{
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)] // Info on this package for Help/About
    [Guid(GuidList.guidProDGPackagePkgString)]
    public sealed class ProDGPackage : Package, IVSIAddinSite, IProDGGlue, IProDGGlue2, IProDGGlue_DebugSessionInfo, IProDGGlue_RazorInfo
    {
        /// <summary>
        /// Configurations whose PlatformName differs from this exact string are refused by the
        /// launch methods and reported as not matching by IsStartupProjectProDG.
        /// </summary>
        private const string NGP_PLATFORM = "PSVita";

        /// <summary>
        /// Receives the registration cookie from RegisterActiveObject; it stays 0 if Initialize
        /// fails before that call.
        /// </summary>
        private UInt32 _register = 0;

        private DTE2 _dte = null;
        /// <summary>
        /// A single notifier whose mode and subscribers are shared by both the IProDGGlue and
        /// IProDGGlue2 views of this package.
        /// </summary>
        private ProDGModeChangeNotify _modechange = new ProDGModeChangeNotify();
        /// <summary>
        /// Generated once per package instance, used as the key for the object-table registration
        /// and passed as the environment string of every launch, and in core-dump launches as part
        /// of the port name.
        /// </summary>
        private Guid _regguid = Guid.NewGuid();
        /// <summary>
        /// Replaced with each successful launch request; until then every field holds the defaults
        /// from the DebugSessionData constructor.
        /// </summary>
        private DebugSessionData _debugdata = new DebugSessionData();

        /// <summary>
        /// Passed as the custom engine identifier in every launch.
        /// </summary>
        private Guid NGP_custom = new Guid("9738AA84-B5C5-458b-A897-8B52F465EF42");
        /// <summary>
        /// Used as the port supplier for launches and to pick the matching transport in
        /// DebugAttach.
        /// </summary>
        private Guid NGP_port = new Guid("91AB0E33-9B2D-4148-BA61-8DD8CFFC5943");

        public ProDGPackage()
        {
            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }

        protected override void Initialize()
        {
            try
            {
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
                // The base package is initialized before anything here asks it for services.
                base.Initialize();

                //Get DTE object for internal use
                BrineRel.DTEHelper.Init(GetDteObject());

                // Register PackageID in ROT
                NativeMethods.RegisterActiveObject(this, ref _regguid, 0, out _register);

            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Finds the DTE for this process in the running object table by its display name and
        /// caches it. Returns null when none is found, and the next call searches again.
        /// </summary>
        private DTE2 GetDteObject()
        {
            if (_dte != null)
                return _dte;

            try
            {
                // Only a DTE registered under version 10.0 and this process's own id matches; for
                // process id 4321 the name is "!VisualStudio.DTE.10.0:4321".
                string name = String.Format("!VisualStudio.DTE.10.0:{0}", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                System.Runtime.InteropServices.ComTypes.IBindCtx bindctx;
                NativeMethods.CreateBindCtx(0, out bindctx);
                System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
                bindctx.GetRunningObjectTable(out rot);
                System.Runtime.InteropServices.ComTypes.IEnumMoniker em;
                rot.EnumRunning(out em);
                System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Next returns 0 only while it fetched one moniker, so the loop ends when the
                // table runs out or after a match.
                while (em.Next(1, monikers, System.IntPtr.Zero) == 0 && _dte == null)
                {
                    string displayname = "";
                    monikers[0].GetDisplayName(bindctx, monikers[0], out displayname);
                    if (displayname == name)
                    {
                        object comobject;
                        rot.GetObject(monikers[0], out comobject);
                        _dte = comobject as DTE2;
                        break;
                    }
                }
                return _dte;
            }
            catch (Exception)
            {
                // Without the running object table (ole32 missing under Mono) the IDE's own SDTE
                // service gives the same DTE.
                return _dte = GetService(typeof(SDTE)) as DTE2;
            }
        }





        // IVSIAddinSite

        bool IVSIAddinSite.GetVsCommandLineOption(string Name, out string OptionValue)
        {
            // The shell's command-line service is queried for the named option.
            IVsAppCommandLine cmdline = (IVsAppCommandLine)GetService(typeof(SVsAppCommandLine));

            if (cmdline != null)
            {
                int found = 0;
                cmdline.GetOption(Name, out found, out OptionValue);
                // A non-zero found means the option was present on the command line; OptionValue
                // holds its value.
                return (found != 0);
            }
            else
            {
                // Without the service, the option is reported as absent.
                OptionValue = null; return false;
            }
        }

        void IVSIAddinSite.DebugLaunch(EnvDTE.Configuration Config,
                                    bool Selected,
                                    int iType,
                                    string CursorFile,
                                    int CursorLine,
                                    int CursorOffset
            )
        {
            if (Config == null)
                return;

            try
            {
                // Launches can come before Initialize has found a DTE, so the lookup is retried
                // here.
                if (_dte == null)
                    BrineRel.DTEHelper.Init(GetDteObject()); // create _dte to allow execution of command


                // Throwing here skips straight to the trace below, so a wrong platform neither
                // launches anything nor replaces the previous _debugdata.
                if (Config.PlatformName != NGP_PLATFORM)
                    throw new Exception("Invalid Platform: " + Config.PlatformName);

                // Stored before the launch so the IProDGGlue_DebugSessionInfo getters describe
                // this request even while the debugger starts.
                _debugdata = new DebugSessionData
                {
                    exe = BrineRel.NGPDebuggerProperties.GetDebugExePath(Config),
                    args = BrineRel.NGPDebuggerProperties.GetDebugArguments(Config),
                    working = BrineRel.NGPDebuggerProperties.GetWorkingDirectory(Config),
                    mapping = BrineRel.NGPDebuggerProperties.GetMappingFile(Config),
                    coredump = false
                };

                // dbgType bits: 2 for run to cursor, 1 for a step and 16 when Selected is true.
                // Run to cursor with Selected gives 2 | 16 = 18; STEPOVER without it gives 1. An
                // iType matching no case leaves dbgType at 0, the same as an unselected START.
                switch ((BrineRel.DebugType)iType)
                {
                    case BrineRel.DebugType.RUNTOCURSOR:
                        _debugdata.dbgType = 2u | (Selected ? 16u : 0u);
                        // Only this case fills in the cursor fields; every other launch keeps
                        // source empty and line and offset at -1.
                        _debugdata.source = CursorFile;
                        _debugdata.line = CursorLine;
                        _debugdata.offset = CursorOffset;
                        break;
                    case BrineRel.DebugType.START:
                        _debugdata.dbgType = (Selected ? 16u : 0u);
                        break;
                    case BrineRel.DebugType.STEPINTO:
                    case BrineRel.DebugType.STEPOVER:
                        _debugdata.dbgType = 1u | (Selected ? 16u : 0u);
                        break;
                }

                // The working directory stays in _debugdata and is only read back through
                // WorkingDirectory; the process starts in the executable's own folder.
                VsDebugTargetInfo info = new VsDebugTargetInfo
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(VsDebugTargetInfo)),
                    dlo = DEBUG_LAUNCH_OPERATION.DLO_CreateProcess,
                    bstrExe = _debugdata.exe,
                    bstrCurDir = System.IO.Path.GetDirectoryName(_debugdata.exe),
                    bstrArg = _debugdata.args,
                    fSendStdoutToOutputWindow = 0,
                    clsidCustom = NGP_custom,
                    clsidPortSupplier = NGP_port,
                    grfLaunch = 0,
                    bstrEnv = _regguid.ToString(),
                    bstrPortName = BrineRel.NGPDebuggerProperties.GetDebugTarget(Config)
                };

                VsShellUtilities.LaunchDebugger(this, info);
            }
            catch (Exception e)
            {
                // Any failure, including the platform check, is only traced; the caller gets no
                // error.
                Trace.WriteLine(String.Format("Exception : {0}", e.Message));
            }

        }

        void IVSIAddinSite.CoreDumpLaunch(EnvDTE.Configuration Config,
                                    bool Selected)
        {
            if (Config == null)
                return;

            try
            {
                if (_dte == null)
                    BrineRel.DTEHelper.Init(GetDteObject()); // create _dte to allow execution of command


                if (Config.PlatformName != NGP_PLATFORM)
                    throw new Exception("Invalid Platform: " + Config.PlatformName);

                // Unlike DebugLaunch, the cursor fields keep their defaults and dbgType can only
                // be 16 or 0.
                _debugdata = new DebugSessionData
                {
                    exe = BrineRel.NGPDebuggerProperties.GetDebugExePath(Config),
                    args = BrineRel.NGPDebuggerProperties.GetDebugArguments(Config),
                    working = BrineRel.NGPDebuggerProperties.GetWorkingDirectory(Config),
                    mapping = BrineRel.NGPDebuggerProperties.GetMappingFile(Config),
                    coredump = true,
                    dbgType = (Selected ? 16u : 0u)
                };

                VsDebugTargetInfo info = new VsDebugTargetInfo
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(VsDebugTargetInfo)),
                    dlo = DEBUG_LAUNCH_OPERATION.DLO_CreateProcess,
                    bstrExe = _debugdata.exe,
                    bstrCurDir = System.IO.Path.GetDirectoryName(_debugdata.exe),
                    bstrArg = _debugdata.args,
                    fSendStdoutToOutputWindow = 0,
                    clsidCustom = NGP_custom,
                    clsidPortSupplier = NGP_port,
                    grfLaunch = 0,
                    bstrEnv = _regguid.ToString(),
                    bstrPortName = string.Format("PSP2_CoreDump_{0}", _regguid.ToString())
                };

                VsShellUtilities.LaunchDebugger(this, info);
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Exception : {0}", e.Message));
            }
        }

        void IVSIAddinSite.DebugAttach(string Target, int ProcessId)
        {
            try
            {
                // _dte is used as is, without the retry in the launch methods; if it is null, the
                // resulting exception is only traced.
                Debugger2 dbg = (Debugger2)_dte.Debugger;

                foreach (Transport transport in dbg.Transports)
                {
                    Guid id = new Guid(transport.ID);
                    // Only transports whose ID parses to NGP_port are searched for the process.
                    if (id == NGP_port)
                    {
                        foreach (EnvDTE.Process ngpproc in dbg.GetProcesses(transport, Target))
                        {
                            if (ngpproc.ProcessID == ProcessId)
                            {
                                // The first process with a matching id is attached, and the search
                                // stops; if none matches, nothing happens.
                                ngpproc.Attach();
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception : " + e.Message);
            }
        }





        // IProDGGlue

        public BELRAVEL.ProDGMode GetProDGMode()
        {
            return _modechange.ProDGModeChange;
        }

        public bool SetProDGMode(BELRAVEL.ProDGMode newmode)
        {
            // Asking for the current mode succeeds without raising an event.
            if (newmode == _modechange.ProDGModeChange)
                return true;

            // A change is allowed only into or out of design mode, so moving between two modes
            // that are both not design returns false and keeps the current mode.
            if (_modechange.ProDGModeChange == ProDGMode.prodgModeDesign ||
                newmode == ProDGMode.prodgModeDesign)
            {
                _modechange.ProDGModeChange = newmode;
                return true;
            }
            return false;
        }

        public string GetExecutablePath()
        {
            // Returns what the last successful launch recorded, or "" if there has been none.
            return _debugdata.exe;
        }

        public string GetDebugArgs()
        {
            return _debugdata.args;
        }

        public uint GetDebugMode()
        {
            return _debugdata.dbgType;
        }

        public bool IsStartupProjectProDG()
        {
            try
            {
                // Reads the startup project's active configuration again on every call, so the
                // answer follows the current solution state.
                Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                return config.PlatformName == NGP_PLATFORM;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                // Any failure, such as when no startup configuration can be read, counts as not
                // matching.
                return false;
            }
        }

        public string GetStartUpProjectExePath()
        {
            try
            {
                Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                return BrineRel.NGPDebuggerProperties.GetDebugExePath(config);
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                // Failures give an empty path rather than an exception.
                return "";
            }
        }

        public object GetEvents()
        {
            // Callers get the shared notifier object itself, so they subscribe to the same events
            // the mode setter raises.
            return _modechange;
        }

        public object DTE
        {
            get { return _dte; }
        }





        // IProDGGlue2

        BELRAVEL.ProDGMode IProDGGlue2.ProDGMode
        {
            get { return _modechange.ProDGModeChange; }
        }

        object IProDGGlue2.Events
        {
            get { return _modechange; }
        }





        // IProDGGlue_DebugSessionInfo

        string IProDGGlue_DebugSessionInfo.ExecutablePath
        {
            get { return _debugdata.exe; }
        }

        string IProDGGlue_DebugSessionInfo.DebugArgs
        {
            get { return _debugdata.args; }
        }

        uint IProDGGlue_DebugSessionInfo.DebugMode
        {
            get { return _debugdata.dbgType; }
        }

        string IProDGGlue_DebugSessionInfo.CursorSourceFile
        {
            get { return _debugdata.source; }
        }

        long IProDGGlue_DebugSessionInfo.CursorFileLine
        {
            get { return _debugdata.line; }
        }

        long IProDGGlue_DebugSessionInfo.CursorCharOffset
        {
            get { return _debugdata.offset; }
        }

        string IProDGGlue_DebugSessionInfo.WorkingDirectory
        {
            get { return _debugdata.working; }
        }

        bool IProDGGlue_DebugSessionInfo.CoreDumpSession
        {
            get { return _debugdata.coredump; }
        }

        string IProDGGlue_DebugSessionInfo.MappingFile
        {
            get { return _debugdata.mapping; }
        }

        public bool AttachToProcess(string targetId, UInt64 processId)
        {
            try
            {
                // Quotes the target and writes the process id in lowercase hex: target "devkit"
                // and id 255 give "\"devkit\" 0xff".
                string args = string.Format("\"{0}\" 0x{1:x}", targetId, processId);
                // The attach runs as an IDE command; if _dte is null or the command fails, the
                // method returns false.
                _dte.ExecuteCommand("BrineRel.Connect.AttachToProcess", args);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }





        // IProDGGlue_RazorInfo

        bool IProDGGlue_RazorInfo.IsStartupProjectProDG
        {
            // Delegates to the public method, so both views share its error handling.
            get { return IsStartupProjectProDG(); }
        }

        string IProDGGlue_RazorInfo.StartUpProjectExePath
        {
            get { return GetStartUpProjectExePath(); }
        }

        string IProDGGlue_RazorInfo.StartUpProjectArgsRazor
        {
            // Each of these properties reads the startup project's active configuration anew and
            // turns any failure into "" or false.
            get
            {
                try
                {
                    Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                    return BrineRel.NGPDebuggerProperties.GetDebugArguments(config);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                    return "";
                }
            }
            // Assigned values are ignored; the arguments always come from the configuration.
            set {}
        }

        bool IProDGGlue_RazorInfo.StartUpProjectReboot
        {
            get
            {
                try
                {
                    Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                    return BrineRel.NGPDebuggerProperties.GetDebugReboot(config);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                    return false;
                }
            }
        }

        string IProDGGlue_RazorInfo.WorkingDirectory
        {
            get
            {
                try
                {
                    Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                    return BrineRel.NGPDebuggerProperties.GetWorkingDirectory(config);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                    return "";
                }
            }
        }

        string IProDGGlue_RazorInfo.Target
        {
            get
            {
                try
                {
                    Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                    return BrineRel.NGPDebuggerProperties.GetDebugTarget(config);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                    return "";
                }
            }
        }

        string IProDGGlue_RazorInfo.MappingFile
        {
            get
            {
                try
                {
                    Configuration config = BrineRel.DTEHelper.GetProjectActiveConfiguration(BrineRel.DTEHelper.StartupProject);
                    return BrineRel.NGPDebuggerProperties.GetMappingFile(config);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("Exception : {0}", e.Message));
                    return "";
                }
            }
        }
    }

    /// <summary>
    /// Holds the settings of the last launch request, which the package's session getters read
    /// back.
    /// </summary>
    class DebugSessionData
    {
        public DebugSessionData()
        {
            dbgType = 0;
            exe = args = source = working = mapping = "";
            // -1 marks that no cursor position was given; only run-to-cursor launches set real
            // values.
            line = offset = -1;
            coredump = false;
        }

        public uint dbgType { get; set; }
        public string exe { get; set; }
        public string args { get; set; }
        public string source { get; set; }
        public Int64 line { get; set; }
        public Int64 offset { get; set; }
        public string working { get; set; }
        public string mapping { get; set; }
        public bool coredump { get; set; }
    }
}
