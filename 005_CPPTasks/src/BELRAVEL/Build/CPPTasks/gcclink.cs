/*
 * An MSBuild task that builds a link command line for a GCC-style compiler driver and tracks its
 * file reads and writes for incremental builds. Each public property setter stores a ToolSwitch in
 * the base class's ActiveToolSwitches dictionary, and the base task later writes the stored
 * switches in the order given by switchOrderList. The constructor checks once for a particular
 * linker executable and keeps the answer in force32bitLinker. That flag then selects the
 * tracking-log patterns and decides whether AlwaysAppend adds a 32-bit linker flag. Sources is
 * required and is also the set of tracked inputs, and start and end group switches are on by
 * default around the inputs and extra dependencies.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.CPPTasks;
using Microsoft.Build.Utilities;

namespace BELRAVEL.Build.CPPTasks
{
	/// <summary>
	/// GCCLink task class.
	/// </summary>
	public class GCCLink : TrackedVCToolTask
	{
		/// <summary>
		/// Switch names in the order the base task emits them; a property whose name is absent
		/// here, such as TrackerLogDirectory, is stored but not written as a tool argument.
		/// </summary>
		private ArrayList switchOrderList;
		/// <summary>
		/// Set once in the constructor and not changed afterwards; ReadTLogNames, WriteTLogNames
		/// and AlwaysAppend all branch on it.
		/// </summary>
		private bool        force32bitLinker;

		/// <summary>
		/// GCCLink class constructor.
		/// </summary>
		public GCCLink()
			: base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
		{
			// if 64-bit SN linker is installed, force the program to use
			// the 32-bit linker.
			force32bitLinker = Is64bitSnLinkerInstalled();

			// Starts as an empty array rather than null, so readers of this output get zero items
			// when nothing assigns it.
			this.PreprocessOutput   = new ITaskItem[0];

			this.switchOrderList = new ArrayList();
			// AlwaysAppend is first, so the 32-bit linker flag, when AlwaysAppend returns it,
			// comes before every other switch.
			this.switchOrderList.Add("AlwaysAppend");

			this.switchOrderList.Add("OutputFile");
			this.switchOrderList.Add("OutputFormat");
			this.switchOrderList.Add("GccOutputFormat");

			this.switchOrderList.Add("AdditionalLibraryDirectories");
			this.switchOrderList.Add("ExceptionsAndRtti");
			this.switchOrderList.Add("NoToc");
			this.switchOrderList.Add("Callprof");

			this.switchOrderList.Add("GenerateSnMapFile");
			this.switchOrderList.Add("MapFileName");
			this.switchOrderList.Add("GenerateOmlData");

			// StartGroup and EndGroup enclose Sources and AdditionalDependencies, so object files
			// and extra libraries sit inside one group; moving either dependency entry outside
			// these two would take it out of the group.
			this.switchOrderList.Add("StartGroup");
			this.switchOrderList.Add("Sources");
			this.switchOrderList.Add("AdditionalDependencies");
			this.switchOrderList.Add("EndGroup");

			// Last in the list, so user-supplied options follow every generated switch.
			this.switchOrderList.Add("AdditionalOptions");

			// The chained assignment sets EndGroup and then StartGroup, both to true, so grouping
			// stays on unless a project later assigns false to either.
			StartGroup       = EndGroup    = true;
			// Fixes the base task's tool architecture to Native32Bit whatever the host is.
			base.ToolArchitecture = "Native32Bit";
		}

		/// <summary>
		/// Determines if the 64-bit SN Linker is installed.
		/// </summary>
		protected bool Is64bitSnLinkerInstalled()
		{
			// True only when FindOnPath yields a non-empty string for that executable name; both
			// null and empty count as not installed.
			return string.IsNullOrEmpty(Common.HelperUtils.FindOnPath("ps3ppuld64.exe")) == false;
		}

		/// <summary>
		/// Method <c>PostProcessSwitchList</c> performs any postprocessing
		/// of the command-line arguments required by the GCCLink task.
		/// </summary>
		protected override void PostProcessSwitchList()
		{
			// The null-conditional leaves an unset value null instead of throwing; otherwise
			// leading and trailing whitespace is removed.
			this.AdditionalOptions = this.AdditionalOptions?.Trim();
		}

		/// <summary>
		///Method <c>ResponseFileEncoding</c> returns the encoding required
		/// for response files.
		/// </summary>
		override protected Encoding ResponseFileEncoding
		{
			get
			{
				// On .NET Framework Encoding.Default is the system's active code page, so response
				// files are written in that encoding rather than UTF-8.
				return Encoding.Default;
			}
		}

		/// <summary>
		/// Method <c>StartGroup/set_StartGroup</c> returns the value of
		/// Start Group archives.  Archives are re-linked until no undefined references remain.
		/// </summary>

		public virtual bool StartGroup
		{
			// False both when the switch was never set and when it was set to false.
			get { return this.IsPropertySet("StartGroup") && this.ActiveToolSwitches["StartGroup"].BooleanValue; }

			set {
				// Removing first lets the property be assigned more than once, because adding a
				// key that a dictionary already holds throws.
				this.ActiveToolSwitches.Remove("StartGroup");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "StartGroup";
				toolSwitch.BooleanValue                = value;
				// The -Wl, prefix makes the compiler driver hand --start-group on to the linker.
				toolSwitch.SwitchValue                 = @"-Wl,--start-group";

				this.ActiveToolSwitches.Add("StartGroup", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>EndGroup/set_EndGroup</c> returns the value of
		/// End Group archives.  Archives are re-linked until no undefined references remain.
		/// </summary>
		public virtual bool EndGroup
		{
			get { return this.IsPropertySet("EndGroup") && this.ActiveToolSwitches["EndGroup"].BooleanValue; }

			set {
				this.ActiveToolSwitches.Remove("EndGroup");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.Name = "EndGroup";
				toolSwitch.BooleanValue                = value;
				// Closes the group opened by StartGroup; the order list puts it right after
				// AdditionalDependencies.
				toolSwitch.SwitchValue                 = @"-Wl,--end-group";

				this.ActiveToolSwitches.Add("EndGroup", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>ObjectFiles/set_ObjectFiles</c> returns the value of the Object Files property.
		/// </summary>
		[Output]
		public string[] ObjectFiles
		{
			get;
			set;
		}

		/// <summary>
		/// Method <c>PreprocessOutput/set_PreprocessOutput</c> returns file information.
		/// </summary>
		[Output]
		public ITaskItem[] PreprocessOutput
		{
			get;
			set;
		}

		/// <summary>
		/// Method <c>Sources/set_Sources</c> returns the value of
		/// Sources (ELF/LIB/OBJ etc.).   (Specify multiple filenames separated by a space.)
		/// </summary>
		[Required]
		public virtual ITaskItem[] Sources
		{

			get {
				// Returns null, not an empty array, when Sources was never assigned.
				if (!this.IsPropertySet("Sources"))
				{
					return null;
				}

				return this.ActiveToolSwitches["Sources"].TaskItemArray;
			}

			set {
				this.ActiveToolSwitches.Remove("Sources");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.ITaskItemArray);
				// Items are joined with single spaces on the command line.
				toolSwitch.Separator                   = " ";
				// Marks the switch as mandatory for the base task, matching the [Required]
				// attribute on the property.
				toolSwitch.Required                    = true;
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.TaskItemArray               = value;

				this.ActiveToolSwitches.Add("Sources", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		protected override ArrayList SwitchOrderList
		{
			get {
				return this.switchOrderList;
			}
		}

		protected override string ToolName
		{
			get {
				return "ppu-lv2-gcc.exe";
			}
		}

		protected override ITaskItem[] TrackedInputFiles
		{
			// The tracked inputs are exactly the link sources, so dependency tracking is keyed on
			// the same items that go on the command line.
			get { return this.Sources; }
		}

		protected override string TrackerIntermediateDirectory
		{
			// Falls back to an empty string when TrackerLogDirectory was never set, so this
			// property never returns null.
			get { return this.TrackerLogDirectory ?? ""; }
		}

		/// <summary>
		/// Method <c>TrackerLogDirectory/set_TrackerLogDirectory</c> returns the value of
		/// Tracker Log Directory.   Tracker log directory.
		/// </summary>
		public virtual string TrackerLogDirectory
		{

			get {
				if (!this.IsPropertySet("TrackerLogDirectory"))
				{
					return null;
				}

				return this.ActiveToolSwitches["TrackerLogDirectory"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("TrackerLogDirectory");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Directory);
				toolSwitch.DisplayName                 = "Tracker Log Directory";
				toolSwitch.Description                 = "Tracker log directory.";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// EnsureTrailingSlash adds a directory separator when one is missing, so log file
				// names can be appended to the stored path directly.
				toolSwitch.Value                       = VCToolTask.EnsureTrailingSlash(value);

				this.ActiveToolSwitches.Add("TrackerLogDirectory", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		public override bool AttributeFileTracking { get { return true; } }
		protected override bool MaintainCompositeRootingMarkers { get { return true; } }
		/// <summary>
		/// A single fixed command-log name, used whatever force32bitLinker holds.
		/// </summary>
		protected override string CommandTLogName { get { return "ppu-lv2-gcc-ps3ppuld.command.1.tlog"; } }

		protected override string[] ReadTLogNames
		{
			get {
				// With the extra linker in use there are eight patterns instead of six; the two
				// additions match logs whose names carry one more executable in the chain.
				if (force32bitLinker)
				{
					return new string[]
					{
						"ppu-lv2-gcc-collect2.read.*.tlog",              "ppu-lv2-gcc-collect2.*.read.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.read.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.*.read.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld-ps3ppuld32.read.*.tlog",
						"ppu-lv2-gcc-collect2-ps3ppuld-ps3ppuld32.*.read.*.tlog", "ppu-lv2-gcc-collect2-ld.read.*.tlog",                                                   "ppu-lv2-gcc-collect2-ld.*.read.*.tlog"
					};
				}
				else
				{
					return new string[]
					{
						"ppu-lv2-gcc-collect2.read.*.tlog",       "ppu-lv2-gcc-collect2.*.read.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.read.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.*.read.*.tlog", "ppu-lv2-gcc-collect2-ld.read.*.tlog",
						"ppu-lv2-gcc-collect2-ld.*.read.*.tlog"
					};
				}
			}
		}

		protected override string[] WriteTLogNames
		{
			get {
				// Mirrors ReadTLogNames with write in place of read, giving eight or six patterns;
				// the two lists must be changed together.
				if (force32bitLinker)
				{
					return new string[]
					{
						"ppu-lv2-gcc-collect2.write.*.tlog",               "ppu-lv2-gcc-collect2.*.write.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.write.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.*.write.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld-ps3ppuld32.write.*.tlog",
						"ppu-lv2-gcc-collect2-ps3ppuld-ps3ppuld32.*.write.*.tlog", "ppu-lv2-gcc-collect2-ld.write.*.tlog",                                                     "ppu-lv2-gcc-collect2-ld.*.write.*.tlog"
					};
				}
				else
				{
					return new string[]
					{
						"ppu-lv2-gcc-collect2.write.*.tlog",       "ppu-lv2-gcc-collect2.*.write.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.write.*.tlog", "ppu-lv2-gcc-collect2-ps3ppuld.*.write.*.tlog", "ppu-lv2-gcc-collect2-ld.write.*.tlog",
						"ppu-lv2-gcc-collect2-ld.*.write.*.tlog"
					};
				}
			}
		}

		protected override string AlwaysAppend
		{
			get {
				// With force32bitLinker true and AdditionalOptions "-O2", this returns
				// "-Wl,--32bit"; if the options contain "-mno-sn-ld", or force32bitLinker is
				// false, it returns an empty string. The check is a plain substring search.
				if (force32bitLinker && base.AdditionalOptions.Contains("-mno-sn-ld") == false)
				{
					return "-Wl,--32bit";
				}
				return "";
			}
		}

		/// <summary>
		/// Method <c>PlatformToolset/set_PlatformToolset</c> returns the value of
		/// Platform Toolset.
		/// </summary>

		public virtual string PlatformToolset
		{
			// Always reports "GCC", and the setter discards whatever is assigned.
			get { return "GCC"; }
			set {

			}
		}

		/// <summary>
		/// Method <c>OutputFile/set_OutputFile</c> returns the value of
		/// File to output the compilation to.   (-o [file])
		/// </summary>

		public virtual string OutputFile
		{

			get {
				if (!this.IsPropertySet("OutputFile"))
				{
					return null;
				}

				return this.ActiveToolSwitches["OutputFile"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("OutputFile");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
				toolSwitch.DisplayName                 = "Output File";
				toolSwitch.Description                 = "Specifies the output file name.   (-o [file])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue                 = @"-o";
				// With the space separator, a value of "app.elf" is written as "-o app.elf".
				toolSwitch.Separator                   = " ";
                toolSwitch.Name = "OutputFile";
				toolSwitch.Value                       = value;

				this.ActiveToolSwitches.Add("OutputFile", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>GccOutputFormat/set_GccOutputFormat</c> returns the value of
		/// Specifies the GCC output file format.
		/// </summary>

		public virtual string GccOutputFormat
		{

			get {
				if (!this.IsPropertySet("GccOutputFormat"))
				{
					return null;
				}

				return this.ActiveToolSwitches["GccOutputFormat"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("GccOutputFormat");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName                 = "Output Format";
				toolSwitch.Description                 = "Output Format.";
				toolSwitch.ArgumentRelationList = new ArrayList();

				// Maps each accepted property value to its switch text; "PRXFile", for example,
				// becomes three flags, "-mprx -zgenprx -zgenstub", from one value.
				string[][] gccOutputFormat = {
					new string[] { @"ELFFile",               @"-Wl,-oformat=elf" },
					new string[] { @"FSELFFile",             @"-Wl,-oformat=fself" },
					new string[] { @"NSELFFile",             @"-Wl,-oformat=fself_npdrm" },
					new string[] { @"PRXFile",               @"-mprx -zgenprx -zgenstub" },
				};
				toolSwitch.SwitchValue = base.ReadSwitchMap("GccOutputFormat", gccOutputFormat, value);

                toolSwitch.Name = "GccOutputFormat";
				toolSwitch.Value                       = value;
				toolSwitch.MultiValues                 = true;

				this.ActiveToolSwitches.Add("GccOutputFormat", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>AdditionalDependencies/set_AdditionalDependencies</c> returns the value of
		/// Specifies additional items to add to the link line.
		/// </summary>

		public virtual string[] AdditionalDependencies
		{

			get {
				if (!this.IsPropertySet("AdditionalDependencies"))
				{
					return null;
				}

				// Returns the stored array as it was assigned, or null when never set.
				return this.ActiveToolSwitches["AdditionalDependencies"].StringList;
			}

			set {
				this.ActiveToolSwitches.Remove("AdditionalDependencies");
				// No SwitchValue is set, so each entry goes onto the command line as given, with
				// no prefix added.
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName                 = "Additional Dependencies";
				toolSwitch.Description                 = "Specifies additional items to add to the link line; configuration specific.";
				toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.Name = "AdditionalDependencies";
				toolSwitch.StringList                  = value;

				this.ActiveToolSwitches.Add("AdditionalDependencies", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>AdditionalLibraryDirectories/set_AdditionalLibraryDirectories</c> returns the value of
		/// Additional Library Directories.   (Specify multiple filenames separated by a semi-colon, '[dir];[dir]...')
		/// </summary>

		public virtual string[] AdditionalLibraryDirectories
		{

			get {
				if (!this.IsPropertySet("AdditionalLibraryDirectories"))
				{
					return null;
				}

				return this.ActiveToolSwitches["AdditionalLibraryDirectories"].StringList;
			}

			set {
				this.ActiveToolSwitches.Remove("AdditionalLibraryDirectories");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName                 = "Additional Library Directories";
				toolSwitch.Description                 = "Specifies one or more additional paths to search for libraries; configuration specific; use semi-colon delimited list if more than one.   (-L[dir])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Each directory gets the -L prefix, so {"lib", "ext"} gives "-Llib -Lext".
				toolSwitch.SwitchValue                 = @"-L";
                toolSwitch.Name = "AdditionalLibraryDirectories";
				toolSwitch.StringList                  = value;

				this.ActiveToolSwitches.Add("AdditionalLibraryDirectories", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>ExceptionsAndRtti/set_ExceptionsAndRtti</c> returns the value of
		/// C++ Exceptions and RTTI Usage.   (-fno-exceptions | -fno-rtti)
		/// </summary>

		public virtual string ExceptionsAndRtti
		{

			get {
				if (!this.IsPropertySet("ExceptionsAndRtti"))
				{
					return null;
				}

				return this.ActiveToolSwitches["ExceptionsAndRtti"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("ExceptionsAndRtti");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName                 = "C++ Exceptions and RTTI Usage";
				toolSwitch.Description                 = "Select exception handling and RTTI usage for C++ code. Exceptions can't be used if the -fno-exceptions linker switch is also specified.    (-fno-exceptions | -fno-rtti)";
				toolSwitch.ArgumentRelationList = new ArrayList();

				// "WithExceptsWithRtti" maps to an empty string, so choosing it adds no flag at
				// all.
				string[][] exceptionsAndRTTI = {
					new string[] { @"NoExceptsNoRtti",       @"-fno-exceptions -fno-rtti" },
					new string[] { @"NoExceptsWithRtti",     @"-fno-exceptions" },
					new string[] { @"WithExceptsWithRtti",   @"" },
				};
				toolSwitch.SwitchValue = base.ReadSwitchMap("ExceptionsAndRtti", exceptionsAndRTTI, value);

                toolSwitch.Name = "ExceptionsAndRtti";
				toolSwitch.Value                       = value;
				toolSwitch.MultiValues                 = true;

				this.ActiveToolSwitches.Add("ExceptionsAndRtti", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>NoToc/set_NoToc</c> returns the value of
		/// TOC Pointer Elimination.   (-mno-toc)
		/// </summary>

		public virtual bool NoToc
		{
			get { return this.IsPropertySet("NoToc") && this.ActiveToolSwitches["NoToc"].BooleanValue; }

			set {
				this.ActiveToolSwitches.Remove("NoToc");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName                 = "TOC Pointer Elimination";
				toolSwitch.Description                 = "Enables the No TOC Restore feature. Required when linking GCC objects compiled with -mno-toc, or SNC objects compiled with -Xnotocrestore. Not compatible with -mno-sn-ld.   (-mno-toc)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue                 = @"-mno-toc";
                toolSwitch.Name = "NoToc";
				toolSwitch.BooleanValue                = value;

				this.ActiveToolSwitches.Add("NoToc", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>Callprof/set_Callprof</c> returns the value of
		/// Enable Call-prof Hierachical profiling.   (--callprof)
		/// </summary>

		public virtual bool Callprof
		{
			get { return this.IsPropertySet("Callprof") && this.ActiveToolSwitches["Callprof"].BooleanValue; }

			set {
				this.ActiveToolSwitches.Remove("Callprof");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName                 = "Callprof Hierarchical Profiling";
				toolSwitch.Description                 = "Link against CallProfStubs.dll for profiling with Tuner. Requires PS3 SDK 280 or later.   (--callprof)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue                 = @"--callprof";
                toolSwitch.Name = "Callprof";
				toolSwitch.BooleanValue                = value;

				this.ActiveToolSwitches.Add("Callprof", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>GenerateSnMapFile/set_GenerateSnMapFile</c> returns the value of
		///  Enable the generation of a map file.
		/// </summary>

		public virtual string GenerateSnMapFile
		{

			get {
				if (!this.IsPropertySet("GenerateSnMapFile"))
				{
					return null;
				}

				return this.ActiveToolSwitches["GenerateSnMapFile"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("GenerateSnMapFile");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName                 = "Generate Map File";
				toolSwitch.Description                 = "Enable the generation of a map file for the output elf file; normal or full.   ([-Wl,-sn-full-map] -Wl,Map=[file.map])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Each relation ties MapFileName to one map mode, with "=" between switch and
				// name. FullMapFile with MapFileName "game.map" is meant to give "-Wl,-sn-full-map
				// -Wl,-Map=game.map", while no relation matches "None".
				toolSwitch.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "NormalMapFile", true, @"="));
				toolSwitch.ArgumentRelationList.Add(new ArgumentRelation("MapFileName", "FullMapFile", true, @"="));

				// "None" maps to an empty string, so selecting it emits no map switch.
				string[][] generateSNMapFile = {
					new string[] { @"None",                  @"" },
					new string[] { @"NormalMapFile",         @"-Wl,-Map" },
					new string[] { @"FullMapFile",           @"-Wl,-sn-full-map -Wl,-Map" },
				};
				toolSwitch.SwitchValue = base.ReadSwitchMap("GenerateSnMapFile", generateSNMapFile, value);

                toolSwitch.Name = "GenerateSnMapFile";
				toolSwitch.Value                       = value;

				toolSwitch.MultiValues = true;

				this.ActiveToolSwitches.Add("GenerateSnMapFile", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>MapFileName/set_MapFileName</c> returns the value of
		/// Optional name of map file when generated.
		/// </summary>

		public virtual string MapFileName
		{

			get {
				if (!this.IsPropertySet("MapFileName"))
				{
					return null;
				}

				return this.ActiveToolSwitches["MapFileName"].Value;
			}

			set {
				this.ActiveToolSwitches.Remove("MapFileName");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.File);
				toolSwitch.DisplayName                 = "Map File Name";
				toolSwitch.Description                 = "Specifies a name for the map file when generated.";
				// Listing GenerateSnMapFile as parent makes this switch an argument of that one;
				// with no SwitchValue of its own, it supplies only the file name.
				toolSwitch.Parents.AddLast(@"GenerateSnMapFile");
				toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.Name = "MapFileName";
				toolSwitch.Value                       = value;

				this.ActiveToolSwitches.Add("MapFileName", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Method <c>GenerateOmlData/set_GenerateOmlData</c> returns the value of
		/// Generate the extra data required for Object Module Loading (OML) support   (-Wl,--oml)
		/// </summary>

		public virtual bool GenerateOmlData
		{
			get { return this.IsPropertySet("GenerateOmlData") && this.ActiveToolSwitches["GenerateOmlData"].BooleanValue; }

			set {
				this.ActiveToolSwitches.Remove("GenerateOmlData");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName                 = "Generate OML Data";
				toolSwitch.Description                 = "Generate the additional data required for Object Module Loading (OML) support. For further information see &quot;Loading object modules&quot; in the Debugger user guide.   (-Wl,--oml)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue                 = @"-Wl,--oml";
                toolSwitch.Name = "GenerateOmlData";
				toolSwitch.BooleanValue                = value;

				this.ActiveToolSwitches.Add("GenerateOmlData", toolSwitch);

				this.AddActiveSwitchToolValue(toolSwitch);
			}
		}
	}
}
