/*
 * Runs the SNC linker as a tracked MSBuild tool task. The executable is psp2ld32.exe when found on
 * the path, otherwise psp2ld.exe. Each property setter replaces a ToolSwitch in
 * ActiveToolSwitches, and switchOrderList fixes the order in which the base class writes them to
 * the command line. The tlog file names come from the chosen executable's name, and Sources serve
 * as both the link inputs and the tracked inputs.
 */
namespace BELRAVEL.Build.CPPTasks
{
    using Microsoft.Build.CPPTasks;
    using Microsoft.Build.Framework;
    using BELRAVEL.Build.CPPTasks.Common;
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Resources;

    public class SNCLink : TrackedVCToolTask
    {
        /// <summary>
        /// Command-line order of the switches, keyed by the names the setters use. StartGroup comes
        /// before Sources and AdditionalDependencies and EndGroup after them, so all of those sit
        /// inside one group; AdditionalOptions goes last.
        /// </summary>
        private ArrayList switchOrderList = new ArrayList(new string[] { "OutputFile", "OutputFormat", "PrxStubOutputDir", "AdditionalLibraryDirectories", "InfoStripping", "DataStripping", "GenerateSnMapFile", "MapFileName", "StartGroup", "Sources", "AdditionalDependencies", "EndGroup", "AdditionalOptions" });
        /// <summary>
        /// Set in the constructor by UpdateToolNameForSdk and returned as ToolName.
        /// </summary>
        private string toolName = "";
        /// <summary>
        /// Tool name without its extension, for example psp2ld32, used as the prefix of every tlog
        /// name.
        /// </summary>
        private string toolfilename = "";

        /// <summary>
        /// Resources load from "Microsoft.Build.CPPTasks.Strings" in this assembly, not the
        /// BELRAVEL strings table used by BELRAVELMessage.
        /// </summary>
        public SNCLink() : base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
        {
            // An empty array keeps PreprocessOutput non-null even though nothing here fills it.
            this.PreprocessOutput = new ITaskItem[0];
            // Both group switches start out on, so a build that never sets them still wraps the
            // inputs in --start-group and --end-group.
            this.StartGroup = this.EndGroup = true;
            base.ToolArchitecture = "Native32Bit";
            // Runs before any tlog name is read, since those names are built from toolfilename.
            this.UpdateToolNameForSdk();
        }

        protected void UpdateToolNameForSdk()
        {
            // A non-empty result from FindOnPath picks psp2ld32.exe; a null or empty one falls
            // back to psp2ld.exe.
            this.toolName = string.IsNullOrEmpty(HelperUtils.FindOnPath("psp2ld32.exe")) ? "psp2ld.exe" : "psp2ld32.exe";
            this.toolfilename = System.IO.Path.GetFileNameWithoutExtension(this.toolName);
        }

        protected override void PostProcessSwitchList()
        {
            // The null-conditional call keeps an unset AdditionalOptions as null and only trims
            // text that is present.
            base.AdditionalOptions = base.AdditionalOptions?.Trim();
        }

        /// <summary>
        /// The response file is written in the system default encoding.
        /// </summary>
        protected override System.Text.Encoding ResponseFileEncoding { get { return System.Text.Encoding.Default; } }

        [Output]
        public string[] ObjectFiles { get; set; }

        [Output]
        public ITaskItem[] PreprocessOutput { get; set; }

        [Required]
        public virtual ITaskItem[] Sources
        {
            get
            {
                if (!base.IsPropertySet("Sources"))
                {
                    return null;
                }
                // Returns the items stored by the setter, or null when Sources was never assigned.
                return base.ActiveToolSwitches["Sources"].TaskItemArray;
            }

            set
            {
                base.ActiveToolSwitches.Remove("Sources");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.ITaskItemArray);
                // A space separator puts the source items on the command line one after another
                // with spaces between them.
                switch2.Separator = " ";
                // Marked required in the switch as well as by the [Required] attribute.
                switch2.Required = true;
                switch2.ArgumentRelationList = new ArrayList();
                switch2.TaskItemArray = value;
                base.ActiveToolSwitches.Add("Sources", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }

        protected override ArrayList SwitchOrderList { get { return this.switchOrderList; } }

        protected override string ToolName { get { return this.toolName; } }

        /// <summary>
        /// The sources also serve as the tracked inputs, so changes to them are checked against the
        /// read and write tlogs.
        /// </summary>
        protected override ITaskItem[] TrackedInputFiles { get { return this.Sources; } }

        /// <summary>
        /// An unset TrackerLogDirectory gives an empty string rather than null.
        /// </summary>
        protected override string TrackerIntermediateDirectory { get { return this.TrackerLogDirectory ?? "";} }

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
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.Directory);
                switch2.DisplayName = "Tracker Log Directory";
                switch2.Description = "Tracker log directory.";
                switch2.ArgumentRelationList = new ArrayList();
                // EnsureTrailingSlash makes the stored directory end in a separator, so tlog file
                // names can be appended to it directly.
                switch2.Value = EnsureTrailingSlash(value);
                base.ActiveToolSwitches.Add("TrackerLogDirectory", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }

