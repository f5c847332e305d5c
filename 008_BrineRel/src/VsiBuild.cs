/*
 * Parses a command line naming a Visual Studio solution and build options, then runs MSBuild on it
 * with a matching argument string and returns MSBuild's exit code. Setup must be called before Go:
 * it fills the private fields that Go reads, may open the output file, and throws for any bad
 * argument, often with an empty message. Go can start a distributed build session through
 * DistributedBuild, falling back to a local build when the session does not start. When an output
 * file is given, every line MSBuild prints goes to both the console and the file. Closing stops
 * the session and closes the file; Go calls it on the way out, and the console control handler may
 * call it as well.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;

using Microsoft.Win32;

namespace BrineRel
{
    class VsiBuild
    {
        /// <summary>
        /// args[0] must be an existing file whose extension is exactly ".sln"; the comparison is
        /// case-sensitive, so "X.SLN" is rejected. Every path either returns 0 or throws.
        /// </summary>
        public int Setup(ref string[] args)
        {
            if (args[0].StartsWith("/") || args[0].StartsWith("-"))
            {
                throw new Exception("");
            }

            _solpath = args[0];
            if (!File.Exists(_solpath))
            {
                throw new Exception("");
            }
            if (Path.GetExtension(_solpath) != ".sln")
            {
                throw new Exception("");
            }

            for (int i = 1; i < args.Length; i++)
            {
                // Only switch matching uses this lower-cased copy; project names, configurations
                // and file paths are taken from args[i] as typed.
                string a = args[i].ToLower();

                #region Process Switch (with slash/dash) arguments
                bool switchArg = false;
                // Words without a slash or dash still match the switch names below, so "rebuild"
                // acts like "/rebuild". Once a project or solution configuration is set, any plain
                // word throws: "x.sln Debug /project p" works, but "x.sln /project p Debug" and
                // "x.sln Debug Release" fail.
                if (a.StartsWith("/") || a.StartsWith("-"))
                {
                    a = a.Substring(1);
                    switchArg = true;
                }
                else if (!string.IsNullOrEmpty(_project) || !string.IsNullOrEmpty(_solconf))
                {
                    throw new Exception("");
                }

                switch (a) {
                    case "build":
                        // Build is MSBuild's default target, so this switch adds nothing to the
                        // command.
                        continue;

                    case "rebuild":
                        // If both /rebuild and /clean are given, Go applies rebuild only.
                        _rebuild = true;
                        continue;

                    case "clean":
                        _clean = true;
                        continue;

                    case "useenv":
                        _useenv = true;
                        continue;

                    case "project":
                        // The value is the next argument, consumed by advancing i, so it may
                        // itself start with a slash.
                        if (i + 1 >= args.Length)
                        {
                            throw new Exception("A project name or file must be specified after the " + args[i] + " switch.");
                        }
                        // Giving the switch a second time is rejected.
                        if (! String.IsNullOrEmpty(_project))
                        {
                            throw new Exception("");
                        }
                        ++i;
                        _project = args[i];
                        continue;

                    case "projectconfig":
                        if (i + 1 >= args.Length)
                        {
                            throw new Exception("A project configuration or file must be specified after the " + args[i] + " switch.");
                        }
                        if (! String.IsNullOrEmpty(_prjconf))
                        {
                            throw new Exception("");
                        }
                        ++i;
                        _prjconf = args[i];
                        continue;

                    case "sn-dbs":
                    case "dbs":
                        // An explicit system that is not installed throws instead of falling back
                        // to a local build.
                        if (! DistributedBuild.IsSnDbsV2Installed)
                        {
                            throw new Exception("SN-DBS is not installed");
                        }
                        _distrib = DistributedBuild.Type.DBS;
                        continue;
                            
                    case "incredi":
                        if (! DistributedBuild.IsIncrediBuildInstalled)
                        {
                            throw new Exception("Incredibuild is not installed");
                        }
                        _distrib = DistributedBuild.Type.XGE;
                        continue;

                    // With both systems installed, the stored DistribSystemPref setting decides,
                    // defaulting to DBS; with neither, the build runs locally after a console
                    // note.
                    case "distrib":
                        bool isDbsPresent = DistributedBuild.IsSnDbsV2Installed;
                        bool isXgePresent = DistributedBuild.IsIncrediBuildInstalled;
                        if (!isDbsPresent && isXgePresent)
                        {
                            _distrib = DistributedBuild.Type.XGE;
                        }
                        else if (isDbsPresent && !isXgePresent)
                        {
                            _distrib = DistributedBuild.Type.DBS;
                        }
                        else if (isDbsPresent && isXgePresent)
                        {
                            _distrib = (DistributedBuild.Type)GlobalSettings.GetVsiSettingOrDefaultValue(GlobalSettings.ID.DistribSystemPref);
                        }
                        else
                        {
                            Console.WriteLine("No distributed build systems installed.");
                            _distrib = DistributedBuild.Type.LOCAL;
                        }
                        continue;

                    case "out":
                        if (i + 1 >= args.Length)
                        {
                            throw new Exception("An file path must be specified after the " + args[i] + " switch.");
                        }
                         if (!String.IsNullOrEmpty(_outpath))
                        {
                            throw new Exception("");
                        }
                        ++i;
                        _outpath = args[i];
                        try
                        {
                            // Opened for appending in ASCII; if opening fails, the error's message
                            // is rethrown so Main prints it before the usage text.
                            _outwriter = new StreamWriter(_outpath, true, Encoding.ASCII);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(e.Message);
                        }
                        continue;

                    default:
                        // Unknown switches are rejected; a plain word breaks out of the switch and
                        // becomes the solution configuration.
                        if (switchArg)
                        {
                            throw new Exception("");
                        }
                        break;
                }
                #endregion

                // Stored as given, so a value like "Debug|Win32" is split into configuration and
                // platform later by Go.
                _solconf = args[i];
            }

            return 0;
        }

        public int Go()
        {
            int exitCode = -1;

            // A project ending in ".vcxproj" (case-sensitive) is built directly; any other
            // /project value is not passed to MSBuild, and the whole solution is built.
            string args = string.Format("\"{0}\"", (_project.EndsWith(".vcxproj")) ? _project : _solpath);
            if (_rebuild)
            {
                args += " /t:rebuild";
            }
            else if (_clean)
            {
                args += " /t:clean";
            }
            // /projectconfig overrides the solution configuration. "Release|x64" splits at the
            // first "|" into Configuration="Release" and Platform="x64"; a value with no "|" sets
            // only Configuration.
            string conf = (!string.IsNullOrEmpty(_prjconf)) ? _prjconf : _solconf;
            string plat = "";
            if (conf.Contains("|"))
            {
                int slash = conf.IndexOf('|');
                plat = conf.Substring(slash + 1);
                conf = conf.Substring(0, slash);
            }
            if (!string.IsNullOrEmpty(conf))
            {
                args += " /p:Configuration=\"" + conf + "\"";
            }
            if (!string.IsNullOrEmpty(plat))
            {
                args += " /p:Platform=\"" + plat + "\"";
            }
            if (_useenv)
            {
                args += " /p:useenv=true";
            }
            // /nr:false stops MSBuild worker nodes from staying alive after the build; the
            // verbosity letter comes from Visual Studio's per-user registry setting.
            args += " /nologo /nr:false /v:" + Verbosity;
            // Local builds use Visual Studio's concurrent-build limit; distributed ones use the
            // MaxDistribBuildProjs setting, 30 by default.
            int concurrent = _distrib == DistributedBuild.Type.LOCAL ? MaxConcurrentBuilds : MaxDistributedBuilds;
            args += string.Format(" /m:{0}", concurrent);
            try
            {
                if (_distrib != DistributedBuild.Type.LOCAL)
                {
                    string projectname = Path.GetFileNameWithoutExtension(_solpath);
                    _distribsession = DistributedBuild.CreateNewBuildSession(_distrib, "", projectname);
                    string startMsgPrefix = "DBS:";
                    if (_distrib == DistributedBuild.Type.XGE)
                    {
                        startMsgPrefix = "XGE:";
                    }
                    // The session ID is prefixed with "DBS:" or "XGE:" according to the chosen
                    // system.
                    string dtbId = startMsgPrefix + _distribsession.ID;
                    // These properties are added before Start. If the session fails to start, they
                    // are cut off again, with the distributed /m, for the local build.
                    args += " /p:DistributedBuild=true /p:DistributedBuildId=" + dtbId;
                    if (!_distribsession.Start())
                    {
                        // fall back on local build
                        _distribsession = null;
                        // For example, "... /m:30 /p:DistributedBuild=true
                        // /p:DistributedBuildId=DBS:<id>" becomes "... /m:8" when the local limit
                        // is 8.
                        args = args.Substring(0, args.LastIndexOf(" /m:")) + string.Format(" /m:{0}", MaxConcurrentBuilds);

                        Console.WriteLine("Failed to start distributed bild system. Performing local build.");
                        _distrib = DistributedBuild.Type.LOCAL;
                    }
                }

                // Without an output path, MSBuild writes straight to this console and nothing is
                // redirected.
                bool writefile = ! string.IsNullOrEmpty(_outpath);

                using (Process Trg = new Process())
                {
                    Trg.StartInfo.UseShellExecute = false;
                    // MsBuildPath throws when MSBuild cannot be found; the finally block still
                    // runs Closing.
                    Trg.StartInfo.FileName = MsBuildPath();
                    Trg.StartInfo.Arguments = args;

                    if (writefile)
                    {
                        // Redirect the output so that it can also be written to the file.
                        Trg.StartInfo.RedirectStandardOutput = true;
                        Trg.StartInfo.RedirectStandardError = true;
                        Trg.StartInfo.StandardErrorEncoding = Encoding.ASCII;
                        Trg.StartInfo.StandardOutputEncoding = Encoding.ASCII;
                        // Input is redirected and closed right after start, so MSBuild sees end of
                        // input rather than reading the console.
                        Trg.StartInfo.RedirectStandardInput = true;

                        // Attach the output handlers
                        Trg.ErrorDataReceived += new DataReceivedEventHandler(ReceiveStandardErrorData);
                        // The handlers are attached before the asynchronous reads begin, so no
                        // line is raised without a listener.
                        Trg.OutputDataReceived += new DataReceivedEventHandler(ReceiveStandardOutputData);

                        if (Trg.Start())
                        {
                            // Close the redirected input.
                            Trg.StandardInput.Close();

                            // Asynchronously read the standard output.
                            Trg.BeginErrorReadLine();
                            Trg.BeginOutputReadLine();

                            // Wait for process running to finish
                            Trg.WaitForExit();

                            // WaitForExit with no timeout also waits for the asynchronous output
                            // to drain, so every line reaches the file before Closing closes it.
                            // If Start returns false, the exit code stays -1.
                            exitCode = Trg.ExitCode;
                        }
                    }
                    else if (Trg.Start())
                    {
                        // Wait for process running to finish
                        Trg.WaitForExit();

                        exitCode = Trg.ExitCode;
                    }
                }
            }
            finally
            {
                // Runs on every path, including exceptions, so any session is stopped and the file
                // closed.
                Closing();
            }

            return exitCode;
        }

        public void Closing()
        {
            // Can run from Go's finally and from the console control handler, so it may be called
            // more than once.
            if (_distribsession != null)
            {
                _distribsession.Stop(false);
            }

            if (_outwriter != null)
            {
                _outwriter.Close();
            }
        }

        private static string MsBuildPath()
        {
            const string VCREG = @"SOFTWARE\Microsoft\VisualStudio\SxS\VC7";
            string dir = "";
            string ver = "";

            RegistryKey rk;
            try
            {
                // Reads the 32-bit .NET Framework folder and version that Visual Studio registers;
                // a missing value makes ToString throw, which is rethrown with the registry error
                // text.
                using (rk = Registry.LocalMachine.OpenSubKey(VCREG, false))
                if (rk != null)
                {
                    dir = rk.GetValue("FrameworkDir32").ToString();
                    ver = rk.GetValue("FrameworkVer32").ToString();
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error: Failure getting path to MSBuild executable from the registry. " + ex.Message);
            }

            // If the key is absent, both parts are empty and the path is two backslashes followed
            // by MSBuild.exe, which the File.Exists check below rejects.
            string msbuildPath = dir + "\\" + ver + "\\MSBuild.exe";

            if (File.Exists(msbuildPath))
            {
                return msbuildPath;
            }
            else
            {
                throw new Exception(string.Format("Error: MSBuild not found at the expected location: \"{0}\"", msbuildPath));
            }
        }
        
        /// <summary>
        /// Uses Visual Studio's per-user MaxConcurrentBuilds value; if it is missing or not an int,
        /// the cast throws and the processor count is used, e.g. NUMBER_OF_PROCESSORS=8 gives /m:8,
        /// and 1 if that cannot be parsed.
        /// </summary>
        private static int MaxConcurrentBuilds
        {
            get
            {
                try
                {
                    using RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\10.0\General");
                    if (rk != null)
                    {
                        return (int)rk.GetValue("MaxConcurrentBuilds");
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    return int.Parse(Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS"));
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        private static string Verbosity
        {
            get
            {
                string verb = "m";
                try
                {
                    using RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\10.0\General");
                    if (rk != null)
                    {
                        // A missing or non-integer value throws on this cast and leaves "m";
                        // integers outside 0 to 4 also keep "m".
                        int currVerb = (int)rk.GetValue("MSBuildLoggerVerbosity");
                        switch (currVerb)
                        {
                            case 0: // Quiet
                                verb = "q";
                                break;
                            case 1: // Minimal
                                verb = "m";
                                break;
                            case 2: // Normal
                                verb = "n";
                                break;
                            case 3: // Detailed
                                verb = "d";
                                break;
                            case 4: // Diagnostic
                                verb = "diag";
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }
                return verb;
            }
        }

        private static int MaxDistributedBuilds
        {
            get
            {
                try
                {
                    int paralProjs = (int)GlobalSettings.GetVsiSettingOrDefaultValue(
                                            GlobalSettings.ID.MaxDistribBuildProjs);
                    // A stored 0 becomes 1; a stored value that is not a boxed int fails the cast
                    // and falls back to the local limit.
                    return paralProjs == 0 ? 1 : paralProjs;
                }
                catch (System.Exception)
                {
                    return MaxConcurrentBuilds;
                }
            }
        }

        private void ReceiveStandardErrorData(object sender, DataReceivedEventArgs e)
        {
            ReceiveStandardErrorOrOutputData(e);
        }

        private void ReceiveStandardOutputData(object sender, DataReceivedEventArgs e)
        {
            ReceiveStandardErrorOrOutputData(e);
        }

        /// <summary>
        /// Called on thread-pool threads for both streams, so stdout and stderr lines can
        /// interleave in the file; each line is written whole under a lock. Write errors are
        /// swallowed so that logging never stops the build.
        /// </summary>
        private void ReceiveStandardErrorOrOutputData(DataReceivedEventArgs e)
        {
            try
            {
                // Data is null when a stream ends, and that event is skipped.
                if (e.Data != null)
                {
                    lock (_outwriter)
                    {
                        Console.WriteLine(e.Data);
                        _outwriter.WriteLine(e.Data);
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        #region Data members
        private string _solpath  = "";
        private string _solconf  = "";
        /// <summary>
        /// An empty string means no project was given; Go calls EndsWith on it, so it must not be
        /// null.
        /// </summary>
        private string _project  = "";
        private string _prjconf  = "";

        private string _outpath = "";
        /// <summary>
        /// Opened by Setup only for /out; the output handlers that write to it are attached only in
        /// that case.
        /// </summary>
        private StreamWriter _outwriter;

        private bool   _rebuild  = false;
        private bool   _clean    = false;
        private bool   _useenv   = false;

        /// <summary>
        /// Stays LOCAL unless a distributed switch is given; Go resets it to LOCAL when the session
        /// fails to start.
        /// </summary>
        DistributedBuild.Type _distrib = DistributedBuild.Type.LOCAL;
        /// <summary>
        /// Cleared when Start fails, so Closing does not stop a session that never started.
        /// </summary>
        DistributedBuild.BuildSession _distribsession = null;
        #endregion
    }
}
