/*
 * Exposes compiler options as MSBuild task properties and turns them into a command line for the
 * executable that ToolName returns. Each setter builds a ToolSwitch describing one option and
 * stores it in ActiveToolSwitches under the property's name. Each getter reads that entry back,
 * returning null or false while IsPropertySet reports it unset. The constructor fixes the switch
 * order, which the SwitchOrderList override returns. After base processing, PostProcessSwitchList
 * may drop the precompiled header switch, and GenerateCommandLineCommands appends the preprocessor
 * defines, which GeneratePreprocessorText builds, to the base class's command text.
 */
using System;
using System.IO;
using Microsoft.Build.Utilities;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Build.Framework;
using Microsoft.Build.CPPTasks;
using BELRAVEL.Build.CPPTasks.Common;

namespace BELRAVEL.Build.CPPTasks
{
         /// <summary>
         /// Every property follows one pattern: the setter replaces the ActiveToolSwitches entry
         /// keyed by the property name, and the getter reads that entry back. The key string, the
         /// ToolSwitch Name and the name in switchOrderList are kept identical in each case.
         /// </summary>
         public class SNCCL : SCESNCTask
    {
        /// <summary>
        /// Switch names in the order the constructor lists them, returned unchanged by
        /// SwitchOrderList; this class fills it once and never changes it afterwards.
        /// </summary>
        private ArrayList switchOrderList;

        /// <summary>
        /// General Compiler Options tab
        /// </summary>

