/*
 * Defines an MSBuild tool task that turns project properties into the command line for an external
 * C/C++ compiler. Each public property setter replaces a ToolSwitch entry in ActiveToolSwitches,
 * keyed by the property name, and the matching getter reads that entry back, returning null or
 * false when it was never assigned. SwitchOrderList gives the base class the order of those
 * entries. GenerateCommandLineCommands appends -D switches, built separately from
 * PreprocessorDefinitions after environment variables are expanded. PostProcessSwitchList drops
 * the precompiled-header switch for distributed builds, and the remaining overrides supply the
 * executable name, the fixed leading flags and the tracking-log file names.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Build.CPPTasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using BELRAVEL.Build.CPPTasks.Common;

namespace BELRAVEL.Build.CPPTasks
{
    /// <summary>
    /// <para>CL Task</para>
    /// </summary>
    public class SNCCL : SCESNCTask
    {
        /// <summary>
        /// Switch names in the order they are handed to the base class through SwitchOrderList. The
        /// list is filled once in the constructor, and no other member of this class modifies it.
        /// Each name must match, letter for letter, the key a setter uses in ActiveToolSwitches.
        /// </summary>
        private ArrayList switchOrderList;

        /// <summary>
        /// Gives the base constructor a resource manager over the Microsoft.Build.CPPTasks.Strings
        /// resources of the executing assembly, then builds the switch order list that
        /// SwitchOrderList returns.
        /// </summary>
        public SNCCL()
            : base(new System.Resources.ResourceManager("Microsoft.Build.CPPTasks.Strings", System.Reflection.Assembly.GetExecutingAssembly()))
        {
            // Default ordering logic
            switchOrderList = new ArrayList();
            // AlwaysAppend heads the order, so its fixed flags (-c or -E with -Xmserrors and -I.)
            // come before any switch chosen through a property.
            switchOrderList.Add("AlwaysAppend");
            // User include directories (-I) come before system include directories (-J) and before
            // -nostdinc, which keeps all include-path switches together near the front.
            switchOrderList.Add("AdditionalIncludeDirectories");
            switchOrderList.Add("SystemIncludeDirectories");
            switchOrderList.Add("NoStdInc");
            // Forced include files follow the include-path switches and come before the debug,
            // diagnostic and optimization switches.
            switchOrderList.Add("ForcedIncludeFiles");
            switchOrderList.Add("GenerateDebugInformation");
            switchOrderList.Add("InlineFunctionDebug");
            // Warnings, TreatMessagesAsErrors and DisableSpecificWarnings are grouped, so -Xdiag,
            // -Xquit and --diag_suppress appear next to each other.
            switchOrderList.Add("Warnings");
            switchOrderList.Add("TreatMessagesAsErrors");
            switchOrderList.Add("DisableSpecificWarnings");
            // The optimization-related names from OptimizationLevel through OmlPadding come next,
            // with the level first and the finer -X tuning switches after it.
            switchOrderList.Add("OptimizationLevel");
            switchOrderList.Add("FastMath");
            switchOrderList.Add("RelaxAlias");
            switchOrderList.Add("Branchless");
            switchOrderList.Add("UnrollSsa");
            switchOrderList.Add("AssumeCorrectAlignment");
            switchOrderList.Add("AssumeCorrectSign");
            switchOrderList.Add("NoTocRestore");
            switchOrderList.Add("InitializeBss");
            switchOrderList.Add("FltConst");
            switchOrderList.Add("OmlPadding");
            // CppDialect sits directly before ExceptionsAndRtti. Both produce -Xc forms: first
            // -Xc= with the dialect, then -Xc+=exceptions or -Xc-=rtti.
            switchOrderList.Add("CppDialect");
            switchOrderList.Add("ExceptionsAndRtti");
            switchOrderList.Add("CharUnsigned");
            switchOrderList.Add("SingleConst");
            // PrecompiledHeaderOutputFile directly follows PrecompiledHeader. It has no switch
            // text of its own and is linked to its parent through the argument relations set in
            // the PrecompiledHeader setter.
            switchOrderList.Add("PrecompiledHeader");
            switchOrderList.Add("PrecompiledHeaderOutputFile");
            switchOrderList.Add("Callprof");
            // AdditionalOptions comes last, so free-form user text follows every mapped switch.
            // PreprocessorDefinitions has no entry in this list; its -D text is produced by
            // GeneratePreprocessorText and appended after the base text.
            switchOrderList.Add("AdditionalOptions");
        }

        /// <summary>
        /// Builds the -D part of the command line from PreprocessorDefinitions. If a definition is
        /// wrapped in double quotes, one pair is stripped. Environment variables in each definition
        /// are then expanded, and each result is appended as its own -D switch. The method returns
        /// an empty string when the property was never set.
        /// </summary>
        private string GeneratePreprocessorText()
        {
            // The getter returns null when PreprocessorDefinitions was never assigned. The loop
            // below writes the expanded strings back into this same array, element by element.
            string[] preprocessorDefs = this.PreprocessorDefinitions;

            // With no definitions, the empty string lets GenerateCommandLineCommands join and trim
            // without a special case.
            if (preprocessorDefs == null)
            {
                return "";
            }

            // The true argument makes CommandLineBuilder quote parameters that contain hyphens, as
            // well as those with spaces. Successive appends are separated by a space.
            CommandLineBuilder commandLineBuilder = new CommandLineBuilder(true);
            // The first pass only rewrites entries in place. No text reaches the builder until
            // every entry has been processed.
            for (int j = 0; j < preprocessorDefs.Length; j++)
            {
                // A value is unwrapped only if it both starts and ends with a double quote. A
                // value with a quote at just one end is expanded exactly as it stands, quote
                // included.
                if (preprocessorDefs[j].StartsWith("\"") && preprocessorDefs[j].EndsWith("\""))
                {
                    // Example: a definition given as "NAME=%VAR%" with its quotes has its first
                    // and last characters removed, giving NAME=%VAR%. ExpandEnvironmentVariables
                    // then replaces %VAR% with that variable's value. A name with no matching
                    // variable is left as written.
                    preprocessorDefs[j] = Environment.ExpandEnvironmentVariables(preprocessorDefs[j].Substring(1, preprocessorDefs[j].Length - 2));
                }
                else
                {
                    // Unquoted definitions are expanded directly. For example, DEBUG=1 contains no
                    // %name% pattern and comes back unchanged.
                    preprocessorDefs[j] = Environment.ExpandEnvironmentVariables(preprocessorDefs[j]);
                }
            }
            // Runs over the already-expanded values, so the builder only ever sees final text.
            foreach (string s in preprocessorDefs)
            {
                // AppendSwitchIfNotNull skips a null entry entirely. For any other entry it writes
                // -D followed directly by the value, quoting the value when it holds spaces or
                // hyphens. Example: A=1 and B produce -DA=1 -DB, while A=x y produces -D"A=x y".
                commandLineBuilder.AppendSwitchIfNotNull("-D", s);
            }
            // Returns the accumulated text, which is empty when the array had no entries.
            return commandLineBuilder.ToString();
        }

        /// <summary>
        /// Combines the base command text with the -D switches. Definitions reach the command line
        /// through this method, because PreprocessorDefinitions is not named in the switch order
        /// list.
        /// </summary>
        protected override string GenerateCommandLineCommands()
        {
            // Base text first, so all ordered switches, AlwaysAppend's fixed flags included, come
            // before any -D switch.
            string basecommands = base.GenerateCommandLineCommands();
            string preprocessorCommands = this.GeneratePreprocessorText();
            // The joining space is added even when one side is empty, and Trim removes the
            // leftover. With no definitions, "-c -I." + " " + "" becomes "-c -I."; with A=1 it
            // becomes "-c -I. -DA=1".
            return (basecommands + " " + preprocessorCommands).Trim();
        }

        /// <summary>
        /// Adjusts the active switches after the base class has done its own post-processing, and
        /// before the command line is produced from them.
        /// </summary>
        override protected void PostProcessSwitchList()
        {
            // The base processing runs first, so the removal below acts on the switch set as the
            // base class leaves it.
            base.PostProcessSwitchList();

            // Both flags come from the base class. The precompiled-header switch is dropped only
            // when both are true; if either is false, the switch stays as the property set it.
            if (DistributedBuild == true && Distributable == true )
            {
                if (IsPropertySet("PrecompiledHeader"))
                {
                    // Removing the entry takes the --create_pch or --use_pch switch out of the
                    // active set for this run. The PrecompiledHeaderOutputFile entry is not
                    // removed here.
                    ActiveToolSwitches.Remove("PrecompiledHeader");
                }
            }
        }

        /// <summary>
        /// <para>Represents the switch ordering logic of this Task.</para>
        /// </summary>
        override protected ArrayList SwitchOrderList
        {
            // Returns the field built in the constructor itself, not a copy.
            get { return switchOrderList; }
        }

        /// <summary>
        /// <para>The name of the tool to execute.</para>
        /// </summary>
        override protected string ToolName
        {
            // File name of the compiler executable the task runs. The same stem begins the three
            // tracking-log names below.
            get { return "ps3ppusnc.exe"; }
        }

        override protected string CommandTLogName
        {
            get
            {
                // Name of the command tracking log, in which MSBuild's file tracking records the
                // command line used. A changed option set can then be seen on the next build.
                return "ps3ppusnc.command.1.tlog";
            }
        }
        override protected string[] ReadTLogNames
        {
            get
            {
                // A new one-element array is created on each read. It names the log of files the
                // compiler read.
                return new string[] { "ps3ppusnc.read.1.tlog" };
            }
        }
        override protected string[] WriteTLogNames
        {
            get
            {
                // A new one-element array is created on each read. It names the log of files the
                // compiler wrote.
                return new string[] { "ps3ppusnc.write.1.tlog" };
            }
        }

        /// <summary>
        /// <para>Gets the AlwaysAppend.</para>
        /// </summary>
        protected override string AlwaysAppend
        {
            get
            {
                // PreprocessToFile, defined outside this class, chooses between the two flag sets.
                // The preprocessing set has -E in place of -c and leaves out -Xdepmode=1 and -MD.
                // Both sets contain -Xmserrors and -I.
                if (!PreprocessToFile)
                {
                    // normal compilation
                    return "-c -Xmserrors -Xdepmode=1 -MD -I.";
                }
                else
                {
                    // preprocess only because /P was specified
                    return "-E -Xmserrors -I.";
                }
            }
        }

        /// <summary>
        /// <para>Specifies one or more directories to add to the include path; use semi-colon delimited list if more than one.   (-I[path])</para>
        /// <para>Command-line Switch: -I</para>
        /// </summary>
        public virtual String[] AdditionalIncludeDirectories
        {
            // Every assignment rebuilds the switch from scratch. The old entry is removed, a new
            // StringArray ToolSwitch is filled in, stored under the property name, and registered
            // with AddActiveSwitchToolValue. The key given to Remove and Add must match the
            // getter's key and the name in switchOrderList.
            set
            {
                // Removing first lets a second assignment replace the entry, instead of adding
                // another one under the same key.
                ActiveToolSwitches.Remove("AdditionalIncludeDirectories");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.StringArray);
                switch1.DisplayName = "Additional Include Directories";
                switch1.Description = "Specifies one or more directories to add to the include path; use semi-colon delimited list if more than one.   (-I[path])";
                switch1.ArgumentRelationList = new ArrayList();
                // SwitchValue holds -I, the switch text that goes with the directories kept in
                // StringList.
                switch1.SwitchValue = "-I";
                switch1.Name = "AdditionalIncludeDirectories";
                // The array is stored as given. Neither a null nor an empty array is rejected
                // here.
                switch1.StringList = value;
                ActiveToolSwitches.Add("AdditionalIncludeDirectories", switch1);
                // Registers the switch with the base class only after it has been stored under its
                // name in ActiveToolSwitches.
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                // An unset property reads as null, not as an empty array.
                if (IsPropertySet("AdditionalIncludeDirectories"))
                {
                    // The cast is needed because ActiveToolSwitches is indexed here without a
                    // ToolSwitch type.
                    return ((ToolSwitch)ActiveToolSwitches["AdditionalIncludeDirectories"]).StringList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Specifies system include directory paths in a semi-colon delimited list. By default, headers found on these paths are not used in dependency checking.  (-J[path])</para>
        /// <para>Command-line Switch: -J</para>
        /// </summary>
        public virtual String[] SystemIncludeDirectories
        {
            // Follows the same rebuild pattern as AdditionalIncludeDirectories, only with its own
            // key and switch text.
            set
            {
                ActiveToolSwitches.Remove("SystemIncludeDirectories");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.StringArray);
                switch1.DisplayName = "System Include Directories";
                switch1.Description = "Specifies system include directory paths in a semi-colon delimited list. By default, headers found on these paths are not used in dependency checking.  (-J[path])";
                switch1.ArgumentRelationList = new ArrayList();
                // -J, not -I, is the switch text, and it marks these entries as system include
                // directories for the compiler.
                switch1.SwitchValue = "-J";
                switch1.Name = "SystemIncludeDirectories";
                switch1.StringList = value;
                ActiveToolSwitches.Add("SystemIncludeDirectories", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("SystemIncludeDirectories"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["SystemIncludeDirectories"]).StringList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Specifies one or more preprocessor defines; use semi-colon delimited list if more than one.   (-D[name[=value]])</para>
        /// <para>Command-line Switch: -D</para>
        /// </summary>
        public virtual String[] PreprocessorDefinitions
        {
            // Stores the definitions like any other StringArray switch. GeneratePreprocessorText
            // later reads them back through the getter below and expands them before they reach
            // the command line.
            set
            {
                ActiveToolSwitches.Remove("PreprocessorDefinitions");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.StringArray);
                switch1.DisplayName = "Preprocessor Definitions";
                switch1.Description = "Specifies one or more preprocessor defines; use semi-colon delimited list if more than one.   (-D[name[=value]])";
                switch1.ArgumentRelationList = new ArrayList();
                // SwitchValue holds -D. The -D text actually appended comes from
                // GeneratePreprocessorText, because switchOrderList does not name this property.
                switch1.SwitchValue = "-D";
                switch1.Name = "PreprocessorDefinitions";
                switch1.StringList = value;
                ActiveToolSwitches.Add("PreprocessorDefinitions", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("PreprocessorDefinitions"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["PreprocessorDefinitions"]).StringList;
                }
                else
                {
                    // GeneratePreprocessorText relies on this null to return its empty string.
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Suppress the compiler's default standard C/C++ include directories list. The System Include Directories list will be used for locating standard include files.   (-nostdinc)</para>
        /// <para>Command-line Switch: -nostdinc</para>
        /// </summary>
        public virtual bool NoStdInc
        {
            // The boolean setters follow one pattern: the flag is kept in BooleanValue and the
            // fixed text in SwitchValue. Assigning false still creates an entry, so the property
            // counts as set while its getter returns false.
            set
            {
                ActiveToolSwitches.Remove("NoStdInc");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "No Standard Include Directories";
                switch1.Description = "Suppress the compiler's default standard C/C++ include directories list. The System Include Directories list will be used for locating standard include files.   (-nostdinc)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-nostdinc";
                switch1.Name = "NoStdInc";
                // Stores the flag itself. A false value is kept as an entry rather than the entry
                // being removed.
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("NoStdInc", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                // Reads false both when the property was never assigned and when it was assigned
                // false. The && skips the lookup when unset, so a missing entry is never cast.
                return IsPropertySet("NoStdInc") && ((ToolSwitch)ActiveToolSwitches["NoStdInc"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Specifies one or more forced include files.   (-include [path])</para>
        /// <para>Command-line Switch: -include </para>
        /// </summary>
        public virtual String[] ForcedIncludeFiles
        {
            // Follows the same StringArray pattern as the include-directory properties, with the
            // forced-include switch text.
            set
            {
                ActiveToolSwitches.Remove("ForcedIncludeFiles");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.StringArray);
                switch1.DisplayName = "Forced Include Files";
                switch1.Description = "Specifies one or more forced include files.   (-include [path])";
                switch1.ArgumentRelationList = new ArrayList();
                // The trailing space in '-include ' is part of the switch text itself; the -I and
                // -J switch texts have none.
                switch1.SwitchValue = "-include ";
                switch1.Name = "ForcedIncludeFiles";
                switch1.StringList = value;
                ActiveToolSwitches.Add("ForcedIncludeFiles", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("ForcedIncludeFiles"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["ForcedIncludeFiles"]).StringList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Specifies if the compiler will generate debugging information. You must also change linker settings appropriately to match.   (-g)</para>
        /// <para>Command-line Switch: -g</para>
        /// </summary>
        public virtual bool GenerateDebugInformation
        {
            // Registers -g. As with every boolean switch in this class, a false value is stored
            // rather than the entry being removed.
            set
            {
                ActiveToolSwitches.Remove("GenerateDebugInformation");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Generate Debug Information";
                switch1.Description = "Specifies if the compiler will generate debugging information. You must also change linker settings appropriately to match.   (-g)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-g";
                switch1.Name = "GenerateDebugInformation";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("GenerateDebugInformation", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("GenerateDebugInformation") && ((ToolSwitch)ActiveToolSwitches["GenerateDebugInformation"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Enable the generation of debug information for inlined functions. Use this option to improve debuggability of optimized code. Increases executable size.   (-Xinlinedebug=1)</para>
        /// <para>Command-line Switch: -Xinlinedebug=1</para>
        /// </summary>
        public virtual bool InlineFunctionDebug
        {
            // The switch text is fixed at -Xinlinedebug=1. This property offers only on or off,
            // with no other level.
            set
            {
                ActiveToolSwitches.Remove("InlineFunctionDebug");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Inline Function Debug Information";
                switch1.Description = "Enable the generation of debug information for inlined functions. Use this option to improve debuggability of optimized code. Increases executable size.   (-Xinlinedebug=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xinlinedebug=1";
                switch1.Name = "InlineFunctionDebug";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("InlineFunctionDebug", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("InlineFunctionDebug") && ((ToolSwitch)ActiveToolSwitches["InlineFunctionDebug"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Selects whether warnings and remarks are issued during compilation; errors are always displayed.   (-Xdiag=0..2)</para>
        /// <para>GenerateWarnings (N/A)</para>
        /// <para>WarningsAndRemarks (-Xdiag=2)</para>
        /// <para>TurnOffWarnings (-Xdiag=0)</para>
        /// <para>Command-line Switch: -Xdiag=[value]</para>
        /// </summary>
        public virtual string Warnings
        {
            // Enumerated setters map a named choice to switch text. The table pairs each allowed
            // name with its text. ReadSwitchMap receives the property name, the table and the
            // chosen value, and its result becomes SwitchValue, while the raw name is kept in
            // Value.
            set
            {
                ActiveToolSwitches.Remove("Warnings");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Warnings";
                switch1.Description = "Selects whether warnings and remarks are issued during compilation; errors are always displayed.   (-Xdiag=0..2)";
                switch1.ArgumentRelationList = new ArrayList();
                // GenerateWarnings maps to an empty string, so that choice adds no -Xdiag text.
                // WarningsAndRemarks gives -Xdiag=2 and TurnOffWarnings gives -Xdiag=0.
                string[][] a =
                {
                new string[] { "GenerateWarnings", "" },
                new string[] { "WarningsAndRemarks", "-Xdiag=2" },
                new string[] { "TurnOffWarnings", "-Xdiag=0" }
                };
                switch1.SwitchValue = ReadSwitchMap("Warnings", a, value);
                switch1.Name = "Warnings";
                // Value keeps the choice name, not the switch text, and it is what the getter
                // returns.
                switch1.Value = value;
                // MultiValues is set on each table-mapped switch in this class. It is not set on
                // CppDialect, whose value passes through without a table.
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("Warnings", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("Warnings"))
                {
                    // Returns the choice name, for example TurnOffWarnings rather than -Xdiag=0.
                    return ((ToolSwitch)ActiveToolSwitches["Warnings"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Enables the compiler to treat all warnings and remarks as errors.   (-Xquit=0..2)</para>
        /// <para>ReportedErrors (N/A)</para>
        /// <para>WarningsAsErrors (-Xquit=1)</para>
        /// <para>BothAsErrors (-Xquit=2)</para>
        /// <para>Command-line Switch: -Xquit=[value]</para>
        /// </summary>
        public virtual string TreatMessagesAsErrors
        {
            // Uses the same table-mapped pattern as Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("TreatMessagesAsErrors");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Treat Messages as Errors";
                switch1.Description = "Enables the compiler to treat all warnings and remarks as errors.   (-Xquit=0..2)";
                switch1.ArgumentRelationList = new ArrayList();
                // ReportedErrors maps to empty text, leaving the compiler's own behaviour.
                // WarningsAsErrors gives -Xquit=1 and BothAsErrors gives -Xquit=2.
                string[][] a =
                {
                new string[] { "ReportedErrors", "" },
                new string[] { "WarningsAsErrors", "-Xquit=1" },
                new string[] { "BothAsErrors", "-Xquit=2" }
                };
                switch1.SwitchValue = ReadSwitchMap("TreatMessagesAsErrors", a, value);
                switch1.Name = "TreatMessagesAsErrors";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("TreatMessagesAsErrors", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("TreatMessagesAsErrors"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["TreatMessagesAsErrors"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Disable the desired warning numbers; put numbers in a semi-colon delimited list.   (--diag_suppress=[num])</para>
        /// <para>Command-line Switch: --diag_suppress=</para>
        /// </summary>
        public virtual String[] DisableSpecificWarnings
        {
            // A StringArray switch: the warning numbers are stored as given, without checking that
            // they are numeric.
            set
            {
                ActiveToolSwitches.Remove("DisableSpecificWarnings");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.StringArray);
                switch1.DisplayName = "Disable Specific Warnings";
                switch1.Description = "Disable the desired warning numbers; put numbers in a semi-colon delimited list.   (--diag_suppress=[num])";
                switch1.ArgumentRelationList = new ArrayList();
                // The '=' is part of the switch text itself here, not a Separator as in UnrollSsa
                // and CppDialect.
                switch1.SwitchValue = "--diag_suppress=";
                switch1.Name = "DisableSpecificWarnings";
                switch1.StringList = value;
                ActiveToolSwitches.Add("DisableSpecificWarnings", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("DisableSpecificWarnings"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["DisableSpecificWarnings"]).StringList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Select option for code optimization.   (-O0..2, -Os, -Od)</para>
        /// <para>Level0 (-O0)</para>
        /// <para>Level1 (-O1)</para>
        /// <para>Level2 (-O2)</para>
        /// <para>Levels (-Os)</para>
        /// <para>Leveld (-Od)</para>
        /// <para>Command-line Switch: -O0..2, -Os, -Od</para>
        /// </summary>
        public virtual string OptimizationLevel
        {
            // Table-mapped like Warnings. Every one of the five names maps to non-empty text, so
            // any choice found in the table yields an -O switch.
            set
            {
                ActiveToolSwitches.Remove("OptimizationLevel");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Optimization Level";
                switch1.Description = "Select option for code optimization.   (-O0..2, -Os, -Od)";
                switch1.ArgumentRelationList = new ArrayList();
                // Example: Level2 gives -O2, Levels gives -Os and Leveld gives -Od. The last two
                // names differ only in their final letter, and ReadSwitchMap does the matching.
                string[][] a =
                {
                new string[] { "Level0", "-O0" },
                new string[] { "Level1", "-O1" },
                new string[] { "Level2", "-O2" },
                new string[] { "Levels", "-Os" },
                new string[] { "Leveld", "-Od" }
                };
                switch1.SwitchValue = ReadSwitchMap("OptimizationLevel", a, value);
                switch1.Name = "OptimizationLevel";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("OptimizationLevel", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("OptimizationLevel"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["OptimizationLevel"]).Value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Enable additional optimizations to speed up floating point math. Automatic use of VMX registers, conversion to 'fsel', and replacement of 'fdiv'. Usage may affect precision.   (-Xfastmath=1)</para>
        /// <para>Command-line Switch: -Xfastmath=1</para>
        /// </summary>
        public virtual bool FastMath
        {
            // Boolean switch with the fixed text -Xfastmath=1. Assigning false keeps an entry
            // whose getter reads false.
            set
            {
                ActiveToolSwitches.Remove("FastMath");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Fast Math";
                switch1.Description = "Enable additional optimizations to speed up floating point math. Automatic use of VMX registers, conversion to 'fsel', and replacement of 'fdiv'. Usage may affect precision.   (-Xfastmath=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xfastmath=1";
                switch1.Name = "FastMath";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("FastMath", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("FastMath") && ((ToolSwitch)ActiveToolSwitches["FastMath"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Alias checking can be relaxed by assuming strict aliasing rules are being followed. Implicitly set with some optimization levels. Trades safety for performance.   (-Xrelaxalias=0..3)</para>
        /// <para>Default (N/A)</para>
        /// <para>RelaxAlias0 (-Xrelaxalias=0)</para>
        /// <para>RelaxAlias1 (-Xrelaxalias=1)</para>
        /// <para>RelaxAlias2 (-Xrelaxalias=2)</para>
        /// <para>RelaxAlias3 (-Xrelaxalias=3)</para>
        /// <para>Command-line Switch: -Xrelaxalias=[value]</para>
        /// </summary>
        public virtual string RelaxAlias
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("RelaxAlias");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Relax Alias Checking";
                switch1.Description = "Alias checking can be relaxed by assuming strict aliasing rules are being followed. Implicitly set with some optimization levels. Trades safety for performance.   (-Xrelaxalias=0..3)";
                switch1.ArgumentRelationList = new ArrayList();
                // Default maps to empty text. RelaxAlias0 through RelaxAlias3 give -Xrelaxalias=0
                // through =3, so only Default leaves the compiler's own setting in place.
                string[][] a =
                {
                new string[] { "Default", "" },
                new string[] { "RelaxAlias0", "-Xrelaxalias=0" },
                new string[] { "RelaxAlias1", "-Xrelaxalias=1" },
                new string[] { "RelaxAlias2", "-Xrelaxalias=2" },
                new string[] { "RelaxAlias3", "-Xrelaxalias=3" }
                };
                switch1.SwitchValue = ReadSwitchMap("RelaxAlias", a, value);
                switch1.Name = "RelaxAlias";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("RelaxAlias", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("RelaxAlias"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["RelaxAlias"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Eliminate branches used in comparisons by converting code to use conditional moves. Trades code size for potentially faster code.   (-Xbranchless=0..2)</para>
        /// <para>Branchless0 (N/A)</para>
        /// <para>Branchless1 (-Xbranchless=1)</para>
        /// <para>Branchless2 (-Xbranchless=2)</para>
        /// <para>Command-line Switch: -Xbranchless=[value]</para>
        /// </summary>
        public virtual string Branchless
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("Branchless");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Branchless Compares";
                switch1.Description = "Eliminate branches used in comparisons by converting code to use conditional moves. Trades code size for potentially faster code.   (-Xbranchless=0..2)";
                switch1.ArgumentRelationList = new ArrayList();
                // Branchless0 maps to empty text, so level 0 is expressed by leaving the switch
                // out. No choice in this table produces -Xbranchless=0.
                string[][] a =
                {
                new string[] { "Branchless0", "" },
                new string[] { "Branchless1", "-Xbranchless=1" },
                new string[] { "Branchless2", "-Xbranchless=2" }
                };
                switch1.SwitchValue = ReadSwitchMap("Branchless", a, value);
                switch1.Name = "Branchless";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("Branchless", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("Branchless"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["Branchless"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Unroll loops whose total instruction count is below the threshold. Trades code size for potentially faster code.   (-Xunrollssa=[value])</para>
        /// <para>Command-line Switch: -Xunrollssa</para>
        /// </summary>
        public virtual string UnrollSsa
        {
            // Unlike the other string properties, this one is stored as an Integer switch. The
            // string is parsed, and only a value that parses is kept.
            set
            {
                // The old entry is removed before parsing. A value that then fails to parse leaves
                // the property unset, instead of keeping the earlier number.
                ActiveToolSwitches.Remove("UnrollSsa");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Integer);
                switch1.DisplayName = "Unroll Loops";
                switch1.Description = "Unroll loops whose total instruction count is below the threshold. Trades code size for potentially faster code.   (-Xunrollssa=[value])";
                switch1.ArgumentRelationList = new ArrayList();
                // The switch text and the number are held apart, with '=' as their Separator. An
                // assignment of "16" is stored as Number 16 next to -Xunrollssa.
                switch1.SwitchValue = "-Xunrollssa";
                switch1.Separator = "=";
                switch1.Name = "UnrollSsa";
                try
                {
                    // Convert.ToInt32 returns 0 for a null string and throws FormatException for
                    // text such as abc or 1.5. A value outside the Int32 range throws
                    // OverflowException, which the catch below does not handle.
                    switch1.Number = Convert.ToInt32(value);
                    // IsValid is set only on this success path. The entry is stored and registered
                    // only after parsing has succeeded.
                    switch1.IsValid = true;
                    ActiveToolSwitches.Add("UnrollSsa", switch1);
                    this.AddActiveSwitchToolValue(switch1);
                }
                catch (System.FormatException)
                {
                }
            }
            get
            {
                if (IsPropertySet("UnrollSsa"))
                {
                    // Reads back the parsed number. A value assigned as " 16" with spaces comes
                    // back as "16", and a null assignment comes back as "0".
                    return ((ToolSwitch)ActiveToolSwitches["UnrollSsa"]).Number.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Allow additional optimizations based on the assumption that pointers are correctly aligned.   (-Xassumecorrectalignment=0,1)</para>
        /// <para>Default (N/A)</para>
        /// <para>No (-Xassumecorrectalignment=0)</para>
        /// <para>Yes (-Xassumecorrectalignment=1)</para>
        /// <para>Command-line Switch: -Xassumecorrectalignment=[value]</para>
        /// </summary>
        public virtual string AssumeCorrectAlignment
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("AssumeCorrectAlignment");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Assume Aligned Pointers";
                switch1.Description = "Allow additional optimizations based on the assumption that pointers are correctly aligned.   (-Xassumecorrectalignment=0,1)";
                switch1.ArgumentRelationList = new ArrayList();
                // Default maps to empty text. No and Yes give -Xassumecorrectalignment=0 and =1,
                // so the compiler's own default applies only for Default.
                string[][] a =
                {
                new string[] { "Default", "" },
                new string[] { "No", "-Xassumecorrectalignment=0" },
                new string[] { "Yes", "-Xassumecorrectalignment=1" }
                };
                switch1.SwitchValue = ReadSwitchMap("AssumeCorrectAlignment", a, value);
                switch1.Name = "AssumeCorrectAlignment";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("AssumeCorrectAlignment", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("AssumeCorrectAlignment"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["AssumeCorrectAlignment"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Allow additional optimizations based on the assumption that all variables are correctly signed. Usage may cause incorrect math results.   (-Xassumecorrectsign=1)</para>
        /// <para>Command-line Switch: -Xassumecorrectsign=1</para>
        /// </summary>
        public virtual bool AssumeCorrectSign
        {
            // Boolean switch with the fixed text -Xassumecorrectsign=1. Assigning false keeps an
            // entry whose getter reads false.
            set
            {
                ActiveToolSwitches.Remove("AssumeCorrectSign");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Assume Correct Sign";
                switch1.Description = "Allow additional optimizations based on the assumption that all variables are correctly signed. Usage may cause incorrect math results.   (-Xassumecorrectsign=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xassumecorrectsign=1";
                switch1.Name = "AssumeCorrectSign";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("AssumeCorrectSign", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("AssumeCorrectSign") && ((ToolSwitch)ActiveToolSwitches["AssumeCorrectSign"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Controls when the compiler provides for the TOC to be preserved. Preserving the TOC increases code size. Usage of =1 and =2 requires the --notocrestore Linker switch. (-Xnotocrestore=0..2)</para>
        /// <para>Default (N/A)</para>
        /// <para>NoTocRestore1 (-Xnotocrestore=1)</para>
        /// <para>NoTocRestore2 (-Xnotocrestore=2)</para>
        /// <para>Command-line Switch: -Xnotocrestore=[value]</para>
        /// </summary>
        public virtual string NoTocRestore
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("NoTocRestore");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "TOC Pointer Preservation";
                switch1.Description = "Controls when the compiler provides for the TOC to be preserved. Preserving the TOC increases code size. Usage of =1 and =2 requires the --notocrestore Linker switch. (-Xnotocrestore=0..2)";
                switch1.ArgumentRelationList = new ArrayList();
                // Default maps to empty text. NoTocRestore1 and NoTocRestore2 give
                // -Xnotocrestore=1 and =2.
                string[][] a =
                {
                new string[] { "Default", "" },
                new string[] { "NoTocRestore1", "-Xnotocrestore=1" },
                new string[] { "NoTocRestore2", "-Xnotocrestore=2" }
                };
                switch1.SwitchValue = ReadSwitchMap("NoTocRestore", a, value);
                switch1.Name = "NoTocRestore";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("NoTocRestore", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("NoTocRestore"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["NoTocRestore"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Data items that do not require link-time initialization to non-zero values may be placed in the .data or .bss section. Placement in .bss reduces program size, but may cause compatibility issues.   (-Xbss=0,2)</para>
        /// <para>Bss1 (N/A)</para>
        /// <para>Bss0 (-Xbss=0)</para>
        /// <para>Bss2 (-Xbss=2)</para>
        /// <para>Command-line Switch: -Xbss=[value]</para>
        /// </summary>
        public virtual string InitializeBss
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("InitializeBss");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Initialized Data Placement";
                switch1.Description = "Data items that do not require link-time initialization to non-zero values may be placed in the .data or .bss section. Placement in .bss reduces program size, but may cause compatibility issues.   (-Xbss=0,2)";
                switch1.ArgumentRelationList = new ArrayList();
                // Bss1 is the choice that emits nothing. Bss0 and Bss2 give -Xbss=0 and -Xbss=2.
                string[][] a =
                {
                new string[] { "Bss1", "" },
                new string[] { "Bss0", "-Xbss=0" },
                new string[] { "Bss2", "-Xbss=2" }
                };
                switch1.SwitchValue = ReadSwitchMap("InitializeBss", a, value);
                switch1.Name = "InitializeBss";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("InitializeBss", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("InitializeBss"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["InitializeBss"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Implement single precision FP constants as doubles in contexts where a conversion would normally occur before use.   (-Xfltconst=8)</para>
        /// <para>Command-line Switch: -Xfltconst=8</para>
        /// </summary>
        public virtual bool FltConst
        {
            // Boolean switch with the fixed text -Xfltconst=8. Assigning false keeps an entry
            // whose getter reads false.
            set
            {
                ActiveToolSwitches.Remove("FltConst");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Promote FP Constants To Doubles";
                switch1.Description = "Implement single precision FP constants as doubles in contexts where a conversion would normally occur before use.   (-Xfltconst=8)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xfltconst=8";
                switch1.Name = "FltConst";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("FltConst", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("FltConst") && ((ToolSwitch)ActiveToolSwitches["FltConst"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Enable the compiler to add extra 'no-ops' to functions of less than 3 instructions in length. The OML feature requires functions to be at least this length to work.   (-Xoml=1)</para>
        /// <para>Command-line Switch: -Xoml=1</para>
        /// </summary>
        public virtual bool OmlPadding
        {
            // Boolean switch with the fixed text -Xoml=1. Assigning false keeps an entry whose
            // getter reads false.
            set
            {
                ActiveToolSwitches.Remove("OmlPadding");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "OML Small Function Padding";
                switch1.Description = "Enable the compiler to add extra 'no-ops' to functions of less than 3 instructions in length. The OML feature requires functions to be at least this length to work.   (-Xoml=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xoml=1";
                switch1.Name = "OmlPadding";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("OmlPadding", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("OmlPadding") && ((ToolSwitch)ActiveToolSwitches["OmlPadding"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Select the C/C++ dialect to govern which language features are available during compilation; see documentation for full information. (-Xc=[value])</para>
        /// <para>Command-line Switch: -Xc</para>
        /// </summary>
        public virtual string CppDialect
        {
            // Passes the dialect through without a lookup table: whatever string is assigned
            // becomes the value that goes with -Xc.
            set
            {
                ActiveToolSwitches.Remove("CppDialect");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "C/C++ Dialect";
                switch1.Description = "Select the C/C++ dialect to govern which language features are available during compilation; see documentation for full information. (-Xc=[value])";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xc";
                // With Separator set to '=', the assigned value is kept apart from -Xc, and '='
                // goes between them.
                switch1.Separator = "=";
                switch1.Name = "CppDialect";
                // The value is stored as given. Nothing here checks it against a list of dialect
                // names.
                switch1.Value = value;
                ActiveToolSwitches.Add("CppDialect", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("CppDialect"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["CppDialect"]).Value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Select exception handling and RTTI usage for C++ code. Use of exceptions also requires the --exceptions linker switch to be specified.    (-Xc+=exceptions | -Xc-=rtti)</para>
        /// <para>NoExceptsNoRtti (-Xc-=rtti)</para>
        /// <para>NoExceptsWithRtti (N/A)</para>
        /// <para>WithExceptsWithRtti (-Xc+=exceptions)</para>
        /// <para>Command-line Switch: -Xc+=exceptions | -Xc-=rtti</para>
        /// </summary>
        public virtual string ExceptionsAndRtti
        {
            // Table-mapped like Warnings, under its own key.
            set
            {
                ActiveToolSwitches.Remove("ExceptionsAndRtti");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "C++ Exceptions and RTTI Usage";
                switch1.Description = "Select exception handling and RTTI usage for C++ code. Use of exceptions also requires the --exceptions linker switch to be specified.    (-Xc+=exceptions | -Xc-=rtti)";
                switch1.ArgumentRelationList = new ArrayList();
                // NoExceptsWithRtti maps to empty text. NoExceptsNoRtti gives -Xc-=rtti and
                // WithExceptsWithRtti gives -Xc+=exceptions, so each choice emits at most one
                // switch.
                string[][] a =
                {
                new string[] { "NoExceptsNoRtti", "-Xc-=rtti" },
                new string[] { "NoExceptsWithRtti", "" },
                new string[] { "WithExceptsWithRtti", "-Xc+=exceptions" }
                };
                switch1.SwitchValue = ReadSwitchMap("ExceptionsAndRtti", a, value);
                switch1.Name = "ExceptionsAndRtti";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("ExceptionsAndRtti", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("ExceptionsAndRtti"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["ExceptionsAndRtti"]).Value;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// <para>Sets whether the unqualified char type is treated as signed or unsigned.    (-Xchar=unsigned)</para>
        /// <para>Command-line Switch: -Xchar=unsigned</para>
        /// </summary>
        public virtual bool CharUnsigned
        {
            set
            {
                ActiveToolSwitches.Remove("CharUnsigned");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Default Char Unsigned";
                switch1.Description = "Sets whether the unqualified char type is treated as signed or unsigned.    (-Xchar=unsigned)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xchar=unsigned";
                switch1.Name = "CharUnsigned";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("CharUnsigned", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("CharUnsigned") && ((ToolSwitch)ActiveToolSwitches["CharUnsigned"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Treat floating point constants without a 'F' postfix as single precision float type; default is the double type.   (-Xsingleconst=1)</para>
        /// <para>Command-line Switch: -Xsingleconst=1</para>
        /// </summary>
        public virtual bool SingleConst
        {
            set
            {
                ActiveToolSwitches.Remove("SingleConst");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Default FP Constants as Type Float";
                switch1.Description = "Treat floating point constants without a 'F' postfix as single precision float type; default is the double type.   (-Xsingleconst=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xsingleconst=1";
                switch1.Name = "SingleConst";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("SingleConst", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                return IsPropertySet("SingleConst") && ((ToolSwitch)ActiveToolSwitches["SingleConst"]).BooleanValue;
            }
        }

        /// <summary>
        /// <para>Create/Use Precompiled Header : Enables creation or use of a precompiled header during the build.     (--create_pch, --use_pch)</para>
        /// <para>Create (--create_pch)</para>
        /// <para>Use (--use_pch)</para>
        /// <para>NotUsing (N/A)</para>
        /// <para>Command-line Switch: --create_pch, --use_pch</para>
        /// </summary>
        public virtual string PrecompiledHeader
        {
            // The precompiled-header switch is tied to the output file. Both argument relations
            // name PrecompiledHeaderOutputFile, one for the Create value and one for Use, with '='
            // as the separator. NotUsing maps to empty text and has no relation.
            set
            {
                ActiveToolSwitches.Remove("PrecompiledHeader");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Precompiled Header";
                switch1.Description = "Create/Use Precompiled Header : Enables creation or use of a precompiled header during the build.     (--create_pch, --use_pch)";
                switch1.ArgumentRelationList = new ArrayList();
                // Relates the PrecompiledHeaderOutputFile argument to the Create value. The entry
                // below does the same for Use.
                switch1.ArgumentRelationList.Add(new ArgumentRelation("PrecompiledHeaderOutputFile", "Create", true, "="));
                switch1.ArgumentRelationList.Add(new ArgumentRelation("PrecompiledHeaderOutputFile", "Use", true, "="));
                // Create gives --create_pch, Use gives --use_pch, and NotUsing gives empty text.
                string[][] a =
                {
                new string[] { "Create", "--create_pch" },
                new string[] { "Use", "--use_pch" },
                new string[] { "NotUsing", "" }
                };
                // PostProcessSwitchList may remove this entry again for a distributed build,
                // whatever value was chosen here.
                switch1.SwitchValue = ReadSwitchMap("PrecompiledHeader", a, value);
                switch1.Name = "PrecompiledHeader";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("PrecompiledHeader", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("PrecompiledHeader"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["PrecompiledHeader"]).Value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Specifies the path and/or name of the generated precompiled header file.</para>
        /// </summary>
        public virtual string PrecompiledHeaderOutputFile
        {
            // Stores the output path as a File switch with no SwitchValue of its own. Its Parents
            // list names PrecompiledHeader, the switch whose argument relations refer back to this
            // one.
            set
            {
                ActiveToolSwitches.Remove("PrecompiledHeaderOutputFile");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.File);
                switch1.DisplayName = "Precompiled Header Output File";
                switch1.Description = "Specifies the path and/or name of the generated precompiled header file.";
                // The parent name must match the key used by the PrecompiledHeader setter and the
                // name in switchOrderList.
                switch1.Parents.AddLast("PrecompiledHeader");
                switch1.ArgumentRelationList = new ArrayList();
                switch1.Name = "PrecompiledHeaderOutputFile";
                // The path is stored as given, without a check that it exists or is non-empty.
                switch1.Value = value;
                ActiveToolSwitches.Add("PrecompiledHeaderOutputFile", switch1);
                AddActiveSwitchToolValue(switch1);
            }
            get
            {
                if (IsPropertySet("PrecompiledHeaderOutputFile"))
                {
                    return ((ToolSwitch)ActiveToolSwitches["PrecompiledHeaderOutputFile"]).Value;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// <para>Generate extra code for function entry and exit to allow profiling via Tuner. This extra code has a very small impact on the performance of the application.   (-Xcallprof=1)</para>
        /// <para>Command-line Switch: -Xcallprof=1</para>
        /// </summary>
        public virtual bool Callprof
        {
            // Boolean switch with the fixed text -Xcallprof=1. Assigning false keeps an entry
            // whose getter reads false.
            set
            {
                ActiveToolSwitches.Remove("Callprof");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.Boolean);
                switch1.DisplayName = "Callprof Hierarchical Profiling";
                switch1.Description = "Generate extra code for function entry and exit to allow profiling via Tuner. This extra code has a very small impact on the performance of the application.   (-Xcallprof=1)";
                switch1.ArgumentRelationList = new ArrayList();
                switch1.SwitchValue = "-Xcallprof=1";
                switch1.Name = "Callprof";
                switch1.BooleanValue = value;
                ActiveToolSwitches.Add("Callprof", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
            get
            {
                // Reads false when the property was never assigned, as well as when it was
                // assigned false.
                return IsPropertySet("Callprof") && ((ToolSwitch)ActiveToolSwitches["Callprof"]).BooleanValue;
            }
        }


    }
}