        /// <summary>
        /// Turns on attributed file tracking for this tool.
        /// </summary>
        public override bool AttributeFileTracking { get { return true; } }

        /// <summary>
        /// The tlog rooting markers are built from all Sources together rather than from each
        /// source alone.
        /// </summary>
        protected override bool MaintainCompositeRootingMarkers { get { return true; } }

        /// <summary>
        /// With psp2ld32 as the tool this gives psp2ld32.command.1.tlog.
        /// </summary>
        protected override string CommandTLogName { get { return toolfilename + ".command.1.tlog";} }

        /// <summary>
        /// The two wildcard patterns match read tlogs with or without an extra segment between the
        /// tool name and "read", each with any number.
        /// </summary>
        protected override string[] ReadTLogNames { get { return new string[] { toolfilename + ".read.*.tlog", toolfilename + ".*.read.*.tlog" }; } }

        /// <summary>
        /// Matches write tlogs in the same two forms as ReadTLogNames.
        /// </summary>
        protected override string[] WriteTLogNames { get { return new string[] { toolfilename + ".write.*.tlog", toolfilename + ".*.write.*.tlog" }; } }

        public virtual string PlatformToolset
        {
            // Always reports SNC.
            get { return "SNC"; }
            // The setter accepts and discards the value, so assigning it changes nothing.
            set { }
        }

