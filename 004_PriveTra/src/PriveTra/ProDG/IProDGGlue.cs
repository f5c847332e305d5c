using System;
using System.Runtime.InteropServices;

//
// Type library COM definitions
//
namespace PriveTra.ProDG
{
    //
    // Provide this type library COM interface, so the VSI can get to hold of 
    // a ProDG Package object pointer in-process, and interface to the IDE through
    // DTE exposed COM.
    //
    [ComVisible(true)]
    [Guid("E6E95639-633D-41c2-AD64-87258D06FCF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProDGGlue
    {
        //
        // Services used by the IDE to track changes in mode
        //
        ProDGMode GetProDGMode();
        bool SetProDGMode(ProDGMode mode);

        //
        // Glue calls for the Debugger & Profiler location information
        //
        string GetExecutablePath();     // Flows argument #1 to outpx
        /// <summary>
        /// These values come from the last recorded launch and stay empty until one happens.
        /// </summary>
        string GetDebugArgs();          // Flows argument #2 to outpx
        /// <summary>
        /// The value is a DBGMODEFLAGS value passed through as a raw integer.
        /// </summary>
        UInt32 GetDebugMode();          // Not directly transferred to outpx, but active for Establish-debug only on some builds

        //
        // Temporary until APIs exposed in VS2010
        //
        bool IsStartupProjectProDG();
        string GetStartUpProjectExePath();

        //
        // Offer events
        //
        [return: MarshalAs(UnmanagedType.Interface)]
        Object GetEvents();

        //
        // Offer up the DTE interface
        //
        object DTE
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    //
    // Minimal extension/currency-updated version (2)
    //
    [ComVisible(true)]
    [Guid("E99FF8E3-E43A-4829-9231-D2E55471034C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProDGGlue2
    {
        //
        // Services used by the IDE to track changes in mode
        //
        ProDGMode ProDGMode
        {
            // This returns the same mode as GetProDGMode in the first interface.
            get;
        }

        bool SetProDGMode(ProDGMode mode);

        Object Events
        {
            // This is the same notifier object that GetEvents returns, so listeners see the same
            // events through either interface.
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        //
        // Offer up the DTE interface
        //
        object DTE
        {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }

    //
    // Extended IProDGGlue interface for miscellaneous debug-data, and new overloaded 
    // calls for core-dump session as well as conventional debug, so the Razor may
    // drive off useful information at any time, and so a normal IDE debug session
    // may include load/emulation of core-dump trigger-points
    //
    [ComVisible(true)]
    [Guid("F588A80E-CE75-4761-9484-809D6DF968DE")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProDGGlue_DebugSessionInfo
    {
        // Exe-path for executation, or core-dump
        string ExecutablePath
        {
            get;
        }

        // Argument list for executable, or core-dump
        string DebugArgs
        {
            get;
        }

        // Type of start-up: Start, Step-into, Run-to-cursor, Start-selected
        UInt32 DebugMode
        {
            get;
        }

        // Source-file, if known
        string CursorSourceFile
        {
            get;
        }

        // Line number, if known
        long CursorFileLine
        {
            // The value is -1 when the line is not known.
            get;
        }

        // Character offset, if known
        long CursorCharOffset
        {
            // The value is -1 when the offset is not known.
            get;
        }

        // Working directory if known
        string WorkingDirectory
        {
            get;
        }

        // Session has core-dump trigger sense, else normal executable
        bool CoreDumpSession
        {
            // This is true whenever a platform was set, whether from the command line or through
            // CoreDumpDebugProject.
            get;
        }

        // Mapping file, if known
        string MappingFile
        {
            get;
        }

        /// <summary>
        /// This runs through the add-in command, so it needs an attached add-in that supplies the
        /// DTE.
        /// </summary>
        bool AttachToProcess(string targetId, ulong processId);
    }

    //
    // Interface allows the pane of the ProDG Launch to be constructed within the SN Linker
    // development without direct dependence to pick-up, as it is the context of the project/solution that is needed only.
    // 
    // Also, absence of a COM call back by IDE is detected, a direct interface call can be performed whether the
    // IDE is currently available or not
    //
    [ComVisible(true)]
    [Guid("F6F7E2E6-0540-41c5-8F8B-41313E8775B0")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProDGGlue_RazorInfo
    {
        // Determines if the startup project has a ProDG purpose, referring also to the Debug-Start-Up-project if in debug mode
        bool IsStartupProjectProDG
        {
            // This is false when no add-in is attached or when the call fails.
            get;
        }

        // Full name-path of the exectuable
        string StartUpProjectExePath
        {
            get;
        }

        // Start-up problem arguments, either direct or referring to the core-dump input file
        string StartUpProjectArgsRazor
        {
            get;
            // The setter does nothing while no add-in is attached.
            set;
        }

        // If the tick-box for initial reboot is set or not
        bool StartUpProjectReboot
        {
            get;
        }

        // Working directory for development, if used
        string WorkingDirectory
        {
            get;
        }

        // Target destination for development, if used
        string Target
        {
            get;
        }

        // Mapping file if used
        string MappingFile
        {
            get;
        }
    } 
}
