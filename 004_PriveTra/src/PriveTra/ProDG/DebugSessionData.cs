using System;
using System.Runtime.InteropServices;

//
// Debug session data, to provide a glue-interface by which
// interactive and callback calls for the ProDG Configuration dialog, are
// possible.
//
namespace PriveTra.ProDG
{
    //
    // Debug start-up types
    //
    [Guid("6335890B-1E99-4bae-9D8C-7AD8A3D1D4C2")]
    [ComVisible(true)]
    public enum DBGMODEFLAGS
    {
        Start       = 0,
        StepInto    = 1,
        RunToCursor = 2,
        /// <summary>
        /// Selected is 16 rather than the next value, which leaves it apart from the three start
        /// kinds in the low bits.
        /// </summary>
        Selected    = 16,
    }

    //
    // Debug detail
    // 
    class DebugSessionData
    {
        //
        // Debug type
        //
        public DebugSessionData()
        {
            // The defaults are empty strings and -1, so readers over COM get an empty value or -1
            // in place of null before any launch is recorded.
            dbgType = (uint)DBGMODEFLAGS.Start;
            exe = "";
            args = "";
            source = "";
            // -1 for line and offset means no cursor position is known.
            line = -1;
            offset = -1;
            working = "";
            mapping = "";
        }

        //
        // Data values
        //
        public uint dbgType
        {
            get;
            set;
        }

        public string  exe
        {
            get;
            set;
        }

        public string args
        {
            get;
            set;
        }

        public string source
        {
            get;
            set;
        }

        public long line
        {
            get;
            set;
        }

        public long offset
        {
            get;
            set;
        }

        public string working 
        { 
            get; 
            set; 
        }

        public string mapping
        {
            get;
            set;
        }
    };

    //
    // Core-Dump session data, NULL_PLATFORM indicates a normal session,
    // otherwise the platform of the core-dump session.
    // 
    class CoreDumpSessionData
    {
        public enum Platform
        {
            PSP2,
            /// <summary>
            /// NULL_PLATFORM is -1, so it can never collide with a real platform value, and it
            /// marks an ordinary, non-dump session.
            /// </summary>
            NULL_PLATFORM = -1
        };

        //
        // Core dump detail
        //
        public CoreDumpSessionData()
        {
            // Until a dump is requested the session counts as a normal one.
            platform = Platform.NULL_PLATFORM;
            dumpfile = "";
        }

        //
        // Data values
        //
        public Platform platform
        {
            get;
            set;
        }
        
        public string dumpfile
        {
            get;
            set;
        }
    };
}
