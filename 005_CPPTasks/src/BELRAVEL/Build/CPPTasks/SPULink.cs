/*
 * Wraps a GCC-style link driver as an MSBuild tracked tool task. Each property setter turns a
 * project parameter into a ToolSwitch and stores it in ActiveToolSwitches under the property's
 * name, replacing any earlier switch with that name. Each getter reads the value back from that
 * map, or returns false or null when it was never set. The constructor fills switchOrderList,
 * which SwitchOrderList hands to the base class to fix the order of switches on the command line.
 * Incremental-build tracking is configured through the overrides: Sources are the tracked inputs,
 * and the tlog name patterns cover three tool prefixes.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Build.CPPTasks;
using System.Security;
using BELRAVEL.Build.CPPTasks.Common;

namespace BELRAVEL.Build.CPPTasks
{
	public class SPULink : TrackedVCToolTask
	{
		/// <summary>
		/// Resource strings for messages are looked up in this task's own assembly under the
		/// library's resource name. PreprocessOutput starts as an empty array, so the output is
		/// never null even when nothing assigns it.
		/// </summary>
		public SPULink() : base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
		{
			// ----- (PS3) - This is output up to the IDE -----
			PreprocessOutput = new ITaskItem[0];

			#region Switch Order List
			// The order of the names here is the order of switches on the link line. Sources and
			// AdditionalDependencies sit between StartGroup and EndGroup, so the linker rescans
			// all of them as one group. MapFileName follows GenerateMapFile because it is emitted
			// as that switch's argument. AdditionalOptions comes last, so free-form options appear
			// after everything else.
			switchOrderList = new System.Collections.ArrayList();
			switchOrderList.Add("OutputFile");
			switchOrderList.Add("SharedObject");
			switchOrderList.Add("SharedObjectLib");
			switchOrderList.Add("AdditionalLibraryDirectories");
			switchOrderList.Add("StackCheck");
			switchOrderList.Add("GarbageCollection");
			switchOrderList.Add("GenerateMapFile");
			switchOrderList.Add("MapFileName");
			switchOrderList.Add("SpursUsage");
			switchOrderList.Add("NoStartFiles");
			switchOrderList.Add("TextSectionStart");
			switchOrderList.Add("EntrySymbol");
			switchOrderList.Add("PosIndependentCode");
			switchOrderList.Add("EmitRelocs");
			switchOrderList.Add("StartGroup");
			switchOrderList.Add("Sources");
			switchOrderList.Add("AdditionalDependencies");
			switchOrderList.Add("EndGroup");
			switchOrderList.Add("AdditionalOptions");
			#endregion

			// ----- (PS3) - The only two switches added to all links -----
			StartGroup = true;
			// Both group switches are turned on by default. A project can still set either one to
			// false afterwards, because the setters replace the switch. They are only useful as a
			// pair: a start-group without an end-group leaves the group open.
			EndGroup = true;
			// The architecture is fixed here and is not exposed as a task parameter.
			ToolArchitecture = "Native32Bit";
		}

		#region Overriden from base class
		/// <summary>
		/// Runs after the switch list is built. It trims surrounding whitespace from
		/// AdditionalOptions, so " -lm " becomes "-lm". A null value stays null because of the ?.
		/// operator.
		/// </summary>
		protected override void PostProcessSwitchList()
		{
			AdditionalOptions = AdditionalOptions?.Trim();
		}

		/// <summary>
		/// Response files are written with Encoding.Default instead of the encoding the base class
		/// would otherwise use.
		/// </summary>
		protected override Encoding ResponseFileEncoding
		{
			get
			{
				return Encoding.Default;
			}
		}
		#endregion

		/// <summary>
		/// The getter returns false both when the switch is unset and when it is set to false. The
		/// setter gives the switch no DisplayName or Description, only the flag text.
		/// </summary>
		public virtual bool StartGroup
		{
			get
			{
				return IsPropertySet("StartGroup") && ActiveToolSwitches["StartGroup"].BooleanValue;
			}
			set
			{
				ActiveToolSwitches.Remove("StartGroup");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "StartGroup";
				toolSwitch.BooleanValue = value;
				toolSwitch.SwitchValue = "-Wl,--start-group";
				ActiveToolSwitches.Add("StartGroup", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		public virtual bool EndGroup
		{
			get
			{
				return IsPropertySet("EndGroup") && ActiveToolSwitches["EndGroup"].BooleanValue;
			}
			set
			{
				ActiveToolSwitches.Remove("EndGroup");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);				
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "EndGroup";
				toolSwitch.BooleanValue = value;
				toolSwitch.SwitchValue = "-Wl,--end-group";
				ActiveToolSwitches.Add("EndGroup", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Marked as an MSBuild output, so a project can read it after the task runs.
		/// </summary>
		[Output]
		public String[] ObjectFiles { get; set; }

		[Output]
		public ITaskItem[] PreprocessOutput { get; set; }

		/// <summary>
		/// Required, so the task cannot run without it. When present, the items are joined with
		/// single spaces, and the getter returns null if nothing was assigned.
		/// </summary>
		[Required]
		public virtual ITaskItem[] Sources
		{
			get
			{
				return (IsPropertySet("Sources") ? ActiveToolSwitches["Sources"].TaskItemArray : null);
			}
			set
			{
				ActiveToolSwitches.Remove("Sources");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.ITaskItemArray);
				toolSwitch.Separator = " ";
				toolSwitch.Required = true;
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.TaskItemArray = value;
				ActiveToolSwitches.Add("Sources", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		#region Overriden from VCToolTask
		/// <summary>
		/// The base class reads this to decide which ActiveToolSwitches entries to emit and in what
		/// order. A switch whose name is missing from switchOrderList is never placed on the
		/// command line.
		/// </summary>
		protected override ArrayList SwitchOrderList
		{
			get
			{
				return switchOrderList;
			}
		}

		protected override string ToolName
		{
			get
			{
				return "spu-lv2-gcc.exe";
			}
		}

		/// <summary>
		/// The Sources items are the inputs checked against the read tlogs to decide whether a
		/// relink is needed.
		/// </summary>
		protected override ITaskItem[] TrackedInputFiles
		{
			get
			{
				return Sources;
			}
		}

		/// <summary>
		/// Returns "" instead of null when no tracker directory was given.
		/// </summary>
		protected override string TrackerIntermediateDirectory
		{
			get
			{
				return TrackerLogDirectory ?? ""; //Default to empty to be consistent with other properties
			}
		}

		/// <summary>
		/// The setter passes the value through EnsureTrailingSlash, so "obj\Debug" is stored as
		/// "obj\Debug\". The switch has no SwitchValue and is absent from switchOrderList, so it
		/// only carries a value and adds nothing to the link line.
		/// </summary>
		public virtual string TrackerLogDirectory
		{
			get
			{
				string result;
				if (IsPropertySet("TrackerLogDirectory"))
				{
					result = ActiveToolSwitches["TrackerLogDirectory"].Value;
				}
				else
				{
					result = null;
				}
				return result;
			}
			set
			{
				this.ActiveToolSwitches.Remove("TrackerLogDirectory");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Directory);
				toolSwitch.DisplayName = "Tracker Log Directory";
				toolSwitch.Description = "Tracker log directory.";
                toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Value = VCToolTask.EnsureTrailingSlash(value);
				ActiveToolSwitches.Add("TrackerLogDirectory", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Fixed to true and cannot be changed by a project; the same holds for
		/// MaintainCompositeRootingMarkers below.
		/// </summary>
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

		/// <summary>
		/// The two string pieces concatenate to "spu-lv2-gcc-collect2.command.1.tlog". Changing
		/// this name means command logs from earlier builds are no longer found under the new name.
		/// </summary>
		protected override string CommandTLogName
		{
			get 
			{
                return "spu-lv2-gcc-collect2.command." + "1" + ".tlog";
			}
		}

		/// <summary>
		/// Each prefix appears twice, once with and once without an extra middle segment. For
		/// example, "spu-lv2-gcc-collect2.read.1.tlog" matches the first pattern of its pair, and
		/// "spu-lv2-gcc-collect2.4711.read.1.tlog" matches the second. The array length of 6 must
		/// match the number of entries.
		/// </summary>
		protected override string[] ReadTLogNames
		{
			get 
			{
				return new String[6] { 
                            "spu-lv2-gcc.read.*.tlog", 
                            "spu-lv2-gcc.*.read.*.tlog",
                            "spu-lv2-gcc-collect2.read.*.tlog", 
                            "spu-lv2-gcc-collect2.*.read.*.tlog",
                            "spu-lv2-gcc-collect2-ld.read.*.tlog", 
                            "spu-lv2-gcc-collect2-ld.*.read.*.tlog" 
                    };
			}
		}

		/// <summary>
		/// Mirrors ReadTLogNames with "write" in place of "read", using the same three prefixes and
		/// two shapes.
		/// </summary>
		protected override string[] WriteTLogNames
		{
			get 
			{
				return new String[6] { 
                            "spu-lv2-gcc.write.*.tlog", 
                            "spu-lv2-gcc.*.write.*.tlog",
                            "spu-lv2-gcc-collect2.write.*.tlog", 
                            "spu-lv2-gcc-collect2.*.write.*.tlog",
                            "spu-lv2-gcc-collect2-ld.write.*.tlog", 
                            "spu-lv2-gcc-collect2-ld.*.write.*.tlog" 
                    };
			}
		}
		#endregion

		/// <summary>
		/// Always reports "GCC". The setter discards whatever the project passes in.
		/// </summary>
		public virtual String PlatformToolset
		{
			get
			{
				return "GCC";
			}
			set
			{
			}
		}

		/// <summary>
		/// The "-o" flag and the value are joined by the separator, so "a.elf" becomes "-o a.elf".
		/// </summary>
		public virtual string OutputFile
		{
			get
			{
				return IsPropertySet("OutputFile") ? ActiveToolSwitches["OutputFile"].Value : null;
			}
			set
			{
				ActiveToolSwitches.Remove("OutputFile");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
				toolSwitch.DisplayName = "Output File";
				toolSwitch.Description = "Specifies the output file name.   (-o [file])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-o";
				toolSwitch.Separator = " ";
				toolSwitch.Name = "OutputFile";
				toolSwitch.Value = value;
				ActiveToolSwitches.Add("OutputFile", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// A boolean switch: the "-shared" flag appears only when the value is true.
		/// </summary>
		public virtual bool SharedObject
		{
			get
			{
				return IsPropertySet("SharedObject") ? ActiveToolSwitches["SharedObject"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("SharedObject");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Shared Object";
				toolSwitch.Description = "SharedObject.   (-shared)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-shared";
				toolSwitch.Name = "SharedObject";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("SharedObject", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// A string-array switch. Each entry is emitted after the "-Wl,-soname=" prefix, so
		/// {"libx.so"} becomes "-Wl,-soname=libx.so".
		/// </summary>
		public virtual String[] SharedObjectLib
		{
			get
			{
				return IsPropertySet("SharedObjectLib") ? ActiveToolSwitches["SharedObjectLib"].StringList : null;
			}
			set
			{
				ActiveToolSwitches.Remove("SharedObjectLib");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "Shared Object Library";
				toolSwitch.Description = "Shared Object library name.";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Wl,-soname=";
				toolSwitch.Name = "SharedObjectLib";
				toolSwitch.StringList = value;
				ActiveToolSwitches.Add("SharedObjectLib", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// Each directory in the array is emitted with the -L prefix, for example {"lib","ext"}
		/// gives -Llib and -Lext.
		/// </summary>
		public virtual String[] AdditionalLibraryDirectories
		{
			get
			{
				return IsPropertySet("AdditionalLibraryDirectories") ? ActiveToolSwitches["AdditionalLibraryDirectories"].StringList : null;
			}
			set
			{
				ActiveToolSwitches.Remove("AdditionalLibraryDirectories");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "Additional Library Directories";
				toolSwitch.Description = "Specifies one or more additional paths to search for libraries; configuration specific; use semi-colon delimited list if more than one.   (-L[dir])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-L";
				toolSwitch.Name = "AdditionalLibraryDirectories";
				toolSwitch.StringList = value;
				ActiveToolSwitches.Add("AdditionalLibraryDirectories", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// There is no SwitchValue, so the entries are emitted bare. Their slot in switchOrderList
		/// places them inside the start/end group with Sources.
		/// </summary>
		public virtual String[] AdditionalDependencies
		{
			get
			{
				return IsPropertySet("AdditionalDependencies") ? ActiveToolSwitches["AdditionalDependencies"].StringList : null;
			}
			set
			{
				ActiveToolSwitches.Remove("AdditionalDependencies");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "Additional Dependencies";
				toolSwitch.Description = "Specifies additional items to add to the link line; configuration specific.";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "AdditionalDependencies";
				toolSwitch.StringList = value;
				ActiveToolSwitches.Add("AdditionalDependencies", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// Boolean switch that adds "-fstack-check" to the link line when true.
		/// </summary>
		public virtual bool StackCheck
		{
			get
			{
				return IsPropertySet("StackCheck") ? ActiveToolSwitches["StackCheck"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("StackCheck");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Stack Check";
				toolSwitch.Description = "Stack Check.   (-fstack-check)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fstack-check";
				toolSwitch.Name = "StackCheck";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("StackCheck", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// The description lists an incompatibility with -Wl,-q, which is EmitRelocs in this class.
		/// The setter does not check EmitRelocs, so keeping the two apart is left to the project
		/// settings.
		/// </summary>
		public virtual bool GarbageCollection
		{
			get
			{
				return IsPropertySet("GarbageCollection") ? ActiveToolSwitches["GarbageCollection"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("GarbageCollection");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Garbage Collection";
				toolSwitch.Description = "Enable section garbage collection. Use together with -ffunction-sections and -fdata-sections to strip unreferenced sections. Not compatible with -Wl,-r or -Wl,-q.    (-Wl,--gc-sections)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Wl,--gc-sections";
				toolSwitch.Name = "GarbageCollection";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("GarbageCollection", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// The ArgumentRelation attaches MapFileName as this switch's argument when the value is
		/// true, joined with "=". With MapFileName "a.map", the switch becomes "-Wl,-Map=a.map".
		/// </summary>
		public virtual bool GenerateMapFile 
		{
			get 
			{
				return IsPropertySet("GenerateMapFile") ? ActiveToolSwitches["GenerateMapFile"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("GenerateMapFile");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Generate Map File";
				toolSwitch.Description = "The -Map option tells the linker to create a mapfile.";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "true", true, "="));
				toolSwitch.SwitchValue = "-Wl,-Map";
				toolSwitch.Name = "GenerateMapFile";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("GenerateMapFile", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// Parents links this switch to GenerateMapFile, so its value is used as that switch's
		/// argument rather than as a standalone entry.
		/// </summary>
		public virtual string MapFileName
		{
			get
			{
				return IsPropertySet("MapFileName") ? ActiveToolSwitches["MapFileName"].Value : null;
			}
			set
			{
				ActiveToolSwitches.Remove("MapFileName");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
				toolSwitch.DisplayName = "Map File Name";
				toolSwitch.Description = "Specifies a name for the map file when generated.";
				toolSwitch.Parents.AddLast("GenerateMapFile");
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "MapFileName";
				toolSwitch.Value = value;
				ActiveToolSwitches.Add("MapFileName", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// ReadSwitchMap translates the project's value into the flag through dict. For example,
		/// "SpursJob" becomes "-mspurs-job", while "SpursPM" and "NoSpurs" map to "" and add no
		/// flag. The raw value is kept in Value alongside the mapped flag.
		/// </summary>
		public virtual string SpursUsage
		{
			get
			{
				return IsPropertySet("SpursUsage") ? ActiveToolSwitches["SpursUsage"].Value : null;
			}
			set
			{
				ActiveToolSwitches.Remove("SpursUsage");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "SPURS Usage";
                toolSwitch.Description = "Specifies whether this project uses SPURS, and its type.   (-mspurs-job-initialize | -mspurs-job | -mspurs-task)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				String[][] dict;
                dict = new String[5][]{

                        new String[2]{"SpursInit", "-mspurs-job-initialize"},
                        new String[2]{"SpursJob", "-mspurs-job"},
                        new String[2]{"SpursTask", "-mspurs-task"},
                        new String[2]{"SpursPM", ""},
                        new String[2]{"NoSpurs", ""},
						};
				// The name passed to ReadSwitchMap matches the switch name, so any message about
				// an unmapped value refers to this property.
				toolSwitch.SwitchValue = ReadSwitchMap("SpursUsage", dict, value);
				toolSwitch.Name = "SpursUsage";
				toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add("SpursUsage", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// Boolean switch that adds "-nostartfiles" to the link line when true.
		/// </summary>
		public virtual bool NoStartFiles
		{
			get
			{
				return IsPropertySet("NoStartFiles") ? ActiveToolSwitches["NoStartFiles"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("NoStartFiles");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "No Start Files";
				toolSwitch.Description = "No Start Files.   (-nostartfiles)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-nostartfiles";
				toolSwitch.Name = "NoStartFiles";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("NoStartFiles", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// The prefix ends in "=", so the value is appended directly, for example "-Ttext="
		/// followed by the given address text.
		/// </summary>
		public virtual string TextSectionStart
		{
			get
			{
				return IsPropertySet("TextSectionStart") ? ActiveToolSwitches["TextSectionStart"].Value : null;
			}
			set
			{
				ActiveToolSwitches.Remove("TextSectionStart");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "Text Section Start";
				toolSwitch.Description = "Text Section Start.   (-Ttext=[val])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Ttext=";
				toolSwitch.Name = "TextSectionStart";
				toolSwitch.Value = value;
				ActiveToolSwitches.Add("TextSectionStart", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// The trailing space in "-e " separates the flag from the symbol, so "start" becomes "-e
		/// start".
		/// </summary>
		public virtual string EntrySymbol
		{
			get
			{
				return IsPropertySet("EntrySymbol") ? ActiveToolSwitches["EntrySymbol"].Value : null;
			}
			set
			{
				ActiveToolSwitches.Remove("EntrySymbol");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
                toolSwitch.DisplayName = "Entry Symbol";
                toolSwitch.Description = "Specifies thd explicit symbol to use instead of the default entry point.   (-e [Symbol])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-e ";
				toolSwitch.Name = "EntrySymbol";
				toolSwitch.Value = value;
				ActiveToolSwitches.Add("EntrySymbol", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		/// <summary>
		/// The description says this is required for SPURS jobs, but the setter does not tie it to
		/// SpursUsage. EmitRelocs below works the same way.
		/// </summary>
		public virtual bool PosIndependentCode
		{
			get
			{
				return IsPropertySet("PosIndependentCode") ? ActiveToolSwitches["PosIndependentCode"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("PosIndependentCode");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Position-Independent Code";
				toolSwitch.Description = "Generate position-independent code. Required for SPURS Jobs.   (-fpic)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fpic";
				toolSwitch.Name = "PosIndependentCode";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("PosIndependentCode", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}
		public virtual bool EmitRelocs
		{
			get
			{
				return IsPropertySet("EmitRelocs") ? ActiveToolSwitches["EmitRelocs"].BooleanValue : false;
			}
			set
			{
				ActiveToolSwitches.Remove("EmitRelocs");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Emit Relocations";
				toolSwitch.Description = "Leave relocation sections and contents in fully linked executables. Required for SPURS Jobs.   (-Wl,-q)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Wl,-q";
				toolSwitch.Name = "EmitRelocs";
				toolSwitch.BooleanValue = value;
				ActiveToolSwitches.Add("EmitRelocs", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

        /// <summary>
        /// Filled once in the constructor and returned unchanged by SwitchOrderList on every call.
        /// </summary>
        private ArrayList switchOrderList;
    }
}