        public virtual string[] AdditionalIncludeDirectories
        {
            // Returns null rather than an empty array when the property was never assigned;
            // otherwise it returns the StringList the setter stored.
            get
            {
                if (!IsPropertySet("AdditionalIncludeDirectories"))
                {
                    return( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "AdditionalIncludeDirectories" ] ).StringList;
            }

            // Removing any earlier entry before Add lets the property be assigned more than once,
            // with the latest value replacing the earlier one instead of colliding with it on Add.
            // Per its description, each listed path gets the -I prefix, so a value of {inc,
            // lib/inc} is meant to read -Iinc -Ilib/inc.
            set
            {
                ActiveToolSwitches.Remove( "AdditionalIncludeDirectories" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.StringArray );
                toolSwitch.DisplayName = "Additional Include Directories";
                toolSwitch.Description = "Specifies one or more directories to add to the include path; use semi-colon delimited list if more than one.   (-I[path])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.SwitchValue = @"-I";
                toolSwitch.Name = "AdditionalIncludeDirectories";
                toolSwitch.StringList = value;
                ActiveToolSwitches.Add( "AdditionalIncludeDirectories", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string[] SystemIncludeDirectories
        {
            get
            {
                if( !IsPropertySet( "SystemIncludeDirectories" ) )
                {
                    return ( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "SystemIncludeDirectories" ] ).StringList;
            }

            set
            {
                // Same shape as AdditionalIncludeDirectories, with -J as the prefix in place of
                // -I.
                ActiveToolSwitches.Remove( "SystemIncludeDirectories" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.StringArray );
                toolSwitch.DisplayName = "System Include Directories";
                toolSwitch.Description = "Specifies system include directory paths in a semi-colon delimited list. By default, headers found on these paths are not used in dependency checking.  (-J[path])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.SwitchValue = @"-J";
                toolSwitch.Name = "SystemIncludeDirectories";
                toolSwitch.StringList = value;
                ActiveToolSwitches.Add( "SystemIncludeDirectories", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string[] PreprocessorDefinitions
        {
            get
            {
                // GeneratePreprocessorText reads this getter, and a null here means it adds no -D
                // text at all.
                if( !IsPropertySet( "PreprocessorDefinitions" ) )
                {
                    return ( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "PreprocessorDefinitions" ] ).StringList;
            }

            set
            {
                // Stored like the other lists, but PreprocessorDefinitions is absent from
                // switchOrderList; its defines reach the command line through
                // GeneratePreprocessorText, called from GenerateCommandLineCommands.
                ActiveToolSwitches.Remove( "PreprocessorDefinitions" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.StringArray );
                toolSwitch.DisplayName = "Preprocessor Definitions";
                toolSwitch.Description = "Specifies one or more preprocessor defines; use semi-colon delimited list if more than one.   (-D[name[=value]])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.SwitchValue = @"-D";
                toolSwitch.Name = "PreprocessorDefinitions";
                toolSwitch.StringList = value;
                ActiveToolSwitches.Add( "PreprocessorDefinitions", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string[] ForcedIncludeFiles
        {
            get
            {
                if( !IsPropertySet( "ForcedIncludeFiles" ) )
                {
                    return ( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "ForcedIncludeFiles" ] ).StringList;
            }

            set
            {
                ActiveToolSwitches.Remove( "ForcedIncludeFiles" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.StringArray );
                toolSwitch.DisplayName = "Forced Include Files";
                toolSwitch.Description = "Specifies one or more forced include files.   (-include [path])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // The trailing space in the switch text keeps -include and the path as separate
                // words, unlike -I, -J and -D, where the value follows the prefix directly.
                toolSwitch.SwitchValue = @"-include ";
                toolSwitch.Name = "ForcedIncludeFiles";
                toolSwitch.StringList = value;
                ActiveToolSwitches.Add( "ForcedIncludeFiles", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Debugging Tab : This property reports if the compiler will generate debugging information.
        /// </summary>
        public virtual bool GenerateDebugInformation
        {
            get
            {
                // Returns false both when the property is unset and when it was set to false, so
                // callers cannot tell the two cases apart through this getter.
                return ( IsPropertySet( "GenerateDebugInformation" ) && ( ( ToolSwitch )ActiveToolSwitches[ "GenerateDebugInformation" ] ).BooleanValue );
            }

            set
            {
                ActiveToolSwitches.Remove( "GenerateDebugInformation" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.Boolean );
                toolSwitch.DisplayName = "Generate Debug Information";
                toolSwitch.Description = "Specifies if the compiler will generate debugging information. You must also change linker settings appropriately to match.   (-g)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // A plain Boolean switch that carries only SwitchValue; no ReverseSwitchValue is
                // set, unlike RuntimeTypeInfo.
                toolSwitch.SwitchValue = @"-g";
                toolSwitch.Name = "GenerateDebugInformation";
                toolSwitch.BooleanValue = value;
                ActiveToolSwitches.Add( "GenerateDebugInformation", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual bool InlineFunctionDebug
        {
            get
            {
                return( IsPropertySet( "InlineFunctionDebug" ) && ( ( ToolSwitch )ActiveToolSwitches[ "InlineFunctionDebug" ] ).BooleanValue );
            }

            set
            {
                ActiveToolSwitches.Remove( "InlineFunctionDebug" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.Boolean );
                toolSwitch.DisplayName = "Inline Function Debug Information";
                toolSwitch.Description = "Enable the generation of debug information for inlined functions. Use this option to improve debuggability of optimized code. Increases executable size.   (-Xinlinedebug=1)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Independent of GenerateDebugInformation in this class; no parent or argument
                // relation ties the two switches together.
                toolSwitch.SwitchValue = @"-Xinlinedebug=1";
                toolSwitch.Name = "InlineFunctionDebug";
                toolSwitch.BooleanValue = value;
                ActiveToolSwitches.Add( "InlineFunctionDebug", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Diagnostic Message Options tab
        /// </summary>

        public virtual string Warnings
        {
            get
            {
                if( !IsPropertySet( "Warnings" ) )
                {
                    return( null );
                }

                // Returns the stored choice name, such as WarningsAndRemarks, not the mapped
                // switch text that ReadSwitchMap produced.
                return( ( ToolSwitch )ActiveToolSwitches[ "Warnings" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "Warnings" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Warnings";
                toolSwitch.Description = "Selects whether warnings and remarks are issued during compilation; errors are always displayed.   (-Xdiag=0..2)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Maps each accepted choice name to its switch text. WarningsAndRemarks gives
                // -Xdiag=2, TurnOffWarnings gives -Xdiag=0, and GenerateWarnings maps to no switch
                // text.
                string[][] switchMap =
                {
                    new string[]{"GenerateWarnings", ""},
                    new string[]{"WarningsAndRemarks", "-Xdiag=2"},
                    new string[]{"TurnOffWarnings", "-Xdiag=0"}
                };
                // ReadSwitchMap looks the value up in switchMap under the property name, and its
                // result becomes SwitchValue while Value keeps the original choice name.
                // MultiValues is set on every mapped string switch in this class.
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "Warnings", switchMap, value );
                toolSwitch.Name = "Warnings";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "Warnings", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string TreatMessagesAsErrors
        {
            get
            {
                if( !IsPropertySet( "TreatMessagesAsErrors" ) )
                {
                    return( null );
                }

                return( ( ToolSwitch )ActiveToolSwitches[ "TreatMessagesAsErrors" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "TreatMessagesAsErrors" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Treat Messages as Errors";
                toolSwitch.Description = "Enables the compiler to treat all warnings and remarks as errors.   (-Xquit=0..2)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // ReportedErrors maps to no switch text. WarningsAsErrors gives -Xquit=1 and
                // BothAsErrors gives -Xquit=2, so the level rises as more kinds of message become
                // errors.
                string[][] switchMap =
                {
                    new string[]{"ReportedErrors", ""},
                    new string[]{"WarningsAsErrors", "-Xquit=1"},
                    new string[]{"BothAsErrors", "-Xquit=2"}
                };
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "TreatMessagesAsErrors", switchMap, value );
                toolSwitch.Name = "TreatMessagesAsErrors";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "TreatMessagesAsErrors", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string[] DisableSpecificWarnings
        {
            get
            {
                if( !IsPropertySet( "DisableSpecificWarnings" ) )
                {
                    return( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "DisableSpecificWarnings" ] ).StringList;
            }

            set
            {
                ActiveToolSwitches.Remove( "DisableSpecificWarnings" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.StringArray );
                toolSwitch.DisplayName = "Disable Specific Warnings";
                toolSwitch.Description = "Disable the desired warning numbers; put numbers in a semi-colon delimited list.   (--diag_suppress=[num])";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // The = is part of the prefix, so each number in the list follows it directly; for
                // example, 1234 is meant to become --diag_suppress=1234.
                toolSwitch.SwitchValue = @"--diag_suppress=";
                toolSwitch.Name = "DisableSpecificWarnings";
                toolSwitch.StringList = value;
                ActiveToolSwitches.Add( "DisableSpecificWarnings", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Optimization tab
        /// </summary>
        public virtual string OptimizationLevel
        {
            get
            {
                if( !IsPropertySet( "OptimizationLevel" ) )
                {
                    return( null );
                }

                return( ( ToolSwitch )ActiveToolSwitches[ "OptimizationLevel" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "OptimizationLevel" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Optimization Level";
                toolSwitch.Description = "Select option for code optimization.   (-O0..3, -Os, -Od)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Six choices. In every row the last character of the choice name is the suffix
                // after -O, so Levels gives -Os and Leveld gives -Od.
                string[][] switchMap =
                {
                    new string[]{"Level0", "-O0"},
                    new string[]{"Level1", "-O1"},
                    new string[]{"Level2", "-O2"},
                    new string[]{"Level3", "-O3"},
                    new string[]{"Levels", "-Os"},
                    new string[]{"Leveld", "-Od"}
                };
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "OptimizationLevel", switchMap, value );
                toolSwitch.Name = "OptimizationLevel";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "OptimizationLevel", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual bool FastMath
        {
            get
            {
                return( IsPropertySet( "FastMath" ) && ( ( ToolSwitch )ActiveToolSwitches[ "FastMath" ] ).BooleanValue );
            }

            set
            {
                ActiveToolSwitches.Remove( "FastMath" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.Boolean );
                toolSwitch.DisplayName = "Fast Math";
                toolSwitch.Description = "Enable additional optimizations to speed up floating point math. Usage may affect precision.   (-Xfastmath=1)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Only the enabling form -Xfastmath=1 is defined, and this class sets no reverse
                // text for it.
                toolSwitch.SwitchValue = @"-Xfastmath=1";
                toolSwitch.Name = "FastMath";
                toolSwitch.BooleanValue = value;
                ActiveToolSwitches.Add( "FastMath", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Target tab
        /// </summary>
        public virtual string InstructionSet
        {
            get
            {
                if( !IsPropertySet( "InstructionSet" ) )
                {
                    return( null );
                }

                return( ( ToolSwitch )ActiveToolSwitches[ "InstructionSet" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "InstructionSet" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Instruction Set Architecture";
                toolSwitch.Description = "Specifies if the compiler should generate 16-bit Thumb2 or 32-bit ARM code.   (-Xthumb=0)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Thumb2 maps to no switch text and ARM maps to -Xthumb=0, so only the ARM choice
                // adds a flag through this map.
                string[][] switchMap =
                {
                    new string[]{"Thumb2", ""},
                    new string[]{"ARM", "-Xthumb=0"}
                };
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "InstructionSet", switchMap, value );
                toolSwitch.Name = "InstructionSet";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "InstructionSet", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string InitializeBss
        {
            get
            {
                if( !IsPropertySet( "InitializeBss" ) )
                {
                    return( null );
                }

                return( ( ToolSwitch )ActiveToolSwitches[ "InitializeBss" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "InitializeBss" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Initialized Data Placement";
                toolSwitch.Description = "Data items that do not require link-time initialization to non-zero values may be placed in the .data or .bss section. Placement in .bss reduces program size, but may cause compatibility issues.   (-Xbss=0,2)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Bss1 maps to no switch text, while Bss0 and Bss2 give -Xbss=0 and -Xbss=2; in
                // those two rows the digit in the choice name matches the -Xbss level.
                string[][] switchMap =
                {
                    new string[]{"Bss1", ""},
                    new string[]{"Bss0", "-Xbss=0"},
                    new string[]{"Bss2", "-Xbss=2"}
                };
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "InitializeBss", switchMap, value );
                toolSwitch.Name = "InitializeBss";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "InitializeBss", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Language tab
        /// </summary>
        public virtual string CppDialect
        {
            get
            {
                if( !IsPropertySet( "CppDialect" ) )
                {
                    return ( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "CppDialect" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "CppDialect" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "C/C++ Dialect";
                toolSwitch.Description = "Select the C/C++ dialect to govern which language features are available during compilation; see documentation for full information. (-Xc=[value])";
                toolSwitch.ArgumentRelationList = new ArrayList();    
                // Not mapped: the value is free text joined to -Xc by the Separator, so per the
                // description a value V is written -Xc=V. Unlike the mapped string switches,
                // MultiValues is left unset here.
                toolSwitch.SwitchValue = @"-Xc";
                toolSwitch.Separator = "=";
                toolSwitch.Name = "CppDialect";
                toolSwitch.Value = value;
                ActiveToolSwitches.Add( "CppDialect", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual bool CppExceptions
        {
            get
            {
                return ( IsPropertySet( "CppExceptions" ) && ( ( ToolSwitch )ActiveToolSwitches[ "CppExceptions" ] ).BooleanValue );
            }

            set
            {
                ActiveToolSwitches.Remove( "CppExceptions" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.Boolean );
                toolSwitch.DisplayName = "Enable C++ Exceptions";
                toolSwitch.Description = "Enable Exception handling in C++ code.   (-Xc+=exceptions)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // Uses the += form of -Xc to add a feature. RuntimeTypeInfo uses the same form,
                // and also a -= form as its reverse text.
                toolSwitch.SwitchValue = @"-Xc+=exceptions";
                toolSwitch.Name = "CppExceptions";
                toolSwitch.BooleanValue = value;
                ActiveToolSwitches.Add( "CppExceptions", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual bool RuntimeTypeInfo
        {
            get
            {
                return( IsPropertySet( "RuntimeTypeInfo" ) && ( ( ToolSwitch )ActiveToolSwitches[ "RuntimeTypeInfo" ] ).BooleanValue );
            }

            set
            {
                ActiveToolSwitches.Remove( "RuntimeTypeInfo" );
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.Boolean );
                toolSwitch.DisplayName = "Enable Run-Time Type Information";
                toolSwitch.Description = "Adds code for checking C++ object types at run time (runtime type information).     (-Xc+=rtti, -Xc-=rtti)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // The only Boolean switch in this class given a ReverseSwitchValue, -Xc-=rtti,
                // alongside the enabling -Xc+=rtti.
                toolSwitch.SwitchValue = @"-Xc+=rtti";
                toolSwitch.ReverseSwitchValue = @"-Xc-=rtti";
                toolSwitch.Name = "RuntimeTypeInfo";
                toolSwitch.BooleanValue = value;
                ActiveToolSwitches.Add( "RuntimeTypeInfo", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
                // The two Overrides pairs link each spelling, written without its leading dash, to
                // the other. They are added after AddActiveSwitchToolValue, but to the same
                // toolSwitch object already stored in ActiveToolSwitches.
                toolSwitch.Overrides.AddLast( new KeyValuePair< string, string >( "Xc+=rtti", "Xc-=rtti" ) );
                toolSwitch.Overrides.AddLast( new KeyValuePair< string, string >( "Xc-=rtti", "Xc+=rtti" ) );
            }
        }

        /// <summary>
        /// Precompiled Headers tab 
        /// </summary>
        public virtual string PrecompiledHeader
        {
            get
            {
                if( !IsPropertySet( "PrecompiledHeader" ) )
                {
                    return ( null );
                }

                return ( ( ToolSwitch )ActiveToolSwitches[ "PrecompiledHeader" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "PrecompiledHeader" ) ;
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.String );
                toolSwitch.DisplayName = "Precompiled Header";
                toolSwitch.Description = "Create/Use Precompiled Header : Enables creation or use of a precompiled header during the build.     (--create_pch, --use_pch)";
                toolSwitch.ArgumentRelationList = new ArrayList();
                // The two relations tie PrecompiledHeaderOutputFile to this switch, one for the
                // Create choice and one for Use, each with = as the joining text. This lets
                // --create_pch and --use_pch carry the output file name; NotUsing has no relation.
                toolSwitch.ArgumentRelationList.Add( new ArgumentRelation( "PrecompiledHeaderOutputFile", "Create", true, "=" ) ); //create_pch <filename>[:<include-list>]
                toolSwitch.ArgumentRelationList.Add( new ArgumentRelation( "PrecompiledHeaderOutputFile", "Use", true, "=" ) ); //use_pch <filename>
                string[][] switchMap =
                {
                    new string[]{ "Create", @"--create_pch" },
                    new string[]{ "Use", @"--use_pch" },
                    new string[]{ "NotUsing", "" }
                };
                // Create maps to --create_pch, Use maps to --use_pch, and NotUsing maps to no
                // switch text.
                toolSwitch.SwitchValue = ( string )ReadSwitchMap( "PrecompiledHeader", switchMap, value );
                toolSwitch.Name = "PrecompiledHeader";
                toolSwitch.Value = value;
                toolSwitch.MultiValues = true;
                ActiveToolSwitches.Add( "PrecompiledHeader", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        public virtual string PrecompiledHeaderOutputFile
        {
            get
            {
                if( !IsPropertySet( "PrecompiledHeaderOutputFile" ) )
                {
                    return( null );
                }

                return( ( ToolSwitch )ActiveToolSwitches[ "PrecompiledHeaderOutputFile" ] ).Value;
            }

            set
            {
                ActiveToolSwitches.Remove( "PrecompiledHeaderOutputFile" );
                // A File switch with PrecompiledHeader as its parent and no SwitchValue of its
                // own. The ArgumentRelation entries in PrecompiledHeader's setter are what name it
                // as that switch's argument.
                ToolSwitch toolSwitch = new ToolSwitch( ToolSwitchType.File );
                toolSwitch.DisplayName = "Precompiled Header Output File";
                toolSwitch.Description = "Specifies the path and/or name of the generated precompiled header file.";
                toolSwitch.Parents.AddLast( "PrecompiledHeader" );
                toolSwitch.ArgumentRelationList = new ArrayList();
                toolSwitch.Name = "PrecompiledHeaderOutputFile";
                toolSwitch.Value = value;
                ActiveToolSwitches.Add( "PrecompiledHeaderOutputFile", toolSwitch );
                AddActiveSwitchToolValue( toolSwitch );
            }
        }

        /// <summary>
        /// Gives the base a ResourceManager for the Microsoft.Build.CPPTasks.Strings resources in
        /// the running assembly, then builds the switch order.
        /// </summary>
        public SNCCL() : base( new System.Resources.ResourceManager( "Microsoft.Build.CPPTasks.Strings", System.Reflection.Assembly.GetExecutingAssembly() ) )
        {
            switchOrderList = new ArrayList();
            // The list starts with AlwaysAppend and ends with AdditionalOptions, neither of which
            // is declared in this class. The names between follow the property groups above, and
            // PreprocessorDefinitions is left out; GeneratePreprocessorText adds its defines
            // instead.
            switchOrderList.Add("AlwaysAppend");
            switchOrderList.Add("AdditionalIncludeDirectories");
            switchOrderList.Add("SystemIncludeDirectories");
            switchOrderList.Add("ForcedIncludeFiles");
            switchOrderList.Add("GenerateDebugInformation");
            switchOrderList.Add("InlineFunctionDebug");
            switchOrderList.Add("Warnings");
            switchOrderList.Add("TreatMessagesAsErrors");
            switchOrderList.Add("DisableSpecificWarnings");
            switchOrderList.Add("OptimizationLevel");
            switchOrderList.Add("FastMath");
            switchOrderList.Add("InstructionSet");
            switchOrderList.Add("InitializeBss");
            switchOrderList.Add("CppDialect");
            switchOrderList.Add("CppExceptions");
            switchOrderList.Add("RuntimeTypeInfo");
            switchOrderList.Add("PrecompiledHeader");
            switchOrderList.Add("PrecompiledHeaderOutputFile");
            switchOrderList.Add("AdditionalOptions");
        }

        /// <summary>
        /// Gets the appropriate preprocessor text required by the Arm tools.
        /// </summary>
        private String GeneratePreprocessorText()
        {
            // Returns an empty string when no defines were set, so GenerateCommandLineCommands can
            // append the result without checking it first.
            String[] defines = this.PreprocessorDefinitions;
            if (defines == null)
            {
                return "";
            }

            // The true argument asks CommandLineBuilder to quote values containing hyphens as well
            // as values containing spaces.
            CommandLineBuilder builder = new CommandLineBuilder(true);
            for (int i = 0; i < defines.Length; i++)
            {
                //MSBuild takes defined preprocessor items and processes them like an environment variable before compiler execution,
                //removing surrounding quotes first. Strip a single layer of quotes surrounding a define and expand the environment
                //variables contained within.
                if (defines[i].StartsWith("\"") && defines[i].EndsWith("\""))
                {
                    // When one pair of surrounding quotes is present, it is stripped before
                    // expansion. For example, "X=%V%" with V set to 5 becomes X=5, and the
                    // quoteless X=%V% takes the else branch to the same result. Variables with no
                    // environment value are left as written.
                    defines[i] = Environment.ExpandEnvironmentVariables(defines[i].Substring(1, defines[i].Length - 2));
                }
                else
                {
                    defines[i] = Environment.ExpandEnvironmentVariables(defines[i]);
                }
            }

            // A separate pass after expansion. Each define is appended as -D followed directly by
            // its text, so X=5 becomes -DX=5, and the builder puts spaces between entries and
            // skips null entries.
            foreach (string define in defines)
            {
                builder.AppendSwitchIfNotNull("-D", define);
            }
            return builder.ToString();
        }



        protected override string GenerateCommandLineCommands()
        {
            // Joins the base command text and the defines with a space, and Trim drops that space
            // when either part is empty; with no defines, the result is the base text with no
            // trailing space.
            return (base.GenerateCommandLineCommands() + " " + GeneratePreprocessorText()).Trim();
        }

        protected override void PostProcessSwitchList()
        {
            // Base processing runs first, so the removal below acts on the switch list the base
            // class has just prepared.
            base.PostProcessSwitchList();

            // The PrecompiledHeader entry is removed from ActiveToolSwitches only when
            // DistributedBuild and Distributable are both true and the property was set. The
            // PrecompiledHeaderOutputFile entry is left in place.
            if (DistributedBuild && Distributable && IsPropertySet("PrecompiledHeader"))
            {
                ActiveToolSwitches.Remove("PrecompiledHeader");
            }
        }

        protected override ArrayList SwitchOrderList
        {
            get
            {
                // Returns the list built in the constructor itself, not a copy.
                return switchOrderList;
            }
        }

        /// <summary>
        /// Name of the compiler executable this task runs.
        /// </summary>
        protected override string ToolName { get { return "psp2snc.exe"; } }

        /// <summary>
        /// Command, read and write tracking log names, each a single fixed file sharing the
        /// executable's base name.
        /// </summary>
        protected override string CommandTLogName { get { return "psp2snc.command.1.tlog"; } }

        protected override string[] ReadTLogNames { get { return new string[] { "psp2snc.read.1.tlog" }; } }

        protected override string[] WriteTLogNames { get { return new string[] { "psp2snc.write.1.tlog" }; } }
    }
}
