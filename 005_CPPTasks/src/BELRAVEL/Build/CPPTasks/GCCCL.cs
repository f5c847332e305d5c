/*
 * Drives the ppu-lv2-gcc.exe compile step as an MSBuild tool task. Each public property turns one
 * project setting into a ToolSwitch, stored under the property's own name in the base class's
 * ActiveToolSwitches table. Setters remove any old entry, build a fresh switch, add it back and
 * pass it to AddActiveSwitchToolValue. Getters read the stored switch back, or return null or
 * false when IsPropertySet reports it unset. The base task gets the switch names in the fixed
 * sequence held by switchOrderList, plus fixed AlwaysAppend text that picks preprocess-only or
 * compile mode from PreprocessToFile, and the names of three tracking logs.
 */
namespace BELRAVEL.Build.CPPTasks
{
    using Microsoft.Build.CPPTasks;
    using Microsoft.Build.Framework;
    using BELRAVEL.Build.CPPTasks.Common;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Compiler task for ppu-lv2-gcc. It has no execution logic of its own: it only supplies data
    /// to SCEGCCTask, through overridden properties and one switch property per compiler option.
    /// </summary>
    public class GCCCL : SCEGCCTask
    {
        /// <summary>
        /// Switch names in the order the base task reads them, filled in the constructor. Each name
        /// matches the key that a property below uses in ActiveToolSwitches. The exceptions are
        /// AlwaysAppend, which is the overridden fixed text, and ObjectFileName and
        /// AdditionalOptions, which have no property in this class.
        /// </summary>
        private ArrayList switchOrderList;

        /// <summary>
        /// The resource manager given to the base class is resolved against the executing assembly,
        /// the one that contains this task. It looks up the base name
        /// Microsoft.Build.CPPTasks.Strings there.
        /// </summary>
        public GCCCL() : base(new ResourceManager("Microsoft.Build.CPPTasks.Strings", Assembly.GetExecutingAssembly()))
        {
            // Reading this list in order places AlwaysAppend first, then include paths,
            // definitions and forced includes, then warnings, optimization and code generation,
            // then language options. AdditionalOptions comes last, so text typed by the user
            // follows every generated switch.
            this.switchOrderList = new ArrayList
            {
                "AlwaysAppend",
                "AdditionalIncludeDirectories",
                "PreprocessorDefinitions",
                "ForcedIncludeFiles",
                "GenerateDebugInformation",
                "Warnings",
                "ExtraWarnings",
                "WarnLhs",
                "WarnMicrocode",
                "WarningsAsErrors",
                "ObjectFileName",
                "Callprof",
                "OptimizationLevel",
                "FastMath",
                "NoStrictAliasing",
                "UnrollLoops",
                "InlineLimit",
                "TocUsage",
                "SaveRestoreFuncs",
                "GenMicrocode",
                "ExceptionsAndRtti",
                "AnsiCompliance",
                "SignedChar",
                "Permissive",
                "MsExtensions",
                "RelaxCppCompliance",
                "AdditionalOptions"
            };
        }

        /// <summary>
        /// The command, read and write log names share the ppu-lv2-gcc.cl prefix and the .1.tlog
        /// suffix, so all three tracking files of this compile step can be recognised together.
        /// </summary>
        protected override string CommandTLogName
        {
            get
            {
                return "ppu-lv2-gcc.cl.command.1.tlog";
            }
        }

        /// <summary>
        /// Builds a new one-element array on every read, so a caller that changes the returned
        /// array does not affect later calls.
        /// </summary>
        protected override string[] ReadTLogNames
        {
            get
            {
                return new string[] { "ppu-lv2-gcc.cl.read.1.tlog" };
            }
        }

        /// <summary>
        /// Returns the constructor's list itself, not a copy, so any change made through this
        /// reference is seen by every later read.
        /// </summary>
        protected override ArrayList SwitchOrderList
        {
            get
            {
                return this.switchOrderList;
            }
        }

        /// <summary>
        /// Executable file name only, with no directory part; how the file is located is outside
        /// this class.
        /// </summary>
        protected override string ToolName
        {
            get
            {
                return "ppu-lv2-gcc.exe";
            }
        }

