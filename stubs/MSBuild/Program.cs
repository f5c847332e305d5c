// Stand-in for MSBuild.exe, the .NET Framework's MSBuild that vsibuild finds through the registry
// (HKLM SOFTWARE\Microsoft\VisualStudio\SxS\VC7, FrameworkDir32\FrameworkVer32\MSBuild.exe).
// Hands its arguments on to `dotnet msbuild` unchanged and returns its exit code; the output goes
// to this program's own stdout/stderr.
using System;
using System.Diagnostics;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        // Mono splits a command line as a shell does: quote each argument and escape \ and ".
        string line = "msbuild " + string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
        var info = new ProcessStartInfo("dotnet", line) { UseShellExecute = false };
        using (var p = Process.Start(info))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
