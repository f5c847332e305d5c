/*
 * Defines an MSBuild task that turns a list of object files and libraries into an archive by
 * running psp2snarl.exe with a generated librarian script. The input list comes from Sources
 * followed by AdditionalDependencies, and each entry becomes an addmod or addlib line between a
 * create line and a save/end pair. Before handing the script over, the task probes the installed
 * tool for its file version or, failing that, its usage text, to choose the -M or -vsi
 * response-file switch. File-tracking support comes from the TrackedVCToolTask base class, and the
 * tlog names here are built from the tool name without its .exe suffix.
 */
namespace BELRAVEL.Build.CPPTasks
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Microsoft.Build.CPPTasks;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using BELRAVEL.Build.CPPTasks.Common;

    public class Snarl : TrackedVCToolTask
    {
        private ArrayList switchOrderList;
        private string toolfilename = "";

        public Snarl()
            : base(new System.Resources.ResourceManager("Microsoft.Build.CPPTasks.Strings", typeof(Snarl).Assembly))
        {
            this.Sources = new ITaskItem[0];
            this.AdditionalDependencies = new string[0];
            this.ObjectFiles = null;
            this.OutputFile = "";
            this.PreprocessOutput = new ITaskItem[0];
            this.switchOrderList = new ArrayList();

            // Record the tool file name for tracker logs.
            toolfilename = ToolName;
            // ToolName is read through the virtual override, so "psp2snarl.exe" becomes
            // "psp2snarl", and the tlog names below are built from that.
            if (toolfilename.EndsWith(".exe"))
            {
                toolfilename = toolfilename.Substring(0, toolfilename.Length - 4);
            }

            this.ToolArchitecture = "Native32Bit";
        }

        protected override string GenerateCommandLineCommands()
        {
            // A set DisableWarnings value is written out here, joined by a space to whatever the
            // base class produced, for example "--disable-warning=101,102".
            string result = GenerateResponseFileCommandsExceptSwitches(null);
            if (IsPropertySet("DisableWarnings"))
            {
                if (result.Length > 0)
                {
                    result = result +" ";
                }
                result = result + "--disable-warning=" + DisableWarnings;
            }
            return result;
        }

        protected override Encoding ResponseFileEncoding
        {
            get
            {
                // The PSP2 SDK seems to mishandle the non-ASCII encoding on this file.
                return Encoding.Default;
            }
        }

        /// <summary>
        /// The switch tells the tool how to read the script. A tool that accepts MRI scripts gets
        /// -M "path", and any other gets -vsi "path". SupportMriFromFile may start the tool each
        /// time this is called.
        /// </summary>
        protected override string GetResponseFileSwitch(string responseFilePath)
        {
            //update for psp2sdk version
            if (SupportMriFromFile() == true)
            {
                return "-M \"" + responseFilePath + "\"";
            }
            else
            {
                return "-vsi \"" + responseFilePath + "\"";
            }          
        }

        protected override string GenerateResponseFileCommands()
        {
            // This function build the MRI script to drive the GNU Archiver.

            ArrayList inputFiles = new ArrayList();
            // Sources are listed before AdditionalDependencies, so that is the order in which
            // members go into the archive. Quotes are stripped from the dependencies so the path
            // can be quoted again uniformly below.
            foreach (ITaskItem item in this.Sources)
            {
                inputFiles.Add(item.ItemSpec);
            }

            foreach (string item in this.AdditionalDependencies)
            {
                inputFiles.Add(HelperUtils.RemoveQuotesFromPath(item));
            }

            {
                // The capacity is only a sizing estimate, about one path-length line per source
                // plus three extra lines. The builder still grows if the real script is longer.
                StringBuilder stream =
                    new StringBuilder((this.Sources.Length + 3)*(HelperUtils.MAX_PATH + 12));

                // Must begin with a create statement to replace the output file if it already exists.
                stream.Append("create " + HelperUtils.AutoQuotePath(this.OutputFile) + "\r\n");

                // Add individual object files and libraries.
                foreach (string filename in inputFiles)
                {
                    // The extension check ignores case, so "foo.LIB" gives "addlib foo.LIB" and
                    // "bar.o" gives "addmod bar.o".
                    string extension = Path.GetExtension(filename).ToLowerInvariant();
                    stream.Append((extension == ".a" || extension == ".lib") ? "addlib " : "addmod ");
                    stream.Append(HelperUtils.AutoQuotePath(filename) + "\r\n");
                }

                // The PSP2 SDK seems to prefer the archive to be saved rather than to have the program exit
                // without a save statement. Doing this also makes the MRI script output more closely mimic
                // a real Linux toolchain.
                stream.Append("save\r\nend");
                return stream.ToString();
            }
        }

        protected override bool MaintainCompositeRootingMarkers
        {
            get
            {
                return true;
            }
        }

        // Disable Warnings
        public virtual string DisableWarnings
        {
            get
            {
                // Returns null rather than an empty string when the switch was never set, so
                // GenerateCommandLineCommands can leave the flag out.
                if (!IsPropertySet("DisableWarnings"))
                {
                    return null;
                }
                else
                {
                    return ActiveToolSwitches["DisableWarnings"].Value;
                }
            }
            set
            {
                // Any earlier value is removed first so that setting the property twice does not
                // add a duplicate key. Semicolons become commas, so an MSBuild list "101;102" is
                // passed as "101,102".
                ActiveToolSwitches.Remove("DisableWarnings");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Disable Specific Warnings";
                toolSwitch.Description = "Disable the desired warning numbers; put numbers in a comma delimited list.   (--disable-warning=[num1[,num2]])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.Name = "DisableWarnings";
                toolSwitch.SwitchValue = "--disable-warning";
                toolSwitch.Separator = "=";
                toolSwitch.Value = value.Replace(';', ',');
                ActiveToolSwitches.Add("DisableWarnings", toolSwitch);
                AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string[] AdditionalDependencies
        {
            get;
            set;
        }

        [Output]
        public string[] ObjectFiles
        {
            get;
            set;
        }

        public virtual string OutputFile
        {
            get;
            set;
        }

        [Output]
        public ITaskItem[] PreprocessOutput
        {
            get;
            set;
        }

        [Required]
        public virtual ITaskItem[] Sources
        {
            get;
            set;
        }

        #region Tracker members

        protected override ArrayList SwitchOrderList
        {
            get
            {
                return this.switchOrderList;
            }
        }

        protected override string ToolName
        {
            get
            {
                return "psp2snarl.exe";
            }
        }

        protected override ITaskItem[] TrackedInputFiles
        {
            get
            {
                return Sources;
            }
        }

        protected override string TrackerIntermediateDirectory
        {
            get
            {
                // An unset log directory is reported as an empty string, not null.
                return TrackerLogDirectory ?? "";

            }
        }

        // Tracker Log Directory.
        public virtual string TrackerLogDirectory
        {
            get
            {
                if (!IsPropertySet("TrackerLogDirectory"))
                {
                    return null;
                }
                else
                {
                    return ActiveToolSwitches["TrackerLogDirectory"].Value;
                }
            }

            set
            {
                ActiveToolSwitches.Remove("TrackerLogDirectory");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Directory);
                toolSwitch.DisplayName = "Tracker Log Directory";
                toolSwitch.Description = "Tracker log directory.";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // A trailing slash is added so that tlog file names can be joined straight onto
                // the directory.
                toolSwitch.Value = EnsureTrailingSlash(value);
                ActiveToolSwitches.Add("TrackerLogDirectory", toolSwitch);
                AddActiveSwitchToolValue(toolSwitch);
            }
        }

        protected override string CommandTLogName
        {
            get
            {
                return toolfilename+ ".command.1.tlog";    
            }
        }

        protected override string[] ReadTLogNames
        {
            get
            {
                // Two patterns cover read logs named either "psp2snarl.read.1.tlog" or with an
                // extra middle part, such as "psp2snarl.x.read.1.tlog".
                string[] temp = new string[2];
                temp[0] = toolfilename + ".read.*.tlog";
                temp[1] = toolfilename + ".*.read.*.tlog";
                return temp;

            }
        }

        protected override string[] WriteTLogNames
        {
            get
            {
                string[] temp = new string[2];
                temp[0] = toolfilename + ".write.*.tlog";
                temp[1] = toolfilename + ".*.write.*.tlog";
                return temp;
            }
        }

        /// <summary>
        /// The getter returns "Generic" whatever value was assigned, because the setter discards
        /// its input.
        /// </summary>
        public virtual string PlatformToolset
        {
            get
            {
                return "Generic";
            }
            set
            {
            }
        }

        #endregion

        #region psp2 sdk

        /// <summary>
        /// A file major version of 1 or more decides the answer at once. If the version is lower or
        /// the lookup throws, the method runs the tool and looks for the MRI option in its usage
        /// text. If that also fails, the usage text is empty and the result is false.
        /// </summary>
        private bool SupportMriFromFile()
        {
            string path = HelperUtils.FindOnPath(ToolName);
            // Transitional way to distinguish psp2 sdk version
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(path);
                int majorPart = versionInfo.FileMajorPart;
                if(majorPart >=  1)
                {
                    return true;
                }
            }
            catch(Exception)
            {
                ;
            }
            string usage = GetToolUsage(path);

            if (usage.Contains("-M [mri-script]"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the tool's standard output when started with no arguments, or an empty string if
        /// it cannot be started. Standard error is not captured.
        /// </summary>
        private string GetToolUsage(string pathToTool)
        {
            string output = "";
            try
            {
                // Execute the tool, with no arguments.
                using (Process proc = new Process())
                {
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.FileName = pathToTool;
                    proc.Start();
                    // Output is read to the end before WaitForExit. Waiting first could block if
                    // the child fills the redirected pipe.
                    output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                }
            }
            catch (Exception)
            {
                // No big deal, just don't provide much info if the program fails.
                {
                }
            }
            return output;
        }

        #endregion
    }
}
