using System;
using System.Collections.Generic;
using System.IO;

namespace BrineRel
{
    /// <summary>
    /// The rest of NGPDebug: PSVita debugging goes through the IDE's own debugger, launched by the
    /// debugger package (the add-in site it was given).
    /// </summary>
    partial class NGPDebug
    {
        private readonly PackageDebugger _debugger;

        public NGPDebug(BELRAVEL.IVSIAddinSite site)
        {
            _debugger = new PackageDebugger(site);
        }

        private PackageDebugger Debugger
        {
            get { return _debugger; }
        }

        // Object modules are a PS3 debugger feature; the IDE debugger has none to load.
        public void ObjectModuleLoad(List<string> paths)
        {
            System.Windows.Forms.MessageBox.Show(ResourceUtil.FormatResourceString("VSI_Platform_Cmd_Not_Imp_Format_Error", "DebuggerObjectModuleLoad", NGPPlatform.PLATFORM), ResourceUtil.GetString("VSI_Error_Capt"));
        }

        /// <summary>The IDE debugger as the package drives it.</summary>
        private class PackageDebugger
        {
            private readonly BELRAVEL.IVSIAddinSite _site;

            public PackageDebugger(BELRAVEL.IVSIAddinSite site)
            {
                _site = site;
            }

            public bool IsDebuggerRunning()
            {
                return DTEHelper.DTE.Mode == EnvDTE.vsIDEMode.vsIDEModeDebug;
            }

            public void BringWindowToFront()
            {
                DTEHelper.DTE.MainWindow.Activate();
            }

            public void CloseDebugger()
            {
                DTEHelper.DTE.Debugger.Stop(false);
            }

            public void OpenFiles(string pathlist)
            {
                foreach (string path in pathlist.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    DTEHelper.DTE.ItemOperations.OpenFile(path, EnvDTE.Constants.vsViewKindTextView);
            }

            // Launches the configuration the caller read its settings from, as the debug type and
            // cursor it was started with; a core dump configuration opens the dump session instead.
            public void Debug(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor,
                              string elfpath, bool execute, string projdir, string switches, string args, string includes,
                              bool iscoredump, string editAndContinue, bool remouseMode, bool remouseSendAll)
            {
                if (iscoredump)
                    _site.CoreDumpLaunch(config, false);
                else
                    _site.DebugLaunch(config, false, (int)type, cursor.File, cursor.Line, cursor.Offset);
            }
        }
    }
}