        /// <summary>
        /// Like ReadTLogNames, this builds a fresh single-name array on each call.
        /// </summary>
        protected override string[] WriteTLogNames
        {
            get
            {
                return new string[] { "ppu-lv2-gcc.cl.write.1.tlog" };
            }
        }

        /// <summary>
        /// String-array switch for include paths. Each directory is paired with -I and no space,
        /// following the -I[path] form its description shows.
        /// </summary>
        public virtual string[] AdditionalIncludeDirectories
        {
            get
            {
                // An unset switch yields null rather than an empty array, so callers must check
                // for null before iterating the result.
                if (!base.IsPropertySet("AdditionalIncludeDirectories"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["AdditionalIncludeDirectories"].StringList;
            }
            set
            {
                // Removing first lets a repeated assignment replace the earlier switch, so the Add
                // below never meets a key that is already present. Every setter in this class
                // begins the same way.
                base.ActiveToolSwitches.Remove("AdditionalIncludeDirectories");
                // ArgumentRelationList is a new, empty list, so this switch declares no relation
                // to any other switch. Every switch built in this class is set up this way.
                ToolSwitch item = new ToolSwitch(ToolSwitchType.StringArray)
                {
                    DisplayName = "Additional Include Directories",
                    Description = "Specifies one or more directories to add to the include path; use semi-colon delimited list if more than one.   (-I[path])",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-I",
                    Name = "AdditionalIncludeDirectories",
                    StringList = value
                };
                // The key must equal both Name and the entry in switchOrderList, because the
                // getter and the ordered list both find the switch by this exact string.
                base.ActiveToolSwitches.Add("AdditionalIncludeDirectories", item);
                // The dictionary entry serves the getter, while this call hands the same switch to
                // the base class's own handling. Each setter that keeps its switch makes both
                // calls, in this order.
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Fixed text placed ahead of the ordered switches. Both forms add the current directory to
        /// the quoted-include search path with -iquote. and include -fpch-deps; they differ only in
        /// the mode they select.
        /// </summary>
        protected override string AlwaysAppend
        {
            get
            {
                // PreprocessToFile selects -E, which stops after preprocessing. Otherwise the text
                // is -c with the -MD and -MV switches, so dependency output is requested only in
                // compile mode.
                if (base.PreprocessToFile)
                {
                    return "-E -iquote. -fpch-deps";
                }
                return "-c -iquote. -fpch-deps -MD -MV";
            }
        }

        /// <summary>
        /// Boolean switch. The getter returns false both when the switch was never set and when it
        /// was set to false, so those two cases can't be told apart here. No ReverseSwitchValue is
        /// given, so only the true state has switch text, -ansi.
        /// </summary>
        public virtual bool AnsiCompliance
        {
            get
            {
                return (base.IsPropertySet("AnsiCompliance") && base.ActiveToolSwitches["AnsiCompliance"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("AnsiCompliance");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Check ANSI Compliance",
                    Description = "Check C/C++ code for ANSI compliance.   (-ansi)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-ansi",
                    Name = "AnsiCompliance",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("AnsiCompliance", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// The switch text carries its argument inside one fixed string, -mcallprof=1, so this
        /// switch needs no Separator or Number.
        /// </summary>
        public virtual bool Callprof
        {
            get
            {
                return (base.IsPropertySet("Callprof") && base.ActiveToolSwitches["Callprof"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("Callprof");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Callprof Hierarchical Profiling",
                    Description = "Generate extra code for function entry and exit to allow profiling via Tuner. This extra code has a very small impact on the performance of the application.   (-mcallprof=1)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-mcallprof=1",
                    Name = "Callprof",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("Callprof", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Enumerated switch. Value keeps the chosen name, for example NoExceptsWithRtti, while
        /// SwitchValue holds the compiler text that ReadSwitchMap found for that name.
        /// </summary>
        public virtual string ExceptionsAndRtti
        {
            get
            {
                // Unset returns null; once set, the getter returns the stored name, never the
                // mapped compiler text.
                if (!base.IsPropertySet("ExceptionsAndRtti"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["ExceptionsAndRtti"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("ExceptionsAndRtti");
                // ReadSwitchMap looks the value up among the name/text pairs. NoExceptsNoRtti
                // gives -fno-exceptions and -fno-rtti together in one string, NoExceptsWithRtti
                // gives only -fno-exceptions, and WithExceptsWithRtti gives the empty string,
                // which leaves the compiler's defaults.
                ToolSwitch item = new ToolSwitch(ToolSwitchType.String)
                {
                    DisplayName = "C++ Exceptions and RTTI Usage",
                    Description = "Select exception handling and RTTI usage for C++ code. Exceptions can't be used if the -fno-exceptions linker switch is also specified.    (-fno-exceptions | -fno-rtti)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = base.ReadSwitchMap("ExceptionsAndRtti", new string[][] { new string[] { "NoExceptsNoRtti", "-fno-exceptions -fno-rtti" }, new string[] { "NoExceptsWithRtti", "-fno-exceptions" }, new string[] { "WithExceptsWithRtti", "" } }, value),
                    Name = "ExceptionsAndRtti",
                    Value = value,
                    MultiValues = true
                };
                base.ActiveToolSwitches.Add("ExceptionsAndRtti", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Nothing in this class ties this switch to the Warnings choice. Setting Warnings to
        /// WarningsOff does not clear or change this switch.
        /// </summary>
        public virtual bool ExtraWarnings
        {
            get
            {
                return (base.IsPropertySet("ExtraWarnings") && base.ActiveToolSwitches["ExtraWarnings"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("ExtraWarnings");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Extra Warnings",
                    Description = "Generate extra warnings for certain events not included when using the -Wall switch.   (-Wextra)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-Wextra",
                    Name = "ExtraWarnings",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("ExtraWarnings", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Independent of OptimizationLevel; it is a separate switch that sits right after that
        /// level in switchOrderList.
        /// </summary>
        public virtual bool FastMath
        {
            get
            {
                return (base.IsPropertySet("FastMath") && base.ActiveToolSwitches["FastMath"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("FastMath");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Fast Math",
                    Description = "Turns on a number of switches that may speed up floating point math. Uses possibly unsafe assumptions for arguments and results, and may violate IEEE or ANSI standards.   (-ffast-math)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-ffast-math",
                    Name = "FastMath",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("FastMath", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Unlike -I and -D, this switch text ends in a space, which keeps each file path a
        /// separate word after -include, as in the -include [path] form.
        /// </summary>
        public virtual string[] ForcedIncludeFiles
        {
            get
            {
                if (!base.IsPropertySet("ForcedIncludeFiles"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["ForcedIncludeFiles"].StringList;
            }
            set
            {
                base.ActiveToolSwitches.Remove("ForcedIncludeFiles");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.StringArray)
                {
                    DisplayName = "Forced Include Files",
                    Description = "Specifies one or more forced include files.   (-include [path])",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-include ",
                    Name = "ForcedIncludeFiles",
                    StringList = value
                };
                base.ActiveToolSwitches.Add("ForcedIncludeFiles", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Only adds -g to compilation. The description says the linker settings must be changed to
        /// match, and nothing in this task does that.
        /// </summary>
        public virtual bool GenerateDebugInformation
        {
            get
            {
                return (base.IsPropertySet("GenerateDebugInformation") && base.ActiveToolSwitches["GenerateDebugInformation"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("GenerateDebugInformation");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Generate Debug Information",
                    Description = "Specifies if the compiler will generate debugging information. You must also change linker settings appropriately to match.   (-g)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-g",
                    Name = "GenerateDebugInformation",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("GenerateDebugInformation", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Default maps to an empty string, so choosing it still stores a switch that contributes
        /// no compiler text. IsPropertySet is then true, and the getter returns "Default" rather
        /// than null.
        /// </summary>
        public virtual string GenMicrocode
        {
            get
            {
                if (!base.IsPropertySet("GenMicrocode"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["GenMicrocode"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("GenMicrocode");
                // WhenOptimizing maps to -mgen-microcode and WhenUnavoidable to
                // -mno-gen-microcode. Because only one name can be stored, the two forms never
                // appear together through this property.
                ToolSwitch item = new ToolSwitch(ToolSwitchType.String)
                {
                    DisplayName = "Generate Microcoded Instructions",
                    Description = "Selects whether microcoded instructions are used with -Os, always used, or never used when avoidable. They trade speed for smaller code size.   (-mgen-microcode | -mno-gen-microcode)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = base.ReadSwitchMap("GenMicrocode", new string[][] { new string[] { "Default", "" }, new string[] { "WhenOptimizing", "-mgen-microcode" }, new string[] { "WhenUnavoidable", "-mno-gen-microcode" } }, value),
                    Name = "GenMicrocode",
                    Value = value,
                    MultiValues = true
                };
                base.ActiveToolSwitches.Add("GenMicrocode", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Integer switch exposed as a string. The setter parses the text, and the getter rebuilds
        /// it from the stored Number, so assigning "0300" reads back as "300".
        /// </summary>
        public virtual string InlineLimit
        {
            get
            {
                if (!base.IsPropertySet("InlineLimit"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["InlineLimit"].Number.ToString();
            }
            set
            {
                base.ActiveToolSwitches.Remove("InlineLimit");
                // Separator "=" sits between SwitchValue and the number, matching the
                // -finline-limit=n form. For example, "300" becomes Number 300 for
                // -finline-limit=300.
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Integer)
                {
                    DisplayName = "Inline Function Size Limit",
                    Description = "Specify the size limit of functions using the inline keyword that will be inlined. The size is in pseudo instructions determined by the compiler.   (-finline-limit=n)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-finline-limit",
                    Separator = "=",
                    Name = "InlineLimit"
                };
                // Remove has already run, so a value that fails to parse leaves no InlineLimit
                // switch at all. An earlier valid setting is dropped and the getter then returns
                // null.
                try
                {
                    // Convert.ToInt32 turns null into 0, so assigning null sets a limit of 0
                    // rather than clearing the switch. Only FormatException is caught, so a number
                    // outside the Int32 range, such as "3000000000", raises OverflowException out
                    // of this setter.
                    item.Number = Convert.ToInt32(value);
                    // IsValid is set only after parsing succeeds, and before the switch is added
                    // or registered.
                    item.IsValid = true;
                    base.ActiveToolSwitches.Add("InlineLimit", item);
                    base.AddActiveSwitchToolValue(item);
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Boolean switch whose true state adds -fms-extensions; like the other boolean switches
        /// here, it has no text for false.
        /// </summary>
        public virtual bool MsExtensions
        {
            get
            {
                return (base.IsPropertySet("MsExtensions") && base.ActiveToolSwitches["MsExtensions"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("MsExtensions");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Enable MS Extensions",
                    Description = "Enables some non-standard MS VC++ extensions. Some cases of unnamed fields in structures and unions are only accepted with this option.   (-fms-extensions)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-fms-extensions",
                    Name = "MsExtensions",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("MsExtensions", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// The property's true state stands for the negative gcc form, -fno-strict-aliasing.
        /// </summary>
        public virtual bool NoStrictAliasing
        {
            get
            {
                return (base.IsPropertySet("NoStrictAliasing") && base.ActiveToolSwitches["NoStrictAliasing"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("NoStrictAliasing");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "No Strict Aliasing",
                    Description = "Do not use the strictest aliasing rules. Assume objects of different types may reside at the same address. Trades code performance for safety.   (-fno-strict-aliasing)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-fno-strict-aliasing",
                    Name = "NoStrictAliasing",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("NoStrictAliasing", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Value names map one-to-one onto -O forms: Level0 to Level3 give -O0 to -O3, and Levels
        /// gives -Os. For example, Level2 stores Value "Level2" and SwitchValue "-O2". No name here
        /// maps to an empty string, so every listed choice adds a flag.
        /// </summary>
        public virtual string OptimizationLevel
        {
            get
            {
                if (!base.IsPropertySet("OptimizationLevel"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["OptimizationLevel"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("OptimizationLevel");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.String)
                {
                    DisplayName = "Optimization Level",
                    Description = "Optimization Level",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = base.ReadSwitchMap("OptimizationLevel", new string[][] { new string[] { "Level0", "-O0" }, new string[] { "Level1", "-O1" }, new string[] { "Level2", "-O2" }, new string[] { "Level3", "-O3" }, new string[] { "Levels", "-Os" } }, value),
                    Name = "OptimizationLevel",
                    Value = value,
                    MultiValues = true
                };
                base.ActiveToolSwitches.Add("OptimizationLevel", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// True adds -fpermissive; the setting is stored and read back like the other boolean
        /// switches.
        /// </summary>
        public virtual bool Permissive
        {
            get
            {
                return (base.IsPropertySet("Permissive") && base.ActiveToolSwitches["Permissive"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("Permissive");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Permissive",
                    Description = "Downgrade some diagnostics about noncompliant code from errors to warnings. Allows some nonconforming code to compile.   (-fpermissive)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-fpermissive",
                    Name = "Permissive",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("Permissive", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Each definition gets -D with no space, so "NDEBUG" and "VER=2" give -DNDEBUG and
        /// -DVER=2. Its place right after AdditionalIncludeDirectories in switchOrderList puts
        /// definitions after the include paths.
        /// </summary>
        public virtual string[] PreprocessorDefinitions
        {
            get
            {
                if (!base.IsPropertySet("PreprocessorDefinitions"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["PreprocessorDefinitions"].StringList;
            }
            set
            {
                base.ActiveToolSwitches.Remove("PreprocessorDefinitions");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.StringArray)
                {
                    DisplayName = "IDE Preprocessor Definitions",
                    Description = "The Preprocessor Definitions as seen by the IDE for IntelliSense.",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-D",
                    Name = "PreprocessorDefinitions",
                    StringList = value
                };
                base.ActiveToolSwitches.Add("PreprocessorDefinitions", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// True adds -fsource-402; no other switch in this class is adjusted when it is set.
        /// </summary>
        public virtual bool RelaxCppCompliance
        {
            get
            {
                return (base.IsPropertySet("RelaxCppCompliance") && base.ActiveToolSwitches["RelaxCppCompliance"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("RelaxCppCompliance");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Relax C++ Compliance",
                    Description = "Do not enforce GCC 4.1.1's stricter C++ compliance. Enables some backwards compatibility with GCC 4.0.2 compliant source code.   (-fsource-402)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-fsource-402",
                    Name = "RelaxCppCompliance",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("RelaxCppCompliance", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Same parse-and-store pattern as InlineLimit. For example, "4" yields Number 4 for
        /// -muse-save-restore-funcs=4, and a non-numeric value leaves the switch removed.
        /// </summary>
        public virtual string SaveRestoreFuncs
        {
            get
            {
                if (!base.IsPropertySet("SaveRestoreFuncs"))
                {
                    return null;
                }
                // Returns the parsed count as text, so the original string's formatting is not
                // kept.
                return base.ActiveToolSwitches["SaveRestoreFuncs"].Number.ToString();
            }
            set
            {
                base.ActiveToolSwitches.Remove("SaveRestoreFuncs");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Integer)
                {
                    DisplayName = "Save/Restore Functions",
                    Description = "Use functions at Prolog/Epilog to save/restore registers when the number of instructions saved is at least the count specified. Trades speed for smaller code.   (-muse-save-restore-funcs=n)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-muse-save-restore-funcs",
                    Separator = "=",
                    Name = "SaveRestoreFuncs"
                };
                try
                {
                    // As in InlineLimit, null parses to 0 and only FormatException is swallowed.
                    item.Number = Convert.ToInt32(value);
                    item.IsValid = true;
                    base.ActiveToolSwitches.Add("SaveRestoreFuncs", item);
                    base.AddActiveSwitchToolValue(item);
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Only the signed form has switch text. The description speaks of signed or unsigned, but
        /// no reverse text is set, so false has no unsigned counterpart in this class.
        /// </summary>
        public virtual bool SignedChar
        {
            get
            {
                return (base.IsPropertySet("SignedChar") && base.ActiveToolSwitches["SignedChar"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("SignedChar");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Default Char Signed",
                    Description = "Sets whether the unqualified char type is treated as signed or unsigned.   (-fsigned-char)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-fsigned-char",
                    Name = "SignedChar",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("SignedChar", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// True adds -funroll-loops; it is listed in switchOrderList right after NoStrictAliasing
        /// and before InlineLimit.
        /// </summary>
        public virtual bool UnrollLoops
        {
            get
            {
                return (base.IsPropertySet("UnrollLoops") && base.ActiveToolSwitches["UnrollLoops"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("UnrollLoops");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Unroll Loops",
                    Description = "Unroll loops whose iterations can be determined at compile time, or upon loop entry. Trades code size for potentially faster code.   (-funroll-loops)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-funroll-loops",
                    Name = "UnrollLoops",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("UnrollLoops", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Five choices. Default maps to empty text, and the others map to -mminimal-toc,
        /// -mbase-toc, -mall-base-toc or -mno-toc. Only one name can be stored, so these TOC forms
        /// can't be combined through this property.
        /// </summary>
        public virtual string TocUsage
        {
            get
            {
                if (!base.IsPropertySet("TocUsage"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["TocUsage"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("TocUsage");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.String)
                {
                    DisplayName = "TOC Usage",
                    Description = "Selects normal use, one TOC entry per function, TOC reg offsets for objects and constants, or no TOC restore. The -mno-toc linker switch must be specified if also used for compilation.   (-mminimal-toc | -mbase-toc | -mall-base-toc | -mno-toc)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = base.ReadSwitchMap("TocUsage", new string[][] { new string[] { "Default", "" }, new string[] { "MinimalToc", "-mminimal-toc" }, new string[] { "BaseToc", "-mbase-toc" }, new string[] { "AllBaseToc", "-mall-base-toc" }, new string[] { "NoTocRestore", "-mno-toc" } }, value),
                    Name = "TocUsage",
                    Value = value,
                    MultiValues = true
                };
                base.ActiveToolSwitches.Add("TocUsage", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// NormalWarnings maps to empty text, MoreWarnings to -Wall and WarningsOff to -w. In
        /// switchOrderList it comes before ExtraWarnings, WarnLhs, WarnMicrocode and
        /// WarningsAsErrors.
        /// </summary>
        public virtual string Warnings
        {
            get
            {
                if (!base.IsPropertySet("Warnings"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["Warnings"].Value;
            }
            set
            {
                base.ActiveToolSwitches.Remove("Warnings");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.String)
                {
                    DisplayName = "Warnings",
                    Description = "Selects the extent of warnings issued during compilation; errors are always displayed.   (-Wall | -w)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = base.ReadSwitchMap("Warnings", new string[][] { new string[] { "NormalWarnings", "" }, new string[] { "MoreWarnings", "-Wall" }, new string[] { "WarningsOff", "-w" } }, value),
                    Name = "Warnings",
                    Value = value,
                    MultiValues = true
                };
                base.ActiveToolSwitches.Add("Warnings", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// True adds -mwarn-lhs; this switch is independent of the Warnings level.
        /// </summary>
        public virtual bool WarnLhs
        {
            get
            {
                return (base.IsPropertySet("WarnLhs") && base.ActiveToolSwitches["WarnLhs"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("WarnLhs");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Warn Load Hit Stores",
                    Description = "Issue a warning when the compiler finds a Load-Hit-Store candidate. Some LHS instances may not be detected.   (-mwarn-lhs)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-mwarn-lhs",
                    Name = "WarnLhs",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("WarnLhs", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Independent of GenMicrocode: choosing WhenUnavoidable there neither turns this warning
        /// on nor off.
        /// </summary>
        public virtual bool WarnMicrocode
        {
            get
            {
                return (base.IsPropertySet("WarnMicrocode") && base.ActiveToolSwitches["WarnMicrocode"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("WarnMicrocode");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Warn Microcoded Instruction",
                    Description = "Issue a warning when the compiler generates a microcoded instruction.   (-mwarn-microcode)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-mwarn-microcode",
                    Name = "WarnMicrocode",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("WarnMicrocode", item);
                base.AddActiveSwitchToolValue(item);
            }
        }

        /// <summary>
        /// Listed after all the other warning switches in switchOrderList. -Werror turns into
        /// errors whatever warnings those switches enable.
        /// </summary>
        public virtual bool WarningsAsErrors
        {
            get
            {
                return (base.IsPropertySet("WarningsAsErrors") && base.ActiveToolSwitches["WarningsAsErrors"].BooleanValue);
            }
            set
            {
                base.ActiveToolSwitches.Remove("WarningsAsErrors");
                ToolSwitch item = new ToolSwitch(ToolSwitchType.Boolean)
                {
                    DisplayName = "Treat Warnings as Errors",
                    Description = "Enables the compiler to treat warnings as errors.   (-Werror)",
                    ArgumentRelationList = new ArrayList(),
                    SwitchValue = "-Werror",
                    Name = "WarningsAsErrors",
                    BooleanValue = value
                };
                base.ActiveToolSwitches.Add("WarningsAsErrors", item);
                base.AddActiveSwitchToolValue(item);
            }
        }
    }
}
