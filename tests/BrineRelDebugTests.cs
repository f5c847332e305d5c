/*
 * Tests PSVita debugging through the debugger package, with devenv.exe and the add-in loaded. Each
 * test writes a one-project solution whose project sets the debugger command, arguments, target,
 * working directory and mapping file, and registers the port supplier key in the LocalMachine
 * registry folder. Tests then read the launch, attach and process lines the IDE's debugger prints.
 * GlueExample is loaded into the IDE with /Macro from this test assembly. It queries the package's
 * glue interfaces, changes modes with and without an event subscriber, and reads the last session
 * and startup project.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BELRAVEL;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

// The README's example of an outside client of the debugger package's glue interfaces; the IDE
// stand-in runs it inside the IDE with /Macro.
public static class GlueExample
{
    /// <summary>
    /// Every result is written to the console with a "[Glue]" prefix, which the glue test matches
    /// line by line.
    /// </summary>
    public static void Run(DTE2 dte)
    {
        // SVsShell's GUID is used both as the service and as the interface asked for in
        // QueryService; packageId names the debugger package to load.
        Guid shellId = typeof(SVsShell).GUID, packageId = new Guid("40df118b-6fad-4ff3-b53b-f3c39b9fe3a8");
        IntPtr p;
        ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte).QueryService(ref shellId, ref shellId, out p);
        IVsPackage package;
        ((IVsShell)Marshal.GetObjectForIUnknown(p)).LoadPackage(ref packageId, out package);
        // One package object is cast to all four glue interfaces, so each one acts on the same
        // state.
        var glue = (IProDGGlue)package;
        var glue2 = (IProDGGlue2)package;
        var session = (IProDGGlue_DebugSessionInfo)package;
        var razor = (IProDGGlue_RazorInfo)package;

        // Runs before any event handler is attached; the concatenation evaluates left to right, so
        // the mode changes happen in the order they appear.
        Console.WriteLine("[Glue] unsubscribed: to perf " + glue.SetProDGMode(ProDGMode.prodgModePerf) + "; now " + glue.GetProDGMode()
                          + "; to design " + glue.SetProDGMode(ProDGMode.prodgModeDesign));
        ((ProDGModeChangeNotify)glue2.Events).OnProDGModeChange += mode => Console.WriteLine("[Glue] event: mode " + mode);
        // The whole string is built before WriteLine runs, so the event lines for the debug and
        // design switches print ahead of this line; the switch to perf made while in debug mode
        // returns False and leaves the mode at debug.
        Console.WriteLine("[Glue] mode " + glue.GetProDGMode() + "; to debug " + glue2.SetProDGMode(ProDGMode.prodgModeDebug)
                          + "; to perf " + glue.SetProDGMode(ProDGMode.prodgModePerf) + "; now " + glue2.ProDGMode
                          + "; to design " + glue.SetProDGMode(ProDGMode.prodgModeDesign));
        // These values come from the last debug session, which the IDE run started before the
        // macro.
        Console.WriteLine("[Glue] last session: exe=" + session.ExecutablePath + " args=" + session.DebugArgs + " mode=" + session.DebugMode
                          + " dir=" + session.WorkingDirectory + " mapping=" + session.MappingFile + " coredump=" + session.CoreDumpSession);
        Console.WriteLine("[Glue] startup project: psvita=" + razor.IsStartupProjectProDG + " exe=" + glue.GetStartUpProjectExePath()
                          + " args=" + razor.StartUpProjectArgsRazor + " target=" + razor.Target + " dir=" + razor.WorkingDirectory);
        // Attaches through the add-in's AttachToProcess command and prints whether it succeeded.
        Console.WriteLine("[Glue] attach: " + session.AttachToProcess("devkit1", 0x1234));
    }
}

// PSVita debugging through the debugger package, with the add-in in the IDE stand-in.
public class BrineRelDebugTests : IClassFixture<BrineRelAddInTests.Display>
{
    private readonly string _display;
    private readonly string _dir = ProcessRunner.NewTempDir();

    public BrineRelDebugTests(BrineRelAddInTests.Display display)
    {
        _display = display.Name;
        File.WriteAllText(Path.Combine(_dir, "demo.sln"),
            "Microsoft Visual Studio Solution File, Format Version 11.00\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"game\", \"game\\game.vcxproj\", \"{22222222-2222-2222-2222-222222222222}\"\nEndProject\n" +
            "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|PSVita = Debug|PSVita\n\tEndGlobalSection\n" +
            "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" +
            "\t\t{22222222-2222-2222-2222-222222222222}.Debug|PSVita.ActiveCfg = Debug|PSVita\n\tEndGlobalSection\nEndGlobal\n");
        // Sets the arguments, target, working directory and mapping file that later show up in the
        // launch and glue lines.
        Project(Path.Combine(_dir, "game", "game.vcxproj"), "Application",
                "<LocalDebuggerCommandArguments>-level 3</LocalDebuggerCommandArguments><LocalDebuggerTarget>devkit1</LocalDebuggerTarget>"
                + "<LocalDebuggerWorkingDirectory>$(ProjectDir)data</LocalDebuggerWorkingDirectory><LocalMappingFile>$(ProjectDir)map.txt</LocalMappingFile>");
        // The SDK's port supplier as its installer registers it.
        Registry(@"SOFTWARE\Microsoft\VisualStudio\10.0\AD7Metrics\PortSupplier\{91AB0E33-9B2D-4148-BA61-8DD8CFFC5943}",
                 "<value name=\"Name\" type=\"string\">PSVita Targets</value>");
    }

    private static void Project(string path, string type, string properties)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // An empty game.self next to each project gives LocalDebuggerCommand an existing file, so
        // the menu project's executable also resolves to its own folder.
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(path), "game.self"), "");
        File.WriteAllText(path, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n"
            + "  <ItemGroup><ProjectConfiguration Include=\"Debug|PSVita\" /></ItemGroup>\n"
            + "  <PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Debug|PSVita'\"><ConfigurationType>" + type + "</ConfigurationType>"
            + "<LocalDebuggerCommand>$(ProjectDir)game.self</LocalDebuggerCommand>" + properties + "</PropertyGroup>\n</Project>\n");
    }

    /// <summary>
    /// Takes raw value XML, so several values can share one key; it overwrites the key's
    /// values.xml.
    /// </summary>
    private void Registry(string key, string values)
    {
        string dir = Path.Combine(_dir, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "values.xml"), "<values>" + values + "</values>");
    }

    /// <summary>
    /// Arguments go through unchanged, so tests decide whether demo.sln is opened; the SDK variable
    /// points at the test folder.
    /// </summary>
    private string Ide(string arguments) =>
        BrineRelAddInTests.RunIde(_dir, _display, arguments, new Dictionary<string, string> { ["BELRAVEL_PSP2_SDK_DIR"] = _dir });

    private string Game(string file) { return Path.Combine(_dir, "game", file); }

    [Fact]
    public void DebugStart_LaunchesTheStartupProject_AndStartNewInstanceTheSelectedOne_ThroughTheIdeDebuggerWithThePackagesEngineAndPortSupplier()
    {
        // The executable is there but the project was never built: the user answers No to building first.
        string run = Ide("demo.sln /Command Debug.Start /Script \"click:bnNo\"");
        // The launch uses the executable and arguments from the project and the project folder as
        // dir; the engine is not in the registry, and the port supplier name comes from the key
        // written in the constructor.
        Assert.Contains("[Debugger] launch DLO_CreateProcess: exe=" + Game("game.self") + " args=-level 3 dir=" + Path.Combine(_dir, "game")
                        + " engine={9738aa84-b5c5-458b-a897-8b52f465ef42} (not registered) portsupplier={91ab0e33-9b2d-4148-ba61-8dd8cffc5943} (PSVita Targets)"
                        + " port=devkit1 env=", run);
        Assert.Contains("[IDE] command Debug.Start was taken over by an add-in", run);

        // Start new instance on a project that is not the startup project launches that project.
        string menu = Path.Combine(_dir, "menu", "menu.vcxproj");
        Project(menu, "Application", "<LocalDebuggerCommandArguments>-menu</LocalDebuggerCommandArguments><LocalDebuggerTarget>devkit2</LocalDebuggerTarget>"
                + "<LocalDebuggerSourceFileExtension>c</LocalDebuggerSourceFileExtension><LocalDebuggerIncludes>menu.c ,menu.c</LocalDebuggerIncludes>");
        // A ClCompile item for menu.c lets /Select find the file in the menu project.
        File.WriteAllText(menu, File.ReadAllText(menu).Replace("</Project>", "<ItemGroup><ClCompile Include=\"menu.c\" /></ItemGroup></Project>"));
        File.WriteAllText(Path.Combine(_dir, "menu", "menu.c"), "");
        // Adds the menu project to the solution, with an ActiveCfg entry, while game stays the
        // startup project.
        File.WriteAllText(Path.Combine(_dir, "demo.sln"), File.ReadAllText(Path.Combine(_dir, "demo.sln"))
            .Replace("Global\n", "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"menu\", \"menu\\menu.vcxproj\", \"{33333333-3333-3333-3333-333333333333}\"\nEndProject\nGlobal\n")
            .Replace("\tEndGlobalSection\nEndGlobal", "\t\t{33333333-3333-3333-3333-333333333333}.Debug|PSVita.ActiveCfg = Debug|PSVita\n\tEndGlobalSection\nEndGlobal"));
        // Start new instance on the selected file's project launches menu, not the startup project
        // game.
        run = Ide("demo.sln /Select menu/menu.c /Command ClassViewContextMenus.ClassViewProject.Debug.Startnewinstance /Script \"click:bnNo\"");
        Assert.Contains("[Debugger] launch DLO_CreateProcess: exe=" + Path.Combine(_dir, "menu", "game.self") + " args=-menu dir=" + Path.Combine(_dir, "menu"), run);
        Assert.Contains("port=devkit2 env=", run);
    }

    [Fact]
    public void CoreDumpOption_AddsTheDumpProject_LaunchesTheCoreDumpSession_AndDeletesItsSideFilesOnClose()
    {
        // Registers the PSP2CoreDump command-line switch against the debugger package, so the
        // switch loads it on demand.
        Registry(@"SOFTWARE\Microsoft\VisualStudio\10.0\AppCommandLine\PSP2CoreDump",
                 "<value name=\"Package\" type=\"string\">{40df118b-6fad-4ff3-b53b-f3c39b9fe3a8}</value><value name=\"DemandLoad\" type=\"int\">1</value>");
        string dump = Path.Combine(_dir, "dumps", "crash.psp2dmp");
        Project(dump + ".vcxproj", "Utility", "<LocalDebuggerType>Core Files</LocalDebuggerType><LocalDebuggerCoreDump>true</LocalDebuggerCoreDump>");
        // Creates the dump file itself and its three side files beside the dump project.
        foreach (string side in new[] { "", ".lastbuildstate", ".log", ".vcxproj.user" }) File.WriteAllText(dump + side, "");

        string run = Ide("/PSP2CoreDump dumps/crash.psp2dmp /Command Debug.Start");
        Assert.Contains("[IDE] added project " + dump + ".vcxproj", run);
        Assert.Contains("[Debugger] launch DLO_CreateProcess: exe=" + Path.Combine(_dir, "dumps", "game.self"), run);
        // The port name's suffix must equal the env value, which the backreference checks.
        Assert.Matches(@"port=PSP2_CoreDump_(\S+) env=\1 ", run);
        // After the run only the dump, its project and the executable remain, so the
        // .lastbuildstate, .log and .vcxproj.user files were deleted; OrderBy keeps the comparison
        // independent of directory order.
        Assert.Equal(new[] { "crash.psp2dmp", "crash.psp2dmp.vcxproj", "game.self" },
                     Array.ConvertAll(Directory.GetFiles(Path.Combine(_dir, "dumps")), Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void AttachToProcess_AttachesOnlyToTheProcessWithThatIdOnTheNamedTarget()
    {
        // The first attach asks devkit1 for 0x99, which only runs on devkit2, so nothing attaches;
        // the second passes 4660, the decimal form of 0x1234, and attaches.
        string run = Ide("demo.sln /TargetProcesses \"devkit1 0x1234 game.self;devkit2 0x99 tool.self\""
                         + " /Command \"BrineRel.Connect.AttachToProcess \\\"devkit1\\\" 0x99\" /Command \"BrineRel.Connect.AttachToProcess \\\"devkit1\\\" 4660\"");
        Assert.Contains("[Debugger] processes on \"devkit1\" through PSVita Targets: 0x1234 game.self", run);
        Assert.DoesNotContain("0x99 tool.self on", run);
        Assert.Contains("[Debugger] attached to process 0x1234 game.self on devkit1", run);
    }

    [Fact]
    public void GlueInterfaces_GiveTheModeWithItsRefusals_TheLastSession_TheStartupProject_AndAttachThroughTheAddIn()
    {
        // StepOver with No to building starts a session, so the macro can read it afterwards.
        string run = Ide("demo.sln /TargetProcesses \"devkit1 0x1234 game.self\" /Command Debug.StepOver /Script \"click:bnNo\" /Macro \""
                         + typeof(GlueExample).Assembly.Location + "\" GlueExample.Run");
        Assert.Contains("[Glue] unsubscribed: to perf True; now prodgModePerf; to design True\n", run);
        Assert.Contains("[Glue] event: mode prodgModeDebug\n[Glue] event: mode prodgModeDesign\n"
                        + "[Glue] mode prodgModeDesign; to debug True; to perf False; now prodgModeDebug; to design True\n", run);
        // The session reports the data folder as its working directory and the mapping file from
        // the project's properties.
        Assert.Contains("[Glue] last session: exe=" + Game("game.self") + " args=-level 3 mode=1 dir=" + Game("data") + " mapping=" + Game("map.txt") + " coredump=False", run);
        Assert.Contains("[Glue] startup project: psvita=True exe=" + Game("game.self") + " args=-level 3 target=devkit1 dir=" + Game("data"), run);
        Assert.Contains("[IDE] command BrineRel.Connect.AttachToProcess \"devkit1\" 0x1234\n[Debugger] processes on \"devkit1\" through PSVita Targets: 0x1234 game.self\n"
                        + "[Debugger] attached to process 0x1234 game.self on devkit1", run);
        Assert.Contains("[Glue] attach: True", run);
    }
}
