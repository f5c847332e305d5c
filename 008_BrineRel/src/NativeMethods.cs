/*
 * Declares the Win32 console control handler import and the event codes its callback receives; the
 * explicit 5 keeps each member equal to its Win32 code.
 */
using System.Runtime.InteropServices;

namespace BrineRel
{
    class NativeMethods
    {
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("Kernel32", SetLastError = true)]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);
    }
}
