using System;
using Microsoft.VisualStudio.VCProjectEngine;
using EnvDTE;
using System.IO;
using System.Resources;
using System.Diagnostics;
using Microsoft.VisualStudio.CommandBars;
using System.Security.Principal;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.VisualStudio.Shell.Interop;

namespace BrineRel
{
    partial class NGPPlatform : IPlatformInfoEx
    {
        // Init the NGP platform...
        public bool Init(EnvDTE80.DTE2 Dte, ResourceManager SharedResources)
        {
            _dte = Dte;
            // Both event hooks are set up here, so startup, solution-open and closing handlers
            // only run after Init.
            RegisterForDteEvents();
            RegisterForSolutionEvents();
            return true;
        }

        // Shut down the platform...
        public void Closing()
        {
        }

        // Returns the name of the platform this instance serves...
        public string PlatformName
        {
            get
            {
                return PLATFORM;
            }
        }

        // Returns true if the given platform is the platform this instance serves...
        public bool IsPlatform(string platform)
        {
            return (platform == PLATFORM);
        }

        // Returns true if the given calling configuration (and active platform) is the platform this instance serves...
        public bool IsPlatformConfiguration(Configuration config)
        {
            return (config.PlatformName == PLATFORM);
        }

        /// Returns true if the platform is installed...
        public bool IsInstalled
        {
            get
            {
                // A true result is cached; a false one is checked again next time, so setting the
                // variable later is picked up.
                if(_prodginstalled) return true;
                try
                {
                    // Only checks that BELRAVEL_PSP2_SDK_DIR is set and not empty; it does not check
                    // that the folder exists.
                    _prodginstalled = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("BELRAVEL_PSP2_SDK_DIR"));
                }
                catch(Exception e1) { }
                return _prodginstalled;
            }
        }

        // Returns IPlatformDebugger interface...
        public IPlatformDebugger Debugger
        {
            get
            {
                if(_ngpdbg == null) {
                    // Tries to load the package first so the debugger gets it; if loading fails,
                    // _package stays null and is still passed on.
                    IsProDGPackageLoaded(true);
                    _ngpdbg = new NGPDebug(_package);
                }
                return _ngpdbg;
            }
        }

        // Returns IPlatformExecuter interface...
        public IPlatformExecuter Executer
        {
            get
            {
                // A new executer is made on each read, so no state carries over between runs.
                return new NGPExecute();
            }
        }

        // Returns IAboutInfo interface...
        public IAboutInfo AboutInfo
        {
            get
            {
                return new NGPAboutInfo();
            }
        }

        // Returns true if the given configuration and project is in a debuggable state...
        public bool IsDebuggableConfiguration(EnvDTE.Configuration config, out string error)
        {
            // Starts as "not debuggable", so configuration types not listed, and any exception,
            // give false with this message.
            error = ResourceUtil.GetString("Dbg_ConfigNotDebug_Error");
            try
            {
                string configurationtype = ProjectProperties.ConfigurationType(DTEHelper.GetVCConfigurationForProject(config));
                switch(configurationtype)
                {
                    case "Application":
                    case "Makefile":
                    case "Utility":
                        error = "";
                        break;
                    case "DynamicLibrary":
                        // Dynamic libraries get their own message instead of the general one.
                        error = ResourceUtil.GetString("DbgPS3_CantDebugPRX_Error");
                        break;
                }
            }
            catch(Exception e1){}
            return (string.IsNullOrEmpty(error));
        }

        // Returns the file path to the executable file to debug...
        public string GetDebugExecutablePath(EnvDTE.Configuration config)
        {
            return NGPDebuggerProperties.GetDebugExePath(config);
        }

        // Returns the full pathname of the specified file's preprocessed specialization file...
        public string GetPreprocessedFileName(VCFileConfiguration vcfileconf)
        {
            try
            {
                if(vcfileconf != null)
                {
                    // The cast is kept, so a file built by a tool other than the C/C++ compiler
                    // throws and the method returns null.
                    VCCLCompilerTool vccl = (VCCLCompilerTool)vcfileconf.Tool;
                    string outputpath = DTEHelper.GetFullObjectFilePath(vcfileconf);
                    // For example, an object file "out\main.obj" gives "out\main.i".
                    return Path.GetDirectoryName(outputpath)+"\\"+Path.GetFileNameWithoutExtension(outputpath)+".i";
                }
            }
            catch(Exception){}
            return null;
        }

