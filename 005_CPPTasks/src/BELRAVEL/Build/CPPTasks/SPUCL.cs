/*
 * Maps compiler settings onto command-line switches for the spu-lv2-gcc.exe compiler, on top of
 * the inherited SCEGCCTask machinery. Each public property setter replaces its entry in the base
 * ActiveToolSwitches table with a freshly built ToolSwitch, and each getter reads that entry back.
 * A getter gives null or false while its property is unset. The constructor records the order in
 * which switch names are listed, and the base type reads it through SwitchOrderList. The tool
 * name, the fixed AlwaysAppend flags and the tracking-log names come from the overrides near the
 * top.
 */
using Microsoft.Build.CPPTasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections;
using System.Resources;

namespace BELRAVEL.Build.CPPTasks
{
	/// <summary>
	/// Holds one property per compiler option. Every setter follows the same pattern: remove the
	/// old switch, build a new one, add it under the same key, then pass it to
	/// AddActiveSwitchToolValue.
	/// </summary>
	public class SPUCL : BELRAVEL.Build.CPPTasks.Common.SCEGCCTask
	{
		/// <summary>
		/// Assigned once in the constructor and never changed afterwards, so every read of
		/// SwitchOrderList returns the same list instance.
		/// </summary>
		private ArrayList switchOrderList;

		/// <summary>
		/// Returns the order built in the constructor; before the constructor body has run this
		/// field is still null.
		/// </summary>
		protected override ArrayList SwitchOrderList
		{
			get
			{
				return switchOrderList;
			}
		}

		/// <summary>
		/// Executable name the base task runs; it appears here without a directory.
		/// </summary>
		protected override string ToolName
		{
			get
			{
				return "spu-lv2-gcc.exe";
			}
		}

		/// <summary>
		/// File-tracking log names; the command, read and write logs all share the "spu-lv2-gcc-cl"
		/// prefix so they stay distinct from other tools' logs in the same folder.
		/// </summary>
		protected override string CommandTLogName
		{
			get
			{
				return "spu-lv2-gcc-cl.command.1.tlog";
			}
		}

		/// <summary>
		/// A new one-element array is built on every read, so callers cannot change a shared
		/// instance.
		/// </summary>
		protected override string[] ReadTLogNames
		{
			get
			{
				return new string[1] { "spu-lv2-gcc-cl.read.1.tlog" };
			}
		}

		protected override string[] WriteTLogNames
		{
			get
			{
				return new string[1] { "spu-lv2-gcc-cl.write.1.tlog" };
			}
		}

		/// <summary>
		/// Fixed flags, listed first in the switch order, that are chosen only by the inherited
		/// PreprocessToFile flag.
		/// </summary>
		protected override string AlwaysAppend
		{
			get
			{
				// In the normal case, -c compiles without linking, -iquote. adds the current
				// directory to the quoted-include search, and -MD writes a dependency file
				// alongside the object.
				if (!PreprocessToFile)
				{
					return "-c -iquote. -fpch-deps -MD -MV";
				}
				// When preprocessing to a file, -E stops after the preprocessor, so the
				// compile-only and dependency-output flags of the other branch are dropped.
				return "-E -iquote. -fpch-deps";
			}
		}

