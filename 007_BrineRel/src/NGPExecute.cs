/*
 * Launches a configuration's executable on a target through an external run tool, and can stream
 * that tool's output into an IDE output pane. Run skips core dumps, builds the command line with
 * GetToolArgs, echoes it to the debug output pane, then starts the tool found by ToolPath without
 * waiting for it. When output is captured, lines from both streams go through one handler.
 * Failures inside Run's try block become error message boxes.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace BrineRel
{
    partial class NGPExecute : IPlatformExecuter
    {
        #region Interface Methods...

        // Runs the specified application on the target...
        public void Run(EnvDTE.Configuration config, bool captureout)
        {

            if(NGPDebuggerProperties.GetIsCoreDump(config)) return;  // well we never really need to "run" a core dump module...


            // Set before the try, so the catch can still format its message when reading the path
            // throws.
            string exepath = "";
            try
            {
                exepath = NGPDebuggerProperties.GetDebugExePath(config);
                if(File.Exists(exepath))
                {
                    string toolpath = ToolPath;
                    // Null if reading a setting fails, which is reported as a failed run.
                    string toolargs = GetToolArgs(config, captureout) ?? throw new InvalidOperationException();
                    string runmsg = string.Format("{0} {1}\n", Path.GetFileName(toolpath), toolargs);
                    DTEHelper.OutputText(runmsg, ResourceUtil.GetString("IDE_DebugOutputPane_Name")); 

                    // Kept in a field rather than a local, so the process stays reachable after
                    // Run returns while its output handlers still fire.
                    _runProc = new Process();
                    // Outside Mono, the Process object is disposed when this block ends, right
                    // after the tool starts. Under Mono the expression is null, which a using
                    // statement accepts and then disposes nothing.
                    using (Type.GetType("Mono.Runtime") == null ? _runProc : null) // Mono stops the output reads when a Process is disposed
                    {
                        _runProc.StartInfo.FileName = toolpath;
                        _runProc.StartInfo.Arguments = toolargs;
                        _runProc.StartInfo.UseShellExecute = false;
                        _runProc.StartInfo.CreateNoWindow = true;
                        _runProc.StartInfo.RedirectStandardOutput = captureout;
                        _runProc.StartInfo.RedirectStandardError = captureout;
                        // Encodings, redirects and handlers must all be set before Start, and the
                        // asynchronous reads can begin only after it.
                        if(captureout)
                        {
                            DTEHelper.ClearOutputPane(OUTPUTPANE);
                            _runProc.StartInfo.StandardErrorEncoding = System.Text.Encoding.ASCII;
                            _runProc.StartInfo.StandardOutputEncoding = System.Text.Encoding.ASCII;
                            _runProc.StartInfo.RedirectStandardInput = true;
                            _runProc.ErrorDataReceived += new DataReceivedEventHandler(ReceiveStandardErrorData);
                            _runProc.OutputDataReceived += new DataReceivedEventHandler(ReceiveStandardOutputData);
                            _runProc.Start();
                            // Closing the redirected input right away means any read the tool
                            // makes from its standard input gets end of stream.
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
            catch(Exception)
            {
                // Also reached when GetToolArgs returns null, or when ToolPath throws because its
                // environment variable is unset.
                MessageBox.Show(ResourceUtil.FormatResourceString("Run_FailedRunX_Format_Error", exepath), ResourceUtil.GetString("VSI_Error_Capt"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Private Events and Functions...
        // Receive asynchrous error data...
        private void ReceiveStandardErrorData(Object sender, DataReceivedEventArgs e)
        {
            // Both streams feed the same method, so error and output lines share one pane in the
            // order they arrive.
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
                // A null Data marks the end of a stream; the other lines arrive without their
                // terminators, so a newline is added back.
                if(e.Data != null) 
                {
                    DTEHelper.OutputText(e.Data + "\n", OUTPUTPANE);
                }
            }
            catch(Exception e1) { }
        }

        #endregion

        #region Private Properties and Methods...

        // Returns the tool path to use when running a process (security and file serving proxy tool)
        public static string ToolPath
        {
            get
            {
                // If BELRAVEL_ROOT_DIR is not set, Path.Combine throws on the null value and the
                // caller's error handler runs.
                string psp2runpath = Path.Combine(Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR"), @"PSP2\Tools\Target Manager Server\bin\psp2run.exe");
                // Whether the tool exists is not checked here; if it is absent, Process.Start in
                // Run throws and a failed-run message is shown.
                return psp2runpath;
            }
        }

        // Tool arguments to launch an applicaiton
        public static string GetToolArgs(EnvDTE.Configuration config, bool captureout)
        {
            // Every setting is read inside the try, so a failure on any one of them gives null
            // instead of a partial command line.
            try
            {
                string elfpath = NGPDebuggerProperties.GetDebugExePath(config);
                string runswitches = NGPDebuggerProperties.GetRunSwitches(config);
                bool reboot = NGPDebuggerProperties.GetDebugReboot(config);
                string target = NGPDebuggerProperties.GetDebugTarget(config);
                string workingDirectory = NGPDebuggerProperties.GetWorkingDirectory(config);
                string mappingFile = NGPDebuggerProperties.GetMappingFile(config);
                string runargs = NGPDebuggerProperties.GetDebugArguments(config);
                string toolargs = "";
                // Parts are appended in a fixed order, each followed by one space: switches, /r,
                // /t:, /workingDirectory:, /mappingFile:, /console, /elf, then the run arguments.
                if(runswitches.Length > 0)
                    toolargs += runswitches+" ";
                if(reboot)
                    toolargs += "/r ";
                if (target.Length > 0)
                {
                    // Only values containing a space are quoted. For example, reboot on, capture
                    // on, target My Kit, elf path C:\a b\app.elf and everything else empty give /r
                    // /t:"My Kit" /console /elf "C:\a b\app.elf".
                    if (target.Contains(" "))
                        target = "\"" + target + "\"";
                    toolargs += String.Format("/t:{0} ", target);
                }
                if (workingDirectory.Length > 0)
                { 
                    if (workingDirectory.Contains(" "))
                        workingDirectory = "\"" + workingDirectory + "\"";
                    toolargs += String.Format("/workingDirectory:{0} ", workingDirectory);
                }
                if (mappingFile.Length > 0)
                {
                    if (mappingFile.Contains(" "))
                        mappingFile = "\"" + mappingFile + "\"";
                    toolargs += String.Format("/mappingFile:{0} ", mappingFile);
                }
                if (captureout)
                    toolargs += "/console ";
                if (elfpath.Contains(" "))
                    elfpath = "\"" + elfpath + "\"";
                toolargs += String.Format("/elf {0} ", elfpath);
                if(runargs.Length > 0)
                    toolargs += runargs;
                // An empty trim-character array makes TrimEnd remove trailing white space, which
                // drops the space left after the elf path when there are no run arguments.
                return toolargs.TrimEnd(new char[] {});
            }
            catch(Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
