using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace BrineRel
{
    partial class PS3Debug : IPlatformDebugger
    {
        // Starts or restarts the ProDG debugger...
        public bool Start(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor)
        {
            // Asking before restarting matters because a restart reloads all symbols; Yes
            // restarts, No only refocuses the running debugger, and Cancel returns false so the
            // caller treats it as not started.
            if (IsDebuggerRunning)
            {
                // If already in debug mode, prompt for whether to 
                // re-start debugging (and re-load symbols which can take
                // forever in the ProDG debugger)
                DialogResult result = System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.GetString("Dbg_PromptRestartDebug_Text"), ResourceUtil.GetString("Dbg_PromptRestartDebug_Capt"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Yes)
                {
                    // Restarting, then fall thru to the normal debuggin session mode setup...
                    return DebugSession(config, type, cursor);
                }
                else if (result == DialogResult.No)
                {
                    // Answer is no, just put the debugger into the foreground and resume...
                    Debugger.BringWindowToFront();
                    return true;
                }
                // Reached only on Cancel or a closed dialog, so nothing is started and the running
                // session is left as it was.
                return false;
            }
            return DebugSession(config, type, cursor);
        }

        // Sets up a debugging session then fires it off...
        private bool DebugSession(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor)
        {
            // Starts empty so the failure message in the catch block can still be formatted when
            // reading the path itself throws.
            string elfpath = "";
            try
            {
                elfpath = PS3DebuggerProperties.GetDebugExePath(config);
                if (System.IO.File.Exists(elfpath))
                {
                    Microsoft.VisualStudio.VCProjectEngine.VCConfiguration vcconfig = DTEHelper.GetVCConfigurationForProject(config);
                    string projdir = vcconfig.Evaluate("$(ProjectDir)");
                    string ddebugswitches = PS3DebuggerProperties.GetDebuggerSwitches(config);
                    string ddebugargs = PS3DebuggerProperties.GetDebugArguments(config);
                    bool cleartty = PS3DebuggerProperties.GetClearTty(config);
                    string fileservingdir = PS3DebuggerProperties.GetFileServingDirectory(config);
                    string homedir = PS3DebuggerProperties.GetHomeDirectory(config);
                    string projectfile = PS3DebuggerProperties.GetDebuggerProjectFile(config);
                    string resettype = PS3DebuggerProperties.GetResetType(config);
                    // Must run before the two reads below, because it rebuilds PrxSearchPaths and
                    // SpuSearchPaths for this configuration.
                    GetDebugSearchPaths(config);
                    string prxpaths = PrxSearchPaths;
                    string spupaths = SpuSearchPaths;

                    // Any type other than STEPINTO lets the program run on load; STEPINTO loads it and
                    // stops before it runs.
                    bool execute = (type != DebugType.STEPINTO);

                    // The launch call is given the project directory, the switches and arguments,
                    // the file serving and home directories, the reset type, the debugger project
                    // file and both search path lists.
                    Debugger.Debug(elfpath, execute, projdir, ddebugswitches, ddebugargs, cleartty, fileservingdir, homedir, resettype, projectfile, prxpaths, spupaths);

                    return true;
                }
                else
                {
                    // A missing executable is reported and false is returned, so the caller does
                    // not go on as if a session had started.
                    System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.FormatResourceString("VSI_CantFindExeX_Format_Error", elfpath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                // Any failure while reading settings or starting the session ends up here, and the
                // message names the path read so far, which may still be empty.
                System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.FormatResourceString("Dbg_FailedDebugX_Format_Error", elfpath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        // Loads a .SO object prp/spu module for symbol debugging...
        public void ObjectModuleLoad(List<string> paths)
        {
            string pathlist = "";
            // Paths are joined with semicolons; the trailing one is trimmed below, and an empty
            // list gives an empty string.
            foreach (string obpath in paths) pathlist += obpath + ";";
            Debugger.ObjectModuleLoad(pathlist.TrimEnd(new char[] { ';' }));
        }

        // Returns whether or not the ProDG debugger is currently running...
        public bool IsDebuggerRunning
        {
            get
            {
                return Debugger.IsDebuggerRunning();
            }
        }

        // Closes the ProDG debugger...
        public void CloseDebugger()
        {
            Debugger.CloseDebugger();
        }

        // Opens/views files in the ProDG and brings ProDG to the foreground...
        public void OpenFiles(List<string> paths)
        {
            // Same semicolon join as ObjectModuleLoad; an empty list passes an empty string.
            string pathlist = "";
            foreach (string path in paths) pathlist += path + ";";
            Debugger.OpenFiles(pathlist.TrimEnd(new char[] { ';' }));
        }

        // Returns IPS3DebugSession object if it exists.  If not, initializes a new instance of it.

#pragma warning disable 618
        private externaldebuggerLib.IPS3DebugSession Debugger
        {
            get
            {
                // Created once, on first use, and reused by every later call on this instance.
                if (_ps3dbg == null)
                {
                    // The session object is created by class id at run time rather than through a
                    // compiled-in constructor.
                    Guid guid = new Guid("756F11EA-A486-42AD-A104-579AC5A8CA06");
                    System.Type t = Type.GetTypeFromCLSID(guid);
                    if (t.IsCOMObject && Type.GetType("Mono.Runtime") != null) t = typeof(externaldebuggerLib.PS3DebugSessionClass); // Mono has no COM class registry
                    _ps3dbg = ((externaldebuggerLib.PS3DebugSession)(System.Activator.CreateInstance(t)));
                    // The session is given the IDE automation object before it is returned, so no
                    // caller sees an uninitialised session.
                    _ps3dbg.Init(DTEHelper.DTE, true, false);
                }
                return _ps3dbg;
            }
        }
#pragma warning restore 618

        // Creates debugging search paths prior to loading a new 
        // debugging session...
        private void GetDebugSearchPaths(EnvDTE.Configuration config)
        {
            // Hash sets keep each output directory only once, even when several dependencies build
            // into the same folder.
            HashSet<string> prxpaths = new HashSet<string>();
            HashSet<string> spupaths = new HashSet<string>();
            // Both lists are reset first so a failure partway through leaves them empty instead of
            // holding the previous session's paths.
            PrxSearchPaths = "";
            SpuSearchPaths = "";

            try
            {
                // Maps each project's unique name to its build configuration in the current
                // solution build; only dependencies found in this map are used.
                Dictionary<string, string> deps = DTEHelper.GetSolutionBuildConfigs(null);
                List<EnvDTE.Project> alldeps = new List<EnvDTE.Project>();
                // Only projects the debugged project depends on are searched.
                alldeps.AddRange(DTEHelper.GetDependenciesOfProject((EnvDTE.Project)config.Owner));

                // Find all project dependencies that have the same
                // build configuration as our selected project...
                string platformwanted = new PS3Platform().PlatformName;
                foreach (EnvDTE.Project proj in alldeps)
                {
                    string outdir;
                    string projectpath = proj.UniqueName;
                    if (deps.ContainsKey(projectpath))
                    {
                        // The configuration is looked up with an id made of the project name, an
                        // ampersand and the configuration name.
                        EnvDTE.Configuration projconfig = DTEHelper.GetProjectConfigFromID(projectpath + "&" + deps[projectpath]);
                        // Only a dependency whose configuration is for this platform is searched.
                        if (projconfig?.PlatformName == platformwanted)
                        {
                            Microsoft.VisualStudio.VCProjectEngine.VCConfiguration vcconfig = DTEHelper.GetVCConfigurationForProject(projconfig);
                            outdir = vcconfig.Evaluate("$(TargetDir)");
                            if (outdir.Length > 0)
                            {
                                // Trailing backslashes are removed so the same folder written with
                                // or without one is stored only once.
                                outdir = outdir.TrimEnd(new char[] { '\\' });
                                if (PS3ProjectProperties.IsSpuConfiguration(vcconfig))
                                {
                                    // If the current platform configuration is SPU, then get the 
                                    // application target directory of the project...
                                    if (ProjectProperties.ConfigurationType(projconfig) == "Application")
                                    {
                                        // SPU executables go to the SPU list; SPU libraries are
                                        // skipped.
                                        if (!spupaths.Contains(outdir)) spupaths.Add(outdir);
                                    }
                                }
                                else if (PS3ProjectProperties.IsSncConfiguration(vcconfig) || PS3ProjectProperties.IsGccConfiguration(vcconfig))
                                {
                                    // Only dynamic libraries from SNC or GCC configurations give
                                    // PRX search paths; applications and static libraries are
                                    // skipped.
                                    if (ProjectProperties.ConfigurationType(projconfig) == "DynamicLibrary")
                                    {
                                        // If the current platform configuration is one of the PRX types, then get the
                                        // the dynamic library target directory of the project...
                                        if (!prxpaths.Contains(outdir)) prxpaths.Add(outdir);
                                    }
                                }
                                // Removing the entry means a project listed twice among the
                                // dependencies is handled only once.
                                deps.Remove(projectpath);
                            }
                        }
                    }
                }

                // Joined with semicolons and no trailing separator, for example "C:\a;C:\b". A set
                // has no fixed order, so the order in the list is not guaranteed.
                foreach (string path in spupaths) SpuSearchPaths += (SpuSearchPaths.Length == 0) ? path : ";" + path;
                foreach (string path in prxpaths) PrxSearchPaths += (PrxSearchPaths.Length == 0) ? path : ";" + path;
            }
            catch (Exception)
            {
            }
        }
    }

}
