/*
 * Runs a converter tool as a tracked MSBuild task that reads one input file and writes one output
 * file. Option properties store ToolSwitch entries in ActiveToolSwitches. switchOrderList puts the
 * options first, then the input path, then the output path. ExecuteTool moves the generated switch
 * text from the response-file argument onto the command line. Setting InputFile also builds the
 * one-item list that file tracking uses. The tlog names are fixed strings that also cover names
 * joined with child tool names.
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

    public class SPUElfConvert : TrackedVCToolTask
    {
        /// <summary>
        /// The order matters because InputFile and OutputFile have no switch text. They are
        /// positional, with the input before the output.
        /// </summary>
        private System.Collections.ArrayList switchOrderList;
        /// <summary>
        /// A one-item copy of InputFile used for tracking. It stays null until InputFile is set.
        /// </summary>
        private ITaskItem[] sources;

        public SPUElfConvert() : base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
        {
            this.switchOrderList = new System.Collections.ArrayList();
            this.switchOrderList.Add("VerboseMode");
            this.switchOrderList.Add("EmbedFormat");
            this.switchOrderList.Add("StripMode");
            // AdditionalOptions sits ahead of the two file paths, so user options come before them
            // on the line.
            this.switchOrderList.Add("AdditionalOptions");
            this.switchOrderList.Add("InputFile");
            this.switchOrderList.Add("OutputFile");
            base.ToolArchitecture = "Native32Bit";
        }
        protected override void PostProcessSwitchList()
        {
            // Trims surrounding whitespace from the user's extra options. An unset value stays
            // null.
            base.AdditionalOptions = base.AdditionalOptions?.Trim();
        }


        /// <summary>
        /// Uses the same system default encoding as the linker task.
        /// </summary>
        protected override Encoding ResponseFileEncoding
        {
            get
            {
                return Encoding.Default;
            }
        }

		/// <summary>
		/// Swaps the arguments: the text built for a response file becomes the command line, and
		/// the response-file text becomes empty. Whatever arrived as commandLineCommands is
		/// dropped.
		/// </summary>
		protected override int ExecuteTool(
			string pathToTool,
			string responseFileCommands,
			string commandLineCommands
		) {
			commandLineCommands = responseFileCommands;
			responseFileCommands = "";
			return base.ExecuteTool(pathToTool, responseFileCommands, commandLineCommands);
		}

        [Output]
        public string[] ObjectFiles { get; set; }

        /// <summary>
        /// MSBuild stops the task with an error if the project leaves this unset.
        /// </summary>
        [Required]
        public virtual string InputFile
        {
            get
            {
                if (!base.IsPropertySet("InputFile"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["InputFile"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("InputFile");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
                // The empty separator and empty switch text make the path appear on its own, for
                // example "prog.elf" instead of a flag followed by the path.
                toolSwitch.Separator = "";
                toolSwitch.DisplayName = "Input File";
                toolSwitch.Description = "";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "";
                toolSwitch.Name = "InputFile";
                toolSwitch.Value = value;
                base.ActiveToolSwitches.Add("InputFile", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
                // Wraps the path in a new TaskItem so TrackedInputFiles can hand the base class an
                // item array. Each assignment replaces the previous array.
                this.sources = new TaskItem[] { new TaskItem(value) };
            }
        }

        protected override System.Collections.ArrayList SwitchOrderList
        {
            get
            {
                return this.switchOrderList;
            }
        }

        /// <summary>
        /// A fixed executable name. Unlike the linker task, no PATH lookup is done.
        /// </summary>
        protected override string ToolName
        {
            get
            {
                return "spu_elf-to-ppu_obj.exe";
            }
        }

        protected override ITaskItem[] TrackedInputFiles
        {
            get
            {
                // Returns the one-item array built by the InputFile setter, or null before that
                // setter runs.
                return this.sources;
            }
        }

        protected override string TrackerIntermediateDirectory
        {
            get
            {
                // Gives "" when no tracker log directory was given.
                return this.TrackerLogDirectory ?? "";
            }
        }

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
                // The trailing slash is added when missing, so "obj" becomes "obj\".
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

        protected override bool MaintainCompositeRootingMarkers
        {
            get
            {
                return true;
            }
        }

        protected override string CommandTLogName
        {
            get
            {
                // A fixed name that matches the executable name without ".exe".
                return "spu_elf-to-ppu_obj.command.1.tlog";
            }
        }

        protected override string[] ReadTLogNames
        {
            get
            {
                // The first pair covers logs named after the converter alone. The other three
                // pairs cover names joined with "-ppu-lv2-gcc", "-ppu-lv2-gcc-cc1" and
                // "-ppu-lv2-gcc-as", so files read under those names also count as inputs. Each
                // pair has a plain form and a form with an extra dotted part.
                string[] strArray = new string[8];
                strArray[0] = "spu_elf-to-ppu_obj.read.*.tlog";
                strArray[1] = "spu_elf-to-ppu_obj.*.read.*.tlog";
                strArray[2] = "spu_elf-to-ppu_obj-ppu-lv2-gcc.read.*.tlog";
                strArray[3] = "spu_elf-to-ppu_obj-ppu-lv2-gcc.*.read.*.tlog";
                strArray[4] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-cc1.read.*.tlog";
                strArray[5] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-cc1.*.read.*.tlog";
                strArray[6] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-as.read.*.tlog";
                strArray[7] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-as.*.read.*.tlog";
                return strArray;
            }
        }

        protected override string[] WriteTLogNames
        {
            get
            {
                // Mirrors ReadTLogNames with the same eight names, applied to write logs.
                string[] strArray = new string[8];
                strArray[0] = "spu_elf-to-ppu_obj.write.*.tlog";
                strArray[1] = "spu_elf-to-ppu_obj.*.write.*.tlog";
                strArray[2] = "spu_elf-to-ppu_obj-ppu-lv2-gcc.write.*.tlog";
                strArray[3] = "spu_elf-to-ppu_obj-ppu-lv2-gcc.*.write.*.tlog";
                strArray[4] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-cc1.write.*.tlog";
                strArray[5] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-cc1.*.write.*.tlog";
                strArray[6] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-as.write.*.tlog";
                strArray[7] = "spu_elf-to-ppu_obj-ppu-lv2-gcc-as.*.write.*.tlog";
                return strArray;
            }
        }

		/// <summary>
		/// Always reports "GCC". Assignments are accepted and ignored.
		/// </summary>
		public virtual string PlatformToolset {
			get { return "GCC"; }
			set {}
		}

        public virtual string EmbedFormat
        {
            get
            {
                if (!base.IsPropertySet("EmbedFormat"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["EmbedFormat"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("EmbedFormat");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Embed Format";
                toolSwitch.Description = "Specifies this output format of the SPU program to embed.   (--format=jobbin2)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // "Default" maps to empty switch text. For example, "JobBin2" yields
                // "--format=jobbin2", while Value keeps "JobBin2".
                toolSwitch.SwitchValue = base.ReadSwitchMap("EmbedFormat", new string[][] { new string[] { "Default", "" }, new string[] { "ELF", "--format=elf" }, new string[] { "Binary", "--format=binary" }, new string[] { "OvlyTable", "--format=ovlytable" }, new string[] { "JobBin2", "--format=jobbin2" } }, value);
                toolSwitch.Name = "EmbedFormat";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("EmbedFormat", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual string StripMode
        {
            get
            {
                if (!base.IsPropertySet("StripMode"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["StripMode"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("StripMode");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Strip Mode";
                toolSwitch.Description = "Specify the mode of stripping used.   (--strip-mode=hard|normal)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                // "Default" maps to empty text, and "Normal" and "Hard" map to the matching
                // --strip-mode forms.
                toolSwitch.SwitchValue = base.ReadSwitchMap("StripMode", new string[][] { new string[] { "Default", "" }, new string[] { "Normal", "--strip-mode=normal" }, new string[] { "Hard", "--strip-mode=hard" } }, value);
                toolSwitch.Name = "StripMode";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                base.ActiveToolSwitches.Add("StripMode", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        public virtual bool VerboseMode
        {
            get
            {
                // An unset value reads false. Set it true to request --verbose.
                return (base.IsPropertySet("VerboseMode") && base.ActiveToolSwitches["VerboseMode"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("VerboseMode");
                ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
                toolSwitch.DisplayName = "Verbose Mode";
                toolSwitch.Description = "Turn on verbose mode text output.   (--verbose)";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.SwitchValue = "--verbose";
                toolSwitch.Name = "VerboseMode";
                toolSwitch.BooleanValue = value;
                base.ActiveToolSwitches.Add("VerboseMode", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }

        /// <summary>
        /// Required and positional: with no SwitchValue, the path follows InputFile on the line
        /// exactly as given.
        /// </summary>
        [Required]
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
                toolSwitch.Description = "Specifies the output file name.   ([file])";
                toolSwitch.ArgumentRelationList = new System.Collections.ArrayList();
                toolSwitch.Name = "OutputFile";
                toolSwitch.Value = value;
                base.ActiveToolSwitches.Add("OutputFile", toolSwitch);
                base.AddActiveSwitchToolValue(toolSwitch);
            }
        }
    }
}
