/*
 * Sets up PS3 and PSVita projects in the test folder, copies tool programs from bin/tools into SDK
 * folders, runs the IDE with a command script and environment variables, and checks the text log
 * it returns. Project writes the project file and both sources, then compiles main.c with gcc so
 * that the output file named by the launch lines exists. Tool copies one tool into an SDK folder
 * and returns that folder; each test puts that folder, its parent or a folder above it into the
 * environment. The IDE takes the dialog answers in /Script in the order the commands ask.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The add-in's debug, run and debugger commands through the IDE stand-in, on the PS3 and PSVita
// projects of the demo solution (see BrineRelAddInTests.cs), with the tool stand-ins of bin/tools
// placed where the SDKs keep them.
public partial class BrineRelAddInTests
{
    /// <summary>
    /// Two levels up from the test binary folder, then bin/tools. GetFullPath folds the .. parts,
    /// so the path can be copied from and written into project XML, where the compile test also
    /// reaches the net10.0 task dll beside it.
    /// </summary>
    private static readonly string Tools = Path.GetFullPath(Path.Combine(ProcessRunner.BinDir, "..", "..", "bin", "tools"));

    /// <summary>
    /// Writes _dir/name/name.vcxproj with one Debug|platform configuration. properties goes after
    /// the SNC toolset in the same PropertyGroup, so a later PlatformToolset there wins, and
    /// targets goes just before &lt;/Project&gt;. The folder _dir/name must already exist, as
    /// WriteAllText creates no folders, which is why the dependency test creates its extra project
    /// folders first.
    /// </summary>
    private void Project(string name, string platform, string properties, string targets = "")
    {
        File.WriteAllText(Path.Combine(_dir, name, name + ".vcxproj"),
            "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
            "  <ItemGroup><ProjectConfiguration Include=\"Debug|" + platform + "\" /></ItemGroup>\n" +
            "  <PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Debug|" + platform + "'\"><ConfigurationType>Application</ConfigurationType>"
            + "<PlatformToolset>SNC</PlatformToolset>" + properties + "</PropertyGroup>\n" +
            "  <ItemGroup><ClCompile Include=\"main.c\" /><ClCompile Include=\"util.c\" /></ItemGroup>\n" + targets + "</Project>\n");
        // Prints each argument after the program name as "arg <value>"; these are the lines the
        // run test expects in the TTY panes.
        File.WriteAllText(Path.Combine(_dir, name, "main.c"), "#include <stdio.h>\nint main(int c, char **v) { for (int i = 1; i < c; i++) printf(\"arg %s\\n\", v[i]); return 0; }\n");
        // A second source, so selection commands act on two files and the disassembly has a util
        // symbol.
        File.WriteAllText(Path.Combine(_dir, name, "util.c"), "int util(void) { return 1; }\n");
        Directory.CreateDirectory(Path.Combine(_dir, platform, "Debug"));
        // The -c switch compiles only main.c into an unlinked object named <name>.elf in
        // _dir/<platform>/Debug, reached from the project folder through ../. Waiting for gcc
        // ensures the file exists before the IDE launches it.
        using (var gcc = Process.Start(new ProcessStartInfo("gcc", "-c main.c -o ../" + platform + "/Debug/" + name + ".elf") { WorkingDirectory = Path.Combine(_dir, name), UseShellExecute = false }))
            gcc.WaitForExit();
    }

    /// <summary>
    /// Copies the tool into the folder Sdk gives for the relative path and returns that folder, not
    /// the path of the tool. File.Copy throws if the file is already there, so a test can place
    /// each tool in a folder only once.
    /// </summary>
    private string Tool(string folder, string tool)
    {
        string dir = Sdk(folder);
        File.Copy(Path.Combine(Tools, tool), Path.Combine(dir, tool));
        return dir;
    }

    /// <summary>
    /// Debugger settings whose values the first test expects in the launch line: switches, args,
    /// cleartty=True, the data folder for file serving without its trailing separator,
    /// project=game.dbg, and reset=0x0000000000000002 for Quick.
    /// </summary>
    private const string Ps3Settings = "<LocalDebuggerCommandLine>-r -nocache</LocalDebuggerCommandLine><LocalDebuggerCommandArguments>level1 fast</LocalDebuggerCommandArguments>"
        + "<LocalDebuggerResetType>Quick</LocalDebuggerResetType><LocalDebuggerClearTty>true</LocalDebuggerClearTty>"
        + "<LocalDebuggerFileServingDirectory>$(ProjectDir)data\\</LocalDebuggerFileServingDirectory><LocalDebuggerProjectFile>game.dbg</LocalDebuggerProjectFile>";

    [Fact]
    public void DebugCommands_HandTheDebuggerSettingsToTheExternalDebugger_AndAskBeforeRestartingIt()
    {
        Project("game_ps3", "PS3", Ps3Settings);
        var ps3 = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3") };
        // Four answers in order: Yes to restart on Start, No on Run To Cursor, Cancel on Step
        // Over, and a last No for a later question, after which no CloseDebugger may appear.
        string run = Ide("/Command Debug.StepInto /Command Debug.Start /Edit game_ps3/main.c:2 /Command Debug.RunToCursor /Command Debug.StepOver"
                         + " /Script \"click:Yes;click:No;click:Cancel;click:No\"", ps3);
        // {0} is the execute flag. It is False for Step Into, which loads and stops, and True for
        // the restarted Start. The project folder ends with / while the file serving folder does
        // not.
        string launch = "[ps3 debugger] Debug(elf=" + Path.Combine(_dir, "PS3", "Debug", "game_ps3.elf") + ", execute={0}, projdir=" + Path.Combine(_dir, "game_ps3") + "/"
                        + ", switches=-r -nocache, args=level1 fast, cleartty=True, fileserving=" + Path.Combine(_dir, "game_ps3", "data")
                        + ", home=, reset=0x0000000000000002, project=game.dbg, prx=, spu=)\n";
        // Step Into loads and stops; Start, asked while running, restarts (Yes) and runs; Run To
        // Cursor answered No brings the debugger to the front; Step Over cancelled does nothing.
        Assert.Contains(string.Format(launch, "False") + "[IDE] command Debug.StepInto was taken over by an add-in", run);
        Assert.Contains("[Dialog] click Yes\n" + string.Format(launch, "True"), run);
        Assert.Contains("[Dialog] click No\n[ps3 debugger] BringWindowToFront()\n[IDE] command Debug.RunToCursor was taken over", run);
        // Exactly two launches, so answering No or Cancel must not launch the program again.
        Assert.Equal(2, run.Split('\n').Count(l => l.StartsWith("[ps3 debugger] Debug(")));
        Assert.Contains("[Dialog] click Cancel\n[IDE] command Debug.StepOver was taken over", run);
        Assert.DoesNotContain("CloseDebugger", run);
    }

    [Fact]
    public void DebuggerCommands_OpenTheSelectionAndTheDocumentInTheRunningDebugger_AndLaunchTheTuner()
    {
        Project("game_ps3", "PS3", Ps3Settings + "<LocalTunerCommandLine>-t</LocalTunerCommandLine>");
        // The tuner goes into ps3/bin, and the variable gets the parent of that folder.
        var ps3 = new Dictionary<string, string> { ["SN_PS3_PATH"] = Path.GetDirectoryName(Tool(Path.Combine("ps3", "bin"), "ps3tuner.exe")) };
        Directory.CreateDirectory(Path.Combine(_dir, "game_ps3", "data"));
        // The first open comes before Start, while no debugger runs, and is expected to be
        // disabled. After Start the same command opens both selected files in selection order, and
        // the document command opens only util.c.
        string run = Ide("/Select \"game_ps3/main.c;game_ps3/util.c\" /Command BrineRel.Connect.OpenSelectionInDebugger /Command Debug.Start"
                         + " /Command BrineRel.Connect.OpenSelectionInDebugger /Edit game_ps3/util.c /Command BrineRel.Connect.OpenDocumentInDebugger"
                         + " /Command BrineRel.Connect.LaunchTuner /Script \"click:Yes\"", ps3);
        string main = Path.Combine(_dir, "game_ps3", "main.c"), util = Path.Combine(_dir, "game_ps3", "util.c"), elf = Path.Combine(_dir, "PS3", "Debug", "game_ps3.elf");
        Assert.Contains("[IDE] command BrineRel.Connect.OpenSelectionInDebugger is not enabled", run);
        Assert.Contains("[ps3 debugger] OpenFiles(" + main + ";" + util + ")", run);
        Assert.Contains("[ps3 debugger] OpenFiles(" + util + ")", run);
        // Tuner argument order: the switches, -f with the quoted serving folder, the quoted
        // program, then the debugger arguments unquoted.
        Assert.Contains("[Output Debug] ps3tuner.exe -t -f \"" + Path.Combine(_dir, "game_ps3", "data") + "\" \"" + elf + "\" level1 fast", run);
        Assert.Contains("ps3tuner: tuning session for " + elf + " with arguments: level1 fast; file serving " + Path.Combine(_dir, "game_ps3", "data") + "; switches -t", run);
        // The Yes answer is the one after which the debugger gets closed.
        Assert.Contains("[ps3 debugger] CloseDebugger()", run);
    }

    [Fact]
    public void StartWithoutDebugging_RunsTheProgramWithPs3runOrPsp2run_AndShowsItsOutputInTheTtyPane()
    {
        // 600 lines of output while /WaitFor pumps the IDE's window.
        string many = string.Join(" ", Enumerable.Range(1, 600));
        // The numbers 1 to 600 plus one and two make a long argument list. The TTY check only
        // looks for the last two of its lines, followed by the exit line.
        Project("game_ps3", "PS3", "<LocalRunCommandLine>-x</LocalRunCommandLine><LocalDebuggerCommandArguments>" + many + " one two</LocalDebuggerCommandArguments>");
        // The target name contains a space, so psp2run is expected to get it quoted in /t:.
        Project("game_vita", "PSVita", "<LocalDebuggerCommandArguments>three</LocalDebuggerCommandArguments><LocalDebuggerTarget>kit 1</LocalDebuggerTarget>");
        // With TtyToOutputWindow set to True, the assertions expect program output in the PS3 TTY
        // and PSVita TTY output panes.
        Registry("CurrentUser", @"Software\BELRAVEL\BrineRel 2010", "TtyToOutputWindow", "string", "True");
        // psp2run goes under the Target Manager Server bin folder inside the root SDK folder,
        // which the third variable names.
        string root = Tool(Path.Combine("root", "PSP2", "Tools", "Target Manager Server", "bin"), "psp2run.exe");
        var both = new Dictionary<string, string> { ["SN_PS3_PATH"] = Path.GetDirectoryName(Tool(Path.Combine("ps3", "bin"), "ps3run.exe")),
            ["BELRAVEL_PSP2_SDK_DIR"] = Sdk("vita"), ["BELRAVEL_ROOT_DIR"] = Sdk("root") };
        // Each /WaitFor blocks until the exit line of the program shows, so the PSVita run starts
        // only after the PS3 run has ended.
        string run = Ide("/Command Debug.StartWithoutDebugging /WaitFor \"ps3run: program exited\" /StartupProject game_vita"
                         + " /Command Debug.StartWithoutDebugging /WaitFor \"psp2run: program exited\"", both);
        // -x from LocalRunCommandLine comes before the fixed -w -p, followed by the quoted program
        // and its arguments as written.
        Assert.Contains("[Output Debug] ps3run.exe -x -w -p \"" + Path.Combine(_dir, "PS3", "Debug", "game_ps3.elf") + "\" " + many + " one two", run);
        Assert.Contains("[Output PS3 TTY] arg one\n[Output PS3 TTY] arg two\n[Output PS3 TTY] ps3run: program exited with code 0", run);
        Assert.Contains("[Output Debug] psp2run.exe /t:\"kit 1\" /console /elf " + Path.Combine(_dir, "PSVita", "Debug", "game_vita.elf") + " three", run);
        Assert.Contains("[Output PSVita TTY] psp2run: loading " + Path.Combine(_dir, "PSVita", "Debug", "game_vita.elf") + " on target kit 1", run);
        Assert.Contains("[Output PSVita TTY] arg three", run);
    }

    [Fact]
    public void NoStartupProject_OrNoPs3Tools_LeaveTheCommandsToTheIdeWithoutThrowing()
    {
        Project("game_ps3", "PS3", Ps3Settings);
        var both = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3"), ["BELRAVEL_PSP2_SDK_DIR"] = Sdk("vita") };
        // With the startup project set to empty, Debug.Start and Start Without Debugging go on to
        // the IDE's own handling, and the tuner command is disabled.
        string run = Ide("/StartupProject \"\" /ListCommands /Command Debug.Start /Command Debug.StartWithoutDebugging /Command BrineRel.Connect.LaunchTuner", both);
        Assert.Contains("[IDE] command Debug.Start ran (the stand-in does nothing more for it)", run);
        Assert.Contains("[IDE] command Debug.StartWithoutDebugging ran (the stand-in does nothing more for it)", run);
        Assert.Contains("[IDE] command BrineRel.Connect.LaunchTuner is not enabled", run);

        // Without the PS3 tools the debugger library cannot be created: the launch fails quietly
        // and the IDE closes without asking about a debugger.
        run = Ide("/Command Debug.Start", new Dictionary<string, string> { ["BELRAVEL_PSP2_SDK_DIR"] = Sdk("vita") });
        Assert.DoesNotContain("[ps3 debugger]", run);
        Assert.DoesNotContain("[Dialog]", run);
    }

    [Fact]
    public void PreprocessDisassembleAndObjectModuleLoad_CompileTheSelectedFilesFirst_ThenOpenOrLoadWhatTheCompileWrote()
    {
        // Build.Compile runs this ClCompile target on the selected files (SelectedFiles).
        Project("game_ps3", "PS3", "<PlatformToolset>GCC</PlatformToolset>",
            "  <UsingTask TaskName=\"GCCCL\" AssemblyFile=\"" + Tools + "/../net10.0/BELRAVEL.Build.CPPTasks.ps3.dll\" />\n"
            + "  <Target Name=\"ClCompile\"><ItemGroup><Sel Include=\"$([MSBuild]::Unescape($(SelectedFiles)))\" ObjectFileName=\"$(Platform)/$(Configuration)/\" /></ItemGroup>"
            + "<MakeDir Directories=\"$(Platform)/$(Configuration)\" /><GCCCL Sources=\"@(Sel)\" ToolPath=\"" + Tools + "\" PreprocessToFile=\"$(PreprocessToFile)\" /></Target>\n");
        var ps3 = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3"),
            ["BELRAVEL_PS3_ROOT"] = Path.GetFullPath(Path.Combine(Tool(Path.Combine("ps3root", "host-win32", "sn", "bin"), "ps3bin.exe"), "..", "..", "..")) };
        string run = Ide("/Select \"game_ps3/main.c;game_ps3/util.c\" /Command BrineRel.Connect.PreprocessFiles /Command BrineRel.Connect.DisassembleFiles"
                         + " /Command Build.Compile /Command Debug.Start /Command BrineRel.Connect.DebuggerObjectModuleLoad /Script \"click:No\"", ps3);
        string obj = Path.Combine(_dir, "game_ps3", "PS3", "Debug");
        Assert.Contains("[IDE] opened file " + Path.Combine(obj, "main.i"), run);
        Assert.Contains("[IDE] opened file " + Path.Combine(obj, "util.i"), run);
        Assert.Contains("int main(int c, char **v)", File.ReadAllText(Path.Combine(obj, "main.i")));
        // The disassembly message is expected right before its file is opened.
        Assert.Contains("[Output VSI] Disassembly written to " + Path.Combine(obj, "util_disassembly.txt") + "\n[IDE] opened file " + Path.Combine(obj, "util_disassembly.txt"), run);
        Assert.Contains("<util>:", File.ReadAllText(Path.Combine(obj, "util_disassembly.txt")));
        Assert.Contains("[ps3 debugger] ObjectModuleLoad(" + Path.Combine(obj, "main.o") + ";" + Path.Combine(obj, "util.o") + ")", run);
        // Only the first compile preprocesses.
        var compiles = run.Split('\n').Where(l => l.StartsWith("[IDE] dotnet msbuild")).ToList();
        // Four compiles are expected in all, and only the first, for the preprocess command,
        // passes PreprocessToFile=true.
        Assert.Equal(4, compiles.Count);
        Assert.Contains("-p:PreprocessToFile=true", compiles[0]);
        Assert.All(compiles.Skip(1), c => Assert.Contains("-p:PreprocessToFile=false", c));
    }

    [Fact]
    public void DebugLaunch_SearchesThePrxAndSpuOutputFoldersOfTheProjectsItDependsOn()
    {
        string[] names = { "game_ps3", "prx", "spu", "lib" };
        // A solution file that lists game_ps3 first, with game_ps3 depending on the prx, spu and
        // lib projects. Each project GUID is built from the project's index, and all projects use
        // Debug|PS3.
        string sln = "Microsoft Visual Studio Solution File, Format Version 11.00\n";
        for (int i = 0; i < names.Length; i++)
            sln += "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"" + names[i] + "\", \"" + names[i] + "\\" + names[i] + ".vcxproj\", \"{0000000" + i + "-0000-0000-0000-000000000000}\"\n"
                   + (i == 0 ? "\tProjectSection(ProjectDependencies) = postProject\n" + string.Concat(Enumerable.Range(1, 3).Select(d => "\t\t{0000000" + d + "-0000-0000-0000-000000000000} = {0000000" + d + "-0000-0000-0000-000000000000}\n")) + "\tEndProjectSection\n" : "")
                   + "EndProject\n";
        sln += "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|PS3 = Debug|PS3\n\tEndGlobalSection\n\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n"
               + string.Concat(Enumerable.Range(0, 4).Select(i => "\t\t{0000000" + i + "-0000-0000-0000-000000000000}.Debug|PS3.ActiveCfg = Debug|PS3\n\t\t{0000000" + i + "-0000-0000-0000-000000000000}.Debug|PS3.Build.0 = Debug|PS3\n"))
               + "\tEndGlobalSection\nEndGlobal\n";
        File.WriteAllText(Path.Combine(_dir, "demo.sln"), sln);
        // The Exit reset type, expected in the launch line as reset=0x4000000000000000.
        Project("game_ps3", "PS3", "<LocalDebuggerResetType>Exit</LocalDebuggerResetType>");
        foreach (var p in new[] { "prx|SNC|DynamicLibrary", "spu|SPU|Application", "lib|SNC|StaticLibrary" })
        {
            string[] f = p.Split('|');
            Directory.CreateDirectory(Path.Combine(_dir, f[0]));
            // Each dependency writes to out_<name> under the solution folder. The launch expects
            // the prx and spu folders, each ending in /, and nothing from the static library.
            Project(f[0], "PS3", "<PlatformToolset>" + f[1] + "</PlatformToolset><ConfigurationType>" + f[2] + "</ConfigurationType><OutDir>$(SolutionDir)out_" + f[0] + "\\</OutDir>");
        }
        string run = Ide("/Command Debug.Start /Script \"click:bnNo;click:No\"", new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3") });
        // project= is empty because this project sets no debugger project file.
        Assert.Contains(", reset=0x4000000000000000, project=, prx=" + Path.Combine(_dir, "out_prx") + "/, spu=" + Path.Combine(_dir, "out_spu") + "/)", run);
    }
}
