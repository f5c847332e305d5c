/*
 * Builds and runs a linker call as a tracked MSBuild tool task. Each public option property stores
 * a ToolSwitch in the base class's ActiveToolSwitches under its own name, and a later assignment
 * replaces the earlier entry. switchOrderList sets the order in which those switches are laid out
 * on the command line. The constructor picks the executable name with a PATH lookup. The
 * extension-free form of that name prefixes every tracking log name, so the lookup has to run
 * before any tlog name is read. Sources serves two roles: it is the link input list on the command
 * line and the tracked input set for incremental builds.
 */
namespace BELRAVEL.Build.CPPTasks
{
    using Microsoft.Build.CPPTasks;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Resources;
    using System.Text;

    public class SNCLink : TrackedVCToolTask
    {
        /// <summary>
        /// Switch names in command-line order, handed back unchanged by SwitchOrderList. A new
        /// property must also have its name added here, or this ordering does not place it.
        /// </summary>
        private System.Collections.ArrayList switchOrderList;

        /// <summary>
        /// The resource manager points the base class at the "Microsoft.Build.CPPTasks.Strings"
        /// table in this assembly for its text.
        /// </summary>
        public SNCLink() : base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
        {
            // Starting with an empty array means the output reads as an empty list, not null, when
            // nothing sets it.
            this.PreprocessOutput = new ITaskItem[0];
            this.switchOrderList = new System.Collections.ArrayList();
            // The output format and -o come first. The library search paths, boolean flags,
            // stripping and map switches follow, all ahead of the inputs.
            this.switchOrderList.Add("OutputFormat");
            this.switchOrderList.Add("OutputFile");
            this.switchOrderList.Add("AdditionalLibraryDirectories");
            this.switchOrderList.Add("Exceptions");
            this.switchOrderList.Add("NoTocRestore");
            this.switchOrderList.Add("Callprof");
            this.switchOrderList.Add("InfoStripping");
            this.switchOrderList.Add("DataStripping");
            this.switchOrderList.Add("GenerateSnMapFile");
            this.switchOrderList.Add("MapFileName");
            this.switchOrderList.Add("GenerateOmlData");
            // StartGroup comes before Sources and AdditionalDependencies, and EndGroup comes after
            // them. This places the objects and libraries between --start-group and --end-group.
            // AdditionalOptions comes last, so user text follows everything else.
            this.switchOrderList.Add("StartGroup");
            this.switchOrderList.Add("Sources");
            this.switchOrderList.Add("AdditionalDependencies");
            this.switchOrderList.Add("EndGroup");
            this.switchOrderList.Add("AdditionalOptions");
            // Both group markers default to on. A project can turn either off by assigning false,
            // which replaces the switch with one whose BooleanValue is false.
            this.StartGroup = true;
            this.EndGroup = true;
            base.ToolArchitecture = "Native32Bit";
            // This call must stay in the constructor. toolName and toolfilename are empty until it
            // runs, and ToolName and every tlog name are built from them.
            this.UpdateToolNameForSdk();
        }

        /// <summary>
        /// Chooses the linker executable name once per task instance. Nothing else in this class
        /// assigns toolName afterwards.
        /// </summary>
        protected void UpdateToolNameForSdk()
        {
            // The lookup result is only tested for null or empty. Any non-empty result selects the
            // name with the 32 suffix.
            string linkerPath = BELRAVEL.Build.CPPTasks.Common.HelperUtils.FindOnPath("ps3ppuld32.exe");
            
            // For example, a lookup that returns a path gives the name ending in 32, while null or
            // "" falls back to the name without the suffix.
            toolName = ((linkerPath == null || linkerPath.Length == 0) ? "ps3ppuld.exe" : "ps3ppuld32.exe");
            // Only the extension is removed, so "name.exe" becomes "name". That prefix then begins
            // the command, read and write tlog names.
            toolfilename = System.IO.Path.GetFileNameWithoutExtension(toolName);
        }

