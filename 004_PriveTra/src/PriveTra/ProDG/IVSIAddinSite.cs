using System;
using System.Runtime.InteropServices;

namespace PriveTra.ProDG
{
    //
    // Site interface through which the VSI add-in attaches to the package,
    // and hands over debug launch, attach and core-dump requests.
    //
    [ComVisible(true)]
    [Guid("DB5C11B5-1309-40D0-90D3-3E621CBE0C1E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVSIAddinSite
    {
        void VsiAddinAttach([In] [MarshalAs(UnmanagedType.Interface)] object pAddIface);
        /// <summary>
        /// The launch values are recorded first, so the glue interfaces can report them even if
        /// starting the debugger fails.
        /// </summary>
        void DebugLaunch(uint grfLaunch, [In] ref Guid clsidCustom, [In] ref Guid clsidPortSupplier, string Executable, string Args, string Target, string SourcePath, long Line, long CharOffset, string WorkingDir, string Mapping);
        void DebugAttach([In] ref Guid clsidCustom, [In] ref Guid clsidPortSupplier, string Target, ulong ProcessId);
        /// <summary>
        /// Both arguments are in/out; they are written only when the method returns true.
        /// </summary>
        bool WasCoreDumpInitiated([In] [Out] ref int Platform, [In] [Out] ref string DumpFile);
        void CoreDumpDebugProject([In] int Platform, [In] string DumpFile);
    }
}
