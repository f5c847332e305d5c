using System;
using System.Runtime.InteropServices;

namespace BELRAVEL
{
    /// <summary>
    /// Site through which the add-in hands debug launch, core-dump and attach requests to the
    /// package. Declared here once: the package implements it and the add-in casts the loaded
    /// package to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A0537E6-4B1D-4944-898B-32B015B61626")]
    public interface IVSIAddinSite
    {
        bool GetVsCommandLineOption(string Name, out string OptionValue);
        void DebugLaunch(EnvDTE.Configuration Config, bool Selected, int iType, string CursorFile, int CursorLine, int CursorOffset);
        void CoreDumpLaunch(EnvDTE.Configuration Config, bool Selected);
        void DebugAttach(string Target, int ProcessId);
    }
}
