/*
 * Runs a configuration's executable on the target through ps3run.exe, found under the folder in
 * SN_PS3_PATH, and can stream the tool's output into an IDE output pane. Run builds the command
 * line with GetToolArgs, echoes it to the debug output pane and starts the process without waiting
 * for it. Captured lines from both streams go through one handler. Failures inside Run's try block
 * are reported in message boxes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace BrineRel
{
    partial class PS3Execute : IPlatformExecuter
    {
        // Runs the specified app on the target ...
        public void Run(EnvDTE.Configuration config, bool captureout)
        {
            // Set before the try, so the catch can format its message even when reading the path
            // throws.
            string exepath = "";
            try
            {
                exepath = PS3DebuggerProperties.GetDebugExePath(config);
                if (File.Exists(exepath))
                {
                    string toolpath = ToolPath;
                    // Null if reading any setting fails, which is reported as a failed run.
                    string toolargs = GetToolArgs(config, captureout) ?? throw new InvalidOperationException();
                    string runmsg = string.Format("{0} {1}\n", Path.GetFileName(toolpath), toolargs);
                    DTEHelper.OutputText(runmsg, ResourceUtil.GetString("IDE_DebugOutputPane_Name"));

                    // Kept in a field so the process stays reachable after Run returns while its
                    // output handlers still run.
                    _runProc = new Process();
                    using (Type.GetType("Mono.Runtime") == null ? _runProc : null) // Mono stops the output reads when a Process is disposed
                    {
                        _runProc.StartInfo.FileName = toolpath;
                        _runProc.StartInfo.Arguments = toolargs;
                        _runProc.StartInfo.UseShellExecute = false;
                        _runProc.StartInfo.CreateNoWindow = true;
                        _runProc.StartInfo.RedirectStandardOutput = captureout;
                        _runProc.StartInfo.RedirectStandardError = captureout;
                        if (captureout)
                        {
                            DTEHelper.ClearOutputPane(OUTPUTPANE);
                            _runProc.StartInfo.StandardErrorEncoding = System.Text.Encoding.ASCII;
                            _runProc.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;
                            _runProc.StartInfo.RedirectStandardInput = true;
                            _runProc.ErrorDataReceived += new DataReceivedEventHandler(ReceiveStandardErrorData);
                            _runProc.OutputDataReceived += new DataReceivedEventHandler(ReceiveStandardOutputData);
                            _runProc.Start();
                            // Closing the redirected input at once means any read the tool makes
                            // from standard input sees end of stream.
                            _runProc.StandardInput.Close();
                            _runProc.BeginErrorReadLine();
                            _runProc.BeginOutputReadLine();
                        }
                        else
                        {
                            _runProc.Start();
                        }
                    }
                }
                else
                {
                    MessageBox.Show(ResourceUtil.FormatResourceString("VSI_CantFindExeX_Format_Error", exepath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                // Also reached when GetToolArgs returns null, or when SN_PS3_PATH is unset, since
                // Path.Combine throws on a null part.
                MessageBox.Show(ResourceUtil.FormatResourceString("Run_FailedRunX_Format_Error", exepath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Receive asynchrous error data...
        private void ReceiveStandardErrorData(Object sender, DataReceivedEventArgs e)
        {
            ReceiveStandardErrorOrOutputData(e);
        }

        // Receive asynchrous output data...
        private void ReceiveStandardOutputData(Object sender, DataReceivedEventArgs e)
        {
            ReceiveStandardErrorOrOutputData(e);
        }

        // Append data to output window...
        private void ReceiveStandardErrorOrOutputData(DataReceivedEventArgs e)
        {
            try
            {
                // A null Data marks the end of a stream; the other lines arrive without
                // terminators, so a newline is added back.
                if (e.Data != null)
                {
                    DTEHelper.OutputText(e.Data + "\n", OUTPUTPANE);
                }
            }
            catch { }
        }


        // Returns the tool path to use when running a process (security and file serving proxy tool)
        public static string ToolPath
        {
            get
            {
                string SN_PS3_PATH = Environment.GetEnvironmentVariable("SN_PS3_PATH");
                // The tool's existence is not checked here; a missing tool makes Process.Start
                // throw inside Run.
                return Path.Combine(SN_PS3_PATH, "bin\\ps3run.exe");
            }
        }

        // Tool arguments to launch an applicaiton
        public static string GetToolArgs(EnvDTE.Configuration config, bool captureout)
        {
            try
            {
                string elfpath = PS3DebuggerProperties.GetDebugExePath(config);
                string runswitches = PS3DebuggerProperties.GetRunSwitches(config);
                string fileservingdir = PS3DebuggerProperties.GetFileServingDirectory(config);
                string homedir = PS3DebuggerProperties.GetHomeDirectory(config);
                string runargs = PS3DebuggerProperties.GetDebugArguments(config);
                string toolargs = "";
                if (runswitches.Length > 0) toolargs += runswitches + " ";
                // -w and -p are added only when capturing, and only if the switches do not already
                // hold them followed by a space. Because a space is appended after the switches, a
                // trailing -w matches: switches -r -w become -r -w -p.
                if (captureout && !toolargs.Contains("-w ")) toolargs += "-w ";
                if (captureout && !toolargs.Contains("-p ")) toolargs += "-p ";
                // The file serving folder, the home folder and the elf path are always quoted. For
                // example, no switches, capture on, file serving folder D:\fs, no home folder, elf
                // D:\g.elf and no run arguments give -w -p -f "D:\fs" "D:\g.elf".
                if (fileservingdir.Length > 0) toolargs += string.Format("-f \"{0}\" ", fileservingdir);
                if (homedir.Length > 0) toolargs += string.Format("-h \"{0}\" ", homedir);
                toolargs += string.Format("\"{0}\" ", elfpath);
                if (runargs.Length > 0) toolargs += runargs;
                // An empty trim-character array makes TrimEnd strip trailing white space, removing
                // the space after the elf path when there are no run arguments.
                return toolargs.TrimEnd(new char[] { });
            }
            catch (Exception)
            {
                // Null means the settings could not be read.
                return null;
            }
        }
    }
}
