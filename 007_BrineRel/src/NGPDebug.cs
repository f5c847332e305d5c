using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;


namespace BrineRel
{
    partial class NGPDebug : IPlatformDebugger
    {
        #region Interface Properties...

        // Returns true if the debugger is tracking the process...
        public bool IsDebuggerRunning
        {
            get
            {
                // Asks the shared debugger session, so the answer reflects the external debugger
                // rather than any state held in this class.
                return Debugger.IsDebuggerRunning();
            }
        }

        #endregion

        #region Interface Methods...

        // Start/restart the debugger and attach to the process...
        public bool Start(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor)
        {
            // Same Yes, No and Cancel handling as the PS3 version; Cancel or a closed dialog
            // returns false without touching the running session.
            if (IsDebuggerRunning)
            {
                // If already in debug mode, prompt for whether to 
                // re-start debugging (and re-load symbols which can take
                // forever in the ProDG and MetroTRK debuggers)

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
                return false;
            }

            return DebugSession(config, type, cursor);
        }



        // Initiializes and launches a new debugging session...
        private bool DebugSession(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor)
        {
            
            // Starts empty so the failure message can still be shown when an early step throws.
            string elfpath = "";
            try
            {
                bool dovalidation;

                // get the project directory
                // used if it is needed to consturct full paths to files in the project directory
                string projectdirectorypath = DTEHelper.GetProjectFromConfig(config).FullName;
                // Keeps the folder of the project being debugged, with no trailing backslash.
                projectdirectorypath = projectdirectorypath.Substring(0, projectdirectorypath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));

                // get the file extension mapping settings from the property pages
                // these settings are used to do some validating of the paths to source and header files
                string sourcefileformat;
                // Holds one source extension with no dot, for example "c"; comparisons are exact
                // and case-sensitive.
                sourcefileformat = NGPDebuggerProperties.GetSourceFileExtension(config).Trim();

                string headerfileformats;
                // A comma-separated list of header extensions with no dots.
                headerfileformats = NGPDebuggerProperties.GetHeaderFileExtensions(config).Trim();

                // where header files located relative to the project directory
                // need this to check for header files by absolute path and converting header absolute paths to relative paths
                string headerfilepath;
                headerfilepath = NGPDebuggerProperties.GetHeaderFilesPath(config).Trim();
                // A trailing backslash is forced so a file name can be added directly, for example
                // "inc" becomes "inc\".
                if (!headerfilepath.EndsWith("\\"))
                    headerfilepath += "\\";

                // make list of source files from elfLoader.cfg (includes)
                // use list to validate all the files exist at specfified paths
                List<string> filepathvalidation = new List<string>();

                // set flag for overall pass/failed validation of elfLoader.cfg
                bool includeschecksout = true;

                // check to see if includes for elfLoader.cfg were passed in
                // if so, check to see if the list is empty, otherwise something wrong
                // likely due to a wrong spelling in the property pages - need to inform the user the build
                // failed do to that issue
                string ngpincludes = "";
                // Core dump sessions skip the include check; their config file name is set later
                // from the executable's folder.
                if (NGPDebuggerProperties.GetDebuggerType(config) != "Core Files")
                {
                    ngpincludes = NGPDebuggerProperties.GetNGPIncludes(config);
                    // The literal "Empty" counts the same as an empty setting.
                    if ((ngpincludes.Length != 0) && (String.Compare(ngpincludes, "Empty") != 0))
                    {  
                        // if original list is not empty fails some validation so we need to break
                        foreach (string scurr in ngpincludes.Split(','))
                        {
                            // The extension is taken from the trimmed name, which is also what the
                            // file checks use.
                            string sfile = scurr.Trim();
                            bool found = false;

                            // check to see if the file in the list is one of the source files specified
                            if ((sourcefileformat != null) && (sourcefileformat.Length > 0))
                            {
                                int index;
                                index = sfile.LastIndexOfAny(new char[] { '.' });
                                // Requires a dot that is neither the first nor the last character,
                                // so ".c" and "file." have no extension and fail.
                                if ((index > 0) && (index < (sfile.Length - 1)))
                                {

                                    string sourceExtension = sfile.Substring(index + 1);
                                    if (String.Compare(sourceExtension, sourcefileformat) == 0)
                                    {
                                        // found the proper extension so we add the file to the list
                                        filepathvalidation.Add(sfile);
                                        found = true;
                                    }
                                }
                            }

                            // check to see if file in list is defined as an header file paths using project directory
                            if ((found == false) && (headerfileformats != null) && (headerfileformats.Length > 0))
                            {
                                string nextheaderformat;
                                // Each header extension is tried in turn; the loop does not stop
                                // at a match, so a name can be added more than once if the list
                                // repeats an extension.
                                foreach (string currheaderformat in headerfileformats.Split(','))
                                {
                                    nextheaderformat = currheaderformat.Trim();

                                    int index;
                                    index = sfile.LastIndexOfAny(new char[] { '.' });
                                    if ((index > 0) && (index < (sfile.Length - 1)))
                                    {

                                        string headerExtension = sfile.Substring(index + 1);
                                        if (String.Compare(headerExtension, nextheaderformat) == 0)
                                        {
                                            // found the proper extension so we add the file to the list
                                            filepathvalidation.Add(sfile);
                                            found = true;
                                        }
                                    }
                                }
                            }

                            // if we don't find the file or need to try another file extension and begin
                            if (found == false)
                            {
                                // append the current file entryto the global list - used to notify failed validation
                                if (includeschecksout)
                                    includeschecksout = false;
                            }
                        }
                    }
                }

                // check to see if any of files from Edit & Continue 
                // check to see if any files from Edit & Continue were passed in
                // if so, check to see if the list is empty, otherwise something wrong
                // with the passed in Edit & Continue list
                // likely due to a wrong spelling in the property pages - need to inform the user the build
                // failed do to that issue
                string ngpEditAndContinueString = NGPDebuggerProperties.GetNGPEditAndContinueList(config);
                // Edit and Continue entries are checked even for core dump sessions, and only the
                // source extension is accepted; headers fail here.
                if ((ngpEditAndContinueString.Length != 0) && (String.Compare(ngpEditAndContinueString, "Empty") != 0))
                {
                    // if not empty need to check the list at the minimum to make sure they exist.
                    // we'll validate source and header files aren't mixed in and reject build

                    foreach (string scurr in ngpEditAndContinueString.Split(','))
                    {
                        string sfile = scurr.Trim();
                        bool found = false;

                        // check to see if the file in the list is one of the source files specified
                        if ((sourcefileformat != null) && (sourcefileformat.Length > 0))
                        {
                            int index;
                            index = sfile.LastIndexOfAny(new char[] { '.' });
                            if ((index > 0) && (index < (sfile.Length - 1)))
                            {

                                string sourceExtension = sfile.Substring(index + 1);
                                if (String.Compare(sourceExtension, sourcefileformat) == 0)
                                {
                                    // found the proper source extension so we add the file to the list
                                    filepathvalidation.Add(sfile);

                                    // use to flag that we found valid extension and don't need to keep searching
                                    found = true;
                                }
                            }

                            // This sits inside the source-extension test, so when no source
                            // extension is configured, entries are not rejected and none are added
                            // for the existence check.
                            if (found == false)
                            {
                                // if we don't find the file or need to try another file extension and begin
                                // append the current file entryto the global list - used to notify failed validation
                                if (includeschecksout)
                                    includeschecksout = false;
                            }
                        }
                    }
                }
                

                // now we pre-process the eldLoader.cfg
                // validate files are actual files located at the properly specified path and are NOT directories
                // or they don't exist
                foreach (string currcompletefile in filepathvalidation)
                {
                    string filename = currcompletefile;
                    bool found = false;

                    // check to see if we have a full path to the file
                    int index = filename.LastIndexOfAny(new char[] { '\\' });
                    // A backslash at position 0 or at the end is not treated as a path split.
                    if ((index > 0) && (index < (filename.Length - 1)))
                    {
                        string filepath = filename.Substring(0, (index + 1));
                        string filenamenopath = filename.Substring(index + 1);

                        // The folder part keeps its trailing backslash, but projectdirectorypath
                        // has none, so this comparison can only match if the two are written
                        // differently; the name is otherwise left as it was.
                        if ((filepath != null) && (filepath.Length > 0))
                        {
                            // if we have full path check to see if it path to project directory
                            if (String.Compare(projectdirectorypath, filepath) == 0)
                            {
                                filename = filenamenopath;
                            }
                        }
                    }

                    // check to see if we have a path without the project directory and try to construct path
                    string fulltestpath = projectdirectorypath;
                    if (!fulltestpath.EndsWith("\\"))
                        fulltestpath += "\\";
                    fulltestpath += filename;
                    // GetAttributes throws for missing files and bad paths; the empty catch turns
                    // that into "not found" and lets the next try run.
                    try
                    {
                        System.IO.FileAttributes attr = File.GetAttributes(fulltestpath);
                        // A directory with a matching name does not count as the file.
                        if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                        {
                            found = true;
                        }
                    }
                    catch (Exception)
                    {}

                    // since we don't have a proper path with the project directory test to see if the file exists in project directory
                    if (found == false)
                    {
                        // Second try: the name as given, which is a full path or relative to the
                        // process's current directory, not the project.
                        fulltestpath = filename;
                        try
                        {
                            System.IO.FileAttributes attr = File.GetAttributes(fulltestpath);
                            if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                            {
                                found = true;
                            }
                        }
                        catch (Exception)
                        { }
                    }

                    // since we did not find the file in the project directory check to see if we have a header file path or it came from a configuration file (or any other file location)
                    if (found == false)
                    {
                        if ((headerfilepath != null) && (headerfilepath.Length > 0))
                        {
                            // Third try: the header folder under the project folder.
                            fulltestpath = projectdirectorypath;
                            if (!fulltestpath.EndsWith("\\"))
                                fulltestpath += "\\";
                            fulltestpath += headerfilepath;
                            fulltestpath += filename;
                            try
                            {
                                System.IO.FileAttributes attr = File.GetAttributes(fulltestpath);
                                if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                                {
                                    found = true;
                                }
                            }
                            catch (Exception)
                            { }

                            // check again assuming ["filename"] came full path
                            if (found == false)
                            {
                                // Fourth try: the header folder as given, for when it is already a
                                // full path.
                                fulltestpath = headerfilepath;
                                fulltestpath += filename;
                                try
                                {
                                    System.IO.FileAttributes attr = File.GetAttributes(fulltestpath);
                                    if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                                    {
                                        found = true;
                                    }
                                }
                                catch (Exception)
                                { }
                            }
                        }

                        if (found == false)
                        {
                            // Last try repeats the name as given, so this only repeats the second
                            // check.
                            fulltestpath = filename;
                            try
                            {
                                System.IO.FileAttributes attr = File.GetAttributes(fulltestpath);
                                if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                                {
                                    found = true;
                                }
                            }
                            catch (Exception e1)
                            { }
                        }
                    }

                    // A file found by none of the tries fails the whole check.
                    if (found == false)
                    {
                        if (includeschecksout)
                            includeschecksout = false;
                    }
                }

                // now we need to generate the elfLoader.cfg with parsed out values but only if no errors were found
                // previously during elfLoaderList consturction process
                if (includeschecksout)
                {
                
                    elfpath = NGPDebuggerProperties.GetDebugExePath(config);
                    if (File.Exists(elfpath))
                    {
                        // translate Core Dump elf path setting (if asserted)
                        // using same path as executable target
                        if (NGPDebuggerProperties.GetDebuggerType(config) == "Core Files")
                        {
                            // A core dump session uses a file named coredumpLoader.cfg in the
                            // executable's folder in place of the include list.
                            FileInfo finfo = new FileInfo(elfpath);
                            ngpincludes = finfo.DirectoryName + "\\coredumpLoader.cfg";
                        }

                        // xml config config settings are written out to elfLoader.cfg using this default query update mechanism
                        Microsoft.VisualStudio.VCProjectEngine.VCConfiguration vcconfig = DTEHelper.GetVCConfigurationForProject(config);
                        string projdir = vcconfig.Evaluate("$(ProjectDir)");

                        // get remaining project setting required for the launch
                        string ddebugswitches = NGPDebuggerProperties.GetDebuggerSwitches(config);
                        string ddebugargs = NGPDebuggerProperties.GetDebugArguments(config);  // arguments passed to elfloader.cfg file
                        bool iscoredump = NGPDebuggerProperties.GetIsCoreDump(config);
                        bool remouseconnectionmode = NGPDebuggerProperties.GetRemouseConnectionMode(config);
                        bool remouseconnectionsendall = NGPDebuggerProperties.GetRemouseConnectionSendAll(config);
                    
                        bool execute = (type != DebugType.STEPINTO);
                        // The include list is passed as read, or replaced by the core dump config
                        // path for core dump sessions, and the Edit and Continue list is passed as
                        // it was read.
                        Debugger.Debug(config, type, cursor, elfpath, execute, projdir, ddebugswitches, ddebugargs, ngpincludes, iscoredump, ngpEditAndContinueString, remouseconnectionmode, remouseconnectionsendall);

                        return true;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.FormatResourceString("VSI_CantFindExeX_Format_Error", elfpath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // invalid elfLoader.cfg list so notify error
                    System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.GetString("VSI_Debug_elfLoader.cfg_Error"), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception code)
            {
                // Errors from reading settings, from the first project lookup, and from the launch
                // all end here with a single general message.
                System.Windows.Forms.MessageBox.Show(DTEHelper.IDEWindowHandle, ResourceUtil.FormatResourceString("Dbg_FailedDebugX_Format_Error", elfpath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        // Closes the debugger...
        public void CloseDebugger()
        {
            Debugger.CloseDebugger();
        }

        // Opens files in the debugger...
        public void OpenFiles(List<string> paths)
        {
            string pathlist = "";
            // Same semicolon join as the PS3 version; an empty list passes an empty string.
            foreach (string path in paths) pathlist += path + ";";
            Debugger.OpenFiles(pathlist.TrimEnd(new char[] { ';' }));
        }


        #endregion
    }
}