        protected override void PostProcessSwitchList()
        {
            // Removes leading and trailing whitespace from the user's extra options. The
            // null-conditional leaves an unset value null instead of throwing.
            base.AdditionalOptions = base.AdditionalOptions?.Trim();
        }

        /// <summary>
        /// The response file text is written in Encoding.Default, the system default encoding.
        /// </summary>
        protected override Encoding ResponseFileEncoding
        {
            get
            {
                return Encoding.Default;
            }
        }

		[Output]
		public string[] ObjectFiles { get; set; }

        [Output]
        public ITaskItem[] PreprocessOutput { get; set; }

        /// <summary>
        /// MSBuild fails the task before it runs if the project supplies no Sources.
        /// </summary>
        [Required]
        public virtual ITaskItem[] Sources
        {
            get
            {
                // Returns null when the property was never set, instead of throwing on a missing
                // dictionary key.
                if (!this.IsPropertySet("Sources"))
                {
                    return null;
                }
                return this.ActiveToolSwitches["Sources"].TaskItemArray;
            }
            set
            {
                // Removing before adding lets a second assignment replace the earlier switch
                // rather than fail on a duplicate key. The same pattern appears in every setter
                // below.
                this.ActiveToolSwitches.Remove("Sources");
                // An item-array switch with no SwitchValue, so the item paths appear bare, joined
                // by the single-space Separator.
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.ITaskItemArray);
                toolSwitch.Separator = " ";
                toolSwitch.Required = true;
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.TaskItemArray = value;
                this.ActiveToolSwitches.Add("Sources", toolSwitch);
                this.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        /// <summary>
        /// The base class reads this list to decide the order of the switches it emits.
        /// </summary>
        protected override System.Collections.ArrayList SwitchOrderList
        {
            get
            {
                return this.switchOrderList;
            }
        }
		/// <summary>
		/// Both fields start empty and are filled only by UpdateToolNameForSdk. toolName is the
		/// executable, and toolfilename is the same name without its extension, used for tlog
		/// names.
		/// </summary>
		string toolName = "", toolfilename = "";

        protected override string ToolName
        {
            get
            {
                return toolName;
            }
        }

        /// <summary>
        /// The tracked inputs are exactly the linked sources, so file tracking judges the link
        /// against them. The value is null while Sources is unset.
        /// </summary>
        protected override ITaskItem[] TrackedInputFiles
        {
            get
            {
                return this.Sources;
            }
        }

        /// <summary>
        /// Falls back to "" when no tracker log directory was given, so callers get a string rather
        /// than null.
        /// </summary>
        protected override string TrackerIntermediateDirectory
        {
            get
            {
                return this.TrackerLogDirectory ?? "";
            }
        }

        /// <summary>
        /// This Directory switch is not in switchOrderList. It feeds TrackerIntermediateDirectory
        /// rather than the linker's arguments.
        /// </summary>
        public virtual string TrackerLogDirectory
        {
            get
            {
                if (!base.IsPropertySet("TrackerLogDirectory"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["TrackerLogDirectory"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("TrackerLogDirectory");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Directory);
                toolSwitch.DisplayName = "Tracker Log Directory";
                toolSwitch.Description = "Tracker log directory.";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // EnsureTrailingSlash adds a separator when one is missing, so "obj\Debug" becomes
                // "obj\Debug\". Tlog file names can then be appended directly.
                toolSwitch.Value = VCToolTask.EnsureTrailingSlash(value);
                base.ActiveToolSwitches.Add("TrackerLogDirectory", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public override bool AttributeFileTracking
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Composite rooting markers make tracking record all linked sources together as one root,
        /// which fits a link that consumes every input at once.
        /// </summary>
        protected override bool MaintainCompositeRootingMarkers
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Built from toolfilename, so it carries the right prefix only after UpdateToolNameForSdk
        /// has run. For example, a tool named "name.exe" gives "name.command.1.tlog".
        /// </summary>
        protected override string CommandTLogName
        {
            get
            {
                return toolfilename + ".command.1.tlog";
            }
        }

        /// <summary>
        /// Two patterns are used per tool. "name.read.1.tlog" matches the first, and a log with an
        /// extra dotted part, such as "name.1234.read.1.tlog", matches the second.
        /// </summary>
        protected override string[] ReadTLogNames
        {
            get
            {
                string[] strArray = new string[2];
                strArray[0] = this.toolfilename + ".read.*.tlog";
                strArray[1] = this.toolfilename + ".*.read.*.tlog";
                return strArray;
            }
        }

        /// <summary>
        /// Uses the same two-pattern scheme as ReadTLogNames, applied to write logs.
        /// </summary>
        protected override string[] WriteTLogNames
        {
            get
            {
                string[] strArray = new string[2];
                strArray[0] = this.toolfilename + ".write.*.tlog";
                strArray[1] = this.toolfilename + ".*.write.*.tlog";
                return strArray;
            }
        }

		/// <summary>
		/// Always reports "SNC". The empty setter lets a project assign the property without an
		/// error, but the value is discarded.
		/// </summary>
		public virtual string PlatformToolset {
			get { return "SNC"; }
			set {}
		}
		
        /// <summary>
        /// The getter is true only when the switch exists and holds true, so an unset flag reads
        /// false. The constructor sets this flag to true by default.
        /// </summary>
        public virtual bool StartGroup
        {
            get
            {
                return (base.IsPropertySet("StartGroup") && base.ActiveToolSwitches["StartGroup"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("StartGroup");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.Name = "StartGroup";
                toolSwitch.BooleanValue = value;
                // Emitted as bare flag text. No DisplayName or Description is set on either group
                // switch.
                toolSwitch.SwitchValue = "--start-group";
                base.ActiveToolSwitches.Add("StartGroup", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        /// <summary>
        /// Mirrors StartGroup using "--end-group". Its position after AdditionalDependencies in
        /// switchOrderList is what closes the group.
        /// </summary>
        public virtual bool EndGroup
        {
            get
            {
                return (base.IsPropertySet("EndGroup") && base.ActiveToolSwitches["EndGroup"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("EndGroup");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.Name = "EndGroup";
                toolSwitch.BooleanValue = value;
                toolSwitch.SwitchValue = "--end-group";
                base.ActiveToolSwitches.Add("EndGroup", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string OutputFile
        {
            get
            {
                if (!base.IsPropertySet("OutputFile"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["OutputFile"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("OutputFile");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
                toolSwitch.DisplayName = "Output File";
                toolSwitch.Description = "Specifies the output file name.   (-o [file])";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // "-o" with a space separator, so an OutputFile of "app.elf" is emitted as "-o
                // app.elf".
                toolSwitch.SwitchValue = "-o";
                toolSwitch.Separator = " ";
                toolSwitch.Name = "OutputFile";
                toolSwitch.Value = value;
                base.ActiveToolSwitches.Add("OutputFile", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string OutputFormat
        {
            get
            {
                if (!base.IsPropertySet("OutputFormat"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["OutputFormat"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("OutputFormat");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Output Format";
                toolSwitch.Description = "Output Format.";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // ReadSwitchMap turns the project value into switch text using these pairs; for
                // example, "PRXFile" yields "-oformat=prx". Value keeps the original name, so the
                // getter returns "PRXFile" rather than the switch text.
                toolSwitch.SwitchValue = base.ReadSwitchMap("OutputFormat", new string[][] { new string[] { "ELFFile", "-oformat=elf" }, new string[] { "FSELFFile", "-oformat=fself" }, new string[] { "NSELFFile", "-oformat=fself_npdrm" }, new string[] { "PRXFile", "-oformat=prx" }, new string[] { "FSPRXFile", "-oformat=fsprx" } }, value);
                toolSwitch.Name = "OutputFormat";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("OutputFormat", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string[] AdditionalDependencies
        {
            get
            {
                if (!base.IsPropertySet("AdditionalDependencies"))
                {
                    return null;
                }
                // Returns the array as the project gave it, or null when the property is unset.
                return base.ActiveToolSwitches["AdditionalDependencies"].StringList;
            }
            set
            {
                base.ActiveToolSwitches.Remove("AdditionalDependencies");
                // No SwitchValue is set, so each dependency appears as given. switchOrderList
                // places them after Sources, inside the group.
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
                toolSwitch.DisplayName = "Additional Dependencies";
                toolSwitch.Description = "Specifies additional items to add to the link line; configuration specific.";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.Name = "AdditionalDependencies";
                toolSwitch.StringList = value;
                base.ActiveToolSwitches.Add("AdditionalDependencies", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string[] AdditionalLibraryDirectories
        {
            get
            {
                if (!base.IsPropertySet("AdditionalLibraryDirectories"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["AdditionalLibraryDirectories"].StringList;
            }
            set
            {
                base.ActiveToolSwitches.Remove("AdditionalLibraryDirectories");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
                toolSwitch.DisplayName = "Additional Library Directories";
                toolSwitch.Description = "Specifies one or more additional paths to search for libraries; configuration specific; use semi-colon delimited list if more than one.   (-L[dir])";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // Each directory is passed with the -L prefix from SwitchValue. MSBuild delivers a
                // semicolon list to a string[] property already split, so the setter does no
                // splitting itself.
                toolSwitch.SwitchValue = "-L";
                toolSwitch.Name = "AdditionalLibraryDirectories";
                toolSwitch.StringList = value;
                base.ActiveToolSwitches.Add("AdditionalLibraryDirectories", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual bool Exceptions
        {
            get
            {
                // Like the other boolean switches, an unset value reads false. Assigning false
                // keeps the switch present but turned off.
                return (base.IsPropertySet("Exceptions") && base.ActiveToolSwitches["Exceptions"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("Exceptions");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.DisplayName = "Using Exception Handling";
                toolSwitch.Description = "Use the exception handling versions the standard libraries.   (--exceptions)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "--exceptions";
                toolSwitch.Name = "Exceptions";
                toolSwitch.BooleanValue = value;
                base.ActiveToolSwitches.Add("Exceptions", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual bool NoTocRestore
        {
            get
            {
                return (base.IsPropertySet("NoTocRestore") && base.ActiveToolSwitches["NoTocRestore"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("NoTocRestore");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.DisplayName = "TOC Pointer Elimination";
                toolSwitch.Description = "Enables the No TOC Restore feature. Required with the -Xnotocrestore SNC compiler switch to reduce code size. There must be less than 64K total TOC data from linked GCC modules. (--notocrestore)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "--notocrestore";
                toolSwitch.Name = "NoTocRestore";
                toolSwitch.BooleanValue = value;
                base.ActiveToolSwitches.Add("NoTocRestore", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual bool Callprof
        {
            get
            {
                // Follows the same boolean pattern: set true to request --callprof.
                return (base.IsPropertySet("Callprof") && base.ActiveToolSwitches["Callprof"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("Callprof");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.DisplayName = "Callprof Hierarchical Profiling";
                toolSwitch.Description = "Link against CallProfStubs.dll for profiling with Tuner. Requires PS3 SDK 280 or later.   (--callprof)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "--callprof";
                toolSwitch.Name = "Callprof";
                toolSwitch.BooleanValue = value;
                base.ActiveToolSwitches.Add("Callprof", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string InfoStripping
        {
            get
            {
                if (!base.IsPropertySet("InfoStripping"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["InfoStripping"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("InfoStripping");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Debug Info and Symbol Stripping";
                toolSwitch.Description = "Enable debugging information stripping and also symbol stripping from the output elf file.   (-S|-s)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // "None" maps to empty switch text, "StripDebug" to "-S" and "StripSymsAndDebug"
                // to "-s". One value chooses between the alternatives.
                toolSwitch.SwitchValue = base.ReadSwitchMap("InfoStripping", new string[][] { new string[] { "None", "" }, new string[] { "StripDebug", "-S" }, new string[] { "StripSymsAndDebug", "-s" } }, value);
                toolSwitch.Name = "InfoStripping";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("InfoStripping", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string DataStripping
        {
            get
            {
                if (!base.IsPropertySet("DataStripping"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["DataStripping"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("DataStripping");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Unused Function and Data Stripping";
                toolSwitch.Description = "Enable the stripping of unused function code and also data from the output elf file.   (-strip-unused|-strip-unused-data)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // "None" maps to empty text, "StripFuncs" to "-strip-unused" and
                // "StripFuncsAndData" to "-strip-unused-data".
                toolSwitch.SwitchValue = base.ReadSwitchMap("DataStripping", new string[][] { new string[] { "None", "" }, new string[] { "StripFuncs", "-strip-unused" }, new string[] { "StripFuncsAndData", "-strip-unused-data" } }, value);
                toolSwitch.Name = "DataStripping";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("DataStripping", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string GenerateSnMapFile
        {
            get
            {
                if (!base.IsPropertySet("GenerateSnMapFile"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["GenerateSnMapFile"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("GenerateSnMapFile");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Generate Map File";
                toolSwitch.Description = "Enable the generation of a map file for the output elf file; normal or full.   ([-sn-full-map] -Map=[file.map])";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // These two relations tie MapFileName to the values "NormalMapFile" and
                // "FullMapFile", with "=" as the joining text. For FullMapFile and a MapFileName
                // of "app.map", the pieces are "-sn-full-map -Map", then "=", then "app.map". With
                // "None", neither relation's value matches.
                toolSwitch.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "NormalMapFile", true, "="));
                toolSwitch.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "FullMapFile", true, "="));
                // FullMapFile maps to two flags in one string, with -Map last. The map file name
                // joins onto that final flag.
                toolSwitch.SwitchValue = base.ReadSwitchMap("GenerateSnMapFile", new string[][] { new string[] { "None", "" }, new string[] { "NormalMapFile", "-Map" }, new string[] { "FullMapFile", "-sn-full-map -Map" } }, value);
                toolSwitch.Name = "GenerateSnMapFile";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("GenerateSnMapFile", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string MapFileName
        {
            get
            {
                if (!base.IsPropertySet("MapFileName"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["MapFileName"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("MapFileName");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
                toolSwitch.DisplayName = "Map File Name";
                toolSwitch.Description = "Specifies a name for the map file when generated.";
                // Has no SwitchValue and lists GenerateSnMapFile as its parent. It therefore
                // supplies the argument of that switch rather than a flag of its own.
                toolSwitch.Parents.AddLast("GenerateSnMapFile");
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.Name = "MapFileName";
                toolSwitch.Value = value;
                base.ActiveToolSwitches.Add("MapFileName", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual bool GenerateOmlData
        {
            get
            {
                // Follows the same boolean pattern: unset reads false, and only a true value
                // requests --oml.
                return (base.IsPropertySet("GenerateOmlData") && base.ActiveToolSwitches["GenerateOmlData"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("GenerateOmlData");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.DisplayName = "Generate OML Data";
                toolSwitch.Description = "Generate the additional data required for Object Module Loading (OML) support. For further information see &quot;Loading object modules&quot; in the Debugger user guide.   (--oml)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "--oml";
                toolSwitch.Name = "GenerateOmlData";
                toolSwitch.BooleanValue = value;
                base.ActiveToolSwitches.Add("GenerateOmlData", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }
    }
}
