using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;

namespace BrineRel
{
    /// <summary>The rest of Connect: the IDE event hooks and the post-build preprocess and disassemble steps.</summary>
    public partial class Connect
    {
        /// <summary>Hooks BeforeExecute of every IDE command, to take over the debug and build commands.</summary>
        private void RegisterForCommandEvents()
        {
            _CommandEvents = _dte.Events.get_CommandEvents("{00000000-0000-0000-0000-000000000000}", 0);
            _CommandEvents.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(OnBeforeExecute);
        }

        /// <summary>Hooks the build events; runs on every solution open, so the old hooks are removed first.</summary>
        private void RegisterForBuildEvents()
        {
            if (_BuildEvents != null)
            {
                _BuildEvents.OnBuildBegin -= new _dispBuildEvents_OnBuildBeginEventHandler(OnBuildBegin);
                _BuildEvents.OnBuildDone -= new _dispBuildEvents_OnBuildDoneEventHandler(OnBuildDone);
            }
            _BuildEvents = _dte.Events.BuildEvents;
            _BuildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(OnBuildBegin);
            _BuildEvents.OnBuildDone += new _dispBuildEvents_OnBuildDoneEventHandler(OnBuildDone);
        }

        /// <summary>Hooks the solution Opened event.</summary>
        private void RegisterForSolutionEvents()
        {
            _SolutionEvents = _dte.Events.SolutionEvents;
            _SolutionEvents.Opened += new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
        }

        /// <summary>After the preprocess compile: names and opens the .i file of each selected file.</summary>
        private void DoPreprocess(Configuration config)
        {
            IPlatformInfo platform = GetPlatformForConfig(config);
            Array files = DTEHelper.SelectedProjectFiles;
            if (platform == null || files == null) return;
            foreach (VCFile file in files)
            {
                VCFileConfiguration fcfg = (VCFileConfiguration)((IVCCollection)file.FileConfigurations).Item(DTEHelper.FullConfigurationName(config));
                string ifile = platform.GetPreprocessedFileName(fcfg);
                if (string.IsNullOrEmpty(ifile)) continue;
                DTEHelper.OutputText(ResourceUtil.FormatResourceString("VSI_PreprocessX_Format_Text", ifile));
                _dte.ItemOperations.OpenFile(ifile, Constants.vsViewKindTextView);
            }
        }

        /// <summary>After the compile: writes and opens the disassembly of each selected file.</summary>
        private void DoDisassemble(Configuration config)
        {
            IPlatformInfo platform = GetPlatformForConfig(config);
            Array files = DTEHelper.SelectedProjectFiles;
            if (platform == null || files == null) return;
            foreach (VCFile file in files)
            {
                VCFileConfiguration fcfg = (VCFileConfiguration)((IVCCollection)file.FileConfigurations).Item(DTEHelper.FullConfigurationName(config));
                string disasmfile;
                if (!platform.GetSnBinDisassembly(fcfg, out disasmfile)) continue;
                DTEHelper.OutputText(ResourceUtil.FormatResourceString("VSI_DisassembleX_Format_Text", disasmfile));
                _dte.ItemOperations.OpenFile(disasmfile, Constants.vsViewKindTextView);
            }
        }
    }
}