        // Returns the full pathname of the specified file's disassembly specialization file...
        public bool GetSnBinDisassembly(VCFileConfiguration vcfileconf, out string dissasemblyfile)
        {
            dissasemblyfile = "";
            try
            {
                // Quotes and spaces are trimmed because the variable may be stored quoted; if it
                // is unset this throws and the method returns false.
                string psp2sdkroot = Environment.GetEnvironmentVariable("BELRAVEL_PSP2_SDK_DIR").Trim(new char[] {'"', ' '});
                string psp2binpath = Path.Combine(psp2sdkroot, "host_tools\\build\\bin\\psp2bin.exe".Replace('\\', Path.DirectorySeparatorChar));
                if(!File.Exists(psp2binpath))
                    return false;
                
                VCCLCompilerTool vccl = (VCCLCompilerTool)vcfileconf.Tool;
                string objpath = DTEHelper.GetFullObjectFilePath(vcfileconf);
                // For example, "out\main.obj" gives "out\main_disassembly.txt", which is
                // overwritten on every run.
                string outputfile = Path.Combine(Path.GetDirectoryName(objpath), Path.GetFileNameWithoutExtension(objpath)+"_disassembly.txt");
                string commandline = string.Format("-d \"{0}\"", objpath);
                using(System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = psp2binpath;
                    process.StartInfo.Arguments = commandline;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();
                    // The output is read completely before WaitForExit, because waiting first can
                    // deadlock once the pipe buffer fills.
                    string pout = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // write output to file
                    using(StreamWriter sw = new StreamWriter(outputfile, false))
                    {
                        sw.Write(pout);
                    }
                }
                dissasemblyfile = outputfile;
                return true;
            }
            catch(Exception){}
            return false;
        }

        // Returns true if the projects build is uptodate...
        public bool IsUpToDateConfiguration(EnvDTE.Configuration Config)
        {
            // A core dump configuration is never built, so it always counts as up to date.
            if(NGPDebuggerProperties.GetIsCoreDump(Config))
                return true;
            return DTEHelper.GetVCConfigurationForProject(Config).UpToDate;
        }

        // Adds any supported platform commands to the menu and attempts to add them to the given menubar...
        public bool AddSupportedCommands(bool AddToUi, AddCommandDelegate AddCommand)
        {
            // Only AttachToProcess is added, even though IsSupportedCommand also accepts
            // PreprocessFiles and DisassembleFiles.
            return AddCommand("AttachToProcess", "AttachToProcess", null, 0, null, false);
        }

        // Adds one or more commands to the toolbar passed in that will support debugging...
        public bool AddToolbarCommands(CommandBar VsiToolBar, AddCommandDelegate AddCommand)
        {
            return false;
        }

        // Handles supported platform commands...
        public bool IsSupportedCommand(string cmd)
        {
            switch(cmd)
            {
                case "PreprocessFiles":
                case "DisassembleFiles":
                    return true;
                case "AttachToProcess":
                    return true;
            }
            return false;
        }

        // Returns vsCommandStatus for the supported commands...
        public vsCommandStatus QueryCommandStatus(string cmd, bool building)
        {
            switch(cmd)
            {
                case "AttachToProcess":
                    return vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                default:
                    return vsCommandStatus.vsCommandStatusUnsupported;
            }
        }

        // Returns true if the supported command can be issued...
        public bool CanIssueCommand(string cmd, out EnvDTE.Configuration config, out bool exclusiveCommand)
        {
            config = null;
            exclusiveCommand = true;
            // Every supported command runs alone, with no configuration.
            return IsSupportedCommand(cmd);
        }

        // Returns true if the supported command is dependent on the debugging state...
        public bool IsDebuggingDependentCommand(string cmd, EnvDTE.Configuration config)
        {
            return false;
        }