		/// <summary>
		/// Semicolon lists from the project arrive here as a string array; each entry is meant to
		/// be given with the -I prefix set below.
		/// </summary>
		public virtual string[] AdditionalIncludeDirectories
		{
			get
			{
				// Unset means no entry under this key, so callers can tell "never assigned" apart
				// from an empty array.
				if (!IsPropertySet("AdditionalIncludeDirectories"))
				{
					return null;
				}
				return base.ActiveToolSwitches["AdditionalIncludeDirectories"].StringList;
			}
			set
			{
				// Removing first lets a second assignment replace the earlier switch instead of
				// colliding with it under the same key.
				base.ActiveToolSwitches.Remove("AdditionalIncludeDirectories");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "Additional Include Directories";
				toolSwitch.Description = "Specifies one or more directories to add to the include path; use semi-colon delimited list if more than one.   (-I[path])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Prefix applied to each directory, as in -Iinclude for an entry "include".
				toolSwitch.SwitchValue = "-I";
				toolSwitch.Name = "AdditionalIncludeDirectories";
				toolSwitch.StringList = value;
				base.ActiveToolSwitches.Add("AdditionalIncludeDirectories", toolSwitch);
				// Called only after the switch is in ActiveToolSwitches, so both the table and the
				// base's value tracking see the same object.
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Each definition in the array is meant to be given with the -D prefix, so "NDEBUG"
		/// corresponds to -DNDEBUG.
		/// </summary>
		public virtual string[] PreprocessorDefinitions
		{
			get
			{
				if (!IsPropertySet("PreprocessorDefinitions"))
				{
					return null;
				}
				return base.ActiveToolSwitches["PreprocessorDefinitions"].StringList;
			}
			set
			{
				base.ActiveToolSwitches.Remove("PreprocessorDefinitions");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "IDE Preprocessor Definitions";
				toolSwitch.Description = "The Preprocessor Definitions as seen by the IDE for IntelliSense.";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-D";
				toolSwitch.Name = "PreprocessorDefinitions";
				toolSwitch.StringList = value;
				base.ActiveToolSwitches.Add("PreprocessorDefinitions", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Forced-include paths, kept as a string array like the include directories.
		/// </summary>
		public virtual string[] ForcedIncludeFiles
		{
			get
			{
				if (!IsPropertySet("ForcedIncludeFiles"))
				{
					return null;
				}
				return base.ActiveToolSwitches["ForcedIncludeFiles"].StringList;
			}
			set
			{
				base.ActiveToolSwitches.Remove("ForcedIncludeFiles");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.StringArray);
				toolSwitch.DisplayName = "Forced Include Files";
				toolSwitch.Description = "Specifies one or more forced include files.   (-include [path])";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// The trailing space keeps the option and the path as separate words, as in
				// "-include pch.h" rather than "-includepch.h".
				toolSwitch.SwitchValue = "-include ";
				toolSwitch.Name = "ForcedIncludeFiles";
				toolSwitch.StringList = value;
				base.ActiveToolSwitches.Add("ForcedIncludeFiles", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Reads back false both when the property was never set and when it was set to false, so
		/// callers cannot tell the two apart through this getter.
		/// </summary>
		public virtual bool GenerateDebugInformation
		{
			get
			{
				if (IsPropertySet("GenerateDebugInformation"))
				{
					return base.ActiveToolSwitches["GenerateDebugInformation"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("GenerateDebugInformation");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Generate Debug Information";
				toolSwitch.Description = "Specifies if the compiler will generate debugging information. You must also change linker settings appropriately to match.   (-g)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-g";
				toolSwitch.Name = "GenerateDebugInformation";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("GenerateDebugInformation", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// String-valued option whose command-line text comes from a name-to-flag table instead of
		/// a fixed switch.
		/// </summary>
		public virtual string Warnings
		{
			get
			{
				if (!IsPropertySet("Warnings"))
				{
					return null;
				}
				return base.ActiveToolSwitches["Warnings"].Value;
			}
			set
			{
				base.ActiveToolSwitches.Remove("Warnings");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "Warnings";
				toolSwitch.Description = "Selects the extent of warnings issued during compilation; errors are always displayed.   (-Wall | -w)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Table of setting name and flag pairs passed to ReadSwitchMap with the incoming
				// value; "MoreWarnings" pairs with -Wall, "WarningsOff" with -w, and
				// "NormalWarnings" with an empty flag, so the default level adds no text.
				toolSwitch.SwitchValue = ReadSwitchMap("Warnings", new string[3][]
				{
					new string[2] { "NormalWarnings", "" },
					new string[2] { "MoreWarnings", "-Wall" },
					new string[2] { "WarningsOff", "-w" }
				}, value);
				toolSwitch.Name = "Warnings";
				// The raw setting name, such as "MoreWarnings", is what the getter hands back, not
				// the mapped flag.
				toolSwitch.Value = value;
				toolSwitch.MultiValues = true;
				base.ActiveToolSwitches.Add("Warnings", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch whose flag, -Wextra, adds warnings beyond those that -Wall enables.
		/// </summary>
		public virtual bool ExtraWarnings
		{
			get
			{
				if (IsPropertySet("ExtraWarnings"))
				{
					return base.ActiveToolSwitches["ExtraWarnings"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("ExtraWarnings");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Extra Warnings";
				toolSwitch.Description = "Generate extra warnings for certain events not included when using the -Wall switch.   (-Wextra)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Wextra";
				toolSwitch.Name = "ExtraWarnings";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("ExtraWarnings", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -Werror; it is independent of the Warnings level, so -w together with
		/// -Werror is still possible.
		/// </summary>
		public virtual bool WarningsAsErrors
		{
			get
			{
				if (IsPropertySet("WarningsAsErrors"))
				{
					return base.ActiveToolSwitches["WarningsAsErrors"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("WarningsAsErrors");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Treat Warnings as Errors";
				toolSwitch.Description = "Enables the compiler to treat warnings as errors.   (-Werror)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-Werror";
				toolSwitch.Name = "WarningsAsErrors";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("WarningsAsErrors", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Reads back the setting name, such as "Level2", rather than the flag -O2.
		/// </summary>
		public virtual string OptimizationLevel
		{
			get
			{
				if (!IsPropertySet("OptimizationLevel"))
				{
					return null;
				}
				return base.ActiveToolSwitches["OptimizationLevel"].Value;
			}
			set
			{
				base.ActiveToolSwitches.Remove("OptimizationLevel");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "Optimization Level";
				toolSwitch.Description = "Optimization Level";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Six choices: "Levelx" pairs with an empty flag, "Level0" to "Level3" with -O0 to
				// -O3, and "Levels" with -Os, which optimizes for size.
				toolSwitch.SwitchValue = ReadSwitchMap("OptimizationLevel", new string[6][]
				{
					new string[2] { "Levelx", "" },
					new string[2] { "Level0", "-O0" },
					new string[2] { "Level1", "-O1" },
					new string[2] { "Level2", "-O2" },
					new string[2] { "Level3", "-O3" },
					new string[2] { "Levels", "-Os" }
				}, value);
				toolSwitch.Name = "OptimizationLevel";
				toolSwitch.Value = value;
				toolSwitch.MultiValues = true;
				base.ActiveToolSwitches.Add("OptimizationLevel", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -ffast-math; like the other boolean properties it stores only
		/// BooleanValue and leaves Value unset.
		/// </summary>
		public virtual bool FastMath
		{
			get
			{
				if (IsPropertySet("FastMath"))
				{
					return base.ActiveToolSwitches["FastMath"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("FastMath");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Fast Math";
				toolSwitch.Description = "Turns on a number of switches that may speed up floating point math. Uses possibly unsafe assumptions for arguments and results, and may violate IEEE or ANSI standards.   (-ffast-math)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-ffast-math";
				toolSwitch.Name = "FastMath";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("FastMath", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fno-strict-aliasing.
		/// </summary>
		public virtual bool NoStrictAliasing
		{
			get
			{
				if (IsPropertySet("NoStrictAliasing"))
				{
					return base.ActiveToolSwitches["NoStrictAliasing"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("NoStrictAliasing");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "No Strict Aliasing";
				toolSwitch.Description = "Do not use the strictest aliasing rules. Assume objects of different types may reside at the same address. Trades code performance for safety.   (-fno-strict-aliasing)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fno-strict-aliasing";
				toolSwitch.Name = "NoStrictAliasing";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("NoStrictAliasing", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -funroll-loops.
		/// </summary>
		public virtual bool UnrollLoops
		{
			get
			{
				if (IsPropertySet("UnrollLoops"))
				{
					return base.ActiveToolSwitches["UnrollLoops"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("UnrollLoops");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Unroll Loops";
				toolSwitch.Description = "Unroll loops whose iterations can be determined at compile time, or upon loop entry. Trades code size for potentially faster code.   (-funroll-loops)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-funroll-loops";
				toolSwitch.Name = "UnrollLoops";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("UnrollLoops", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Exposed as a string but stored as an Integer switch, so the value goes through a numeric
		/// conversion in both directions.
		/// </summary>
		public virtual string InlineLimit
		{
			get
			{
				if (!IsPropertySet("InlineLimit"))
				{
					return null;
				}
				// Returns the parsed number as text, so " 64" would read back as "64".
				return base.ActiveToolSwitches["InlineLimit"].Number.ToString();
			}
			set
			{
				base.ActiveToolSwitches.Remove("InlineLimit");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Integer);
				toolSwitch.DisplayName = "Inline Function Size Limit";
				toolSwitch.Description = "Specify the size limit of functions using the inline keyword that will be inlined. The size is in pseudo instructions determined by the compiler.   (-finline-limit=n)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-finline-limit";
				// Together with the SwitchValue above, this gives the form -finline-limit=n from
				// the description, for example -finline-limit=600 for "600".
				toolSwitch.Separator = "=";
				toolSwitch.Name = "InlineLimit";
				// The old switch is removed before this block, so a value that fails to parse
				// leaves InlineLimit unset rather than keeping the previous number.
				try
				{
					// Convert.ToInt32 turns a null string into 0 and throws FormatException for
					// text such as "abc"; only that exception is caught here, so the bad value is
					// dropped without an error.
					toolSwitch.Number = Convert.ToInt32(value);
					toolSwitch.IsValid = true;
					base.ActiveToolSwitches.Add("InlineLimit", toolSwitch);
					AddActiveSwitchToolValue(toolSwitch);
				}
				catch (FormatException)
				{
				}
			}
		}

		/// <summary>
		/// Chooses one of three mutually exclusive flags, or none.
		/// </summary>
		public virtual string SpursUsage
		{
			get
			{
				if (!IsPropertySet("SpursUsage"))
				{
					return null;
				}
				return base.ActiveToolSwitches["SpursUsage"].Value;
			}
			set
			{
				base.ActiveToolSwitches.Remove("SpursUsage");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "SPURS Usage";
				toolSwitch.Description = "Specifies whether this project uses SPURS, and its type.   (-mspurs-job-initialize | -mspurs-job | -mspurs-task)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// "SpursInit", "SpursJob" and "SpursTask" each pair with their own -mspurs flag,
				// while "SpursPM" and "NoSpurs" both pair with an empty flag; those two therefore
				// add nothing to the command line, yet they still read back as different names.
				toolSwitch.SwitchValue = ReadSwitchMap("SpursUsage", new string[5][]
				{
					new string[2] { "SpursInit", "-mspurs-job-initialize" },
					new string[2] { "SpursJob", "-mspurs-job" },
					new string[2] { "SpursTask", "-mspurs-task" },
					new string[2] { "SpursPM", "" },
					new string[2] { "NoSpurs", "" }
				}, value);
				toolSwitch.Name = "SpursUsage";
				toolSwitch.Value = value;
				toolSwitch.MultiValues = true;
				base.ActiveToolSwitches.Add("SpursUsage", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fpic; this setter does not check it against SpursUsage, even though
		/// the description says SPURS Jobs need it.
		/// </summary>
		public virtual bool PosIndependentCode
		{
			get
			{
				if (IsPropertySet("PosIndependentCode"))
				{
					return base.ActiveToolSwitches["PosIndependentCode"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("PosIndependentCode");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Position-Independent Code";
				toolSwitch.Description = "Generate position-independent code. Required for SPURS Jobs.   (-fpic)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fpic";
				toolSwitch.Name = "PosIndependentCode";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("PosIndependentCode", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -ffunction-sections.
		/// </summary>
		public virtual bool FunctionSections
		{
			get
			{
				if (IsPropertySet("FunctionSections"))
				{
					return base.ActiveToolSwitches["FunctionSections"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("FunctionSections");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Function Sections";
				toolSwitch.Description = "Compile each function in the source file into its own named section. Use with linker Garbage Collection to strip unused function sections.   (-ffunction-sections)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-ffunction-sections";
				toolSwitch.Name = "FunctionSections";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("FunctionSections", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fdata-sections, the data counterpart of FunctionSections.
		/// </summary>
		public virtual bool DataSections
		{
			get
			{
				if (IsPropertySet("DataSections"))
				{
					return base.ActiveToolSwitches["DataSections"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("DataSections");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Data Sections";
				toolSwitch.Description = "Place each data item in source file into its own named section. Use with linker Garbage Collection to strip unused data sections.   (-fdata-sections)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fdata-sections";
				toolSwitch.Name = "DataSections";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("DataSections", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fstack-check.
		/// </summary>
		public virtual bool StackCheck
		{
			get
			{
				if (IsPropertySet("StackCheck"))
				{
					return base.ActiveToolSwitches["StackCheck"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("StackCheck");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Stack Check";
				toolSwitch.Description = "Generate additional code to allow stack overflows to be detected.   (-fstack-check)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fstack-check";
				toolSwitch.Name = "StackCheck";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("StackCheck", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// String switch with only one choice in its table.
		/// </summary>
		public virtual string ExceptionsAndRtti
		{
			get
			{
				if (!IsPropertySet("ExceptionsAndRtti"))
				{
					return null;
				}
				return base.ActiveToolSwitches["ExceptionsAndRtti"].Value;
			}
			set
			{
				base.ActiveToolSwitches.Remove("ExceptionsAndRtti");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.String);
				toolSwitch.DisplayName = "C++ Exceptions and RTTI Usage";
				toolSwitch.Description = "Exception handling and RTTI usage must be turned off for SPU C++ code.   (-fno-exceptions -fno-rtti)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				// Only "NoExceptsNoRtti" has an entry, and it pairs with two flags in one string,
				// "-fno-exceptions -fno-rtti".
				toolSwitch.SwitchValue = ReadSwitchMap("ExceptionsAndRtti", new string[1][] { new string[2] { "NoExceptsNoRtti", "-fno-exceptions -fno-rtti" } }, value);
				toolSwitch.Name = "ExceptionsAndRtti";
				toolSwitch.Value = value;
				toolSwitch.MultiValues = true;
				base.ActiveToolSwitches.Add("ExceptionsAndRtti", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -ansi.
		/// </summary>
		public virtual bool AnsiCompliance
		{
			get
			{
				if (IsPropertySet("AnsiCompliance"))
				{
					return base.ActiveToolSwitches["AnsiCompliance"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("AnsiCompliance");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Check ANSI Compliance";
				toolSwitch.Description = "Check C/C++ code for ANSI compliance.   (-ansi)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-ansi";
				toolSwitch.Name = "AnsiCompliance";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("AnsiCompliance", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Only the signed form, -fsigned-char, has a flag; leaving the property false adds no
		/// unsigned counterpart.
		/// </summary>
		public virtual bool SignedChar
		{
			get
			{
				if (IsPropertySet("SignedChar"))
				{
					return base.ActiveToolSwitches["SignedChar"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("SignedChar");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Default Char Signed";
				toolSwitch.Description = "Sets whether the unqualified char type is treated as signed or unsigned.   (-fsigned-char)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fsigned-char";
				toolSwitch.Name = "SignedChar";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("SignedChar", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fpermissive.
		/// </summary>
		public virtual bool Permissive
		{
			get
			{
				if (IsPropertySet("Permissive"))
				{
					return base.ActiveToolSwitches["Permissive"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("Permissive");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Permissive";
				toolSwitch.Description = "Downgrade some diagnostics about noncompliant code from errors to warnings. Allows some nonconforming code to compile.   (-fpermissive)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fpermissive";
				toolSwitch.Name = "Permissive";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("Permissive", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// Boolean switch for -fsource-402, as given in the description.
		/// </summary>
		public virtual bool RelaxCppCompliance
		{
			get
			{
				if (IsPropertySet("RelaxCppCompliance"))
				{
					return base.ActiveToolSwitches["RelaxCppCompliance"].BooleanValue;
				}
				return false;
			}
			set
			{
				base.ActiveToolSwitches.Remove("RelaxCppCompliance");
				ToolSwitch toolSwitch = new ToolSwitch(ToolSwitchType.Boolean);
				toolSwitch.DisplayName = "Relax C++ Compliance";
				toolSwitch.Description = "Do not enforce GCC 4.1.1's stricter C++ compliance. Enables some backwards compatibility with GCC 4.0.2 compliant source code.   (-fsource-402)";
				toolSwitch.ArgumentRelationList = new ArrayList();
				toolSwitch.SwitchValue = "-fsource-402";
				toolSwitch.Name = "RelaxCppCompliance";
				toolSwitch.BooleanValue = value;
				base.ActiveToolSwitches.Add("RelaxCppCompliance", toolSwitch);
				AddActiveSwitchToolValue(toolSwitch);
			}
		}

		/// <summary>
		/// The base receives a ResourceManager for the "Microsoft.Build.CPPTasks.Strings" resources
		/// in the assembly that holds this code.
		/// </summary>
		public SPUCL()
			: base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", System.Reflection.Assembly.GetExecutingAssembly()))
		{
			// The entries use the same keys the setters use in ActiveToolSwitches, plus
			// "AlwaysAppend" at the front and "AdditionalOptions" at the end; a new property needs
			// its key added here under the same name to have a place in this order.
			ArrayList arrayList = new ArrayList();
			// Listed first, so the -c or -E group leads the other switches in this order.
			arrayList.Add("AlwaysAppend");
			arrayList.Add("AdditionalIncludeDirectories");
			arrayList.Add("PreprocessorDefinitions");
			arrayList.Add("ForcedIncludeFiles");
			arrayList.Add("GenerateDebugInformation");
			arrayList.Add("Warnings");
			arrayList.Add("ExtraWarnings");
			arrayList.Add("WarningsAsErrors");
			arrayList.Add("OptimizationLevel");
			arrayList.Add("FastMath");
			arrayList.Add("NoStrictAliasing");
			arrayList.Add("UnrollLoops");
			arrayList.Add("InlineLimit");
			arrayList.Add("SpursUsage");
			arrayList.Add("PosIndependentCode");
			arrayList.Add("FunctionSections");
			arrayList.Add("DataSections");
			arrayList.Add("StackCheck");
			arrayList.Add("ExceptionsAndRtti");
			arrayList.Add("AnsiCompliance");
			arrayList.Add("SignedChar");
			arrayList.Add("Permissive");
			arrayList.Add("RelaxCppCompliance");
			// Listed last, after every named switch; no property in this class sets this key.
			arrayList.Add("AdditionalOptions");
			// Assigned only after the whole list is built, so the field never holds a partly
			// filled list.
			switchOrderList = arrayList;
		}
	}
}
