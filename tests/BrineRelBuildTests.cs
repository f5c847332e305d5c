/*
 * Drives the add-in's build commands through devenv.exe on a two-project solution in which game
 * depends on engine. Each project file has its own Build, Clean and Rebuild targets: Build reports
 * the DistributedBuild property it received, fails while a "fail" file sits in the solution
 * folder, and otherwise writes its output under the platform and configuration folders. Ide
 * optionally places dbsbuild.exe in an SDK tree, which makes the distributed commands appear, then
 * runs the shared RunIde with a longer timeout. Tests check the command log, the build summaries
 * and the files left on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// The add-in's build jobs through the IDE stand-in: a PS3 solution with "game" (an application that
// depends on "engine", a static library); each project's Build target prints the distributed build
// properties it got and writes its output, and fails while the file "fail" exists.
public class BrineRelBuildTests : IClassFixture<BrineRelAddInTests.Display>
{
    private readonly string _display;
    private readonly string _dir = ProcessRunner.NewTempDir();

    /// <summary>
    /// The ProjectDependencies section makes engine build before game, and both Build.0 lines put
    /// both projects in the Debug|PS3 build.
    /// </summary>
    public BrineRelBuildTests(BrineRelAddInTests.Display display)
    {
        _display = display.Name;
        File.WriteAllText(Path.Combine(_dir, "demo.sln"),
            "Microsoft Visual Studio Solution File, Format Version 11.00\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"game\", \"game\\game.vcxproj\", \"{11111111-1111-1111-1111-111111111111}\"\n" +
            "\tProjectSection(ProjectDependencies) = postProject\n\t\t{22222222-2222-2222-2222-222222222222} = {22222222-2222-2222-2222-222222222222}\n\tEndProjectSection\nEndProject\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"engine\", \"engine\\engine.vcxproj\", \"{22222222-2222-2222-2222-222222222222}\"\nEndProject\n" +
            "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|PS3 = Debug|PS3\n\tEndGlobalSection\n" +
            "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" +
            "\t\t{11111111-1111-1111-1111-111111111111}.Debug|PS3.ActiveCfg = Debug|PS3\n\t\t{11111111-1111-1111-1111-111111111111}.Debug|PS3.Build.0 = Debug|PS3\n" +
            "\t\t{22222222-2222-2222-2222-222222222222}.Debug|PS3.ActiveCfg = Debug|PS3\n\t\t{22222222-2222-2222-2222-222222222222}.Debug|PS3.Build.0 = Debug|PS3\n" +
            "\tEndGlobalSection\nEndGlobal\n");
        Project("game", "Application", ".elf", "");
        Project("engine", "StaticLibrary", ".a", "");
    }

    /// <summary>
    /// compilerSettings goes into the ClCompile item definition for Debug|PS3, where a test can
    /// place properties that the add-in rewrites on load.
    /// </summary>
    private void Project(string name, string type, string ext, string compilerSettings)
    {
        Directory.CreateDirectory(Path.Combine(_dir, name));
        File.WriteAllText(Path.Combine(_dir, name, name + ".c"), "int " + name + ";\n");
        string cond = " Condition=\"'$(Configuration)|$(Platform)'=='Debug|PS3'\"";
        // Out resolves to, for example, _dir/PS3/Debug/engine.a; Build writes it and Clean deletes
        // it, so a file on disk shows that a build ran.
        File.WriteAllText(Path.Combine(_dir, name, name + ".vcxproj"),
            "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
            "  <ItemGroup><ProjectConfiguration Include=\"Debug|PS3\" /><ClCompile Include=\"" + name + ".c\" /></ItemGroup>\n" +
            "  <PropertyGroup" + cond + "><PlatformToolset>SNC</PlatformToolset><ConfigurationType>" + type + "</ConfigurationType></PropertyGroup>\n" +
            "  <ItemDefinitionGroup" + cond + "><ClCompile>" + compilerSettings + "</ClCompile></ItemDefinitionGroup>\n" +
            "  <PropertyGroup><Out>$(SolutionDir)$(Platform)/$(Configuration)/" + name + ext + "</Out></PropertyGroup>\n" +
            "  <Target Name=\"Build\">\n" +
            "    <Message Importance=\"high\" Text=\"" + name + ": DistributedBuild=$(DistributedBuild)\" />\n" +
            "    <Error Condition=\"Exists('$(SolutionDir)fail')\" Text=\"" + name + " does not build\" />\n" +
            "    <WriteLinesToFile File=\"$(Out)\" Lines=\"built\" Overwrite=\"true\" />\n" +
            "  </Target>\n" +
            "  <Target Name=\"Clean\"><Delete Files=\"$(Out)\" /></Target>\n" +
            "  <Target Name=\"Rebuild\" DependsOnTargets=\"Clean;Build\" />\n" +
            "</Project>\n");
    }

    private string Ide(string arguments, bool snDbsInstalled = false)
    {
        // The PS3 SDK is always present; only the SN-DBS tools are optional.
        var sdks = new Dictionary<string, string> { ["SN_PS3_PATH"] = Directory.CreateDirectory(Path.Combine(_dir, "sdk", "ps3")).FullName };
        if (snDbsInstalled)
        {
            string root = Path.Combine(_dir, "sdk", "root");
            // Copying dbsbuild.exe into Common/SN-DBS/bin under the root named by
            // BELRAVEL_ROOT_DIR is what makes SN-DBS look installed.
            string bin = Directory.CreateDirectory(Path.Combine(root, "Common", "SN-DBS", "bin")).FullName;
            // Overwrite is true so that a second run within the same test does not fail on the
            // existing file.
            File.Copy(Path.Combine(ProcessRunner.BinDir, "..", "..", "bin", "tools", "dbsbuild.exe"), Path.Combine(bin, "dbsbuild.exe"), true);
            sdks["BELRAVEL_ROOT_DIR"] = root;
        }
        // Builds take longer than the other runs, so the timeout is 180 s instead of the default
        // 120 s.
        return BrineRelAddInTests.RunIde(_dir, _display, "demo.sln " + arguments, sdks, 180000);
    }

    private static int Count(string text, string part)
    {
        int n = 0;
        // Each search restarts one character after the last hit, so overlapping matches count:
        // "aaa" holds "aa" twice.
        for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
        return n;
    }

    [Fact]
    public void DistributedCommands_OnlyWithSnDbsInstalled_BuildLocallyWhenTheSessionCannotStart()
    {
        // Without SN-DBS installed, no command or toolbar button with "Distributed" in its name
        // may appear.
        string run = Ide("/ListCommands");
        Assert.DoesNotContain("Distributed", run);

        run = Ide("/SnDbsAgent /ListCommands /Command BrineRel.Connect.RebuildSolutionDistributed /Command BrineRel.Connect.BuildProjectOnlyDistributed"
                  , true);
        Assert.Contains("[Commands] BrineRel.Connect.RebuildSolutionDistributed \"Rebuild Solution (Distributed)\" bitmap=none style=Text status=Supported|Enabled", run);
        Assert.Contains("[Toolbar] BrineRel position=msoBarTop row=4 visible=True buttons=BrineRel.Connect.AboutDialog, BrineRel.Connect.LaunchTuner, "
                        + "BrineRel.Connect.BuildProjectDistributedTB, BrineRel.Connect.BuildSolutionDistributedTB", run);
        // Under Mono the session's handle duplication fails: the add-in puts the properties back and builds locally.
        Assert.Contains("VSI Error: DuplicateHandle", run);
        // The engine build saw DistributedBuild=false, which shows the add-in put the property
        // back before falling back to a local build.
        Assert.Contains("[Output Build]   engine: DistributedBuild=false", run);
        // The distributed rebuild runs as the IDE's own rebuild, with engine ahead of game because
        // of the declared dependency.
        Assert.Contains("[IDE] command Build.RebuildSolution\n[IDE] rebuildall Debug|PS3: engine, game", run);
        Assert.Contains("[Output Build] ========== Rebuild All: 2 succeeded, 0 failed, 0 skipped ==========", run);
        // The project-only distributed command becomes the IDE's BuildOnlyProject on the project,
        // with just one project built.
        Assert.Contains("[IDE] command Build.BuildOnlyProject\n[IDE] build Debug|PS3: game (", run);
        Assert.Contains("[Output Build] ========== Build: 1 succeeded, 0 failed, 0 skipped ==========", run);
        Assert.True(File.Exists(Path.Combine(_dir, "PS3", "Debug", "engine.a")));
    }

    [Fact]
    public void AlwaysBuildDistrib_SendsTheIdeBuildToTheDistributedCommandOnce()
    {
        // Writes the setting straight into the add-in's CurrentUser key, since this test needs no
        // Registry helper.
        string key = Path.Combine(_dir, "home", ".mono", "registry", "CurrentUser", "software", "belravel", "brinerel 2010");
        Directory.CreateDirectory(key);
        File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"AlwaysBuildDistrib\" type=\"string\">True</value>"
                          + "</values>");
        string run = Ide("/SnDbsAgent /Command Build.BuildSolution", true);
        // The IDE's build command is handed to the add-in's distributed command at once.
        Assert.Contains("[IDE] command Build.BuildSolution\n[IDE] command BrineRel.Connect.BuildSolutionDistributed\n", run);
        // Exactly one build of the solution shows that the IDE did not also run its own build
        // after the add-in took the command over.
        Assert.Equal(1, Count(run, "[IDE] build Debug|PS3: engine, game"));
        Assert.Contains("[IDE] command Build.BuildSolution was taken over by an add-in", run);
    }

    [Fact]
    public void DebugStart_OnAnOutOfDateProject_AsksToBuild_LaunchesAfterTheBuild_OrAsksToRunTheLastBuild()
    {
        // The last answer keeps the debugger open when the IDE closes.
        string run = Ide("/Command Debug.Start /Script \"dump;click:Yes;click:No\"");
        // Neither project was ever built, so the dialog lists both as out of date.
        Assert.Contains("TextBox tbOutOfDate:    game - Debug PS3", run);
        Assert.Contains("   engine - Debug PS3", run);
        int built = run.IndexOf("[Output Build] ========== Build: 2 succeeded, 0 failed");
        Assert.True(built > 0, run);
        // The debugger must start after the build summary, not before it, so the launch waits for
        // the build.
        Assert.True(run.IndexOf("[ps3 debugger] Debug(elf=" + Path.Combine(_dir, "PS3", "Debug", "game.elf")) > built, run);

        File.AppendAllText(Path.Combine(_dir, "game", "game.c"), "int more;\n");
        // The source file's time is set a minute ahead so game is newer than its output even where
        // timestamps are coarse.
        File.SetLastWriteTimeUtc(Path.Combine(_dir, "game", "game.c"), DateTime.UtcNow.AddMinutes(1));
        // With this file present both Build targets fail, so the second run has no fresh build.
        File.WriteAllText(Path.Combine(_dir, "fail"), "");
        // Yes builds, the dump shows the failure prompt, and Yes there runs the last successful
        // build.
        run = Ide("/Command Debug.Start /Script \"click:Yes;dump;click:Yes;click:No\"");
        Assert.Contains("[Output Build] ========== Build: 0 succeeded, 2 failed", run);
        Assert.Contains("Label label2: Would you like to continue and run the last successful build?", run);
        Assert.Contains("[ps3 debugger] Debug(elf=", run);
    }

    [Fact]
    public void OpeningASolutionWithUserPreprocessorDefinitions_MovesThemToPreprocessorDefinitionsAndSaves()
    {
        Project("engine", "StaticLibrary", ".a", "<UserPreprocessorDefinitions>NDEBUG;%(UserPreprocessorDefinitions)</UserPreprocessorDefinitions>");
        string run = Ide("/Script \"dump;click:Yes\"");
        Assert.Contains("Label label1: Some projects set UserPreprocessorDefinitions, which is no longer used.", run);
        Assert.Contains("[IDE] saved project " + Path.Combine(_dir, "engine", "engine.vcxproj"), run);
        string saved = File.ReadAllText(Path.Combine(_dir, "engine", "engine.vcxproj"));
        // Both the value and the %(...) self-reference move to PreprocessorDefinitions.
        Assert.Contains("<PreprocessorDefinitions>NDEBUG;%(PreprocessorDefinitions)</PreprocessorDefinitions>", saved);
        Assert.DoesNotContain("UserPreprocessorDefinitions", saved);
    }
}
