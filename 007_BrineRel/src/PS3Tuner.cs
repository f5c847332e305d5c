/*
 * Launches the PS3 tuner program for a project configuration without showing a window. ToolPath
 * builds the program path from the SN_PS3_PATH environment variable, and GetToolArgs builds the
 * command line from the configuration's debugger properties. Run echoes both to the debug output
 * pane, then starts the process. Each step catches its own exceptions, so a failure shows up as a
 * null path, null arguments or nothing happening, not as a thrown exception.
 */
using System;
using EnvDTE;
using System.IO;
using System.Text;

namespace BrineRel
{
    class PS3Tuner
    {
        public void Run(Configuration config)
        {
            try
            {
                string TunerPgm = ToolPath;
                string TunerArgs = GetToolArgs(config);
                // The program and its arguments are logged to the debug output pane before the
                // process starts.
                string debuggerCmdLine = string.Format("\"{0}\" {1}", TunerPgm, TunerArgs);
                string msg = string.Format("{0} {1}\n", System.IO.Path.GetFileName(TunerPgm), TunerArgs);
                DTEHelper.OutputText(msg, ResourceUtil.GetString("IDE_DebugOutputPane_Name"));
                using (System.Diagnostics.Process Tuner = new System.Diagnostics.Process())
                {
                    Tuner.StartInfo.FileName = TunerPgm;
                    Tuner.StartInfo.Arguments = TunerArgs;
                    Tuner.StartInfo.UseShellExecute = false;
                    Tuner.StartInfo.CreateNoWindow = true;
                    // Start returns once the process is launched; disposing the Process object
                    // afterwards does not stop the running tuner.
                    Tuner.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        public static string ToolPath
        {
            get
            {
                try
                {
                    // An unset variable gives null, so Trim throws and the getter returns null.
                    // Quotes and spaces are stripped from both ends, so "C:\sn" becomes C:\sn
                    // before bin\ps3tuner.exe is appended.
                    string toolpath = Environment.GetEnvironmentVariable("SN_PS3_PATH").Trim(new char[] { '\"', ' ' });
                    return Path.Combine(toolpath, "bin\\ps3tuner.exe");
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static bool IsInstalled
        {
            get
            {
                string path = ToolPath;
                return path != null && File.Exists(path);
            }
        }

        public static string GetToolArgs(Configuration config)
        {
            try
            {
                string debugPath = PS3DebuggerProperties.GetDebugExePath(config);
                string switches = PS3DebuggerProperties.GetTunerSwitches(config);
                string fileserve = PS3DebuggerProperties.GetFileServingDirectory(config);
                string homedir = PS3DebuggerProperties.GetHomeDirectory(config);
                string debugArgs = PS3DebuggerProperties.GetDebugArguments(config);

                // Parts go in this order: switches, -f serving dir, -h home dir, quoted
                // executable, then arguments, and each optional part is skipped when empty. For
                // example, switches -r and fileserve C:\fs with no other values give -r -f "C:\fs"
                // "C:\app.self". A null value throws on Length, so the method returns null.
                string cmdLine = "";
                if (switches.Length > 0) cmdLine += switches + " ";
                if (fileserve.Length > 0) cmdLine += string.Format("-f \"{0}\" ", fileserve);
                if (homedir.Length > 0) cmdLine += string.Format("-h \"{0}\" ", homedir);
                cmdLine += string.Format("\"{0}\" ", debugPath);
                if (debugArgs.Length > 0) cmdLine += debugArgs;

                return cmdLine.TrimEnd(); // in case there are no debugger arguments
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
