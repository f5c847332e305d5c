using System;
using System.Runtime.InteropServices;

namespace PriveTra.ProDG
{
    //
    // Glue link that will be IDispatch for Tool interface. Marked as a normal
    // unmanaged COM-exposure.
    //
    [ComVisible(true)]
    [Guid("812527A5-5097-4c7a-9B9B-77A80CFE17A5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProDGGlueSite
    {
        //
        // Supporting the Glue interface, but also available via ActiveX
        // as well.
        //
        bool IsStartupProjectProDG();
        /// <summary>
        /// Failures here are caught by some package callers and not by others.
        /// </summary>
        string GetStartUpProjectExePath();

        //
        // Glue interface direct feeds to the ProDG Window
        //
        string GetStartUpProjectArgsRazor();
        /// <summary>
        /// This is forwarded unchanged by the package's Razor argument setter, and any exception is
        /// swallowed there.
        /// </summary>
        void SetStartUpProjectArgsRazor(string Args);
        bool GetStartUpProjectReboot();
        string GetWorkingDirectory();
        string GetTarget();
        string GetMappingFile();

        //
        // Offer up the DTE interface
        //
        object DTE
        {
            // The DTE is marshalled as IDispatch so late-bound clients can use it.
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
