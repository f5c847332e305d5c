using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.Win32;

using Extensibility;
using EnvDTE;
using EnvDTE80;

namespace BrineRel
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        #region private vars
        private const string ADDINNAME = "BrineRel.Connect";
        private DTE2 _dte;
        private AddIn _addInInstance;
        private CommandEvents _CommandEvents;
        private BuildEvents _BuildEvents;
        private SolutionEvents _SolutionEvents;
        private bool _devenvinvoked;
        private bool _building;
        private bool _distributedbuild;
        private bool _redirecting;
        private bool _preprocessbuild;
        private CommandBar _vsiToolbar;
        private FileCursorPosition _cursor = new FileCursorPosition();
        private PostBuildTask _postbuildtask;
        private DistributedBuild.BuildSession _distribsession;
        private List<Command> _addedCommands = new List<Command>();
        private IPlatformInfoEx[] _platforms;
        private CommandStatusCache _statusCache = new CommandStatusCache();
        #endregion

        #region constructor
        /// <summary>Implements the constructor for the Add-in object.</summary>
        public Connect() { }
        #endregion

        #region IDTExtensibility2 Impl
        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Log.Message("Add-in Starting up");
            _dte = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            DTEHelper.Init(_dte);
            ResourceUtil.Init(StringTable.ResourceManager, null);
            // Platforms must exist and be initialised before any command is added, because
            // AddCommands and the toolbar query them.
            AddPlatforms();
            InitPlatforms();
            // UISetup registers commands only. Startup defers the toolbar to OnStartupComplete.
            // AfterStartup, when the add-in is loaded into a running IDE, does everything at once.
            // Command-line mode registers no UI and no build events.
            switch(connectMode)
            {
                case ext_ConnectMode.ext_cm_UISetup:
                    AddCommands();
                    break;
                case ext_ConnectMode.ext_cm_Startup:
                    RegisterForLifetimeEvents();
                    AddCommands();
                    break;
                case ext_ConnectMode.ext_cm_AfterStartup:
                    RegisterForLifetimeEvents();
                    RegisterForBuildEvents();
                    AddCommands();
                    AddToolbar();
                    // The startup call restores a ConcurrentBuilds value left raised by a session
                    // that ended before its revert ran. The true argument logs a warning when that
                    // happens.
                    RevertIDEConcurrentBuildsValue(true);
                    ValidateLoadedSolution();
                    break;
                case ext_ConnectMode.ext_cm_CommandLine:
                    _devenvinvoked = true;
                    RegisterForLifetimeEvents();
                    break;
            }
            Log.Message("Add-in Startup finished");
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            if(_vsiToolbar != null)
            {
                try
                {
                    // The toolbar position, row and visibility are saved before Delete, because
                    // the toolbar object is unusable afterwards. AddToolbar reads these values on
                    // the next load.
                    GlobalSettings.SetVsiSetting(GlobalSettings.ID.ToolbarPosition, (int)_vsiToolbar.Position);
                    GlobalSettings.SetVsiSetting(GlobalSettings.ID.ToolbarRowIndex, _vsiToolbar.RowIndex);
                    GlobalSettings.SetVsiSetting(GlobalSettings.ID.ShowToolbar, _vsiToolbar.Visible);
                    _vsiToolbar.Delete();
                } catch
                {
                    Log.Error("Exception removing toolbar");
                }
            }
            foreach(Command command in _addedCommands)
            {
                try
                {
                    // Each command is deleted on its own. One failure does not stop the rest from
                    // being removed.
                    command.Delete();
                } catch {}
            }
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
            AddToolbar();
            RevertIDEConcurrentBuildsValue(true);
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
            ClosePlatforms();
        }
        #endregion

        /// <summary>Helper method to wrap adding commands to command bars.</summary>
        private bool AddCommand(
            string name,
            string desc,
            CommandBar commandBar,
            int offset = 0,
            string bitmap = null,
            bool toolbar = false)
        {
            bool success = true;
            try
            {
                Commands2 commands = (Commands2)_dte.Commands;
                Command command = null;

                try
                {
                    // Item throws when the named command is not registered yet. That exception is
                    // the signal to create it, so an existing registration is reused.
                    command = commands.Item(ADDINNAME + "." + name);
                } catch(Exception)
                {
                    object[] contextUIGuids = new object[] { };
                    vsCommandStyle style = vsCommandStyle.vsCommandStylePictAndText;
                    if(toolbar)
                    {
                        style = vsCommandStyle.vsCommandStylePict;
                    }
                    else if(bitmap == null)
                    {
                        style = vsCommandStyle.vsCommandStyleText;
                    }

                    command = commands.AddNamedCommand2(_addInInstance,
                        name,
                        desc,
                        desc,
                        false,
                        bitmap ?? Type.Missing,
                        ref contextUIGuids,
                        (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                        (int)style,
                        vsCommandControlType.vsCommandControlTypeButton);

                    if(command == null)
                    {
                        throw new Exception();
                    }
                }

                if(commandBar != null && command != null)
                {
                    // Only commands placed on a bar are tracked for deletion on disconnect. With a
                    // null bar, as in command-line mode, the command stays registered.
                    _addedCommands.Add(command);

                    bool CmdAlreadyExists = false;
                    // Existing controls are matched by caption. Reconnecting, or adding the same
                    // command to the same bar, therefore does not create duplicate menu items.
                    foreach (CommandBarControl ctrl in commandBar.Controls)
                    {
                        if (ctrl.Caption == desc)
                        {
                            CmdAlreadyExists = true;
                            break;
                        }
                    }

                    if (!CmdAlreadyExists)
                    {
                        if(offset == 0)
                        {
                            // An offset of 0 appends after the last control. Positive offsets are
                            // absolute 1-based positions.
                            command.AddControl(commandBar, commandBar.Controls.Count + 1);
                        }
                        else if(offset > 0)
                        {
                            command.AddControl(commandBar, offset);
                        }
                        else
                        {
                            // Negative offsets count from the end. With 5 controls, an offset of
                            // -1 inserts at position 5, which is before the current last control.
                            command.AddControl(commandBar, commandBar.Controls.Count + (offset + 1));
                        }
                    }
                }
            }
            catch(Exception)
            {
                success = false;
                Log.Error("Exception adding command \"" + name + "\"");
            }
            return success;
        }

        /// <summary>Find additional BELRAVEL platform DLLs installed and create objects to implement their support.</summary>
        protected void FindSatellitePlatformDlls(ref List<IPlatformInfoEx> Platforms)
        {
            string SatellitePlatformsDir = System.IO.Path.Combine(GlobalValues.VsiInstallDir, "bin\\SatellitePlatforms");
            // A missing SatellitePlatforms folder is normal and leaves only the built-in
            // platforms.
            if (!Directory.Exists(SatellitePlatformsDir)) return;

            HashSet<string> SupportedPlatforms = new HashSet<string>();
            foreach (IPlatformInfoEx Platform in Platforms) SupportedPlatforms.Add(Platform.PlatformName);

            // add satellite DLLs as long as they don't duplicate an existing supported platform and the VSI meets their minimum version
            Version thisVsiVersion = new Version("1.0");
            foreach (string SatDllPath in Directory.EnumerateFiles(SatellitePlatformsDir, "Platform*.dll"))
            {
                try
                {
                    // The "Platform" prefix of the file pattern is 8 characters long. For example,
                    // "PlatformFoo.dll" gives the platform name "Foo", and the type name built
                    // below is "BrineRel.FooPlatform".
                    string PlatformName = Path.GetFileNameWithoutExtension(SatDllPath).Substring(8);
                    // A satellite that duplicates a built-in platform is rejected. The built-ins
                    // are added first, so they always win.
                    if (SupportedPlatforms.Contains(PlatformName)) throw new Exception(string.Format("The VSI now has build-in support for platform '{0}'.\n\nThe additional installation for this platform can now be uninstalled.", PlatformName, SatDllPath));

                    Assembly SatAssembly = null;
                    try { SatAssembly = Assembly.LoadFile(SatDllPath); }
                    catch (Exception ex) { throw new Exception(string.Format("Could not load platform DLL for '{0}'.\n\n{1}", PlatformName, ex.Message)); }
                    if (SatAssembly == null) throw new Exception(string.Format("Could not load platform DLL for '{0}'.\n\nThe assembly was null.", PlatformName));

                    Version thisPlatformVersion = SatAssembly.GetName().Version;
                    // Only Major and Minor must be equal to the add-in's version; Build and
                    // Revision are ignored. For example, a 1.0.5 DLL is accepted and a 1.1 DLL is
                    // rejected.
                    if ((thisVsiVersion.Major > thisPlatformVersion.Major) || ((thisVsiVersion.Major == thisPlatformVersion.Major) && (thisVsiVersion.Minor > thisPlatformVersion.Minor)))
                        throw new Exception(string.Format("The installed platform support for '{0}' is too old for this version of the VSI.\n\nYou need to install a newer version of the {0} platform support.", PlatformName));
                    if ((thisVsiVersion.Major < thisPlatformVersion.Major) || ((thisVsiVersion.Major == thisPlatformVersion.Major) && (thisVsiVersion.Minor < thisPlatformVersion.Minor)))
                        throw new Exception(string.Format("The version of the VSI is too old for the installed platform support for '{0}'.\n\nYou need to install a newer version of the VSI to work with this platform.", PlatformName));

                    string PlatformTypeName = "BrineRel." + PlatformName + "Platform";
                    Type PlatformType = null;
                    try { PlatformType = SatAssembly.GetType(PlatformTypeName); }
                    catch (Exception ex) { throw new Exception(string.Format("Could not get type for '{0}' platform.\n\n{1}", PlatformName, ex.Message)); }
                    if (PlatformType == null) throw new Exception(string.Format("Could not get type for '{0}' platform.\n\nThe type was null.", PlatformName));

                    IPlatformInfoEx PlatformInfoEx = null;
                    try { PlatformInfoEx = Activator.CreateInstance(PlatformType) as IPlatformInfoEx; }
                    catch (Exception ex) { throw new Exception(string.Format("Could not get interface for '{0}' platform.\n\n{1}", PlatformName, ex.Message)); }
                    if (PlatformInfoEx == null) throw new Exception(string.Format("Could not get interface for '{0}' platform.\n\nThe returned instance was null.", PlatformName));

                    Platforms.Add(PlatformInfoEx);
                    Log.Message(string.Format("Added '{0}' Satellite Platform from '{1}'.", PlatformName, SatDllPath));
                }
                catch (Exception ex) { Log.Error(ex.Message); MessageBox.Show(ex.Message, "VSI error loading Satellite Platform"); }
            }
        }

        /// <summary>Instantiate all supported platform objects.</summary>
        protected void AddPlatforms()
        {
            List<IPlatformInfoEx> Platforms = new List<IPlatformInfoEx>();
            Platforms.Add(new NGPPlatform());
            Platforms.Add(new PS3Platform());
            FindSatellitePlatformDlls(ref Platforms);
            _platforms = Platforms.ToArray();
        }

        /// <summary>Initialize all supported platform objects.</summary>
        private void InitPlatforms()
        {
            foreach(IPlatformInfoEx platform in _platforms)
            {
                platform.Init(_dte,
                    StringTable.ResourceManager);
            }
        }

        /// <summary>Inform all supported platforms the VSI is unloading.</summary>
        private void ClosePlatforms()
        {
            foreach(IPlatformInfoEx platform in _platforms)
            {
                platform.Closing();
            }
        }

        /// <summary>Find menu bars for where we will add commands.</summary>
        private void AddCommands()
        {
            bool EnablesVsiCmds = !_devenvinvoked;

            try
            {
                // fetch the menu bars we need
                CommandBar menuBar = (!EnablesVsiCmds ? null : ((CommandBars)_dte.CommandBars)["MenuBar"]);
                CommandBar contextMenu = (!EnablesVsiCmds ? null : ((CommandBars)_dte.CommandBars)["Project and Solution Context Menus"]);

                // try to build the menubar items
                if(DistributedBuild.IsAnyInstalled)
                {
                    // add build commands
                    try
                    {
                        CommandBar BuildBar = (!EnablesVsiCmds ? null : ((CommandBarPopup) menuBar.Controls["Build"]).CommandBar);
                        AddCommand("BuildSolutionDistributed", StringTable.Cmd_BuildSolutionDistributed_Desc, BuildBar, 0, "1");
                        AddCommand("RebuildSolutionDistributed", StringTable.Cmd_RebuildSolutionDistributed_Desc, BuildBar);
                        AddCommand("BuildProjectDistributed", StringTable.Cmd_BuildProjectDistributed_Desc, BuildBar, 0, "2");
                        AddCommand("RebuildProjectDistributed", StringTable.Cmd_RebuildProjectDistributed_Desc, BuildBar);
                    }
                    catch
                    {
                        Log.Error("Exception adding Build menu commands");
                    }

                    // add project context menu commands
                    try
                    {
                        CommandBar projectBar = (!EnablesVsiCmds ? null : ((CommandBarPopup) contextMenu.Controls["Project"]).CommandBar);
                        AddCommand("BuildProjectDistributed", StringTable.Cmd_BuildProjectDistributed_Desc, projectBar, 0, "2");
                        AddCommand("RebuildProjectDistributed", StringTable.Cmd_RebuildProjectDistributed_Desc, projectBar);

                        CommandBar projectOnlyBar = (!EnablesVsiCmds ? null : ((CommandBarPopup) projectBar.Controls["Project Only"]).CommandBar);
                        AddCommand("BuildProjectOnlyDistributed", StringTable.Cmd_BuildProjectOnlyDistributed_Desc, projectOnlyBar);
                        AddCommand("RebuildProjectOnlyDistributed", StringTable.Cmd_RebuildProjectOnlyDistributed_Desc, projectOnlyBar);
                    }
                    catch
                    {
                        Log.Error("Exception adding Project menu commands");
                    }

                    // add solution context menu commands
                    try
                    {
                        CommandBar solutionBar = (!EnablesVsiCmds ? null : ((CommandBarPopup) contextMenu.Controls["Solution"]).CommandBar);
                        AddCommand("BuildSolutionDistributed", StringTable.Cmd_BuildSolutionDistributed_Desc, solutionBar, 0, "1");
                        AddCommand("RebuildSolutionDistributed", StringTable.Cmd_RebuildSolutionDistributed_Desc, solutionBar);
                    }
                    catch
                    {
                        Log.Error("Exception adding Solution menu commands");
                    }
                }

                // add item context menu commands (right-click)
                try
                {
                    CommandBar ItemBar = (!EnablesVsiCmds ? null : ((CommandBars)_dte.CommandBars)["Item"]);
                    AddCommand("PreprocessFiles", StringTable.Cmd_PreprocessFiles_Desc, ItemBar, -1);
                    AddCommand("DisassembleFiles", StringTable.Cmd_DisassembleFiles_Desc, ItemBar, -1);
                }
                catch
                {
                    Log.Error("Exception adding Item menu commands");
                }

                // platform-specific
                foreach(IPlatformInfoEx platform in _platforms)
                {
                    // add commands to menus depending on whether they are supported
                    try
                    {
                        if(platform.IsInstalled)
                        {
                            platform.AddSupportedCommands(EnablesVsiCmds, AddCommand);
                        }
                    } catch(Exception)
                    {
                        Log.Error("Exception adding commands for " + platform.PlatformName);
                    }
                }

                Log.Message("Added Commands");
            } catch
            {
                Log.Error("Exception getting MenuBar and Context menus");
                MessageBox.Show(StringTable.VSI_CantOpenCmdBar_Error, StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Create the VSI Toolbar.</summary>
        private void AddToolbar()
        {
            // No toolbar is created when devenv runs from the command line.
            if (_devenvinvoked) return;

            try
            {
                // read the toolbar position the user stored last, or the default
                int DefPos = int.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.ToolbarPosition).ToString());
                object PositionObj = GlobalSettings.GetVsiSetting(GlobalSettings.ID.ToolbarPosition);
                int position = (PositionObj == null ? DefPos : int.Parse(PositionObj.ToString()));

                // now add a toolbar for our commands and give it the position the toolbar is in now, or what the current setting is
                CommandBars myBars = (CommandBars)_dte.CommandBars;
                _vsiToolbar = myBars.Add("BrineRel", (MsoBarPosition)position, System.Type.Missing, true);

                // always add the VSI's about command
                AddCommand("AboutDialog", StringTable.Cmd_AboutDialog_Desc, _vsiToolbar, 0, "3", true);

                // add toolbar items for distributed build
                if(DistributedBuild.IsAnyInstalled)
                {
                    AddCommand("BuildProjectDistributedTB", StringTable.Cmd_BuildProjectDistributed_Desc, _vsiToolbar, 0, "2", true);
                    AddCommand("BuildSolutionDistributedTB", StringTable.Cmd_BuildSolutionDistributed_Desc, _vsiToolbar, 0, "1", true);
                }

                // for each platform, pass it off to build toolbar commands
                foreach(IPlatformInfoEx platform in _platforms)
                {
                    // add commands to menus depending on whether they are supported
                    try
                    {
                        if(platform.IsInstalled)
                        {
                            platform.AddToolbarCommands(_vsiToolbar, AddCommand);
                        }
                    } catch(Exception)
                    {
                        Log.Error("Exception adding toolbar for " + platform.PlatformName);
                    }
                }

                // move the toolbar to its saved position if it was a floating toolbar
                int toolbarRowIndex = int.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.ToolbarRowIndex).ToString());
                object RowIndexObj = GlobalSettings.GetVsiSetting(GlobalSettings.ID.ToolbarRowIndex);
                toolbarRowIndex = (RowIndexObj == null ? toolbarRowIndex : int.Parse(RowIndexObj.ToString()));
                bool showToolbar = bool.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.ShowToolbar).ToString());
                object ShowToolbarObj = GlobalSettings.GetVsiSetting(GlobalSettings.ID.ShowToolbar);
                showToolbar = (ShowToolbarObj == null ? showToolbar : bool.Parse(ShowToolbarObj.ToString()));
                // A row index of 0 keeps the row chosen when the toolbar was added.
                if (toolbarRowIndex != 0) _vsiToolbar.RowIndex = toolbarRowIndex;

                // now that the toolbar is configured, show it
                _vsiToolbar.Visible = showToolbar;

                Log.Message("Added Toolbar");
            } catch
            {
                Log.Error("Exception setting up Toolbar");
            }
        }

        /// <summary>Setup objects that monitor DTE events.</summary>
        private void RegisterForLifetimeEvents()
        {
            RegisterForCommandEvents();
            RegisterForSolutionEvents();
            Log.Message("Registered for lifetime events");
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated.</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            if(neededText != vsCommandStatusTextWanted.vsCommandStatusTextWantedNone) return;
            // Only this add-in's commands are answered. Status requests for text are ignored.
            if(!commandName.StartsWith(ADDINNAME)) return;
            string shortName = GetShortComamndName(commandName);

            // distributed build commands are unavailable while building
            if (_building)
            {
                switch (shortName)
                {
                    case "BuildSolutionDistributed":
                    case "BuildSolutionDistributedTB":
                    case "RebuildSolutionDistributed":
                    case "BuildProjectDistributed":
                    case "BuildProjectDistributedTB":
                    case "RebuildProjectDistributed":
                    case "BuildProjectOnlyDistributed":
                    case "RebuildProjectOnlyDistributed":
                        status = vsCommandStatus.vsCommandStatusUnsupported;
                        return;
                    default:
                        // allow other commands to check status
                        break;
                }
            }

            // check cache for status
            if (_statusCache.TryGetCachedStatus(shortName, ref status)) return;

            // if command is a VSI command, enable it if valid
            switch (shortName)
            {
                case "AboutDialog":
                    status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                    return;
                case "PreprocessFiles":
                case "DisassembleFiles":
                    bool PreprocSupported = false;
                    Array FileArray = DTEHelper.SelectedProjectFiles;
                    // Preprocess and disassemble are enabled only when files are selected and
                    // every file's project has an active config for a supported platform. Any
                    // exception hides them.
                    if ((FileArray != null) && (FileArray.Length > 0))
                    {
                        PreprocSupported = true;
                        try
                        {
                            foreach (VCFile VcFile in FileArray)
                            {
                                Project prjc = ((dynamic)VcFile.project).Object;
                                Configuration config = DTEHelper.GetProjectActiveConfiguration(prjc);
                                if (!IsBelravelPlatformConfig(config))
                                {
                                    PreprocSupported = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception) { PreprocSupported = false; }
                    }
                    status = vsCommandStatus.vsCommandStatusSupported | (PreprocSupported ?
                            vsCommandStatus.vsCommandStatusEnabled : vsCommandStatus.vsCommandStatusInvisible);
                    _statusCache.CommandStatus(shortName, status);
                    return; 
                case "BuildSolutionDistributed":
                case "BuildSolutionDistributedTB":
                case "RebuildSolutionDistributed":
                    status = (DistributedBuild.IsBuildAvailable && AnyActiveBelravelPlatformConfigs ?
                        vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled :
                        vsCommandStatus.vsCommandStatusInvisible | vsCommandStatus.vsCommandStatusSupported);
                    // The three solution-level commands always share one state, so computing one
                    // caches all three.
                    _statusCache.CommandStatus("BuildSolutionDistributed", status);
                    _statusCache.CommandStatus("BuildSolutionDistributedTB", status);
                    _statusCache.CommandStatus("RebuildSolutionDistributed", status);
                    return;
                case "BuildProjectDistributed":
                case "BuildProjectDistributedTB":
                case "RebuildProjectDistributed":
                case "BuildProjectOnlyDistributed":
                case "RebuildProjectOnlyDistributed":
                    if (DistributedBuild.IsBuildAvailable && DTEHelper.FirstSelectedProject != null)
                    {
                        Project project = DTEHelper.FirstSelectedProject;
                        Configuration config = DTEHelper.GetProjectActiveConfiguration(project);
                        if (IsBelravelPlatformConfig(config))
                        {
                            status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                        }
                        else status = vsCommandStatus.vsCommandStatusInvisible | vsCommandStatus.vsCommandStatusSupported;
                    }
                    else status = vsCommandStatus.vsCommandStatusInvisible | vsCommandStatus.vsCommandStatusSupported;
                    _statusCache.CommandStatus("BuildProjectDistributed", status);
                    _statusCache.CommandStatus("BuildProjectDistributedTB", status);
                    _statusCache.CommandStatus("RebuildProjectDistributed", status);
                    _statusCache.CommandStatus("BuildProjectOnlyDistributed", status);
                    _statusCache.CommandStatus("RebuildProjectOnlyDistributed", status);
                    return;
                default:
                    break;
            }

            // query platforms for platform commands
            IEnumerable<IPlatformInfo> supportedPlatforms = _platforms.Cast<IPlatformInfo>().Where(platfrom => platfrom.IsSupportedCommand(shortName));
            foreach (IPlatformInfo platform in supportedPlatforms)
            {
                vsCommandStatus platformStatus = platform.QueryCommandStatus(shortName, _building);
                if ((platformStatus & vsCommandStatus.vsCommandStatusSupported) != 0)
                {
                    status = platformStatus;
                    if ((platformStatus & vsCommandStatus.vsCommandStatusEnabled) != 0) break;
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            if(!commandName.StartsWith(ADDINNAME)) return;         
            string shortComandName = GetShortComamndName(commandName);

            // The selected project and config are resolved for every command, but only preprocess
            // and disassemble use them.
            Project _project = DTEHelper.FirstSelectedProject;
            Configuration _config = DTEHelper.GetProjectActiveConfiguration(_project);

            switch (shortComandName)
            {
                case "AboutDialog":
                    AboutDialog about = new AboutDialog(_platforms);
                    about.ShowDialog(DTEHelper.IDEWindowHandle);
                    handled = true;
                    return;
                case "PreprocessFiles":
                    // PreprocessToFile is set on the projects before the compile is started.
                    // OnBuildDone clears it again, or it is cleared at once when no compile starts.
                    SetupPreprocessBuild();
                    if (!HandlePreprocessCommand(_config)) RevertPreprocessBuild();
                    handled = true;
                    return;
                case "DisassembleFiles":
                    HandleDisassemblyCommand(_config);
                    handled = true;
                    return;
                case "BuildSolutionDistributed":
                case "BuildSolutionDistributedTB":
                    SetupDistributedBuild();
                    _dte.ExecuteCommand("Build.BuildSolution", "");
                    handled = true;
                    return;
                case "RebuildSolutionDistributed":
                    SetupDistributedBuild();
                    _dte.ExecuteCommand("Build.RebuildSolution", "");
                    handled = true;
                    return;
                case "BuildProjectDistributed":
                case "BuildProjectDistributedTB":
                    SetupDistributedBuild(DTEHelper.FirstSelectedProject);
                    _dte.ExecuteCommand("Build.BuildSelection", "");
                    handled = true;
                    return;
                case "RebuildProjectDistributed":
                    SetupDistributedBuild(DTEHelper.FirstSelectedProject);
                    _dte.ExecuteCommand("Build.RebuildSelection", "");
                    handled = true;
                    return;
                case "BuildProjectOnlyDistributed":
                    SetupDistributedBuild(DTEHelper.FirstSelectedProject, true);
                    _dte.ExecuteCommand("Build.BuildOnlyProject", "");
                    handled = true;
                    return;
                case "RebuildProjectOnlyDistributed":
                    SetupDistributedBuild(DTEHelper.FirstSelectedProject, true);
                    _dte.ExecuteCommand("Build.RebuildOnlyProject", "");
                    handled = true;
                    return;
                default:
                    HandlePlatformCommand(shortComandName, ref varIn, ref varOut);
                    handled = true;
                    return;
            }
        }

        /// <summary>Examines the <code>commandName</code> and gets the short command name after any . delimitors.</summary>
        /// <param term='commandName'>The command name to process.</param>
        private string GetShortComamndName(string commandName)
        {
            // we expect commands to be of form "${ADDINNAME}.CommandName"
            if(!commandName.StartsWith(ADDINNAME)) return commandName;
            // The name is cut at the last dot, so "BrineRel.Connect.AboutDialog" gives
            // "AboutDialog".
            int lastDot = commandName.LastIndexOf('.');
            if(lastDot == -1) return commandName;
            return commandName.Substring(commandName.LastIndexOf('.') + 1);
        }

        /// <summary>Determines whether a solution config's platform is a BELRAVEL supported platform</summary>
        /// <param term="config">Configuration to query</param>
        private bool IsBelravelPlatformConfig(Configuration config)
        {
            if(config == null) return false;
            foreach(IPlatformInfo platform in _platforms)
            {
                if(platform.IsPlatformConfiguration(config)) return true;
            }
            return false;
        }

        /// <summary>Determines whether any contexts (project to build configuration pairs) in the active solutioin configuration for build are a BELRAVEL platform.</summary>
        private bool AnyActiveBelravelPlatformConfigs
        {
            get
            {
                SolutionConfiguration2 config = DTEHelper.ActiveSolutionConfiguration;
                if(config == null) return false;
                List<string> PlatformNames = _platforms.Cast<IPlatformInfo>().Select<IPlatformInfo, string>(platform => platform.PlatformName).ToList<string>();
                SolutionContexts contexts = config.SolutionContexts;
                // SolutionContexts is a 1-based COM collection.
                for (int count = contexts.Count, i = 1; i <= count; i++)
                {
                    SolutionContext context = contexts.Item(i);
                    if ((context != null) && PlatformNames.Contains(context.PlatformName)) return true;
                }
                return false;
            }
        }

        /// <summary>Determines the platform that corresponds to the config object passed in.</summary>
        /// <param term='config'>The configuration for a project.</param>
        private IPlatformInfo GetPlatformForConfig(Configuration config)
        {
            foreach(IPlatformInfo platform in _platforms)
            {
                if(platform.IsPlatformConfiguration(config)) return platform;
            }
            return null;
        }

        /// <summary>Handle exception processing for debugger session launch commands</summary>
        /// <param term="config">Configuration to use</param>
        /// <param term="debug">Whether the debugger should expect a target readout or not</param>
        private void DoDebuggerSession(Configuration config, DebugType debug)
        {
            try
            {
                IPlatformInfo platform = GetPlatformForConfig(config);
                // If no platform matches the config, platform is null and the exception is caught
                // and logged below.
                IPlatformDebugger platformDebugger = platform.Debugger;
                if(platformDebugger != null)
                {
                    platformDebugger.Start(config, debug, _cursor);
                }
                else
                {
                    MessageBox.Show(ResourceUtil.FormatResourceString("VSI_Platform_Cmd_Not_Imp_Format_Error", "Debug." + debug.ToString(), platform.PlatformName), StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch
            {
                Log.Error("Exception handling Start Debug command");
            }
        }

        /// <summary>Handle exception processing for execute commands</summary>
        /// <param term="config">Configuration to use</param>
        private void DoExecuteSession(Configuration config)
        {
            try
            {
                bool verbose = bool.Parse(GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.TtyToOutputWindow).ToString());
                IPlatformInfo platform = GetPlatformForConfig(config);
                IPlatformExecuter platformExecuter = platform.Executer;
                if(platformExecuter != null)
                {
                    platformExecuter.Run(config, verbose);
                }
                else
                {
                    MessageBox.Show(ResourceUtil.FormatResourceString("VSI_Platform_Cmd_Not_Imp_Format_Error", "Execute", platform.PlatformName), StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch
            {
                Log.Error("Exception handling Start Execute command");
            }
        }

        /// <summary>Handle exception processing for debug commands</summary>
        /// <param term="config">Configuration to use</param>
        /// <param term="cmdName">Name of the command</param>
        private void HandleDebugCommand(Configuration config, string cmdName)
        {
            DebugType debugType = DebugType.START;
            switch (cmdName)
            {
                case "Debug.Start":
                case "ClassViewContextMenus.ClassViewProject.Debug.Startnewinstance":
                    debugType = DebugType.START;
                    _cursor = new FileCursorPosition();
                    break;
                case "Debug.StepInto":
                case "ClassViewContextMenus.ClassViewProject.Debug.StepIntonewinstance":
                    debugType = DebugType.STEPINTO;
                    _cursor = new FileCursorPosition();
                    break;
                case "Debug.StepOver":
                    debugType = DebugType.STEPOVER;
                    _cursor = new FileCursorPosition();
                    break;
                case "Debug.RunToCursor":
                    debugType = DebugType.RUNTOCURSOR;
                    // Only Run To Cursor records the caret. Every other debug type resets _cursor,
                    // so an older cursor position is never passed to the debugger.
                    _cursor = GetCurrentCursor();
                    break;
                default:
                    debugType = DebugType.START;
                    _cursor = new FileCursorPosition();
                    break;
            }

            try
            {
                bool goodToContinue = false;
                bool buildRequired = false;
                // CanStartDebugSession returns true only when the existing executable can be
                // launched now. Otherwise its out values say whether a build was approved, and the
                // launch is deferred to OnBuildDone through _postbuildtask.
                if (CanStartDebugSession(config, out goodToContinue, out buildRequired))
                {
                    DoDebuggerSession(config, debugType);
                } else if (goodToContinue)
                {
                    string type;
                    switch(debugType)
                    {
                        // An unknown DebugType maps to a normal start. The default label shares
                        // the START case.
                        default:
                        case DebugType.START: type = PostBuildTask.BuiltinType.DBGSTART.ToString(); break;
                        case DebugType.STEPINTO: type = PostBuildTask.BuiltinType.STEPINTO.ToString(); break;
                        case DebugType.STEPOVER: type = PostBuildTask.BuiltinType.STEPOVER.ToString(); break;
                        case DebugType.RUNTOCURSOR: type = PostBuildTask.BuiltinType.RUNTOCURSOR.ToString(); break;
                    }             
                    // The task must be stored before BuildProject is called, because OnBuildDone
                    // reads it when the build finishes.
                    _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), type);

                    _dte.ExecuteCommand("View.Output", "");
                    Project targetProject = DTEHelper.GetProjectFromConfig(config);

                    // build active config's proj + deps
                    if (buildRequired) SetupDistributedBuild(targetProject);
                    SolutionConfiguration2 solutionConfig = DTEHelper.ActiveSolutionConfiguration;
                    // BuildProject needs the solution configuration as "Name|Platform", for
                    // example "Debug|Win32". It builds the target together with its dependencies.
                    // The false argument means the call does not wait for the build to finish.
                    string solutionBuildFullCfg = solutionConfig.Name + "|" + solutionConfig.PlatformName;
                    _dte.Solution.SolutionBuild.BuildProject(solutionBuildFullCfg, targetProject.UniqueName, false);
                }
            }
            catch(Exception)
            {
                Log.Error("Exception handling Pre Debugging command");
            }
        }

        /// <summary>Handle exception processing for execute commands</summary>
        /// <param term="config">Configuration to use</param>
        private void HandleExecuteCommand(Configuration config)
        {
            try
            {
                bool goodToContinue = false, buildRequired = false;
                if (CanStartDebugSession(config, out goodToContinue, out buildRequired))
                {
                    DoExecuteSession(config);
                } else if (goodToContinue)
                {
                    // Execute uses the same defer-until-built scheme as debugging, with the
                    // EXECUTE task type.
                    _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), PostBuildTask.BuiltinType.EXECUTE.ToString());

                    _dte.ExecuteCommand("View.Output", "");
                    Project targetProject = DTEHelper.GetProjectFromConfig(config);

                    // build active config's proj + deps
                    if (buildRequired) SetupDistributedBuild(targetProject);
                    SolutionConfiguration2 solutionConfig = DTEHelper.ActiveSolutionConfiguration;
                    string solutionBuildFullCfg = solutionConfig.Name + "|" + solutionConfig.PlatformName;
                    _dte.Solution.SolutionBuild.BuildProject(solutionBuildFullCfg, targetProject.UniqueName, false);
                }
            }
            catch(Exception)
            {
                Log.Error("Exception handling Pre Execute command");
            }
        }

        /// <summary>Setup environment for preprocess build, and build the project.</summary>
        /// <param term="config">Desired build configuration</param>
        private bool HandlePreprocessCommand(Configuration config)
        {
            try
            {
                if (!GetPlatformForConfig(config).IsSupportedCommand("PreprocessFiles"))
                {
                    MessageBox.Show(ResourceUtil.FormatResourceString("VSI_Platform_Cmd_Not_Imp_Format_Error", "PreprocessFiles", GetPlatformForConfig(config).PlatformName), StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                string type = PostBuildTask.BuiltinType.PREPROCESS.ToString();
                _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), type);
                _dte.ExecuteCommand("Build.Compile", ""); 

                return true;
            } catch(Exception)
            {
                Log.Error("Exception handling Pre Preprocess command");
                return false;
            }
        }

        /// <summary>Setup environment for disassemnbly build, and build the project.</summary>
        /// <param term="config">Desired build configuration</param>
        private bool HandleDisassemblyCommand(Configuration config)
        {
            try
            {
                if (!GetPlatformForConfig(config).IsSupportedCommand("DisassembleFiles"))
                {
                    MessageBox.Show(ResourceUtil.FormatResourceString("VSI_Platform_Cmd_Not_Imp_Format_Error", "DisassembleFiles", GetPlatformForConfig(config).PlatformName), StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                string type = PostBuildTask.BuiltinType.DISASSEMBLE.ToString();
                _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), type);
                _dte.ExecuteCommand("Build.Compile", ""); 

                return true;
            } catch(Exception)
            {
                Log.Error("Exception handling Pre Disassemble command");
                return false;
            }
        }

        /// <summary>Find the platform that supports the specified command and call its handler</summary>
        /// <param term="cmd">Command to handle</param>
        /// <param term="varIn">Arguments to the COmmand</param>
        /// <param term="varOut">Return Value from the Command</param>
        private void HandlePlatformCommand(string cmd, ref object varIn, ref object varOut)
        {
            bool found = false;
            bool exclusiveCommand = false;
            
            // search across supported platforms for command
            foreach(IPlatformInfo platform in _platforms)
            {
                // not all platforms will support a command
                if (platform.IsSupportedCommand(cmd))
                {
                    found = TryPlatformHandleCommand(platform, cmd, ref varIn, ref varOut, out exclusiveCommand);
                    // The first platform that handles the command and reports it as exclusive ends
                    // the search. Non-exclusive commands are offered to every platform that
                    // supports them.
                    if (found && exclusiveCommand) break;
                }
            }
        }

        /// <summary>Check if the specified platform handles the specified command and call its handler if it can handle it.</summary>
        /// <param term="cmd">Command to handle</param>
        /// <param term="varIn">Arguments to the COmmand</param>
        /// <param term="varOut">Return Value from the Command</param>
        private bool TryPlatformHandleCommand(IPlatformInfo platform, string cmd, ref object varIn, ref object varOut, out bool exclusiveCommand)
        {
            Configuration config = null;

            // check if platform should handle, up to platform to pick correct config.
            if (!platform.CanIssueCommand(cmd, out config, out exclusiveCommand)) { exclusiveCommand = false; return false; }

            // wrap command in postbuildtask if build is required for command to work before doing it
            bool found = false;
            if (platform.IsDebuggingDependentCommand(cmd, config))
            {
                bool buildRequired = false, distributable = false;
                // The out arguments here are in the order CanStartDebugSession declares them:
                // build required, then distributed.
                if (CanStartDebugSession(config, out buildRequired, out distributable))
                {
                    found = platform.HandleCommand(cmd, config, ref varIn, ref varOut);
                }
                else
                {
                    // behave similar to CanStartDebugSession() in terms of triggering build
                    if (buildRequired)
                    {
                        // The platform command name itself is stored as the task type. After the
                        // build it is not a BuiltinType name, so HandlePostBuildTask routes it
                        // back to the platform.
                        _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), cmd);
                        // The solution build goes through the add-in's own distributed command
                        // when the user chose distribution. That command performs the session
                        // setup before building.
                        _dte.ExecuteCommand(distributable ? "BrineRel.Connect.BuildSolutionDistributed" : "Build.BuildSolution", "");
                    }
                    // The command counts as handled even when no build was requested and nothing
                    // ran. This stops other platforms from also acting on it.
                    found = true;
                }
            }
            else if (platform.IsCompilationDependentCommand(cmd, config))
            {
                _postbuildtask = new PostBuildTask(DTEHelper.GetProjectConfigID(config), cmd);
                _dte.ExecuteCommand("Build.Compile", "");
                found = true;
            }
            else
            {
                found = platform.HandleCommand(cmd, config, ref varIn, ref varOut);
            }

            return found;
        }

        /// <summary>Invokes pre-distributed build setup for this VSI.</summary>
        private bool SetupDistributedBuild(Project project = null, bool OnlyProject = false)
        {
            try
            {
                DistributedBuild.Type DistType = DistributedBuild.SystemForDistribution;
                // A LOCAL distribution type means no session is created and nothing is changed.
                // The caller then runs an ordinary build.
                if (DistType == DistributedBuild.Type.LOCAL) return false;

                string BuildPrefix = Path.GetFileNameWithoutExtension(_dte.Solution.FullName);
                _distribsession = DistributedBuild.CreateNewBuildSession(DistType, "", BuildPrefix);
                if (_distribsession == null) return false;

                // The session is started only after every matching project has the session id set.
                // If either step fails, everything is rolled back through RevertDistributedBuild.
                if (SetDistribBuildPropertyForActiveConfigs(true, _distribsession) && _distribsession.Start())
                {
                    // 0 means "whole solution". SetIDEConcurrentBuildValueForDistrib then uses the
                    // solution's project count. For one project with 3 dependencies the count is
                    // 4, or 1 when building that project only.
                    int projBuildCount = 0; // for solution build, set to 0 to ensure count is same as # of normal IDE projects, not just platform projects.
                    if (project != null) projBuildCount = 1 + (OnlyProject ? 0 : DTEHelper.GetDependenciesOfProject(project).Count);
                    SetIDEConcurrentBuildValueForDistrib(projBuildCount);
                    _distributedbuild = true;
                }
                else
                {
                    RevertDistributedBuild();
                }

                return _distributedbuild;
            } catch (Exception) { return false; }
        }

        /// <summary>handle failed build for distributed build</summary>
        private void RevertDistributedBuild()
        {
            RevertIDEConcurrentBuildsValue();
            SetDistribBuildPropertyForActiveConfigs(false, _distribsession);
            if (_distribsession != null)
            {
                _distribsession.Stop(false);
                _distribsession = null;
            }
            _distributedbuild = false;
        }

        /// <summary>Invokes pre-preprocess build setup for this VSI.</summary>
        private bool SetupPreprocessBuild()
        {
            bool result = SetPreprocessPropertyForActiveConfigs(true);
            if (result)
            {
                _preprocessbuild = true;
                return result;
            }
            RevertPreprocessBuild();
            return false;
        }

        /// <summary>Handle failed build for preprocess build</summary>
        private void RevertPreprocessBuild()
        {
            SetPreprocessPropertyForActiveConfigs(false);
            _preprocessbuild = false;
        }

        /// <summary>Sets the IDE Concurrent builds value to the number of projects that will be built in the distributed build job</summary>
        private bool SetIDEConcurrentBuildValueForDistrib(int ProjectBuildCount)
        {
            try
            {
                // Example: a count of 4, a stored maximum of 8 and ParallelProjectsLimit of 6 give
                // ConcurrentBuilds = min(4, min(8, 6)) = 4. With a count of 12 the result would be
                // 6.
                ProjectBuildCount = (ProjectBuildCount == 0 ? _dte.Solution.Projects.Count : ProjectBuildCount);
                Property distribBuildProps = _dte.Properties["Environment", "ProjectsAndSolution"].Item("ConcurrentBuilds");
                object originalVal = GlobalSettings.GetVsiSetting(GlobalSettings.ID.IDEConcurrentBuilds);
                // The user's value is stored only if none is stored yet. Repeated setups without a
                // revert in between therefore keep the original rather than the value this method
                // wrote.
                if (originalVal == null) GlobalSettings.SetVsiSetting(GlobalSettings.ID.IDEConcurrentBuilds, distribBuildProps.Value); // store current value
                int DefMaxDistribBuildProjs = int.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.MaxDistribBuildProjs).ToString());
                object MaxDistribBuildProjsObj = GlobalSettings.GetVsiSetting(GlobalSettings.ID.MaxDistribBuildProjs);
                int MaxDistribBuildProjs = Math.Min((MaxDistribBuildProjsObj == null ? DefMaxDistribBuildProjs : int.Parse(MaxDistribBuildProjsObj.ToString())), GlobalValues.ParallelProjectsLimit);
                distribBuildProps.Value = Math.Min(ProjectBuildCount, MaxDistribBuildProjs); // change to new value
                return true;
            } catch (Exception)
            {
                Log.Error("Exception setting up ConcurrentBuilds property");
                return false;
            }
        }

        /// <summary>Reverts IDE Concurrent builds value to that of the value from between successful builds.</summary>
        private void RevertIDEConcurrentBuildsValue(bool GenerateWarning = false)
        {
            try
            {
                // revert back to original ConcurrentBuild value
                object originalVal = GlobalSettings.GetVsiSetting(GlobalSettings.ID.IDEConcurrentBuilds);
                // Nothing is stored when no distributed build changed the option, so this is a
                // no-op. The stored value is removed after the restore so it is applied only once.
                if (originalVal != null)
                {
                    Property distribBuildProps = _dte.Properties["Environment", "ProjectsAndSolution"].Item("ConcurrentBuilds");
                    distribBuildProps.Value = originalVal;
                    GlobalSettings.RemoveVsiSetting(GlobalSettings.ID.IDEConcurrentBuilds);
                    if (GenerateWarning) Log.Warning("ConcurrentBuilds property was reverted to " + originalVal.ToString());
                }
            }
            catch (Exception) { Log.Warning("Exception when checking previous ConcurrentBuilds value"); }
        }

        /// <summary>Retrieves a list of all loaded projects that are of interest to this VSI</summary>
        private List<Microsoft.Build.Evaluation.Project> GetProjectList(ref Dictionary<string, string> proj2config)
        {
            List<Microsoft.Build.Evaluation.Project> Projects = new List<Microsoft.Build.Evaluation.Project>();
            proj2config = new Dictionary<string, string>();

            // fetch configurations we need, just a string comparison is needed, no need to dig into DLL until setting projects
            try
            {
                List<Configuration> ActiveConfigs = DTEHelper.GetActiveProjectConfigurations();

                foreach (Configuration config in ActiveConfigs)
                {
                    if (IsBelravelPlatformConfig(config))
                    {
                        string ProjectConfig = config.ConfigurationName + "|" + config.PlatformName;
                        string ProjectName = ((Project) config.Owner).FullName;
                        // Keys are project full paths and values are "Config|Platform", for
                        // example "Debug|PS3". Dictionary.Add throws on a repeated path. The catch
                        // below logs that and keeps the entries gathered so far.
                        proj2config.Add(ProjectName, ProjectConfig);
                    }
                }
            } catch {
                Log.Error("Exception when determining configs to use");
            }

            // get all projects no matter if in a solution or not of interest when needed
            if (proj2config.Count > 0)
            {
                try
                {
                    foreach (Microsoft.Build.Evaluation.Project Proj in Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects)
                    {
                        if (Proj != null)
                        {
                            Projects.Add(Proj);
                        }
                    }
                } catch { Log.Error("Exception when enumerating projects"); }
            }

            return Projects;
        }


        /// <summary>Builds a Dictiionary mapping of what fullpath names goes with what "config|platform" pair, given what "config|platform" combos are active, and set/reset global properities so this process uses the right state.</summary>
        private bool SetDistribBuildPropertyForActiveConfigs(bool enable, DistributedBuild.BuildSession session)
        {
            // if session could not be created, default to no distrib build
            if (session == null || session.DistribType == DistributedBuild.Type.LOCAL) { enable = false; }

            // fetch information about what project config pairs we are about to build
            Dictionary<string, string> proj2config = new Dictionary<string, string>();
            List<Microsoft.Build.Evaluation.Project> Projects = GetProjectList(ref proj2config);

            // now go manipulate all projects as needed.
            foreach (Microsoft.Build.Evaluation.Project Proj in Projects)
            {
                string proj = Proj.FullPath;
                if (!string.IsNullOrEmpty(proj))
                {
                    try
                    {
                        string scratch = null;
                        if (proj2config.TryGetValue(proj, out scratch))
                        {
                            // A project file can be loaded several times with different global
                            // properties. Only the instance whose Configuration and Platform match
                            // the active config is changed.
                            string projProjectCfg = Proj.GlobalProperties["Configuration"] + "|" + Proj.GlobalProperties["Platform"];
                            if (scratch == projProjectCfg)
                            {
                                // this project/config is handled by this VSI, handle it
                                if (session == null || session.DistribType == DistributedBuild.Type.LOCAL)
                                {
                                    // disable
                                    Proj.SetGlobalProperty("DistributedBuild", "false");
                                    Proj.SetGlobalProperty("DistributedBuildId", "");
                                }
                                else
                                {
                                    // enable
                                    string sessionid = session.ID;
                                    if (session.DistribType == DistributedBuild.Type.XGE)
                                    {
                                        // The session id goes both into the stub command line and
                                        // into DistributedBuildId with a type prefix. When
                                        // disabled, all of these are set to empty strings rather
                                        // than removed.
                                        string ibbuildStr = enable ? string.Format("{0} -id {1} -gt", DistributedBuild.IncStub, sessionid) : "";
                                        Proj.SetGlobalProperty("DistributedBuild", enable ? "true" : "false");
                                        Proj.SetGlobalProperty("DistributedBuildId", enable ? "XGE:" + sessionid : "");
                                        Proj.SetGlobalProperty("IBBUILD", ibbuildStr);
                                    }
                                    else
                                    {
                                        //begin new DBSv2 table stuff
                                        string ibbuildStr = enable ? string.Format("{0} -id {1} -gt", DistributedBuild.DbsV2Stub, sessionid) : "";
                                        Proj.SetGlobalProperty("DistributedBuild", enable ? "true" : "false");
                                        Proj.SetGlobalProperty("DistributedBuildId", enable ? "DBS:" + sessionid : "");
                                        Proj.SetGlobalProperty("DBSBUILD", ibbuildStr);
                                        //continue new DBSv2 table stuff
                                        Proj.SetGlobalProperty("DBS_IN", enable ? "$$I:" : "");
                                        Proj.SetGlobalProperty("DBS_OUT", enable ? "$$O:" : "");
                                        Proj.SetGlobalProperty("BS_COMMENT", enable ? "$$C:" : "");
                                        //end new DBSv2 table stuff
                                    }
                                }
                                // The entry is removed once one matching instance has been set. A
                                // second instance with the same path and config is left as it is.
                                proj2config.Remove(proj);
                            }
                        }
                    } catch { Log.Error("Exception when setting the a config's global properties for Distributed Build"); }
                }
            }

            // This always returns true. Failures on single projects are only logged, so the
            // caller's start check depends on session.Start().
            return true;
        }

        /// <summary>Builds a Dictiionary mapping of what fullpath names goes with what "config|platform" pair, given what "config|platform" combos are active, and set/reset global properities so this process uses the right state.</summary>
        private bool SetPreprocessPropertyForActiveConfigs(bool enable)
        {
            // fetch information about what project config pairs we are about to build
            Dictionary<string, string> proj2config = new Dictionary<string, string>();
            List<Microsoft.Build.Evaluation.Project> Projects = GetProjectList(ref proj2config);

            // now go manipulate all projects as needed.
            foreach (Microsoft.Build.Evaluation.Project Proj in Projects)
            {
                string proj = Proj.FullPath;
                if (!string.IsNullOrEmpty(proj))
                {
                    try
                    {
                        string scratch = null;
                        if (proj2config.TryGetValue(proj, out scratch))
                        {
                            string projProjectCfg = Proj.GlobalProperties["Configuration"] + "|" + Proj.GlobalProperties["Platform"];
                            if (scratch == projProjectCfg)
                            {
                                // this project/config is handled by this VSI, handle it
                                Proj.SetGlobalProperty("PreprocessToFile", enable ? "true" : "false");
                                proj2config.Remove(proj);
                            }
                        }
                    } catch { Log.Error("Exception when setting the a config's global properties for Preprocess"); }
                }
            }

            // This always returns true, so SetupPreprocessBuild never takes its revert branch.
            return true;
        }

        /// <summary>Routines to handle task specified, typically to launch after a successful build to launch post-build commands.</summary>
        private void HandlePostBuildTask(PostBuildTask info)
        {
            try
            {
                Configuration config = DTEHelper.GetProjectConfigFromID(info.ConfigID);
                PostBuildTask.BuiltinType type;

                // is one of our internal tasks.
                try
                {
                    // Enum.Parse also accepts numeric strings such as "42" and returns an
                    // undefined value without throwing. The IsDefined check below makes such
                    // values fall through and do nothing.
                    type = (PostBuildTask.BuiltinType)Enum.Parse(typeof(PostBuildTask.BuiltinType), info.Type);
                    if (Enum.IsDefined(typeof(PostBuildTask.BuiltinType), type))
                    {
                        switch (type)
                        {
                            case PostBuildTask.BuiltinType.DBGSTART:
                                DoDebuggerSession(config, DebugType.START);
                                break;
                            case PostBuildTask.BuiltinType.STEPINTO:
                                DoDebuggerSession(config, DebugType.STEPINTO);
                                break;
                            case PostBuildTask.BuiltinType.STEPOVER:
                                DoDebuggerSession(config, DebugType.STEPOVER);
                                break;
                            case PostBuildTask.BuiltinType.RUNTOCURSOR:
                                DoDebuggerSession(config, DebugType.RUNTOCURSOR);
                                break;
                            case PostBuildTask.BuiltinType.EXECUTE:
                                DoExecuteSession(config);
                                break;
                            case PostBuildTask.BuiltinType.PREPROCESS:
                                DoPreprocess(config);
                                break;
                            case PostBuildTask.BuiltinType.DISASSEMBLE:
                                DoDisassemble(config);
                                break;
                        }
                    }
                }
                // expected, maybe should be for a platform
                catch(ArgumentException)
                {
                    // find platform that originally launched this post-build task
                    IPlatformInfo platform = GetPlatformForConfig(config);
                    if(platform != null)
                    {
                        object which = null, _unused2 = null;
                        platform.HandleCommand(info.Type, config, ref which, ref _unused2);
                    }
                }
            } catch(Exception)
            {
                Log.Error("Exception handling Post Build task: \"" + info.Type.ToString() + "\"");
            }
        }

        /// <summary>Determines whether a post-build task can be attemtpted even when the build fails.</summary>
        /// <param term='task'>The post-build task to check.</param>
        private bool CanContinueAfterBuildFailed(ref PostBuildTask Task)
        {
            // Preprocess, disassemble and platform task types are not listed. For these, a failed
            // build always drops the task, because they depend on fresh compiler output.
            return (Task.Type == PostBuildTask.BuiltinType.DBGSTART.ToString()) ||
                   (Task.Type == PostBuildTask.BuiltinType.RUNTOCURSOR.ToString()) ||
                   (Task.Type == PostBuildTask.BuiltinType.STEPINTO.ToString()) ||
                   (Task.Type == PostBuildTask.BuiltinType.STEPOVER.ToString()) ||
                   (Task.Type == PostBuildTask.BuiltinType.EXECUTE.ToString());
        }

        /// <summary>Lists the projects that are out of date, replacing a fancy MessageBox to display project names that are affected</summary>
        /// <param term='dialogText'>Array of locaized strings to display in the dialog.</param>
        /// <param term='config'>The configuration of the project to build.</param>
        /// <param term='buildReq'>Whether a build should be done.</param>
        /// <param term='distrib'>Whether distributed build should be triggered.</param>
        private bool PromptPreDebugBuild(Array dialogText, Configuration config, out bool buildReq, out bool distrib)
        {
            Property onRunPrompt = _dte.Properties["Environment", "ProjectsAndSolution"].Item("OnRunWhenOutOfDate");
            bool goodToContinue = false;
            bool distributedAvailable = DistributedBuild.IsBuildAvailable;
            bool Defdistrib = bool.Parse(GlobalSettings.GetVsiSettingDefault(GlobalSettings.ID.PreDebugDistribBuild).ToString());
            object DefdistribObj = GlobalSettings.GetVsiSetting(GlobalSettings.ID.PreDebugDistribBuild);
            Defdistrib = (DefdistribObj == null ? Defdistrib : bool.Parse(DefdistribObj.ToString()));
            PromptBuildProjects prompt = new PromptBuildProjects(dialogText, Defdistrib, distributedAvailable);
            prompt.ShowDialog(DTEHelper.IDEWindowHandle);
            distrib = prompt.DistributeBuild;
            bool remember = prompt.DontShowAgain;
            // Yes means build first. The method returns false so the caller defers the launch to
            // after the build. No launches the current output now. Any other result cancels the
            // launch.
            if(prompt.DialogResult == DialogResult.Yes)
            {
                // user wants to build
                buildReq = true;
                goodToContinue = false;
                // "Don't show again" writes the choice into the IDE's OnRunWhenOutOfDate option.
                // The IDE's own prompt then follows the same choice.
                if(remember)
                {
                    onRunPrompt.Value = OnRunWhenOutOfDate.AlwaysBuild;
                }
                // The distribute choice is remembered as the default for the next prompt, but only
                // when the user chose to build.
                GlobalSettings.SetVsiSetting(GlobalSettings.ID.PreDebugDistribBuild, distrib);
            }
            else if(prompt.DialogResult == DialogResult.No)
            {
                // user does not want to build
                buildReq = false;
                goodToContinue = true;
                if(remember)
                {
                    onRunPrompt.Value = OnRunWhenOutOfDate.NeverBuild;
                }
            }
            else
            {
                // user does not want to run
                buildReq = false;
                goodToContinue = false;
            }
            return goodToContinue;
        }

        /// <summary>Returns string representation of a project config for display (used when prompting what project to build in build all)</summary>
        /// <param term='config'>The configuration of the project to convert to an displayable string representation.</param>
        private string GetDirtyProjectText(Configuration config)
        {
            Project project = DTEHelper.GetProjectFromConfig(config);
            return project.Name + " - " + config.ConfigurationName + " " + config.PlatformName;
        }

        /// <summary>Checks if a project and its dependencies are out of date.</summary>
        /// <param term='config'>The configuration of the project to check.</param>
        /// <param term='dialogText'>Containts out-of-date project names to display in prompt to user on what will get built.</param>
        private bool AreProjectOrDependenciesDirty(IPlatformInfo platform, Configuration config, out Array dialogText)
        {
            try
            {
                // get the solution build configurations
                Dictionary<string, string> solutionContexts = DTEHelper.GetSolutionBuildConfigs(null);

                // NOTE: this call may only be adaquate for DLLs and not for a platform EXE
                List<string> DirtyProjects = new List<string>();
                List<Project> Dependencies = new List<Project>();
                Dependencies.AddRange(DTEHelper.GetDependenciesOfProject((Project) config.Owner));

                if (!platform.IsUpToDateConfiguration(config)) DirtyProjects.Add(GetDirtyProjectText(config));

                // check in the solution that's being built whether each dependency project is out of date
                foreach(Project project in Dependencies)
                {
                    string projFullName = project.UniqueName;
                    if (solutionContexts.ContainsKey(projFullName))
                    {
                        try
                        {
                            // Config ids have the form "UniqueName&Config|Platform". Each
                            // dependency is checked once, because its context is removed from the
                            // map afterwards.
                            Configuration config2 = DTEHelper.GetProjectConfigFromID(projFullName + "&" + solutionContexts[projFullName]);
                            if (!platform.IsUpToDateConfiguration(config2)) DirtyProjects.Add(GetDirtyProjectText(config2));
                        } catch (Exception) { }
                        solutionContexts.Remove(projFullName); // the same dependency can't be repeated :)
                    }
                    // The list is cut off at the prompt's display limit. Some dirty projects may
                    // not be listed, but any entry is enough to ask for a build.
                    if (DirtyProjects.Count >= PromptBuildProjects.MaxDisplayItems) break; // display the first X, but there might be more
                }

                dialogText = DirtyProjects.ToArray();
                return (dialogText.Length > 0);
            }
            catch (Exception)
            {
                dialogText = null;
                Log.Error("Exception checking if project dependencies are dirty");
                return false;
            }

        }

        /// <summary>Prompts user if they want to continue with the last build info if an error in that last build prevented it from completing</summary>
        private bool PromptContinueWithLastBuild()
        {
            Property onRunPrompt = _dte.Properties["Environment", "ProjectsAndSolution"].Item("OnRunWhenErrors");
            PromptContinueWithLast prompt = new PromptContinueWithLast();
            prompt.ShowDialog(DTEHelper.IDEWindowHandle);
            // The "don't show again" choice is stored in the IDE's OnRunWhenErrors option. A
            // cancel result is not stored.
            if(prompt.DontShowAgain)
            {
                if(prompt.DialogResult == DialogResult.Yes)
                {
                    onRunPrompt.Value = OnRunWhenErrors.LaunchOld;
                }
                else if(prompt.DialogResult == DialogResult.No)
                {
                    onRunPrompt.Value = OnRunWhenErrors.DoNotLaunch;
                }
            }

            return (prompt.DialogResult == DialogResult.Yes);
        }

        /// <summary>Determines if a debug session can be started and informs the user if this cannot start a debug session.</summary>
        /// <param term='config'>The configuration of the project to start a debug session for.</param>
        /// <param term='buildReq'>Whether a build should be done.</param>
        /// <param term='distrib'>Whether the build should be distributed.</param>
        private bool CanStartDebugSession(Configuration config, out bool buildReq, out bool distrib)
        {
            buildReq = distrib = false;
            IPlatformInfo platform = GetPlatformForConfig(config);
            if(platform == null)
            {
                return false;
            }
            bool goodToContinue = false;
            try
            {
                string whyNot;
                if(!platform.IsDebuggableConfiguration(config, out whyNot))
                {
                    MessageBox.Show(whyNot, StringTable.Dbg_CantDebug_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // if the project executable doesn't exist, then don't even bother on asking what to do
                // just build it prompt the user that it's the idea. If there exists an executable, then
                // handle pre-debug build updates as specified in VSI settings
                string exePath = platform.GetDebugExecutablePath(config);
                // If the executable exists, the IDE's OnRunWhenOutOfDate option decides what
                // happens. If it is missing, the user is asked to build when something is dirty.
                // If nothing is dirty, an error is shown and nothing is launched.
                if(File.Exists(exePath))
                {
                    Property onRunPrompt = _dte.Properties["Environment", "ProjectsAndSolution"].Item("OnRunWhenOutOfDate");
                    OnRunWhenOutOfDate onRun = (OnRunWhenOutOfDate)onRunPrompt.Value;
                    if(onRun == OnRunWhenOutOfDate.NeverBuild)
                    {
                        goodToContinue = true;
                    }
                    else
                    {
                        // Open documents are saved before the dirty check. This lets unsaved edits
                        // count toward the out-of-date state.
                        DTEHelper.SaveOpenDocsInIDE();
                        if(onRun == OnRunWhenOutOfDate.PropmtBuild)
                        {
                            Array dialogText;
                            if (AreProjectOrDependenciesDirty(platform, config, out dialogText))
                            {
                                goodToContinue = PromptPreDebugBuild(dialogText, config, out buildReq, out distrib);
                            }
                            else
                            {
                                // nothing is dirty, no need to continue
                                goodToContinue = true;
                            }
                        }
                        else if(onRun == OnRunWhenOutOfDate.AlwaysBuild)
                        {
                            // AlwaysBuild sets buildReq and leaves goodToContinue false, so the
                            // caller builds and then launches.
                            buildReq = true;
                        }
                    }
                }
                else
                {
                    Array dialogText;
                    if (AreProjectOrDependenciesDirty(platform, config, out dialogText))
                    {
                        goodToContinue = PromptPreDebugBuild(dialogText, config, out buildReq, out distrib);
                    }
                    else
                    {
                        goodToContinue = false;
                        MessageBox.Show(string.Format(StringTable.VSI_CantFindExeX_Format_Error, exePath), StringTable.VSI_Error_Capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            } catch(Exception)
            {
                Log.Error("Exception checking if we can start debugging");
            }
            return goodToContinue;
        }

        /// <summary>Gets the cursor position for Run-To-Cursor Debugging scenario</summary>
        private FileCursorPosition GetCurrentCursor()
        {
            FileCursorPosition cursorLineInfo = new FileCursorPosition();
            try
            {
                Document doc = _dte.ActiveDocument;
                if(doc != null)
                {
                    TextDocument textDoc = doc.Object("TextDocument") as TextDocument;
                    if(textDoc != null)
                    {
                        TextSelection selection = textDoc.Selection;
                        if(selection != null)
                        {
                            VirtualPoint anchor = selection.AnchorPoint;
                            // The position uses the selection's top line and the anchor's
                            // character offset. If anything fails, the empty position is returned.
                            cursorLineInfo = new FileCursorPosition(doc.FullName,
                                selection.TopLine,
                                anchor == null ? 0 : anchor.LineCharOffset);
                        }
                    }
                }
            } catch(Exception) { }
            return cursorLineInfo;
        }

        /// <summary>Event handler for command interception.</summary>
        /// <param term='Guid'>The GUID of the command about to be executed.</param>
        /// <param term='ID'>The ID of the command about to be executed.</param>
        /// <param term='CancelDefault'>Whether to cancel the subsequent steps.</param>
        private void OnBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            // Commands.Item resolves the Guid and ID pair to a named command so the switch below
            // can match on the canonical names.
            Command command = _dte.Commands.Item(Guid, ID);
            if(command == null) return;

            Project _project;
            Configuration _config;

            switch(command.Name)
            {
                case "Debug.Start":
                case "Debug.StepInto":
                case "Debug.StepOver":
                case "Debug.RunToCursor":
                    _project = DTEHelper.StartupProject;
                    _config = null;
                    // IDE debug commands are taken over only in design mode. While a session is
                    // running, Step Into and the others must reach the IDE debugger unchanged.
                    if(_dte.Mode == vsIDEMode.vsIDEModeDesign && CanOverrideIdeDebugCommand(_project, ref _config))
                    {
                        HandleDebugCommand(_config, command.Name);
                        CancelDefault = true;
                    }
                    break;
                case "ClassViewContextMenus.ClassViewProject.Debug.Startnewinstance":
                case "ClassViewContextMenus.ClassViewProject.Debug.StepIntonewinstance":
                    _project = DTEHelper.FirstSelectedProject;
                    _config = null;
                    // For the Class View variants, the default is cancelled for any platform
                    // config, even outside design mode. The platform launch is started only in
                    // design mode.
                    if(CanOverrideIdeDebugCommand(_project, ref _config))
                    {
                        if(_dte.Mode == vsIDEMode.vsIDEModeDesign) HandleDebugCommand(_config, command.Name);
                        CancelDefault = true;
                    }
                    break;
                case "Debug.StartWithoutDebugging":
                    _config = null;
                    _project = DTEHelper.StartupProject;
                    // Start Without Debugging follows the same rule: the IDE launch is suppressed
                    // for platform configs, and the platform executer is used only in design mode.
                    if(CanOverrideIdeDebugCommand(_project, ref _config))
                    {
                        if(_dte.Mode == vsIDEMode.vsIDEModeDesign) HandleExecuteCommand(_config);
                        CancelDefault = true;
                    }
                    break;
                case "Build.BuildSolution":
                case "Build.RebuildSolution":
                    // The check on _distributedbuild stops re-entry. The distributed command first
                    // sets _distributedbuild in SetupDistributedBuild and then issues
                    // Build.BuildSolution again, which passes through here a second time. Without
                    // the check, the redirect would repeat; _redirecting stops it when the session
                    // could not start and the distributed command builds locally.
                    if (!_distributedbuild && !_redirecting && DistributedBuild.IsBuildAvailable && AnyActiveBelravelPlatformConfigs)
                    {
                        object AlwaysBuildDistrib = GlobalSettings.GetVsiSetting(GlobalSettings.ID.AlwaysBuildDistrib);
                        // The redirect happens only when AlwaysBuildDistrib was stored and parses
                        // as true. A missing setting keeps the IDE's normal build.
                        if (AlwaysBuildDistrib != null && bool.Parse(AlwaysBuildDistrib.ToString()))
                        {
                            _redirecting = true;
                            if (command.Name == "Build.BuildSolution")
                            {
                                _dte.ExecuteCommand("BrineRel.Connect.BuildSolutionDistributed", "");
                            }
                            else
                            {
                                _dte.ExecuteCommand("BrineRel.Connect.RebuildSolutionDistributed", "");
                            }
                            _redirecting = false;
                            CancelDefault = true;
                        }
                    }
                    break;
                case "Build.BuildSelection":
                case "Build.RebuildSelection":
                case "Build.BuildOnlyProject":
                case "Build.RebuildOnlyProject":
                case "ClassViewContextMenus.ClassViewProject.Build":
                case "ClassViewContextMenus.ClassViewProject.Rebuild":
                    // The same re-entry guard as for solution builds. The project-level
                    // distributed commands end by executing these same Build.* commands.
                    if (!_distributedbuild && !_redirecting && DistributedBuild.IsBuildAvailable && DTEHelper.FirstSelectedProject != null)
                    {
                        object AlwaysBuildDistrib = GlobalSettings.GetVsiSetting(GlobalSettings.ID.AlwaysBuildDistrib);
                        if (AlwaysBuildDistrib != null && bool.Parse(AlwaysBuildDistrib.ToString()))
                        {
                            _redirecting = true;
                            switch (command.Name)
                            {
                                case "Build.BuildSelection":
                                case "ClassViewContextMenus.ClassViewProject.Build":
                                    _dte.ExecuteCommand("BrineRel.Connect.BuildProjectDistributed", "");
                                    break;
                                case "Build.RebuildSelection":
                                case "ClassViewContextMenus.ClassViewProject.Rebuild":
                                    _dte.ExecuteCommand("BrineRel.Connect.RebuildProjectDistributed", "");
                                    break;
                                case "Build.BuildOnlyProject":
                                    _dte.ExecuteCommand("BrineRel.Connect.BuildProjectOnlyDistributed", "");
                                    break;
                                case "Build.RebuildOnlyProject":
                                    _dte.ExecuteCommand("BrineRel.Connect.RebuildProjectOnlyDistributed", "");
                                    break;
                            }
                            _redirecting = false;
                            CancelDefault = true;
                        }
                    }
                    break;
                case "Build.Cancel":
                    // Only a session this add-in started is stopped. Stop(true) is used here,
                    // while RevertDistributedBuild uses Stop(false) after the build completes.
                    if (_distributedbuild && _distribsession != null)
                        _distribsession.Stop(true);
                    break;
            }
        }

        /// <summary>Event handler for build start processing.</summary>
        /// <param term='Scope'>BuildScope specified for build.</param>
        /// <param term='Action'>Action to peform as part of the build.</param>
        private void OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
        {
            // As soon as a distributed build starts, the IDE ConcurrentBuilds option goes back to
            // the user's value. The raised value is held only from setup until the build begins.
            _building = true;
            if (_distributedbuild) RevertIDEConcurrentBuildsValue();
        }

        /// <summary>Event handler for build done processing.</summary>
        /// <param term='Scope'>BuildScope specified for build.</param>
        /// <param term='Action'>Action to peform as part of the build.</param>
        private void OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            _building = false;

            // Distributed and preprocess global properties are reset before any post-build task
            // runs. A task that starts another build therefore sees the projects in their normal
            // state.
            if (_distributedbuild) RevertDistributedBuild();
            if (_preprocessbuild) RevertPreprocessBuild();
            
            // The task is consumed exactly once. It is cleared whether it ran, was declined or was
            // skipped, so a later unrelated build never launches a stale debug or preprocess step.
            if(_postbuildtask != null)
            {
                // On success, the task always runs. On failure, only launch-type tasks (debug and
                // execute) may continue, and only after the user agrees to run the previous
                // output.
                if(DTEHelper.DidLastBuildSucceed)
                {
                    HandlePostBuildTask(_postbuildtask);
                }
                else if (CanContinueAfterBuildFailed(ref _postbuildtask))
                {
                    if (PromptContinueWithLastBuild())
                    {
                        HandlePostBuildTask(_postbuildtask);
                    }
                }
                _postbuildtask = null;
            }
        }

        /// <summary>Notify Build Event object that a solution was opened to re-validate the DTE objects.</summary>
        private void OnSolutionOpened()
        {
            // Build events are registered again on every solution open, and loaded projects are
            // checked for legacy preprocessor settings.
            RegisterForBuildEvents();
            Log.Message("Registered for Build events");
            ValidateLoadedSolution();
        }

        /// <summary>Checks for legacy build environments on the solution opened (or already open)</summary>
        private void ValidateLoadedSolution()
        {
            if(_dte.Solution == null)
            {
                return;
            }
            // From the command line, the legacy check runs only for /upgrade. Upgrade mode also
            // updates projects without asking, unless the stored choice says not to.
            bool upgrading = _dte.CommandLineArguments.Contains("/upgrade");
            if(_devenvinvoked && !upgrading)
            {
                return;
            }
            CheckProjectsForUserPrepro(upgrading);
        }

        /// <summary>Fixes version of loaded projects when on deprecated UserPrepro env to standard PreprocessorDefinitions.</summary>
        private void CheckProjectsForUserPrepro(bool upgrading)
        {
            bool AlwaysUpdate = upgrading;
            bool PromptUser = true;

            // don't prompt user, do what they last asked
            if (GlobalSettings.IsVsiSettingStored(GlobalSettings.ID.UserPreproDefsToAll))
            {
                bool updateProjects = bool.Parse(GlobalSettings.GetVsiSetting(GlobalSettings.ID.UserPreproDefsToAll).ToString());
                if (!updateProjects) return;
                AlwaysUpdate = updateProjects;
                PromptUser = false;
            }

            // check how the projects are set up
            List<Project> Projects = DTEHelper.GetListOfProjects();
            List<Project> ProjectsToUpdate = new List<Project>();
            List<IVCRulePropertyStorage> RulesToFixup = new List<IVCRulePropertyStorage>();
            foreach (Project project in Projects)
            {
                if (UpdateRulesListForUserPrepro(project, ref RulesToFixup)) ProjectsToUpdate.Add(project);
            }

            // optimization: only prompt if projects are dirty
            if (RulesToFixup.Count > 0)
            {
                // prompt the user unless the choice was stored
                if (PromptUser)
                {
                    bool DontGoForUpdate = false;
                    PromptFixDeprecated promptFixDeprecated = new PromptFixDeprecated();
                    promptFixDeprecated.ShowDialog(DTEHelper.IDEWindowHandle);
                    if (promptFixDeprecated.DialogResult == DialogResult.Yes)
                    {
                        AlwaysUpdate = true;
                    }
                    else if (promptFixDeprecated.DialogResult == DialogResult.No)
                    {
                        DontGoForUpdate = true;
                    }
                    if (promptFixDeprecated.DontShowAgain)
                    {
                        if (AlwaysUpdate)
                        {
                            GlobalSettings.SetVsiSetting(GlobalSettings.ID.UserPreproDefsToAll, true);
                        }
                        else if (DontGoForUpdate)
                        {
                            GlobalSettings.SetVsiSetting(GlobalSettings.ID.UserPreproDefsToAll, false);
                        }
                    }
                }

                // update rules if the user approved it
                if (AlwaysUpdate)
                {
                    foreach (IVCRulePropertyStorage Rule in RulesToFixup)
                    {
                        string value = Rule.GetUnevaluatedPropertyValue("UserPreprocessorDefinitions");
                        // A self-reference such as "FOO;%(UserPreprocessorDefinitions)" becomes
                        // "FOO;%(PreprocessorDefinitions)". The value is then written to
                        // PreprocessorDefinitions and the old property is removed.
                        int MacroNameIndex = value.IndexOf("%(UserPreprocessorDefinitions)");
                        if (MacroNameIndex != -1)
                        {
                            value = value.Replace("%(UserPreprocessorDefinitions)", "%(PreprocessorDefinitions)");
                        }
                        Rule.SetPropertyValue("PreprocessorDefinitions", value);
                        Rule.DeleteProperty("UserPreprocessorDefinitions");
                    }

                    // after so-called "stealth-update", project will be dirty, save it so it doesn't happen again unless project is fixed for X platform
                    foreach (EnvDTE.Project project in ProjectsToUpdate)
                    {
                        // Projects are saved so the update is not found again on the next load.
                        project.Save(); // yes, this will modify the user's files!
                    }
                }
            }
        }

        /// <summary>For a project, update rules array for each configuration with a rule we might want to fix</summary>
        /// <param term="proj">project to update</param>
        /// <param term="rulesToFixup">rules to be fixed in the project</param>
        private bool UpdateRulesListForUserPrepro(EnvDTE.Project proj, ref List<IVCRulePropertyStorage> rulesToFixup)
        {
            if (proj == null) return false;

            bool NeedsFixup = false;

            try
            {
                ConfigurationManager cfgMgr = proj.ConfigurationManager;
                for (int count = cfgMgr.Count, i = 1; i <= count; i++)
                {
                    EnvDTE.Configuration config = cfgMgr.Item(i);
                    if (IsBelravelPlatformConfig(config))
                    {
                        IVCRulePropertyStorage rule = ProjectProperties.GetClRule(config);
                        string value = rule.GetUnevaluatedPropertyValue("UserPreprocessorDefinitions");
                        // Only configs of supported platforms with a non-empty legacy value are
                        // collected. Any exception ends the scan for that project, and configs
                        // already collected are kept.
                        if (!string.IsNullOrEmpty(value))
                        {
                            rulesToFixup.Add(rule);
                            NeedsFixup = true;
                        }
                    }
                }
            }
            catch (Exception) { }

            return NeedsFixup;
        }

        /// <summary>Checks if debug session can take the ownership from the IDE and start a BELRAVEL debug session</summary>
        /// <param term="project">The project we're about to start debugging</param>
        /// <param term="config">Return a configuration that shold have been found if any of the platforms support it..</param>
        private bool CanOverrideIdeDebugCommand(Project project, ref Configuration config)
        {
            try
            {
                // A null or non-platform config leaves config unchanged and returns false, so the
                // IDE runs its own command.
                Configuration tempConfig = DTEHelper.GetProjectActiveConfiguration(project);
                if(IsBelravelPlatformConfig(tempConfig))
                {
                    config = tempConfig;
                    return true;
                }
            }
            catch(Exception) { Log.Error("Exception checking if config is a BELRAVEL platform"); }

            return false;
        }

        /// <summary>If using BELRAVEL build environment, delay OnRunWhenErrors decision until the build is done</summary>
        internal enum OnRunWhenErrors
        {
            LaunchOld = 1,
            DoNotLaunch = 2,
            PromptLaunch = 4
        }

        /// <summary>Maps to IDE option to control run behavior when builds are out of date</summary>
        internal enum OnRunWhenOutOfDate
        {
            AlwaysBuild = 1,
            NeverBuild = 2,
            PropmtBuild = 4
        }

    }
}
