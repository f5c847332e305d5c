/*
 * Gives the test binary's folder and a new, uniquely named folder under the temp path. It also
 * runs a program from the test binary's folder under mono in a given folder and returns its exit
 * code plus its standard output followed by its standard error.
 */
using System;
using System.Diagnostics;
using System.IO;

// Runs one of the built programs under Mono, as a user starts it, and returns its exit code and output.
public static class ProcessRunner
{
    public static string BinDir => Path.GetDirectoryName(typeof(ProcessRunner).Assembly.Location);

    public static string NewTempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "tools-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static int Mono(string exe, string arguments, string workDir, out string output)
    {
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, exe) + "\" " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workDir,
        };
        // Mono keeps its registry emulation under the work folder, so registry values stay inside
        // the test's folder.
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(workDir, "registry");
        using (var p = Process.Start(info))
        {
            var err = p.StandardError.ReadToEndAsync();
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            output += err.Result;
            return p.ExitCode;
        }
    }
}
