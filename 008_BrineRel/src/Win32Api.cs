/*
 * Declares Windows API calls for duplicating and closing kernel handles and for reading a file's
 * version resource.
 */
using System;
using System.Runtime.InteropServices;
namespace BrineRel
{
    static class Win32Api
    {
        /// <summary>
        /// Passed as dwOptions, this makes DuplicateHandle ignore dwDesiredAccess and give the copy
        /// the source handle's access rights.
        /// </summary>
        internal const uint DUPLICATE_SAME_ACCESS = 2;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle, IntPtr hTargetProcessHandle, out IntPtr hTargetHandle, uint dwDesiredAccess, bool fInheritHandle, uint dwOptions);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("version.dll", SetLastError = true)]
        internal static extern bool GetFileVersionInfo(string filename, uint handle, uint len, IntPtr buffer);
        /// <summary>
        /// The size returned here is what the buffer passed to GetFileVersionInfo must hold before
        /// VerQueryValue can read from it.
        /// </summary>
        [DllImport("version.dll", SetLastError = true)]
        internal static extern uint GetFileVersionInfoSize(string filename, out uint handle);
        /// <summary>
        /// SetLastError is false, so the last Win32 error is not captured after this call fails.
        /// </summary>
        [DllImport("version.dll", SetLastError = false)]
        internal static extern bool VerQueryValue(IntPtr buffer, string subblock, out IntPtr blockbuffer, out uint len);
    }
}
