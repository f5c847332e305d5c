/*
 * Entry point that registers a console control handler, hands the arguments to VsiBuild for
 * parsing and running, and exits with the build's exit code. Any exception, including those
 * VsiBuild throws for bad arguments, prints its message if it has one, then the usage text, and
 * exits with 1. The control handler lets Ctrl+C, Ctrl+Break or closing the console call
 * VsiBuild.Closing before the process ends.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Reflection;

namespace BrineRel
{
    class Program
    {
        static VsiBuild _build;
        /// <summary>
        /// Held in a static field so the delegate passed to native code is not garbage-collected
        /// while Windows still holds the callback.
        /// </summary>
        static NativeMethods.HandlerRoutine _ctrlHandler;

        static void Main(string[] args)
        {
            try
            {
                _ctrlHandler = new NativeMethods.HandlerRoutine(ConsoleCtrlCheck);
                // Outside Windows NT, ConsoleSpecialKey is cast to CtrlTypes; ControlC is 0 and
                // ControlBreak is 1, matching CTRL_C_EVENT and CTRL_BREAK_EVENT.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    NativeMethods.SetConsoleCtrlHandler(_ctrlHandler, true);
                else
                    Console.CancelKeyPress += (s, e) => ConsoleCtrlCheck((NativeMethods.CtrlTypes)e.SpecialKey);

                // Running with no arguments is treated as an error so that only the usage text is
                // shown.
                if (args.Length == 0)
                {
                    throw new Exception("");
                }

                _build = new VsiBuild();
                _build.Setup(ref args);
                int retValue = _build.Go();

                Environment.Exit(retValue);
            }
            catch (Exception ex)
            {
                // Exceptions thrown with an empty message, as most argument errors are, skip
                // straight to the usage text.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine("\r\n");
                }

                DisplayUsage();
                Environment.Exit(1);
            }
        }

        private static bool ConsoleCtrlCheck(NativeMethods.CtrlTypes ctrlType)
        {
            switch (ctrlType)
            {
                case NativeMethods.CtrlTypes.CTRL_C_EVENT:
                case NativeMethods.CtrlTypes.CTRL_BREAK_EVENT:
                case NativeMethods.CtrlTypes.CTRL_CLOSE_EVENT:
                    // _build is null if the signal arrives before the VsiBuild object exists,
                    // leaving nothing to close.
                    if (_build != null)
                    {
                        _build.Closing();
                    }
                    break;
            }
            // Returning false lets the next handler, by default the one that ends the process,
            // still run; this handler only tidies up.
            return false;
        }

        private static void DisplayUsage()
        {
            Assembly thisExe = System.Reflection.Assembly.GetEntryAssembly();
            object[] AssemblyDescriptionAttributes = thisExe.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            object[] AssemblyCompanyAttributes = thisExe.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

            string exeFilename = Path.GetFileName(thisExe.Location);
            string exeName = Path.GetFileNameWithoutExtension(exeFilename);
            string exeVer = thisExe.GetName().Version.ToString();

            string description = (AssemblyDescriptionAttributes.Length > 0) ? ((AssemblyDescriptionAttribute)(AssemblyDescriptionAttributes[0])).Description : "";
            string copyright = (AssemblyCompanyAttributes.Length > 0) ? ((AssemblyCopyrightAttribute)(AssemblyCompanyAttributes[0])).Copyright : "";

            string text = exeName + " " + exeVer + " - " + description + "\n" + copyright + "\n\n" +
 "Usage: " + exeFilename + " < solutionfile.sln > < typeofbuild > [ solutionconfig ] [/project projectnameorfile [ /projectconfig name ] ] [ additional ]\n\n" +
 "Type of build:\n" +
 "/build    Ignored - Provided for compatibility with devenv\n" +
 "/rebuild  Rebuilds the Solution or given Project\n" +
 "/clean    Cleans the Solution or given Project\n" +
 "\n" +
 "Additional:\n" +
 "/distrib  Use any available distributed build system\n" +
 "/sn-dbs   Use the SN-DBS for builds\n" +
 "/incredi  Use IncrediBuild for builds\n" +
 "/out      Appends the build text to a specified file\n" +
 "/useenv   Use the PATH environment variable instead of IDE VC++ Directories\n";

            Console.WriteLine(text);
        }
    }
}