        // Returns true if the supported command is dependent on the compilation state...
        public bool IsCompilationDependentCommand(string cmd, EnvDTE.Configuration config)
        {
            return false;
        }

        // Handles issuance of a specific supported command...
        public bool HandleCommand(string cmd, EnvDTE.Configuration config, ref object varIn, ref object varOut)
        {
            switch(cmd)
            {
                case "AttachToProcess":
                    // varIn must hold a quoted target name followed by a process id; a null varIn
                    // gives false.
                    return AttachToProcess(varIn?.ToString());
            }
            return false;
        }

        #region Private Events and Functions...

        // Invoked when the IDE environment has finished loading...
        private void OnStartupComplete()
        {
            // Must run after startup so the package's command line options can be read.
            CheckForCoreDumpInitiation();
        }

        // Invoked when a solution is opened...
        private void OnSolutionOpened()
        {
            LoadProDGPackage();
        }

        /// <summary>
        /// Set in OnBeforeClosing and read in OnAfterClosing; it holds the project path without its
        /// extension between the two.
        /// </summary>
        string coredumppath = ""; 
        private void OnBeforeClosing()
        {
            EnvDTE.Project startup = DTEHelper.StartupProject;
            EnvDTE.Configuration config = DTEHelper.GetProjectActiveConfiguration(startup);
            if(NGPDebuggerProperties.GetIsCoreDump(config))
            {
                string unpath = startup.FullName;
                // Removes the 8 characters of ".vcxproj", for example "C:\d\x.vcxproj" gives
                // "C:\d\x"; other extensions would be cut wrongly.
                coredumppath = unpath.Substring(0, unpath.Length-8); // remove ".vcxproj"
            }
        }

        private void OnAfterClosing()
        {
            if(!string.IsNullOrEmpty(coredumppath))
            {
                try
                {
                    // These are files generated beside the temporary core dump project; a failure
                    // on one skips the rest, but the path is still cleared below.
                    File.Delete(coredumppath+".lastbuildstate");
                    File.Delete(coredumppath+".log");
                    File.Delete(coredumppath+".vcxproj.user");
                }
                catch(Exception e1){}
                coredumppath = "";
            }
        }

