namespace BrineRel {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class StringTable {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringTable() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BrineRel.StringTable", typeof(StringTable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string About_Assembler_Tool {
            get {
                return ResourceManager.GetString("About_Assembler_Tool", resourceCulture);
            }
        }

        internal static string About_Compiler_Tool {
            get {
                return ResourceManager.GetString("About_Compiler_Tool", resourceCulture);
            }
        }

        internal static string About_Debugger_Tool {
            get {
                return ResourceManager.GetString("About_Debugger_Tool", resourceCulture);
            }
        }

        internal static string About_Librarian_Tool {
            get {
                return ResourceManager.GetString("About_Librarian_Tool", resourceCulture);
            }
        }

        internal static string About_Linker_Tool {
            get {
                return ResourceManager.GetString("About_Linker_Tool", resourceCulture);
            }
        }

        internal static string About_NoVersionNum_Format_Text {
            get {
                return ResourceManager.GetString("About_NoVersionNum_Format_Text", resourceCulture);
            }
        }

        internal static string About_TargetManager_Tool {
            get {
                return ResourceManager.GetString("About_TargetManager_Tool", resourceCulture);
            }
        }

        internal static string About_Toolchain_Tool {
            get {
                return ResourceManager.GetString("About_Toolchain_Tool", resourceCulture);
            }
        }

        internal static string About_ToolMissing_Format_Text {
            get {
                return ResourceManager.GetString("About_ToolMissing_Format_Text", resourceCulture);
            }
        }

        internal static string About_ToolNotInstalled_Format_Text {
            get {
                return ResourceManager.GetString("About_ToolNotInstalled_Format_Text", resourceCulture);
            }
        }

        internal static string About_ToolsNotInstalledError {
            get {
                return ResourceManager.GetString("About_ToolsNotInstalledError", resourceCulture);
            }
        }

        internal static string About_ToolVersion_Format_Text {
            get {
                return ResourceManager.GetString("About_ToolVersion_Format_Text", resourceCulture);
            }
        }

        internal static string About_ToolVersionFile_Format_Text {
            get {
                return ResourceManager.GetString("About_ToolVersionFile_Format_Text", resourceCulture);
            }
        }

        internal static string About_Tuner_Tool {
            get {
                return ResourceManager.GetString("About_Tuner_Tool", resourceCulture);
            }
        }

        internal static string About_VersionX_Format_Text {
            get {
                return ResourceManager.GetString("About_VersionX_Format_Text", resourceCulture);
            }
        }

        internal static string Cmd_AboutDialog_Desc {
            get {
                return ResourceManager.GetString("Cmd_AboutDialog_Desc", resourceCulture);
            }
        }

