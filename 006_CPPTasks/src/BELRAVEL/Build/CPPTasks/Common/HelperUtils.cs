using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;

namespace BELRAVEL.Build.CPPTasks.Common
{
    class HelperUtils
    {
        public static int MAX_PATH = 260;

        #region Path manipulation functions and Macros

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int GetFullPathName(string target, int bufferLength, StringBuilder buffer, IntPtr mustBeZero);

        /// <summary>
        /// Try to locate the given executable using the PATH environment variable. If not found return
        /// empty string.
        /// </summary>
        /// <param name="filename">name of executable file to find</param>
        /// <returns>full path to executable file</returns>
        internal static string FindOnPath(string filename)
        {
            string path;
            try
            {
                path = Environment.GetEnvironmentVariable("PATH");
                // Empty entries from doubled or trailing semicolons are dropped.
                string[] paths = path.Split(new Char[] { Path.PathSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string pathElement in paths)
                {
                    // PATH entries may be quoted or padded with spaces, and both are trimmed
                    // before combining.
                    string pathElementStripped = pathElement.Trim(new char[] { '"', ' ' });
                    try
                    {
                        string exeFullPath = Path.Combine(pathElementStripped, filename);

                        if (File.Exists(exeFullPath))
                        {
                            return exeFullPath;
                        }
                    }
                    catch (Exception)
                    { // bad path could throw exception
                    }
                }
            }
            catch (Exception)
            {// no PATH variable? retrun empty
            }
            return "";
        }

        /// <summary>
        /// When given a directory path (absolute or relative) returns the absolute path with terminating backslash included if it existed in the given path.
        /// </summary>
        /// <param name="path">path to be converted to absolute path</param>
        /// <returns>absolute path that is returned in the specified format</returns>
        public static string NormalizePath(string path)
        {
            // kernel32 is Windows only; elsewhere the full path comes from .NET.
            if (Path.DirectorySeparatorChar != '\\') return Path.GetFullPath(path.Replace('\\', '/'));
            int errorCode = 0;
            int requiredBufferLength;
            int bufferLength = 0;
            requiredBufferLength = bufferLength = MAX_PATH;
            StringBuilder buffer = new StringBuilder(requiredBufferLength + 1);
            requiredBufferLength = HelperUtils.GetFullPathName(path, buffer.Capacity, buffer, IntPtr.Zero);
            errorCode = Marshal.GetLastWin32Error();

            // GetFullPathName returns the needed length including the terminator when the buffer
            // is too small, so a second call with that size is made; a result of 0 means failure.
            if (requiredBufferLength > bufferLength)
            {
                bufferLength = requiredBufferLength;
                buffer = new StringBuilder(requiredBufferLength + 1);
                requiredBufferLength = HelperUtils.GetFullPathName(path, buffer.Capacity, buffer, IntPtr.Zero);
                errorCode = Marshal.GetLastWin32Error();
            }

            if (requiredBufferLength <= 0)
            {
                // Turns the Win32 error into an HRESULT with facility Win32, e.g. error 3 becomes
                // 0x80070003, so ThrowExceptionForHR raises a matching exception.
                errorCode = unchecked((int)0x80070000) | errorCode;
                Marshal.ThrowExceptionForHR(errorCode);
                return null;
            }

            string normalizedPath;

            normalizedPath = buffer.ToString();
            // Results of MAX_PATH characters or more are not returned; the caller gets an empty
            // string instead.
            if (normalizedPath.Length >= HelperUtils.MAX_PATH)
            {
                return "";
            }

            normalizedPath = Path.Combine(normalizedPath, "");

            // For a UNC path, this scans past the server name to the first separator after the
            // leading double backslash.
            if (normalizedPath.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
            {
                int i = 2;
                for (; i < normalizedPath.Length; i++)
                {
                    if (normalizedPath[i].Equals('\\'))
                    {
                        i++;
                        break;
                    }
                }
                // A UNC path with only a server part, or a globalroot device path, is passed
                // through Path.GetFullPath again.
                if (i == normalizedPath.Length || normalizedPath.IndexOf("\\\\?\\globalroot", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    normalizedPath = Path.GetFullPath(normalizedPath);
                }
            }

            // When the result matches the input exactly, the caller's own string instance is
            // returned.
            if (string.Equals(normalizedPath, path, StringComparison.Ordinal))
            {
                normalizedPath = path;
            }

            return normalizedPath;
        }

        /// <summary>
        /// When given a filename will automatically add "" around it if it contained spaces, or return it unchanged.
        /// </summary>
        /// <param name="Path">filename to add quotes to</param>
        /// <returns>filename with quotes</returns>
        public static string AutoQuotePath(string Path)
        {
            // Only a space triggers quoting; a path that is already quoted and contains a space
            // gets a second pair of quotes.
            if (Path.Contains(" ")) return "\"" + Path + "\"";
            else return Path;
        }

        /// <summary>
        /// When given a filename with quotes will remove the quotes and return the raw filename.
        /// </summary>
        /// <param name="Path">filename to remove quotes from</param>
        /// <returns>filename without quotes</returns>
        public static string RemoveQuotesFromPath(string Path)
        {
            // Trim removes quotes at both ends only; quotes inside the path stay.
            if (Path.Contains("\"")) return Path.Trim(new char[] { '"' });
            else return Path;
        }

        /// <summary>
        /// Strips out the tailing slash from the path if it existed.
        /// </summary>
        /// <param name="Path">path to have the terminating path stripped</param>
        /// <returns>path without the terminating slash</returns>
        public static string StripTrailingSlash(string Path)
        {
            // Only one trailing backslash is removed, and forward slashes are left as they are.
            if (Path.EndsWith("\\"))
            {
                return Path.Substring(0, Path.Length - 1);
            }
            else
            {
                return Path;
            }
        }

        #endregion
    }
}
