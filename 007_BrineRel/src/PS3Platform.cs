/*
 * Connects the PS3 toolchain to the add-in's platform interfaces. It detects the toolchain through
 * an environment variable, decides which configurations can be debugged, derives
 * preprocessed-output and disassembly file paths, and registers, gates and dispatches PS3-specific
 * commands. Init must run before Closing or command registration, because it fills the shared DTE
 * and IDE-window fields they read. One static PS3Debug instance holds debugger state, so the
 * running check in QueryCommandStatus and CanIssueCommand is the same one that OpenInDebugger and
 * Closing act on. Commands are registered by AddSupportedCommands and AddToolbarCommands, gated by
 * IsSupportedCommand, QueryCommandStatus and CanIssueCommand, and routed by HandleCommand to
 * private helpers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.VCProjectEngine;
using Extensibility;
using Process = System.Diagnostics.Process;


namespace BrineRel
{

    partial class PS3Platform : IPlatformInfoEx, IPlatformInfo, IPlatformCommands, IPlatformUtility
    {
        /// <summary>
        /// Only a positive result is cached, for the life of the process; while it is false,
        /// IsInstalled reads the environment again on every call.
        /// </summary>
        private static bool _prodginstalled = false;
        /// <summary>
        /// Shared by all instances and returned as-is by the Debugger property, so every caller
        /// sees one debugger session.
        /// </summary>
        private static PS3Debug _ps3dbg = new PS3Debug();

        #region IPlatformInfo Members
        /// <summary>
        /// Stores the DTE and the IDE window handle in shared fields used later as the message box
        /// owner and the command bar source; it always returns true.
        /// </summary>
        public bool Init(DTE2 Dte, ResourceManager SharedResources)
        {
            _dte = Dte;
            _idewindow = DTEHelper.IDEWindowHandle;
            return true;
        }

        /// <summary>
        /// Prompts only when the toolchain is installed and a debug session is running; answering
        /// No leaves the debugger open.
        /// </summary>
        public void Closing()
        {
            if (IsInstalled && _ps3dbg.IsDebuggerRunning)
            {
                DialogResult res = MessageBox.Show(_idewindow, ResourceUtil.GetString("Dbg_PromptClose_Text"), ResourceUtil.GetString("Dbg_PromptClose_Capt"),
                                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                    _ps3dbg.CloseDebugger();
            }

        }
        #endregion

        #region IPlatformInfoEx Members
        public string PlatformName
        {
            get { return PLATFORM; }
        }

        public bool IsPlatform(string platform)
        {
            return platform == PLATFORM;
        }

        public bool IsPlatformConfiguration(Configuration config)
        {
            return config != null && config.PlatformName == PLATFORM;
        }

        public bool IsInstalled
        {
            get
            {
                // already found the platform
                if (_prodginstalled)
                    return true;

                // Any exception while reading the variable is treated as not installed.
                try
                {
                    _prodginstalled = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("SN_PS3_PATH"));
                }
                catch (Exception)
                {
                }
                return _prodginstalled;
            }
        }

        public IPlatformDebugger Debugger
        {
            get { return _ps3dbg; }
        }

        public IPlatformExecuter Executer
        {
            // A new executer is built on every access, so no state carries over between uses.
            get { return new PS3Execute(); }
        }

        public IAboutInfo AboutInfo
        {
            get { return new PS3AboutInfo(); }
        }

        public bool IsDebuggableConfiguration(Configuration config, out string error)
        {
            // Starts from the generic not-debuggable message and clears it only in specific cases.
            // For example, an SNC Application clears it and returns true, an SNC DynamicLibrary
            // gets the PRX message, and an SPU configuration gets the SPU message whatever its
            // type.
            error = ResourceUtil.GetString("Dbg_ConfigNotDebug_Error");
            try
            {
                string cfgType = ProjectProperties.ConfigurationType(config);

                if (PS3ProjectProperties.IsSpuConfiguration(config))
                    error = ResourceUtil.GetString("DbgPS3_CantDebugSPU_Error");

                else if (PS3ProjectProperties.IsSncConfiguration(config) || PS3ProjectProperties.IsGccConfiguration(config))
                    switch (cfgType)
                    {
                        case "Application":
                            error = "";
                            break;
                        case "DynamicLibrary":
                            error = ResourceUtil.GetString("DbgPS3_CantDebugPRX_Error");
                            break;
                    }

                // Runs after the compiler checks, so Makefile and Utility configurations count as
                // debuggable even when the SPU check has already set an error.
                if (cfgType == "Makefile" || cfgType == "Utility")
                    error = "";

            }
            catch (Exception)
            {
            }

            // If an exception fires before the error is cleared, the generic or compiler-specific
            // message stays and the result is false.
            return (String.IsNullOrEmpty(error));

        }

        public string GetDebugExecutablePath(Configuration config)
        {
            return PS3DebuggerProperties.GetDebugExePath(config);
        }

        public string GetPreprocessedFileName(VCFileConfiguration vcfileconf)
        {
            try
            {
                if (vcfileconf != null)
                {
                    VCCLCompilerTool cltool = (VCCLCompilerTool)vcfileconf.Tool;
                    string objfile = DTEHelper.GetFullObjectFilePath(vcfileconf);
                    // The object path's extension is replaced by .i in the same folder, e.g.
                    // C:\out\foo.obj becomes C:\out\foo.i; a null vcfileconf or any exception
                    // returns null.
                    return Path.GetDirectoryName(objfile) + @"\" + Path.GetFileNameWithoutExtension(objfile) + ".i";
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public bool GetSnBinDisassembly(VCFileConfiguration vcfileconf, out string dissasemblyfile)
        {
            dissasemblyfile = "";
            try
            {
                string PS3RootDir = Environment.GetEnvironmentVariable("BELRAVEL_PS3_ROOT").Trim(new[] { '"', ' ' });  // can have quotes if set by install
                // Looks for ps3bin.exe under the SDK root first; if it is not there, falls back to
                // the copy in the platform folder, and gives up with false if neither exists.
                // BELRAVEL_PS3_ROOT being unset makes Trim throw, which the catch below turns into
                // false.
                string ps3binExe =  Path.Combine(PS3RootDir, @"host-win32\sn\bin\ps3bin.exe".Replace('\\', Path.DirectorySeparatorChar));
                if (!File.Exists(ps3binExe))
                {
                    ps3binExe = Path.Combine(PlatformPath, "ps3bin.exe");     //should be SN but wasn't found
                    if (!File.Exists(ps3binExe))
                        return false;
                }

                // display-source suports this in SN 4.2.0 onwards so get version
                var snver = GetFileVersion(ps3binExe);
                bool displsource = false;

                if (!String.IsNullOrEmpty(snver))
                {
                    var indx = snver.IndexOf('.');
                    if (indx > 0)
                    {
                        var majorVersion = 0;
                        int.TryParse(snver.Substring(0, indx), out majorVersion);
                        displsource = (majorVersion >= 420);
                    }
                }

                VCCLCompilerTool cltool = (VCCLCompilerTool)vcfileconf.Tool;
                string objfile = DTEHelper.GetFullObjectFilePath(vcfileconf);
                // The output sits next to the object file, e.g. foo.obj gives foo_disassembly.txt.
                string disasmFile = Path.Combine(Path.GetDirectoryName(objfile), Path.GetFileNameWithoutExtension(objfile)+"_disassembly.txt");
                
                string cmdargs = displsource ?
                    String.Format("-i \"{0}\" -d --display-source", objfile) :
                    String.Format("-d \"{0}\"", objfile);

                // Standard output is captured in memory, and no shell or window is used, so the
                // tool runs silently.
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = ps3binExe;
                    proc.StartInfo.Arguments = cmdargs;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.Start();

                    // Do not wait for the child process to exit
                    // before reading to the end of its redirected stream.
                    // Read the output stream first and then wait.
                    string stdout = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();

                    // The append flag is false, so any earlier disassembly file for this object is
                    // overwritten.
                    using (StreamWriter writer = new StreamWriter(disasmFile, false))
                        writer.Write(stdout);
                }

                // The out path is set only after the file is written; on any failure it stays
                // empty and the method returns false.
                dissasemblyfile = disasmFile;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string PlatformPath
        {
            // Resolves the VCTargetsPath macro through the IDE and appends Platforms\PS3, the
            // fallback location for ps3bin.exe.
            get { return Path.Combine(DTEHelper.Evaluate("$(VCTargetsPath)"), @"Platforms\PS3"); }
        }

        public bool IsUpToDateConfiguration(Configuration Config)
        {
            return DTEHelper.GetVCConfigurationForProject(Config).UpToDate;
        }

        //used by PS3DbgSettings too
        private static string GetFileVersion(string path)
        {
            // Returns an empty string for a missing file, a file without version data, a failed
            // query or any exception, which callers treat as an unknown version.
            if (!File.Exists(path))
                return "";
            string fileversion = "";
            try
            {
                UInt32 dummy;
                // The first call reports the buffer size needed and a handle value that the second
                // call receives back.
                UInt32 bufsize = Win32Api.GetFileVersionInfoSize(path, out dummy);
                if (bufsize > 0)
                {
                    IntPtr buffer = Marshal.AllocHGlobal((int)bufsize);
                    if (Win32Api.GetFileVersionInfo(path, dummy, bufsize, buffer))
                    {
                        IntPtr versionInfo = IntPtr.Zero;
                        UInt32 fileInfoSize = 0;
                        // The root path "\" yields the fixed file info structure, whose bytes 8
                        // and 12 hold the high and low version DWORDs. Each is split into two
                        // 16-bit parts; e.g. a high word of 0x01A40002 gives major 420, minor 2.
                        if (Win32Api.VerQueryValue(buffer, @"\", out versionInfo, out fileInfoSize))
                        {
                            UInt32 dwLeftMostWord = (UInt32)Marshal.ReadInt32(versionInfo, 8);
                            UInt32 dwRightMostWord = (UInt32)Marshal.ReadInt32(versionInfo, 12);
                            UInt16 wMajorVersion = (UInt16)((dwLeftMostWord & 0xFFFF0000) >> 16);
                            UInt16 wMinorVersion = (UInt16)(dwLeftMostWord & 0x0000FFFF);
                            UInt16 wQfeVersion = (UInt16)((dwRightMostWord & 0xFFFF0000) >> 16);
                            UInt16 wBuildVersion = (UInt16)(dwRightMostWord & 0x0000FFFF);
                            fileversion = string.Format("{0}.{1}.{2}.{3}", wMajorVersion, wMinorVersion, wQfeVersion, wBuildVersion);
                            Marshal.FreeHGlobal(buffer);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return fileversion;
        }
        #endregion

        #region IPlatformCommands Members
        public bool AddSupportedCommands(bool AddToUi, AddCommandDelegate AddCommand)
        {
            try
            {
                // When AddToUi is false the menu is null, so commands are registered without being
                // placed on the Item context menu.
                CommandBar propMenu = AddToUi ? ((CommandBars)_dte.CommandBars)["Item"] : null;

                AddCommand("OpenSelectionInDebugger", ResourceUtil.GetString("Cmd_OpenSelectionInDebugger_Desc"), propMenu);
                // This command never goes on the context menu, even when AddToUi is true.
                AddCommand("OpenDocumentInDebugger", ResourceUtil.GetString("Cmd_OpenDocumentInDebugger_Desc"), null, 0);
                AddCommand("DebuggerObjectModuleLoad", ResourceUtil.GetString("Cmd_DebuggerObjectModuleLoad_Desc"), propMenu);
                return true;
            }
            catch (Exception)
            {
                // A failure partway leaves the commands already added in place while reporting
                // false.
                return false;
            }
        }

        public bool AddToolbarCommands(CommandBar VsiToolBar, AddCommandDelegate AddCommand)
        {
            try
            {
                AddCommand("LaunchTuner", ResourceUtil.GetString("Cmd_LaunchTuner_Desc"), VsiToolBar, 2, "4", true);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the delegate reports false instead of propagating.
                return false;
            }
        }

        public bool IsSupportedCommand(string Cmd)
        {
            // HandleCommand returns false for PreprocessFiles and DisassembleFiles, though they
            // are reported here as supported.
            switch (Cmd)
            {
                case "PreprocessFiles":      
                case "DisassembleFiles":       
                    return true;

                case "OpenSelectionInDebugger":
                case "OpenDocumentInDebugger":       
                case "DebuggerObjectModuleLoad":
                case "LaunchTuner":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// While building, applicable commands report Supported without Enabled. Outside a build
        /// they report Enabled, or Invisible when they don't apply. Unsupported comes back when the
        /// startup project's active configuration isn't PS3, and for unknown commands.
        /// </summary>
        public vsCommandStatus QueryCommandStatus(string cmd, bool building)
        {
            switch (cmd)
            {
                case "OpenSelectionInDebugger":
                case "OpenDocumentInDebugger":
                    Configuration cfg = DTEHelper.GetProjectActiveConfiguration(DTEHelper.StartupProject);
                    // break falls through to the Unsupported return at the end.
                    if (!IsPlatformConfiguration(cfg))
                        break;
                    if (building)
                        return vsCommandStatus.vsCommandStatusSupported;
                    else
                    {
                        bool enabled = false;
                        if (_ps3dbg.IsDebuggerRunning)
                        {
                            Array vcfiles = DTEHelper.SelectedProjectFiles;
                            if (vcfiles != null && vcfiles.Length > 0)
                                enabled = true;
                        }
                        // Enabled needs both a running debugger and at least one selected project
                        // file; otherwise the command is hidden.
                        return vsCommandStatus.vsCommandStatusSupported | (enabled ? vsCommandStatus.vsCommandStatusEnabled : vsCommandStatus.vsCommandStatusInvisible);
                    }

                case "DebuggerObjectModuleLoad":
                    // Unlike the open commands, this does not check the startup project; each
                    // selected file's own project is checked in the loop.
                    if (building) return vsCommandStatus.vsCommandStatusSupported;
                    bool enabledoml = false;
                    if (_ps3dbg.IsDebuggerRunning)
                    {
                        Array vcfilesoml = DTEHelper.SelectedProjectFiles;
                        if (vcfilesoml != null && vcfilesoml.Length > 0)
                        {
                            enabledoml = true;
                            try
                            {
                                foreach (VCFile vcfile in vcfilesoml)
                                {
                                    Project proj = vcfile.project.Object;           // need to find config for right project as startup project can be different
                                    Configuration projcfg = DTEHelper.GetProjectActiveConfiguration(proj);
                                    // One selected file from a non-PS3 project disables the
                                    // command for the whole selection and stops the loop.
                                    if (!IsPlatformConfiguration(projcfg))
                                    {
                                        enabledoml = false;
                                        break;
                                    }
                                    VCFileConfiguration fcfg = vcfile.FileConfigurations.Item(DTEHelper.FullConfigurationName(projcfg));
                                    VCCLCompilerTool vcTool = fcfg.Tool;
                                    // A non-PPU file disables the command without stopping the
                                    // loop; later files can't enable it again.
                                    if (!PS3ProjectProperties.IsPpuConfiguration(fcfg))
                                        enabledoml = false;
                                }
                            }
                            catch (Exception)
                            {
                                // A file with no configuration of that name, or any other failure,
                                // disables the command.
                                enabledoml = false;
                            }
                        }
                    }
                    return vsCommandStatus.vsCommandStatusSupported | 
                                                                    (enabledoml ? vsCommandStatus.vsCommandStatusEnabled : vsCommandStatus.vsCommandStatusInvisible);

                case "LaunchTuner":
                    // Without the tuner, the command is reported as supported but never enabled.
                    if (!PS3Tuner.IsInstalled) return vsCommandStatus.vsCommandStatusSupported;
                    Configuration config = DTEHelper.GetProjectActiveConfiguration(DTEHelper.StartupProject);
                    if (IsPlatformConfiguration(config))
                    {
                        if (building)
                            return vsCommandStatus.vsCommandStatusSupported;
                        string error = "";
                        // The error text is discarded; only the debuggable result decides Enabled.
                        if (IsDebuggableConfiguration(config, out error))
                            return vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                    }
                    break;
            }
            return vsCommandStatus.vsCommandStatusUnsupported;
        }

        public bool CanIssueCommand(string cmd, out Configuration config, out bool exclusiveCommand)
        {
            // Open commands need only a running debugger and no configuration. Object-module load
            // and the tuner are exclusive, get the startup project's active configuration, and are
            // allowed only for PPU configurations.
            switch (cmd)
            {
                case "OpenSelectionInDebugger":
                case "OpenDocumentInDebugger":
                    config = null;
                    exclusiveCommand = false;
                    return Debugger.IsDebuggerRunning;

                case "DebuggerObjectModuleLoad":
                case "LaunchTuner":
                    exclusiveCommand = true;
                    config = DTEHelper.GetProjectActiveConfiguration(DTEHelper.StartupProject);
                    return PS3ProjectProperties.IsPpuConfiguration(config);

                default:
                    config = null;
                    exclusiveCommand = false;
                    // Any other command is allowed exactly when IsSupportedCommand accepts it.
                    return IsSupportedCommand(cmd);
            }
        }

        public bool IsDebuggingDependentCommand(string cmd, Configuration config)
        {
            // LaunchTuner is the only command reported as depending on debugging.
            switch (cmd)
            {
                case "LaunchTuner":
                    return true;

                default:
                    return false;
            }
        }

        public bool IsCompilationDependentCommand(string cmd, Configuration config)
        {
            // DebuggerObjectModuleLoad is the only command reported as depending on compilation.
            switch (cmd)
            {
                case "DebuggerObjectModuleLoad":
                    return true;

                default:
                    return false;
            }
        }

        public bool HandleCommand(string cmd, EnvDTE.Configuration config, ref object varIn, ref object varOut)
        {
            // Returns true for the four commands it runs, and false for every other name.
            switch (cmd)
            {

                case "OpenSelectionInDebugger":
                    OpenInDebugger(false);
                    return true;

                case "OpenDocumentInDebugger":
                    OpenInDebugger(true);
                    return true;

                case "LaunchTuner":
                    StartTunerSession(config);
                    return true;

                case "DebuggerObjectModuleLoad":
                    StartObjectModuleLoad(config);
                    return true;
            }
            return false;
        }
        #endregion


        //opens selected .self or .elf file in the ActiveRemote PS3 dbg session. 
        static private void OpenInDebugger(bool document)
        {
            // Open documents are saved first, so the files handed to the debugger match the editor
            // contents.
            DTEHelper.SaveOpenDocsInIDE();

            List<string> FilesToOpen = new List<string>();
            if (document)
            {
                Document theDocument = _dte.ActiveDocument;
                if (theDocument != null)
                {
                    // With no active document, the list stays empty and OpenFiles receives an
                    // empty list.
                    FilesToOpen.Add(Path.Combine(theDocument.Path, theDocument.Name));
                }
            }
            else
            {
                Array vcfiles = DTEHelper.SelectedProjectFiles;
                foreach (VCFile vcfile in vcfiles)
                {
                    FilesToOpen.Add(vcfile.FullPath);
                }
            }

            try
            {
                // Exceptions from the debugger are swallowed, so a failed open gives no feedback.
                _ps3dbg.OpenFiles(FilesToOpen);
            }
            catch (Exception)
            {
            }
        }

        static private PS3Tuner Tuner
        {
            // A new tuner is created on every access, so no tuner state is kept between launches.
            get { return new PS3Tuner(); }
        }

        static private void StartTunerSession(Configuration config)
        {
            DTEHelper.SaveOpenDocsInIDE();

            Tuner.Run(config);
        }

        //lack of platform commands to test for OML means had to code this
        private bool VerifyObjectModuleLoadPossible(Configuration config)
        {
            // Returns true only for a non-SPU configuration whose linker produces a normal or full
            // SN map file that already exists on disk. For example, FullMapFile with the map file
            // missing returns false, and any exception also returns false.
            try
            {
                if (PS3ProjectProperties.IsSpuConfiguration(config))
                    return false;

                bool bOMLPossible = true;

                IVCRulePropertyStorage linkRule = ProjectProperties.GetLinkRule(config);
                string mapfilestyle = linkRule.GetEvaluatedPropertyValue("GenerateSnMapFile");
                string mapfilename = linkRule.GetEvaluatedPropertyValue("MapFileName");
                if (mapfilestyle == "NormalMapFile" || mapfilestyle == "FullMapFile")
                {
                    if (!File.Exists(mapfilename))
                        bOMLPossible = false;
                }
                else
                    bOMLPossible = false;

                return bOMLPossible;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //Given a .cpp file finds the output file(s) associated with the compilation the tool knows about.
        //function doubles up as doing dependency handling for oml
        private void StartObjectModuleLoad(Configuration config)
        {
            VerifyObjectModuleLoadPossible(config);
            DTEHelper.SaveOpenDocsInIDE();

            List<string> ObjectFiles = new List<string>();
            Array vcfiles = DTEHelper.SelectedProjectFiles;
            foreach (VCFile vcfile in vcfiles)
            {
                try
                {
                    // The configuration name comes from the passed config, which CanIssueCommand
                    // sets to the startup project's active configuration.
                    VCFileConfiguration fcfg = vcfile.FileConfigurations.Item(DTEHelper.FullConfigurationName(config));
                    VCCLCompilerTool vcTool = (VCCLCompilerTool)fcfg.Tool;
                    string objfile = DTEHelper.GetFullObjectFilePath(fcfg);
                    ObjectFiles.Add(objfile);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                Debugger.ObjectModuleLoad(ObjectFiles);
            }
            catch (Exception)
            {
                // A failed load is only logged, not shown to the user.
                Log.Error("Exception handling Start OML command");
            }
        }





    }
}