        // Returns the IVsShell service object...
        private static IVsShell GetVsShellService()
        {
            try
            {
                Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)_dte;
                Guid guidVsShell = typeof(IVsShell).GUID;
                IntPtr pvShell;

                sp.QueryService(ref guidVsShell, ref guidVsShell, out pvShell);
                if(pvShell != IntPtr.Zero)
                {
                    // Takes a managed reference first, then releases the raw pointer from
                    // QueryService, so the reference count stays balanced.
                    object pVsShell = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pvShell);
                    System.Runtime.InteropServices.Marshal.Release(pvShell);
                    return pVsShell as IVsShell;
                }
            }
            catch(Exception e1){}
            return null;
        }

        // Checks to see if the ProDG package is loaded, Loads it if specified...
        private static bool IsProDGPackageLoaded(bool Load)
        {
            // Once found, the package is cached for the lifetime of the add-in.
            if(_package != null) return true;
            try
            {
                IVsShell vsshell = GetVsShellService();
                if(vsshell != null)
                {
                    //Inspect to see if the package is already loaded.
                    Microsoft.VisualStudio.Shell.Interop.IVsPackage pvspackage = null;
                    Guid pkgguid = new Guid("40df118b-6fad-4ff3-b53b-f3c39b9fe3a8");
                    // IsPackageLoaded leaves pvspackage null when the package is not loaded, and
                    // LoadPackage is called only when Load is true.
                    vsshell.IsPackageLoaded(ref pkgguid, out pvspackage);
                    if(pvspackage == null)
                    {
                        if(Load)
                        {
                            // Package is not already loaded.  Load the package.
                            pkgguid = new Guid("40df118b-6fad-4ff3-b53b-f3c39b9fe3a8");
                            vsshell.LoadPackage(ref pkgguid, out pvspackage);
                        }
                    }
                    if(pvspackage != null)
                    {
                        // The package must implement BELRAVEL.IVSIAddinSite; if it does not, the cast
                        // throws and _package stays null.
                        _package = (BELRAVEL.IVSIAddinSite)pvspackage;
                    }
                }
            }
            catch(Exception e1){}
            return (_package != null);
        }

        // Force the ProDGCommands package to load (if not already loaded) and return true if it loaded okay...
        private static bool LoadProDGPackage()
        {
            if(_package != null) return true;
            return IsProDGPackageLoaded(true);
        }

        // Checks to see if the vsi extension was invoked by prodg as part of a core dump inspection session...
        private bool WasIdeStartedForCoreDumpSession(out string dumpPath)
        {
            dumpPath = null;
            if (_package == null) return false;
            // Only a non-empty PSP2CoreDump command line option starts a core dump session.
            if (!_package.GetVsCommandLineOption("PSP2CoreDump", out dumpPath)) return false;
            if (String.IsNullOrEmpty(dumpPath)) return false;
            // Relative paths are resolved against the current directory.
            if(!Path.IsPathRooted(dumpPath))
            {
                dumpPath = Path.GetFullPath(dumpPath);
            }
            return true;
        }

        // Checks to see if the vsi extension was invoked by prodg as part of a core dump inspection session and loads the dump solution...
        private void CheckForCoreDumpInitiation()
        {
            //check to see if we were started in vsi mode and with the core dump command line switch set...
            try
            {
                // Does not force the package to load; without it, startup goes on normally.
                if (IsProDGPackageLoaded(false))
                {
                    string dpath = "";
                    if (WasIdeStartedForCoreDumpSession(out dpath))
                    {
                        if (!String.IsNullOrEmpty(dpath))
                        {
                            string dumppath = Path.GetFullPath(dpath);
                            string dumpprj = dumppath + ".vcxproj";
                            // The project is kept next to the dump as "<dump>.vcxproj"; an
                            // existing one is reused, otherwise a new one is made by the wizard.
                            if (File.Exists(dumpprj))
                            {
                                // load coredump project...
                                _dte.Solution.AddFromFile(dumpprj, true);
                            }
                            else
                            {
                                // create coredump project...
                                _dte.Solution.Close(true);
                                const string vszTemplate = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}"; // MSVZ_TEMPLATE_VSZGENERICPROJECT from afxvsz.h
                                // Wizard inputs are the template id, project name, folder, an
                                // empty value, false, the name without extension, and true.
                                object[] vszParams = { vszTemplate, Path.GetFileName(dumppath), Path.GetDirectoryName(dumppath), "", false, Path.GetFileNameWithoutExtension(dumppath), true };
                                string PSVitaVCWizDir = GlobalValues.VisualStudioInstallDir;
                                string PSVitaVSZPath = Path.Combine(PSVitaVCWizDir, @"..\..\VC\VCWizards\BELRAVEL\PSVita\PSVitaCoreDumpWiz\PSVitaCoreDumpWiz.vsz");
                                // When the wizard file is not installed, nothing happens and no
                                // error is shown.
                                if (File.Exists(PSVitaVSZPath))
                                {
                                    _dte.LaunchWizard(PSVitaVSZPath, ref vszParams);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e1) { }
        }

        // Attaches to a running PSVita process...
        private static bool AttachToProcess(string args)
        {
            if(args == null) return false;
            try
            {
                IsProDGPackageLoaded(true);
                // Expected form: "target" pid; the pid may be decimal or hex with a 0x prefix. Any
                // parse failure returns false.
                int i1 = args.IndexOf('"');
                int i2 = args.IndexOf('"', i1+1);
                // Tested after both searches; a missing first quote makes the second search start
                // at 0.
                if(i1 == -1 || i2 == -1) return false;
                string pidstr = args.Substring(i2+1).Trim();
                int pid = 0;
                if(pidstr.StartsWith("0x"))
                    pid = int.Parse(pidstr.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                else
                    pid = int.Parse(pidstr);
                string target = args.Substring(i1+1, i2-i1-1);

                // If the package could not be loaded, _package is null, the call throws, and the
                // method returns false.
                _package.DebugAttach(target, pid);
                return true;
            }
            catch(Exception e1){}
            return false;
        }
        #endregion
    }
}
