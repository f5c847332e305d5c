/*
 * Runs vsibuild.exe under Mono as a child process against a two-project solution whose projects
 * are small MSBuild scripts. Each test checks the exit code, the console and log output, and which
 * marker files the builds left. Every test gets its own folder holding the solution, the projects
 * and a registry written as Mono's values.xml files. StartInfo points the child's
 * MONO_REGISTRY_PATH and HOME into that folder, so the child reads only values placed there by
 * SetValues. Files named fail_ or slow_ plus a project name make that project fail or pause.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using Xunit;

// vsibuild runs the MSBuild.exe stand-in found through Mono's registry (LocalMachine under
// MONO_REGISTRY_PATH, CurrentUser under $HOME/.mono/registry, both in the test's temp folder).
public class VsiBuildTests
{
    /// <summary>
    /// Build writes $(MSBuildProjectName)_$(Configuration)_$(Platform).txt, for example
    /// a_Release_Win32.txt, and prints a wrote line. Clean deletes that file, and Rebuild runs
    /// both. The Error and Exec steps run only when their marker file exists in the project folder.
    /// </summary>
    const string ProjectText = @"<Project DefaultTargets=""Build"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup><Out>$(MSBuildProjectName)_$(Configuration)_$(Platform).txt</Out></PropertyGroup>
  <Target Name=""Build"">
    <Error Condition=""Exists('fail_$(MSBuildProjectName)')"" Text=""$(MSBuildProjectName) was told to fail"" />
    <Message Condition=""Exists('slow_$(MSBuildProjectName)')"" Importance=""high"" Text=""$(MSBuildProjectName): started"" />
    <Exec Condition=""Exists('slow_$(MSBuildProjectName)')"" Command=""sleep 20"" />
    <WriteLinesToFile File=""$(Out)"" Lines=""built"" Overwrite=""true"" />
    <Message Importance=""high"" Text=""$(MSBuildProjectName): wrote $(Out)"" />
  </Target>
  <Target Name=""Clean""><Delete Files=""$(Out)"" /></Target>
  <Target Name=""Rebuild"" DependsOnTargets=""Clean;Build"" />
</Project>";

    static string NewSolution()
    {
        string dir = ProcessRunner.NewTempDir();
        // The solution is written with LF line endings.
        string sln = "Microsoft Visual Studio Solution File, Format Version 11.00\n";
        string rows = "";
        // Projects a and b are each mapped to Debug|Win32 and Release|Win32 with ActiveCfg and
        // Build.0 rows, so both build in either solution configuration.
        foreach (var (p, guid) in new[] { ("a", "{11111111-1111-1111-1111-111111111111}"), ("b", "{22222222-2222-2222-2222-222222222222}") })
        {
            File.WriteAllText(Path.Combine(dir, p + ".vcxproj"), ProjectText);
            sln += $"Project(\"{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}\") = \"{p}\", \"{p}.vcxproj\", \"{guid}\"\nEndProject\n";
            foreach (string c in new[] { "Debug|Win32", "Release|Win32" })
                rows += $"\t\t{guid}.{c}.ActiveCfg = {c}\n\t\t{guid}.{c}.Build.0 = {c}\n";
        }
        sln += "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|Win32 = Debug|Win32\n\t\tRelease|Win32 = Release|Win32\n\tEndGlobalSection\n" +
               "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" + rows + "\tEndGlobalSection\nEndGlobal\n";
        File.WriteAllText(Path.Combine(dir, "demo.sln"), sln);
        // The framework directory is set to the binaries folder, which vsibuild reads from this
        // key.
        SetValues(dir, @"LocalMachine\SOFTWARE\Microsoft\VisualStudio\SxS\VC7", ("FrameworkDir32", ProcessRunner.BinDir), ("FrameworkVer32", "."));
        return dir;
    }

    // Writes a key as Mono's registry keeps it: <store>\<key>\values.xml.
    static void SetValues(string dir, string key, params (string name, object value)[] values)
    {
        // The store folder matches StartInfo: CurrentUser keys go under home/.mono/registry, and
        // all others under registry.
        string store = key.StartsWith("CurrentUser") ? Path.Combine(dir, "home", ".mono", "registry") : Path.Combine(dir, "registry");
        int root = key.IndexOf('\\');
        // Subkeys become lowercased folders below the hive name; for example,
        // LocalMachine\SOFTWARE\A\B becomes <dir>/registry/LocalMachine/software/a/b.
        string keyDir = Path.Combine(store, key.Substring(0, root), key.Substring(root + 1).ToLowerInvariant().Replace('\\', '/'));
        Directory.CreateDirectory(keyDir);
        // Each call rewrites values.xml, so every value of a key must be passed in one call. Ints
        // get type int and everything else string, and the text is XML-escaped.
        File.WriteAllText(Path.Combine(keyDir, "values.xml"), "<values>" + string.Concat(values.Select(v =>
            $"<value name=\"{v.name}\" type=\"{(v.value is int ? "int" : "string")}\">{SecurityElement.Escape(v.value.ToString())}</value>")) + "</values>");
    }

    static ProcessStartInfo StartInfo(string dir, string fileName, string arguments, params (string name, string value)[] env)
    {
        // Both output streams are redirected so Run can collect them.
        var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
        // Taken from the parent's DOTNET_CLI_HOME, or its HOME when unset, before HOME is moved
        // into the test folder below.
        info.EnvironmentVariables["DOTNET_CLI_HOME"] = Environment.GetEnvironmentVariable("DOTNET_CLI_HOME") ?? Environment.GetEnvironmentVariable("HOME");
        info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
        // Mono's IO mapping matches paths case-insensitively and maps backslashes, which the
        // Windows-style paths in the solution rely on.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // Per-test variables are applied last and override the defaults above.
        foreach (var (name, value) in env)
            info.EnvironmentVariables[name] = value;
        return info;
    }

    static int Run(string dir, string arguments, out string output, params (string name, string value)[] env)
    {
        // The path to vsibuild.exe is quoted so a folder name with spaces stays one argument.
        using (var p = Process.Start(StartInfo(dir, "mono", "\"" + Path.Combine(ProcessRunner.BinDir, "vsibuild.exe") + "\" " + arguments, env)))
        {
            // Stderr is read asynchronously while stdout is drained, so neither pipe can fill and
            // stall the child. Stderr is appended after stdout, so the interleaving of the two
            // streams is lost.
            var err = p.StandardError.ReadToEndAsync();
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            output += err.Result;
            return p.ExitCode;
        }
    }

    /// <summary>
    /// True when Build left the marker for that stem, for example a_Release_Win32.
    /// </summary>
    static bool Built(string dir, string name) => File.Exists(Path.Combine(dir, name + ".txt"));

    [Fact]
    public void RebuildRunsMSBuildOnTheSolutionAndAppendsItsOutputToTheLog()
    {
        string dir = NewSolution();
        // The log already has content, so the test shows that /out appends rather than overwrites.
        File.WriteAllText(Path.Combine(dir, "log.txt"), "earlier build\n");

        int rc = Run(dir, "demo.sln /rebuild \"Release|Win32\" /out log.txt", out string output);

        Assert.Equal(0, rc);
        Assert.True(Built(dir, "a_Release_Win32") && Built(dir, "b_Release_Win32"), output);
        string log = File.ReadAllText(Path.Combine(dir, "log.txt"));
        Assert.StartsWith("earlier build\n", log);
        Assert.Contains("a: wrote a_Release_Win32.txt", log);
        Assert.Contains("b: wrote b_Release_Win32.txt", log);
    }

    [Fact]
    public void SwitchesMatchInAnyCaseWithDashOrSlashAndCleanDeletesWhatBuildWrote()
    {
        string dir = NewSolution();
        // An upper-case switch with a dash is accepted like /build.
        Assert.Equal(0, Run(dir, "demo.sln -BUILD Debug|Win32", out string output));
        Assert.True(Built(dir, "a_Debug_Win32") && Built(dir, "b_Debug_Win32"), output);

        // Clean deletes the markers Build wrote.
        Assert.Equal(0, Run(dir, "demo.sln /Clean Debug|Win32", out output));
        Assert.False(Built(dir, "a_Debug_Win32") || Built(dir, "b_Debug_Win32"), output);
    }

    [Fact]
    public void ProjectConfigurationWinsOverTheSolutionOneAndOnlyTheVcxprojIsBuilt()
    {
        string dir = NewSolution();
        // /projectconfig overrides the solution configuration and only a.vcxproj is built, so
        // a_Debug_Win32.txt is the only .txt file.
        Assert.Equal(0, Run(dir, "demo.sln /build \"Release|Win32\" /project a.vcxproj /projectconfig \"Debug|Win32\"", out string output));
        Assert.Equal(new[] { "a_Debug_Win32.txt" }, Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName).ToArray());

        // A configuration without "|" sets no platform.
        Assert.Equal(0, Run(dir, "demo.sln /build Release /project a.vcxproj", out output));
        // With no platform, $(Platform) is empty and the marker name ends in an underscore.
        Assert.True(Built(dir, "a_Release_"), output);
    }

    [Fact]
    public void AProjectThatIsNoVcxprojFileBuildsTheWholeSolution()
    {
        string dir = NewSolution();
        // a is not a .vcxproj file, so both projects build, each with the /projectconfig
        // configuration.
        Assert.Equal(0, Run(dir, "demo.sln /build /project a /projectconfig \"Release|Win32\"", out string output));
        Assert.True(Built(dir, "a_Release_Win32") && Built(dir, "b_Release_Win32"), output);
    }

    [Fact]
    public void AFailingProjectGivesMSBuildsExitCode()
    {
        string dir = NewSolution();
        // This marker makes project b's Error task fire.
        File.WriteAllText(Path.Combine(dir, "fail_b"), "");

        int rc = Run(dir, "demo.sln /build \"Debug|Win32\"", out string output);

        // vsibuild returns MSBuild's exit code 1, and a's output remains despite b's failure.
        Assert.Equal(1, rc);
        Assert.Contains("b was told to fail", output);
        Assert.True(Built(dir, "a_Debug_Win32"), output);
    }

    [Fact]
    public void NoArgumentsOrNoSolutionFilePrintUsageWithNameVersionDescriptionAndCopyright()
    {
        string dir = NewSolution();
        // No arguments, a solution that does not exist, and a project file in the solution's place
        // all end in usage.
        foreach (string args in new[] { "", "missing.sln /build", "a.vcxproj /build" })
        {
            Assert.Equal(1, Run(dir, args, out string output));
            Assert.StartsWith("vsibuild 4.0.0.0 - Builds a solution", output.TrimStart());
            Assert.Contains("© BELRAVEL", output);
            Assert.Contains("Usage: vsibuild.exe", output);
        }
        // No build ran, so no marker or log files exist.
        Assert.False(Directory.GetFiles(dir, "*.txt").Any());
    }

    [Fact]
    public void BadArgumentsStopBeforeTheBuild()
    {
        string dir = NewSolution();
        // The cases are a switch before the solution, an unknown switch, two configurations, a
        // project with no build action, and /project with nothing after it.
        foreach (string args in new[] { "/build demo.sln", "demo.sln /bogus", "demo.sln Debug|Win32 Release|Win32", "demo.sln /project a.vcxproj Debug|Win32", "demo.sln /build /project" })
        {
            Assert.Equal(1, Run(dir, args, out string output));
            Assert.Contains("Usage: vsibuild.exe", output);
            // Only the missing project name gets a specific message, printed ahead of the usage.
            if (args.EndsWith("/project"))
                Assert.StartsWith("A project name or file must be specified after the /project switch.", output);
        }
        Assert.False(Directory.GetFiles(dir, "*.txt").Any());
    }

    [Fact]
    public void DistribWithNoSystemInstalledSaysSoAndBuildsLocally()
    {
        string dir = NewSolution();
        // With no distributed build system registered, vsibuild warns first, then builds locally
        // and returns 0.
        Assert.Equal(0, Run(dir, "demo.sln /build \"Release|Win32\" /distrib", out string output));
        Assert.StartsWith("No distributed build systems installed.", output);
        Assert.True(Built(dir, "a_Release_Win32") && Built(dir, "b_Release_Win32"), output);
    }

    [Fact]
    public void SnDbsNeedsItsStubAndFallsBackToALocalBuildWhenTheSessionCannotStart()
    {
        string dir = NewSolution();
        // Without the tool's executable, this option fails with exit code 1.
        Assert.Equal(1, Run(dir, "demo.sln /build \"Release|Win32\" /sn-dbs", out string output));
        Assert.StartsWith("SN-DBS is not installed", output);

        // An empty file where the installed check looks passes that check but cannot start, so the
        // session fails and the build runs locally.
        Directory.CreateDirectory(Path.Combine(dir, "sce", "Common", "SN-DBS", "bin"));
        File.WriteAllText(Path.Combine(dir, "sce", "Common", "SN-DBS", "bin", "dbsbuild.exe"), "");
        // The root variable is set only in this child's environment.
        int rc = Run(dir, "demo.sln /build \"Release|Win32\" /sn-dbs", out output, ("BELRAVEL_ROOT_DIR", Path.Combine(dir, "sce")));

        Assert.Equal(0, rc);
        Assert.Contains("VSI Error: ", output);
        Assert.Contains("Failed to start distributed bild system. Performing local build.", output);
        Assert.True(Built(dir, "a_Release_Win32") && Built(dir, "b_Release_Win32"), output);
    }

    [Fact]
    public void IncrediBuildMasterThatExitsAtOnceFallsBackToALocalBuildWithTheExpandedProfile()
    {
        string dir = NewSolution();
        string xge = Directory.CreateDirectory(Path.Combine(dir, "xge")).FullName;
        // Registers an install folder that is still empty.
        SetValues(dir, @"LocalMachine\SOFTWARE\Xoreax\IncrediBuild\Builder", ("Folder", xge));
        // No xgConsole.exe in the folder: the master never starts.
        Assert.Equal(0, Run(dir, "demo.sln /build \"Debug|Win32\" /incredi", out string output));
        Assert.Contains("Failed to start distributed bild system. Performing local build.", output);
        Assert.True(Built(dir, "a_Debug_Win32"), output);
        // A shell script under the expected name echoes its arguments and exits at once. chmod
        // makes it executable so the child can start it.
        File.WriteAllText(Path.Combine(xge, "xgConsole.exe"), "#!/bin/sh\necho \"xgConsole: $@\"\n");
        Process.Start("chmod", "+x \"" + Path.Combine(xge, "xgConsole.exe") + "\"").WaitForExit();
        // The ")" of "(x86)" stands before the macro: only the macro's own ")" may close it.
        string profile = Path.Combine(dir, "prof (x86)", "profile.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(profile));
        File.WriteAllText(profile, "<profile/>");
        // The stored profile path holds a variable that vsibuild expands from the child's
        // environment; PROFNAME is set only for the next run.
        SetValues(dir, @"CurrentUser\SOFTWARE\BELRAVEL\BrineRel 2010", ("XgeProfilePath", Path.Combine(dir, "prof (x86)", "$(PROFNAME).xml")));

        int rc = Run(dir, "demo.sln /build \"Release|Win32\" /incredi", out output, ("PROFNAME", "profile"));

        Assert.Equal(0, rc);
        // The echoed arguments show the fully expanded path, parentheses included, passed as
        // /profile.
        Assert.Contains("/profile=" + profile + " ", output);
        Assert.DoesNotContain("does not exist", output);
        // The script exits immediately, which vsibuild treats as a failed session before building
        // locally.
        Assert.Contains("Failed to start distributed bild system. Performing local build.", output);
        Assert.True(Built(dir, "a_Release_Win32") && Built(dir, "b_Release_Win32"), output);
    }

    [Fact]
    public void CtrlCInATerminalStopsTheBuildAndClosesTheLog()
    {
        string dir = NewSolution();
        // Project a prints its started line and then sleeps for 20 seconds, leaving time to
        // interrupt mid-build.
        File.WriteAllText(Path.Combine(dir, "slow_a"), "");
        string vsibuild = Path.Combine(ProcessRunner.BinDir, "vsibuild.exe");
        var info = StartInfo(dir, "script", $"-qec \"mono '{vsibuild}' demo.sln /build /project a.vcxproj /out log.txt\" /dev/null");
        info.RedirectStandardInput = true;
        using (var p = Process.Start(info))
        {
            string seen = "";
            // Reads until the build has started or the output ends.
            while (!seen.Contains("a: started") && !p.StandardOutput.EndOfStream)
                seen += p.StandardOutput.ReadLine();
            p.StandardInput.Write("\u0003");
            p.StandardInput.Flush();
            // The child must exit well before the 20 second sleep would finish; the output seen so
            // far becomes the failure message.
            Assert.True(p.WaitForExit(15000), seen);
        }
        // The log was closed with the started line in it. It is the only .txt file because the
        // build stopped before WriteLinesToFile ran.
        Assert.Contains("a: started", File.ReadAllText(Path.Combine(dir, "log.txt")));
        Assert.Equal(new[] { "log.txt" }, Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName).ToArray());
    }
}
