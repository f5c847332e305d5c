/*
 * Checks that a solution file exists, ends in .sln and has a "# Visual Studio" header line, then
 * makes sure a 2010-format solution exists before handing it to VSSolution.ProcessSolution. A
 * pre-2010 solution is copied to a "_10" sibling, and devenv.com /Upgrade runs on the copy. The
 * copy is accepted only if its header then reads as 2010. Each expected failure is an
 * ApplicationException whose message is a resource key; ConvertSolution turns it into a localized
 * line on the console and returns false.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Text;

namespace VS10Convert
{
    class Converter
    {
        /// <summary>
        /// Only ApplicationException is caught here, so other exceptions, such as IO errors raised
        /// while processing the solution, reach the caller.
        /// </summary>
        public bool ConvertSolution(string solutionFile)
        {
            try
            {
                if (!File.Exists(solutionFile))
                    throw new ApplicationException("NoFile");

                // Lower-casing the extension lets "Game.SLN" pass as well as "Game.sln".
                if (Path.GetExtension(solutionFile).ToLower() != ".sln")
                    throw new ApplicationException("NotSolutionFile");

                // Besides returning false for an older version, this throws NotSolutionFile when
                // no header line is found at all.
                if (!IsVs2010Solution(solutionFile))
                {
                    string newSolution = GetNewSolutionPath(solutionFile);
                    // The copy is never overwritten; for C:\a\Game.sln the target is
                    // C:\a\Game_10.sln, and a leftover from an earlier run stops the conversion.
                    if (File.Exists(newSolution))
                        throw new ApplicationException("AlreadyExists");

                    if (ConvertPreVs2010Solution(solutionFile, newSolution))
                    {
                        // A zero exit code is not enough on its own, so the header of the upgraded
                        // copy is read again.
                        if (!IsVs2010Solution(newSolution))
                        {
                            // Deleting the failed copy lets a later run pass the AlreadyExists
                            // check.
                            File.Delete(newSolution);
                            throw new ApplicationException("ConvertFailed");
                        }

                        // Use new solution below.
                        solutionFile = newSolution;
                    }
                    else
                    {
                        // File.Delete does not throw when the copy was never created, for example
                        // when File.Copy itself failed.
                        File.Delete(newSolution);
                        throw new ApplicationException("ConvertFailed");
                    }
                }

                // From here solutionFile is either the original 2010 file or the upgraded copy; a
                // pre-2010 original is left untouched.
                VSSolution solution = new VSSolution(solutionFile);
                solution.ProcessSolution();
            }
            catch (ApplicationException e)
            {
                string msg = e.Message;
                string lmsg = msg;
                ResourceManager rm = new ResourceManager("VS10Convert.Resources", Assembly.GetExecutingAssembly());
                // GetString returns null for an unknown key, and then the raw message is printed.
                string condensed = rm.GetString(msg);
                if (!string.IsNullOrEmpty(condensed))
                    lmsg = condensed;

                System.Console.WriteLine("Error: " + lmsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops at the first line starting with "# Visual Studio". Only the exact text "# Visual
        /// Studio 2010" returns true, so "# Visual Studio 2008" returns false. A file with no such
        /// line throws instead of returning.
        /// </summary>
        protected bool IsVs2010Solution(string solutionFile)
        {
            bool isSolution = false;
            bool Is2010 = false;

            using (StreamReader reader = new StreamReader(solutionFile))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("# Visual Studio"))
                    {
                        isSolution = true;
                        if (line == "# Visual Studio 2010")
                        {
                            Is2010 = true;
                            break;
                        }
                        else
                            break;
                    }
                    line = reader.ReadLine();
                }
            }

            if (!isSolution)
                throw new ApplicationException("NotSolutionFile");

            return Is2010;
        }

        protected string GetDevenvDotCom10Path()
        {
            string progFilesPath = System.Environment.GetEnvironmentVariable("ProgramFiles");
            // The path is not checked here; if devenv.com is missing, process.Start throws and
            // ConvertPreVs2010Solution returns false.
            string devenvDotCom = progFilesPath + "\\Microsoft Visual Studio 10.0\\Common7\\IDE\\devenv.com";

            return devenvDotCom;
        }

        protected bool ConvertPreVs2010Solution(string originalSolution, string newSolution)
        {
            System.Console.WriteLine(string.Format("Original file: \"{0}\"", originalSolution));
            System.Console.WriteLine(string.Format("New 2010 file: \"{0}\"", newSolution));

            try
            {
                // File.Copy without overwrite throws if the target exists, which is reported as a
                // failed conversion.
                File.Copy(originalSolution, newSolution);
            }
            catch
            {
                return false;
            }

            string commandOutput = "";
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.FileName = GetDevenvDotCom10Path();
            // The solution path is quoted so that paths containing spaces reach devenv as one
            // argument.
            startInfo.Arguments = "\"" + newSolution + "\" /Upgrade";

            // Process to call devenv with our coversion command
            Process process = new Process();
            process.StartInfo = startInfo;

            try
            {
                try
                {
                    System.Console.WriteLine("Calling VS2010 to convert the Solution file and its projects...");
                    process.Start();
                    // Standard output is read to the end before WaitForExit, so a full output pipe
                    // cannot block the child while this process waits.
                    commandOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    System.Console.WriteLine("Done.");
                }
                catch
                {
                    return false;
                }

                // If all goes well with the devenv call the exit code is 0
                if (process.ExitCode == 0)
                    return true;
            }
            finally
            {
                // The finally block disposes the process on every exit path, including the early
                // return after a failed start.
                process.Dispose();
            }

            // The captured devenv output is printed only when the exit code is non-zero, to show
            // why the upgrade failed.
            System.Console.Write(commandOutput);
            return false;
        }

        /// <summary>
        /// Keeps the directory and extension and appends "_10" to the base name.
        /// </summary>
        protected string GetNewSolutionPath(string solutionFile)
        {
            // ie. change Example.sln to Example_10.sln
            return Path.Combine(Path.GetDirectoryName(solutionFile), Path.GetFileNameWithoutExtension(solutionFile) + "_10" + Path.GetExtension(solutionFile));
        }
    }
}
