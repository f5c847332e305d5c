using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace BELRAVEL.Build.CPPTasks.Common
{
    /// <summary>
    /// Static path helpers used when building command lines. Each one returns its input unchanged
    /// when there is nothing to do, so callers can apply them unconditionally.
    /// </summary>
    internal class HelperUtils
    {
        // ----- (PS3) - Needed for fully-qualified PS3 output file paths -----
        public static int MAX_PATH = 260;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetFullPathName(String target, int bufferLength, StringBuilder buffer, IntPtr mustBeZero);

        /// <summary>
        /// Returns the full path of the first match, or "" when nothing is found. An absolute path
        /// is only checked for existence. A relative name is tried against each PATH entry in
        /// order, so earlier directories win.
        /// </summary>
        internal static String FindOnPath(String filename)
        {
            if (Path.IsPathRooted(filename))
            {
                if (!File.Exists(filename))
                {
                    return "";
                }
                return filename;
            }

            try
            {
                // A missing PATH makes Split throw on null. The outer catch turns that into ""
                // instead of failing the build.
                string[] paths = Environment.GetEnvironmentVariable("PATH").Split(new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string path in paths)
                {
                    try
                    {
                        // PATH entries may be quoted or padded, e.g. "\"C:\\Tools\" " becomes
                        // C:\Tools before combining. An entry with illegal characters only skips
                        // that entry.
                        String fullPath = Path.Combine(path.Trim(new char[] { '\"', ' ' }), filename);
                        if (File.Exists(fullPath))
                        {
                            return fullPath;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Auto add quote if need
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static String AutoQuotePath(String Path)
        {
            // The path is wrapped only when it has a space. An already-quoted path with a space
            // gets a second pair of quotes, so strip quotes first if unsure.
            if (Path.Contains(" "))
            {
                return "\"" + Path + "\"";
            }
            else
            {
                return Path;
            }
        }

        /// <summary>
        /// Remove the quotes(") from file path if has
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public static String RemoveQuotesFromPath(String Path)
        {
            if (Path.Contains("\""))
            {
                // Trim removes every leading and trailing quote but leaves embedded ones. For
                // example "\"\"a b\"" becomes a b.
                return Path.Trim(new char[] { '\"' });
            }
            else
            {
                return Path;
            }
        }
        
        public static string StripTrailingSlash(string Path)
        {
            // Only one trailing backslash is removed: "C:\\dir\\\\" becomes "C:\\dir\\". A forward
            // slash is left alone.
            if (Path.EndsWith("\\"))
            {
                return Path.Substring(0, Path.Length - 1);
            }
            else
            {
                return Path;
            }
        }

        // ----- (PS3) - GetFullPathName for PS3 file path handling -----
        public static string NormalizePath(string path)
        {
            // Calls the Win32 GetFullPathName directly rather than Path.GetFullPath. Result: ""
            // when the full path reaches MAX_PATH, and an exception when the API fails.
            // kernel32 is Windows only; elsewhere the full path comes from .NET.
            if (Path.DirectorySeparatorChar != '\\') return Path.GetFullPath(path.Replace('\\', '/'));
            int iLastError = 0;
            int iBufferLength = HelperUtils.MAX_PATH;
            StringBuilder fileNameBuffer = new StringBuilder(iBufferLength + 1);

            // The buffer holds MAX_PATH+1 chars. When the result does not fit, the API returns the
            // required size including the terminator, which triggers the retry below.
            int cchReturned = GetFullPathName(path, fileNameBuffer.Capacity, fileNameBuffer, IntPtr.Zero);

            // The last error must be read right after the P/Invoke, before any other call can
            // overwrite it.
            iLastError = Marshal.GetLastWin32Error();
            if (cchReturned > iBufferLength)
            {
                iBufferLength = cchReturned;
                fileNameBuffer = new StringBuilder(iBufferLength + 1);
                cchReturned = GetFullPathName(path, fileNameBuffer.Capacity, fileNameBuffer, IntPtr.Zero);
                iLastError = Marshal.GetLastWin32Error();
            }

            if (cchReturned <= 0)
            {
                // Builds an HRESULT from the Win32 code (FACILITY_WIN32 with the failure bit). For
                // example, error 2 becomes 0x80070002, which ThrowExceptionForHR turns into a
                // file-not-found exception. If the last error is 0, the HRESULT is 0x80070000.
                iLastError = unchecked((int)(0x80070000)) | iLastError;
                Marshal.ThrowExceptionForHR(iLastError);
                // Only reached if ThrowExceptionForHR does not throw.
                return null;
            }

            string currPath = fileNameBuffer.ToString();
            
            // Results of MAX_PATH (260) chars or more give "" rather than a path, so callers must
            // treat "" as too long.
            if (currPath.Length >= HelperUtils.MAX_PATH)
                return "";

            // Make sure the string ends in a trailing slash if the incoming path is a directory.
            currPath = System.IO.Path.Combine(currPath, "");

            // Path.GetFullPath doesn't actually resolve root file relationships correctly if the root of 
            // two paths is the same on UNC paths.  This causes a problem if you're trying to do a string
            // comparison between two paths.  To work around this, simply call Path.GetFullPath one more time
            // with the passed in value and this will be resolved.
            if (currPath.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
            {
                // Starts scanning after the leading "\\\\". The loop stops one past the first
                // backslash after the server name.
                int iPos = 2;
                // Skip the server and the path
                for (; iPos < currPath.Length; ++iPos)
                {
                    if (currPath[iPos].Equals('\\'))
                    {
                        ++iPos;
                        break;
                    }
                }

                if ((iPos == currPath.Length) // skipped server and path and there's nothing left.  
                    || (currPath.IndexOf(@"\\?\globalroot", StringComparison.OrdinalIgnoreCase) != -1)) // Junction to hard drive detected.
                {
                    currPath = System.IO.Path.GetFullPath(currPath);
                }
            }

            // The call to GetFullPathName will yield the exact same string as the incoming string, including whether or not 
            // the incoming string's path case was right or wrong.  We want the canonicalized path case, however.  Since there 
            // doesn't seem to be a better way of getting it, simply set it to the incoming string.  The canonicalized path case 
            // is returned by Path.GetFullPath.
            if (string.Equals(currPath, path, StringComparison.Ordinal))
            {
                // Comparison is case-sensitive. Equal strings just reuse the caller's instance.
                currPath = path;
            }

            return currPath;
        }
    }
}