        internal static string Cmd_BuildProjectDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_BuildProjectDistributed_Desc", resourceCulture);
            }
        }

        internal static string Cmd_BuildProjectOnlyDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_BuildProjectOnlyDistributed_Desc", resourceCulture);
            }
        }

        internal static string Cmd_BuildSolutionDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_BuildSolutionDistributed_Desc", resourceCulture);
            }
        }

        internal static string Cmd_DebuggerObjectModuleLoad_Desc {
            get {
                return ResourceManager.GetString("Cmd_DebuggerObjectModuleLoad_Desc", resourceCulture);
            }
        }

        internal static string Cmd_DisassembleFiles_Desc {
            get {
                return ResourceManager.GetString("Cmd_DisassembleFiles_Desc", resourceCulture);
            }
        }

        internal static string Cmd_LaunchTuner_Desc {
            get {
                return ResourceManager.GetString("Cmd_LaunchTuner_Desc", resourceCulture);
            }
        }

        internal static string Cmd_OpenDocumentInDebugger_Desc {
            get {
                return ResourceManager.GetString("Cmd_OpenDocumentInDebugger_Desc", resourceCulture);
            }
        }

        internal static string Cmd_OpenSelectionInDebugger_Desc {
            get {
                return ResourceManager.GetString("Cmd_OpenSelectionInDebugger_Desc", resourceCulture);
            }
        }

        internal static string Cmd_PreprocessFiles_Desc {
            get {
                return ResourceManager.GetString("Cmd_PreprocessFiles_Desc", resourceCulture);
            }
        }

        internal static string Cmd_RebuildProjectDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_RebuildProjectDistributed_Desc", resourceCulture);
            }
        }

        internal static string Cmd_RebuildProjectOnlyDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_RebuildProjectOnlyDistributed_Desc", resourceCulture);
            }
        }

        internal static string Cmd_RebuildSolutionDistributed_Desc {
            get {
                return ResourceManager.GetString("Cmd_RebuildSolutionDistributed_Desc", resourceCulture);
            }
        }

        internal static string Dbg_CantDebug_Capt {
            get {
                return ResourceManager.GetString("Dbg_CantDebug_Capt", resourceCulture);
            }
        }

        internal static string Dbg_ConfigNotDebug_Error {
            get {
                return ResourceManager.GetString("Dbg_ConfigNotDebug_Error", resourceCulture);
            }
        }

        internal static string Dbg_FailedDebugX_Format_Error {
            get {
                return ResourceManager.GetString("Dbg_FailedDebugX_Format_Error", resourceCulture);
            }
        }

        internal static string Dbg_PromptClose_Capt {
            get {
                return ResourceManager.GetString("Dbg_PromptClose_Capt", resourceCulture);
            }
        }

        internal static string Dbg_PromptClose_Text {
            get {
                return ResourceManager.GetString("Dbg_PromptClose_Text", resourceCulture);
            }
        }

        internal static string Dbg_PromptRestartDebug_Capt {
            get {
                return ResourceManager.GetString("Dbg_PromptRestartDebug_Capt", resourceCulture);
            }
        }

        internal static string Dbg_PromptRestartDebug_Text {
            get {
                return ResourceManager.GetString("Dbg_PromptRestartDebug_Text", resourceCulture);
            }
        }

        internal static string DbgPS3_CantDebugPRX_Error {
            get {
                return ResourceManager.GetString("DbgPS3_CantDebugPRX_Error", resourceCulture);
            }
        }

        internal static string DbgPS3_CantDebugSPU_Error {
            get {
                return ResourceManager.GetString("DbgPS3_CantDebugSPU_Error", resourceCulture);
            }
        }

        internal static string IDE_DebugOutputPane_Name {
            get {
                return ResourceManager.GetString("IDE_DebugOutputPane_Name", resourceCulture);
            }
        }

        internal static string Run_FailedRunX_Format_Error {
            get {
                return ResourceManager.GetString("Run_FailedRunX_Format_Error", resourceCulture);
            }
        }

        internal static string VSI_CantFindExeX_Format_Error {
            get {
                return ResourceManager.GetString("VSI_CantFindExeX_Format_Error", resourceCulture);
            }
        }

        internal static string VSI_CantOpenCmdBar_Error {
            get {
                return ResourceManager.GetString("VSI_CantOpenCmdBar_Error", resourceCulture);
            }
        }

        internal static string VSI_DisassembleX_Format_Text {
            get {
                return ResourceManager.GetString("VSI_DisassembleX_Format_Text", resourceCulture);
            }
        }

        internal static string VSI_Error_Capt {
            get {
                return ResourceManager.GetString("VSI_Error_Capt", resourceCulture);
            }
        }

        internal static string VSI_FailedToOpenFilePathX_Format_Error {
            get {
                return ResourceManager.GetString("VSI_FailedToOpenFilePathX_Format_Error", resourceCulture);
            }
        }

        internal static string VSI_Platform_Cmd_Not_Imp_Format_Error {
            get {
                return ResourceManager.GetString("VSI_Platform_Cmd_Not_Imp_Format_Error", resourceCulture);
            }
        }

        internal static string VSI_PreprocessX_Format_Text {
            get {
                return ResourceManager.GetString("VSI_PreprocessX_Format_Text", resourceCulture);
            }
        }
    }
}