        public virtual bool StartGroup
        {
            get
            {
                if (!base.IsPropertySet("StartGroup"))
                {
                    // Returns false only when the switch was never created; the constructor
                    // creates it as true.
                    return false;
                }
                return base.ActiveToolSwitches["StartGroup"].BooleanValue;
            }

            set
            {
                ToolSwitch switch2;
                base.ActiveToolSwitches.Remove("StartGroup");
                switch2 = new ToolSwitch(ToolSwitchType.Boolean);
                switch2.ArgumentRelationList = new ArrayList();
                switch2.Name = "StartGroup";
                switch2.BooleanValue = value;
                // The boolean switch carries --start-group as its flag text. Which value of
                // BooleanValue writes it is left to the base class.
                switch2.SwitchValue = "--start-group";
                base.ActiveToolSwitches.Add("StartGroup", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }

        public virtual bool EndGroup
        {
            get
            {
                if (!base.IsPropertySet("EndGroup"))
                {
                    return false;
                }
                return base.ActiveToolSwitches["EndGroup"].BooleanValue;
            }

            set
            {
                ToolSwitch switch2;
                base.ActiveToolSwitches.Remove("EndGroup");
                switch2 = new ToolSwitch(ToolSwitchType.Boolean);
                switch2.ArgumentRelationList = new ArrayList();
                switch2.Name = "EndGroup";
                switch2.BooleanValue = value;
                // Carries --end-group as its flag text, and switchOrderList places it after
                // AdditionalDependencies.
                switch2.SwitchValue = "--end-group";
                base.ActiveToolSwitches.Add("EndGroup", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.File);
                switch2.DisplayName = "Output File";
                switch2.Description = "Specifies the output file name.   (-o [file])";
                switch2.ArgumentRelationList = new ArrayList();
                // With the space separator an OutputFile of app.elf appears as -o app.elf.
                switch2.SwitchValue = "-o";
                switch2.Separator = " ";
                switch2.Name = "OutputFile";
                switch2.Value = value;
                base.ActiveToolSwitches.Add("OutputFile", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                string[][] switchMap;
                base.ActiveToolSwitches.Remove("OutputFormat");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "Output Format";
                switch2.Description = "Output Format.";
                switch2.ArgumentRelationList = new ArrayList();
                // FSELFFile maps to no flag and FSPRXFile to -oformat=prx.
                switchMap = new string[][] { new string[] { "FSELFFile", "" }, new string[] { "FSPRXFile", "-oformat=prx" } };
                switch2.SwitchValue = base.ReadSwitchMap("OutputFormat", switchMap, value);
                switch2.Name = "OutputFormat";
                switch2.Value = value;
                switch2.MultiValues = true;
                base.ActiveToolSwitches.Add("OutputFormat", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }

        public virtual string PrxStubOutputDir
        {
            get
            {
                if (!base.IsPropertySet("PrxStubOutputDir"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["PrxStubOutputDir"].Value;
            }

            set
            {
                // Trailing backslashes are removed, so with the = separator C:\out\ becomes
                // -prx-stub-output-dir=C:\out. The value must not be null, since TrimEnd is called
                // on it.
                string modifiedPath = value.TrimEnd('\\');
                base.ActiveToolSwitches.Remove("PrxStubOutputDir");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "PRX Stub Output Directory";
                switch2.Description = "";
                switch2.ArgumentRelationList = new ArrayList();
                switch2.SwitchValue = "-prx-stub-output-dir";
                switch2.Separator = "=";
                switch2.Name = "PrxStubOutputDir";
                // The trimmed path is the one stored, so the getter returns it without the
                // trailing backslashes.
                switch2.Value = modifiedPath;
                base.ActiveToolSwitches.Add("PrxStubOutputDir", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                return base.ActiveToolSwitches["AdditionalDependencies"].StringList;
            }

            set
            {
                base.ActiveToolSwitches.Remove("AdditionalDependencies");
                // No SwitchValue is set, so the dependencies are passed as bare items between the
                // group switches.
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.StringArray);
                switch2.DisplayName = "Additional Dependencies";
                switch2.Description = "Specifies additional items to add to the link line; configuration specific.";
                switch2.ArgumentRelationList = new ArrayList();
                switch2.Name = "AdditionalDependencies";
                switch2.StringList = value;
                base.ActiveToolSwitches.Add("AdditionalDependencies", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.StringArray);
                switch2.DisplayName = "Additional Library Directories";
                switch2.Description = "Specifies one or more additional paths to search for libraries; configuration specific; use semi-colon delimited list if more than one.   (-L[dir])";
                switch2.ArgumentRelationList = new ArrayList();
                // The -L flag text goes with the directory list. The description gives its form as
                // -L[dir].
                switch2.SwitchValue = "-L";
                switch2.Name = "AdditionalLibraryDirectories";
                switch2.StringList = value;
                base.ActiveToolSwitches.Add("AdditionalLibraryDirectories", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                string[][] switchMap;
                base.ActiveToolSwitches.Remove("InfoStripping");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "Debug Info and Symbol Stripping";
                switch2.Description = "Enable debugging information stripping and also symbol stripping from the output elf file.   (-S|-s)";
                switch2.ArgumentRelationList = new ArrayList();
                // None maps to no flag, StripDebug to -S and StripSymsAndDebug to -s.
                switchMap = new string[][] { new string[] { "None", "" }, new string[] { "StripDebug", "-S" }, new string[] { "StripSymsAndDebug", "-s" } };
                switch2.SwitchValue = base.ReadSwitchMap("InfoStripping", switchMap, value);
                switch2.Name = "InfoStripping";
                switch2.Value = value;
                switch2.MultiValues = true;
                base.ActiveToolSwitches.Add("InfoStripping", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                string[][] switchMap;
                base.ActiveToolSwitches.Remove("DataStripping");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "Unused Function and Data Stripping";
                switch2.Description = "Enable the stripping of unused function code and also data from the output elf file.   (-strip-unused|-strip-unused-data)";
                switch2.ArgumentRelationList = new ArrayList();
                // None maps to no flag, StripFuncs to -strip-unused and StripFuncsAndData to
                // -strip-unused-data.
                switchMap = new string[][] { new string[] { "None", "" }, new string[] { "StripFuncs", "-strip-unused" }, new string[] { "StripFuncsAndData", "-strip-unused-data" } };
                switch2.SwitchValue = base.ReadSwitchMap("DataStripping", switchMap, value);
                switch2.Name = "DataStripping";
                switch2.Value = value;
                switch2.MultiValues = true;
                base.ActiveToolSwitches.Add("DataStripping", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                string[][] switchMap;
                base.ActiveToolSwitches.Remove("GenerateSnMapFile");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "Generate Map File";
                switch2.Description = "Enable the generation of a map file for the output elf file; normal or full.   ([-sn-full-map] -Map=[file.map])";
                switch2.ArgumentRelationList = new ArrayList();
                // When the value is NormalMapFile, MapFileName is attached to the switch with an =
                // separator. For example NormalMapFile with app.map gives -Map=app.map.
                switch2.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "NormalMapFile", true, "="));
                // FullMapFile attaches the file name in the same way, giving -sn-full-map
                // -Map=app.map.
                switch2.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "FullMapFile", true, "="));
                // None maps to no flag, so no map file option and no map file name are added.
                switchMap = new string[][] { new string[] { "None", "" }, new string[] { "NormalMapFile", "-Map" }, new string[] { "FullMapFile", "-sn-full-map -Map" } };
                switch2.SwitchValue = base.ReadSwitchMap("GenerateSnMapFile", switchMap, value);
                switch2.Name = "GenerateSnMapFile";
                switch2.Value = value;
                switch2.MultiValues = true;
                base.ActiveToolSwitches.Add("GenerateSnMapFile", switch2);
                base.AddActiveSwitchToolValue(switch2);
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
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.File);
                switch2.DisplayName = "Map File Name";
                switch2.Description = "Specifies a name for the map file when generated.";
                // Registering GenerateSnMapFile as the parent links this switch to the argument
                // relations set up in that setter, which place the file name after -Map.
                switch2.Parents.AddLast("GenerateSnMapFile");
                switch2.ArgumentRelationList = new ArrayList();
                switch2.Name = "MapFileName";
                switch2.Value = value;
                base.ActiveToolSwitches.Add("MapFileName", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }
    }
}
