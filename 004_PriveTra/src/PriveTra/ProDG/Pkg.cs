/*
 * Pkg is a Visual Studio package that registers itself in the running object table under a GUID
 * generated for each instance. It then links an attached add-in site to COM clients that use the
 * glue interfaces. Initialize reads the command line to mark a core-dump session in coredata.
 * DebugLaunch stores its arguments in debugdata, then starts the debugger with that GUID in the
 * environment field. The glue getters either read debugdata and coredata back or forward to the
 * site held in vsiaddin. The mode lives in modechange, which the mode methods and the Events
 * members share.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;
using System.Globalization;

namespace PriveTra.ProDG
{
	//
	// Additional registration information
	//
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration(false, "#110", "#112", "1.0", IconResourceID = 400)]
	[ProvideLoadKey("Standard", "1.0", "ProDG Package", "PriveTra", 104)]
    [Microsoft.VisualStudio.Shell.DefaultRegistryRootAttribute("Software\\Microsoft\\VisualStudio\\9.0")]
	[Guid(GuidList.guidProDGPackagePkgString)]
    public sealed class Pkg : Package, IVSIAddinSite, IProDGGlue, IProDGGlue2, IProDGGlue_DebugSessionInfo, IProDGGlue_RazorInfo
	{
        //
        // Registration handle for ActiveX object
        //
		private int register;
		/// <summary>
		/// Stays null until VsiAddinAttach succeeds; most forwarding members below test it for null
		/// before calling through it.
		/// </summary>
		private IProDGGlueSite vsiaddin;
        /// <summary>
        /// One object both holds the current mode and is handed out as the event source, so a
        /// change made through SetProDGMode reaches whoever subscribed via GetEvents or
        /// IProDGGlue2.Events.
        /// </summary>
        private ProDGModeChangeNotify modechange = new ProDGModeChangeNotify();
        /// <summary>
        /// Random for each package instance. It is the CLSID passed to RegisterActiveObject, the
        /// bstrEnv text of each launch, and part of the core-dump port name.
        /// </summary>
        private Guid regguid = Guid.NewGuid();
        /// <summary>
        /// Starts with empty strings and line/offset of -1 until the first DebugLaunch overwrites
        /// every field.
        /// </summary>
        private DebugSessionData debugdata = new DebugSessionData();
		/// <summary>
		/// NULL_PLATFORM means a normal session; Initialize or CoreDumpDebugProject switch it to a
		/// core-dump platform.
		/// </summary>
		private CoreDumpSessionData coredata = new CoreDumpSessionData();

		//
		// Default constructor of the package.
		// Inside this method you can place any initialization code that does not require 
		// any Visual Studio service because at this point the package object is created but 
		// not sited yet inside Visual Studio environment. The place to do all the other 
		// initialization is the Initialize method.
		//
		public Pkg()
		{
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
		}

        /// <summary>
        /// P/Invoke entry points into the OLE libraries; RegisterActiveObject binds an object to a
        /// CLSID in the running object table, where GetActiveObject callers can find it.
        /// </summary>
        private class Ole32
        {
	        [DllImport("ole32.dll")]
	        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
 
	        [DllImport("oleaut32.dll")]
	        public static extern int RegisterActiveObject(
		        [MarshalAs(UnmanagedType.IUnknown)] object punk,
		        ref Guid rclsid,
		        uint dwFlags,
		        out int pdwRegister);
        }
 
		//
		// Initialization code that relies on services provided by VisualStudio.
		//
		protected override void Initialize()
		{
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
			// Base package initialization runs first, before services are requested below.
			base.Initialize();

			//
			// Register as active object, so we can call upon COM interfaces
			// form the editor area.
			//
			Ole32.RegisterActiveObject(this, ref regguid, 0, out register);

            //
            // Safety-first, check that VisualStudio is capable of providing the information we need
            //
            IVsAppCommandLine cmdLine = (IVsAppCommandLine)GetService(typeof(IVsAppCommandLine));
            // GetService returns null when the shell offers no such service; core-dump detection
            // is then skipped and coredata stays NULL_PLATFORM.
            if (cmdLine != null)
            {
                //
                // Was this a Playstation Core dump?
                //
                int present = 0;
                string value;
                // present comes back nonzero only when the switch appears on the command line, and
                // value then holds its argument.
                cmdLine.GetOption("PSP2CoreDump", out present, out value);
                if (present != 0)
                {
                    coredata.platform = CoreDumpSessionData.Platform.PSP2;
                    // A relative path is resolved against the process's current directory, so
                    // "dumps\a.core" becomes that directory plus "dumps\a.core"; rooted paths are
                    // kept as given.
                    coredata.dumpfile = (Path.IsPathRooted(value)) ? value : Path.GetFullPath(value);
                }
            }
		}

        /// <summary>
        /// A cast failure is swallowed, leaving vsiaddin at its previous value, which is null if no
        /// attach has succeeded yet.
        /// </summary>
        void IVSIAddinSite.VsiAddinAttach(object Addin)
        {
            try
            {
                vsiaddin = (IProDGGlueSite)Addin;
            }
            catch
            {
            }
        }

        //
        // Trigger a debug application launch
        //
		void IVSIAddinSite.DebugLaunch(uint grfLaunch, ref Guid clsidCustom, ref Guid clsidPortSupplier, string Executable, string Args, string Target, string SourcePath, long Line, long CharOffset, string WorkingDir, string Mapping)
		{
            // The values are stored before the launch is attempted, so the DebugSessionInfo
            // getters report them even if the launch below throws.
            debugdata.dbgType = grfLaunch;
            debugdata.exe = Executable;
            debugdata.args = Args;
            debugdata.source = SourcePath;
            debugdata.line = Line;
            debugdata.offset = CharOffset;
            debugdata.working = WorkingDir;
            debugdata.mapping = Mapping;

            try
            {
                VsDebugTargetInfo info = new VsDebugTargetInfo();
                // cbSize must equal the marshalled size of the structure for the shell to accept
                // it.
                info.cbSize = (uint)Marshal.SizeOf(info);

                info.dlo = DEBUG_LAUNCH_OPERATION.DLO_CreateProcess;

                info.bstrExe = Executable;
                // The launched process runs in the executable's own folder; the WorkingDir
                // argument is only kept in debugdata.
                info.bstrCurDir = Path.GetDirectoryName(Executable);
                info.bstrArg = Args;
                info.fSendStdoutToOutputWindow = 0;
                info.clsidCustom = clsidCustom;
                info.clsidPortSupplier = clsidPortSupplier;
                // The caller's grfLaunch is not passed to the shell; it survives only as
                // debugdata.dbgType for GetDebugMode and DebugMode.
                info.grfLaunch = 0;
                // The environment field carries this instance's regguid text rather than an
                // environment block.
                info.bstrEnv = regguid.ToString();

                // A normal session connects to Target. A core-dump session ignores Target and
                // builds a port name, e.g. PSP2 gives "PSP2_CoreDump_" followed by the hyphenated
                // 36-character regguid.
                if (coredata.platform == CoreDumpSessionData.Platform.NULL_PLATFORM)
                {
                    info.bstrPortName = Target;
                }
                else
                {
                    info.bstrPortName = String.Format("{0}_CoreDump_{1}", coredata.platform, regguid.ToString());
                }

                // Launch the debugger
                VsShellUtilities.LaunchDebugger(this, info);
            }
            catch (System.Exception e)
            {
                // Failures are only traced; the caller receives no error.
                Trace.WriteLine("Exception : "+e.Message);
            }
		}

		void IVSIAddinSite.DebugAttach(ref Guid clsidCustom, ref Guid clsidPortSupplier, string Target, UInt64 ProcessId)
		{
            try
            {
				// The DTE property goes through vsiaddin, so without an attached site this throws
				// and ends in the catch below.
				DTE dte = this.DTE as DTE;
				Debugger2 dbg = (Debugger2)dte.Debugger;
				Transports transports = dbg.Transports;

                foreach (Transport transport in transports)
				{
                    // A transport's ID is a GUID string and is compared as a Guid with
                    // clsidPortSupplier to pick the transport.
                    Guid guid = new Guid(transport.ID);

					if (guid == clsidPortSupplier)
					{
                        foreach (EnvDTE.Process process in dbg.GetProcesses(transport, Target))
						{
							// ProcessID is an int, so the 64-bit id is truncated unchecked and
							// only its low 32 bits are compared; every matching process is
							// attached, with no early exit.
							if (process.ProcessID == unchecked((int)(ProcessId)))
							{
								process.Attach();
							}
						}
					}
				}
			}
            catch (System.Exception e)
            {
                Trace.WriteLine("Exception : " + e.Message);
            }
		}

        /// <summary>
        /// Returns false and leaves both ref arguments untouched in a normal session.
        /// </summary>
        bool IVSIAddinSite.WasCoreDumpInitiated(ref int Platform, ref string DumpFile)
        {
            if (coredata.platform == CoreDumpSessionData.Platform.NULL_PLATFORM)
            {
                return false;
            }

            Platform = (int)coredata.platform;
            DumpFile = coredata.dumpfile;
            return true;
        }

        void IVSIAddinSite.CoreDumpDebugProject(int Platform, string DumpFile)
        {
            // The int is cast without checking; any value other than -1 makes CoreDumpSession true
            // and changes the port name of later launches.
            coredata.platform = (CoreDumpSessionData.Platform)Platform;
            coredata.dumpfile = DumpFile;
        }

        //
        // Glue interface implementation, this is strictly for ActiveX, and is
        // not used in VSI
        //
        public bool AttachToProcess(string targetId, ulong processId)
        {
            DTE dte = this.DTE as DTE;
            // Builds a quoted target followed by a hex id, e.g. targetId dev1 and processId 255
            // give "dev1" 0xff.
            string cmd = string.Format("\"{0}\" 0x{1:x}", targetId, processId);

            dte.ExecuteCommand("VSIAddIn.Connect9.AttachToProcess", cmd);

            // Returns true whatever the command does; errors from ExecuteCommand surface as
            // exceptions.
            return true;
        }

        public ProDGMode GetProDGMode()
        {
            return modechange.ProDGModeChange;
        }

        /// <summary>
        /// Asking for the current mode succeeds without raising an event. Moves into or out of
        /// Design are accepted and notify subscribers through the modechange setter. Debug to Perf,
        /// or the reverse, returns false, so such a change takes two steps through Design.
        /// </summary>
        public bool SetProDGMode(ProDGMode newmode)
        {
            if (newmode == modechange.ProDGModeChange)
            {
                return true;
            }

            if (modechange.ProDGModeChange == ProDGMode.prodgModeDesign || newmode == ProDGMode.prodgModeDesign)
            {
                modechange.ProDGModeChange = newmode;
                return true;
            }
            
            //
            // Open transition from debug to performance not allowed
            //
            return false;
        }

        public string GetExecutablePath()
        {
            return debugdata.exe;
        }

        public string GetDebugArgs()
        {
            return debugdata.args;
        }

        public UInt32 GetDebugMode()
        {
            return debugdata.dbgType;
        }

        public bool IsStartupProjectProDG()
        {
            if (vsiaddin == null)
            {
                return false;
            }

            try
            {
                return vsiaddin.IsStartupProjectProDG();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the RazorInfo property of the same purpose, no try/catch wraps this call, so
        /// exceptions from the site reach the caller.
        /// </summary>
        public string GetStartUpProjectExePath()
        {
            if (vsiaddin == null)
            {
                return "";
            }

            return vsiaddin.GetStartUpProjectExePath();
        }

        /// <summary>
        /// Returns the shared modechange instance, which is the COM-visible source of
        /// IProDGModeChangeEvents.
        /// </summary>
        public object GetEvents()
        {
            return modechange;
        }

        //
        // Expose interface for DTE, late-bound VSI
        // requires access to DTE through VISX
        //
        public object DTE
        {
            get
            {
                // Requires VsiAddinAttach to have run; with vsiaddin null this access throws.
                return vsiaddin.DTE;
            }
        }

        ProDGMode IProDGGlue2.ProDGMode
        {
            get
            {
                return modechange.ProDGModeChange;
            }
        }

        object IProDGGlue2.Events
        {
            get
            {
                return modechange;
            }
        }

        string IProDGGlue_DebugSessionInfo.ExecutablePath
        {
            get
            {
                return debugdata.exe;
            }
        }

        string IProDGGlue_DebugSessionInfo.DebugArgs
        {
            get
            {
                return debugdata.args;
            }
        }

        UInt32 IProDGGlue_DebugSessionInfo.DebugMode
        {
            get
            {
                return debugdata.dbgType;
            }
        }

        string IProDGGlue_DebugSessionInfo.CursorSourceFile
        {
            get
            {
                return debugdata.source;
            }
        }

        long IProDGGlue_DebugSessionInfo.CursorFileLine
        {
            get
            {
                return debugdata.line;
            }
        }

        long IProDGGlue_DebugSessionInfo.CursorCharOffset
        {
            get
            {
                return debugdata.offset;
            }
        }

        string IProDGGlue_DebugSessionInfo.WorkingDirectory
        {
            get
            {
                return debugdata.working;
            }
        }

        bool IProDGGlue_DebugSessionInfo.CoreDumpSession
        {
            get
            {
                // True for any platform other than NULL_PLATFORM, including values stored by
                // CoreDumpDebugProject that name no enum member.
                return (coredata.platform == CoreDumpSessionData.Platform.NULL_PLATFORM) ? false : true;
            }
        }

        string IProDGGlue_DebugSessionInfo.MappingFile
        {
            get
            {
                return debugdata.mapping;
            }
        }

        /// <summary>
        /// Each RazorInfo getter follows the same pattern: with no site it gives false or "", and
        /// any exception from the site yields the same default.
        /// </summary>
        bool IProDGGlue_RazorInfo.IsStartupProjectProDG
        {
            get
            {
                if (vsiaddin == null)
                {
                    return false;
                }

                try
                {
                    return vsiaddin.IsStartupProjectProDG();
                }
                catch
                {
                    return false;
                }
            }
        }

        string IProDGGlue_RazorInfo.StartUpProjectExePath
        {
            get
            {
                if (vsiaddin == null)
                {
                    return "";
                }

                try
                {
                    return vsiaddin.GetStartUpProjectExePath();
                }
                catch
                {
                    return "";
                }
            }
        }

        string IProDGGlue_RazorInfo.StartUpProjectArgsRazor
        {
            get
            {
                if (vsiaddin == null)
                {
                    return "";
                }

                try
                {
                    return vsiaddin.GetStartUpProjectArgsRazor();
                }
                catch
                {
                    return "";
                }
            }

            // Without a site the new value is discarded, and exceptions from the site are dropped.
            set
            {
                if (vsiaddin != null)
                {
                    try
                    {
                        vsiaddin.SetStartUpProjectArgsRazor(value);
                    }
                    catch
                    {
                    }
                }
            }
        }

        bool IProDGGlue_RazorInfo.StartUpProjectReboot
        {
            get
            {
                if (vsiaddin == null)
                {
                    return false;
                }

                try
                {
                    return vsiaddin.GetStartUpProjectReboot();
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks the site for its current value, whereas
        /// IProDGGlue_DebugSessionInfo.WorkingDirectory returns what the last DebugLaunch stored.
        /// </summary>
        string IProDGGlue_RazorInfo.WorkingDirectory
        {
            get
            {
                if (vsiaddin == null)
                {
                    return "";
                }

                try
                {
                    return vsiaddin.GetWorkingDirectory();
                }
                catch
                {
                    return "";
                }
            }
        }

        string IProDGGlue_RazorInfo.Target
        {
            get
            {
                if (vsiaddin == null)
                {
                    return "";
                }

                try
                {
                    return vsiaddin.GetTarget();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Asks the site each time, whereas IProDGGlue_DebugSessionInfo.MappingFile returns the
        /// mapping stored by the last DebugLaunch.
        /// </summary>
        string IProDGGlue_RazorInfo.MappingFile
        {
            get
            {
                if (vsiaddin == null)
                {
                    return "";
                }

                try
                {
                    return vsiaddin.GetMappingFile();
                }
                catch
                {
                    return "";
                }
            }
        }
	}
}
