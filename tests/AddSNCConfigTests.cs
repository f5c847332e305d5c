/*
 * Tests the conversion library as the wizard pages call it, and the wizard forms through their
 * controls, on solutions written to a fresh temporary directory. WriteSolution builds a
 * two-project solution (Game and Engine, each with a GCC PS3 configuration and a Win32 one) in the
 * 2003, 2005 or 2008 format. Converting adds an SNC configuration and a ".before_conversion"
 * backup of each file. Restoring must bring the directory back to what Snapshot recorded before.
 * Walk drives the real forms on an STA thread, acting on each expected page in turn and collecting
 * the message box texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddSNCConfig;
using AddSNCConfig_GUI.Source.Forms;
using Xunit;

// The SNC configuration wizard (001 library, 002 GUI): conversion and restore through the library as
// the wizard pages call it, the switch mapping rules, and the wizard pages walked through their
// buttons.
public class AddSNCConfigTests
{
    /// <summary>
    /// Project GUIDs of Game and Engine; Sln writes them in the Project lines and in the
    /// per-project configuration lines, and the assertions look them up there.
    /// </summary>
    const string Guid1 = "{6A1F7C2E-3B4D-4E5F-8A9B-0C1D2E3F4A5B}";
    const string Guid2 = "{9B8C7D6E-5F4A-4B3C-9D2E-1F0A9B8C7D6E}";

    // A GCC PS3 configuration and a Win32 one, as the wizard finds them in a .vcproj.
    static string Vcproj(string name, string guid, string version, string gcc, string win32, bool postBuild) =>
        $@"<?xml version=""1.0"" encoding=""Windows-1252""?>
<VisualStudioProject ProjectType=""Visual C++"" Version=""{version}"" Name=""{name}"" ProjectGUID=""{guid}"">
	<Configurations>
		<Configuration Name=""{gcc}"" OutputDirectory=""PS3_Debug"" IntermediateDirectory=""PS3_Debug"">
			<Tool Name=""VCCLCompilerTool"" AdditionalOptions=""-g -fno-rtti -ffast-math"" PreprocessorDefinitions=""SN_TARGET_PS3;_DEBUG;__GCC__""/>
			<Tool Name=""VCLinkerTool"" AdditionalOptions=""-Wl,--oml"" OutputFile=""$(OutDir)/{name}.elf""/>
			{(postBuild ? @"<Tool Name=""VCPostBuildEventTool"" Description=""Fake Signing ELF"" CommandLine=""make_fself a.elf a.self""/>" : "")}
		</Configuration>
		<Configuration Name=""{win32}"" OutputDirectory=""Debug"" IntermediateDirectory=""Debug"">
			<Tool Name=""VCCLCompilerTool"" PreprocessorDefinitions=""WIN32;_DEBUG""/>
		</Configuration>
	</Configurations>
	<Files><File RelativePath="".\main.cpp""/></Files>
</VisualStudioProject>
";

    /// <summary>
    /// Builds solution text: a header, a Project/EndProject pair per project, a preSolution section
    /// mapping each configuration to itself, then projectLines' output for each project and each
    /// configuration in that order.
    /// </summary>
    static string Sln(string header, string configSection, string projectSection, string[] configs, Func<string, string, string[]> projectLines)
    {
        // The empty first entry makes the file start with a line break before the header.
        var lines = new List<string> { "", header };
        foreach (var (n, g) in new[] { ("Game", Guid1), ("Engine", Guid2) })
            lines.AddRange(new[] { $"Project(\"{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}\") = \"{n}\", \"{n}.vcproj\", \"{g}\"", "EndProject" });
        lines.AddRange(new[] { "Global", $"\tGlobalSection({configSection}) = preSolution" });
        // Each configuration maps to itself, so "Debug|PS3" becomes a line "Debug|PS3 = Debug|PS3"
        // indented by two tabs.
        lines.AddRange(configs.Select(c => "\t\t" + c + " = " + c));
        lines.AddRange(new[] { "\tEndGlobalSection", $"\tGlobalSection({projectSection}) = postSolution" });
        foreach (var g in new[] { Guid1, Guid2 })
            foreach (var c in configs)
                lines.AddRange(projectLines(g, c));
        lines.AddRange(new[] { "\tEndGlobalSection", "EndGlobal" });
        // Lines are CRLF joined and CRLF ended; Snapshot compares whole texts, so a restore must
        // bring back these line endings exactly.
        return string.Join("\r\n", lines) + "\r\n";
    }

    // Writes a two-project solution in the given Visual Studio format; returns the .sln path and
    // the names of the GCC configuration and of the SNC one the wizard makes of it.
    static (string sln, string gcc, string snc) WriteSolution(string dir, string format)
    {
        string sln = Path.Combine(dir, "Game.sln"), gcc, win32, version, text;
        // The 2003 format has no platform sections: the configuration is named "PS3 Debug" with
        // Win32 as its platform, and each ActiveCfg value appends "|Win32" to the bare name.
        if (format == "2003")
        {
            (gcc, win32, version) = ("PS3 Debug|Win32", "Debug|Win32", "7.10");
            text = Sln("Microsoft Visual Studio Solution File, Format Version 8.00", "SolutionConfiguration", "ProjectConfiguration",
                new[] { "PS3 Debug", "Debug" }, (g, c) => new[] { $"\t\t{g}.{c}.ActiveCfg = {c}|Win32", $"\t\t{g}.{c}.Build.0 = {c}|Win32" });
        }
        else
        {
            (gcc, win32, version) = ("Debug|PS3", "Debug|Win32", format == "2005" ? "8.00" : "9.00");
            // 2005 pairs project version 8.00 with solution format 9.00; any other format pairs
            // 9.00 with 10.00.
            text = Sln("Microsoft Visual Studio Solution File, Format Version " + (format == "2005" ? "9.00" : "10.00"),
                "SolutionConfigurationPlatforms", "ProjectConfigurationPlatforms",
                new[] { gcc, win32 }, (g, c) => new[] { $"\t\t{g}.{c}.ActiveCfg = {c}", $"\t\t{g}.{c}.Build.0 = {c}" });
        }
        File.WriteAllText(sln, text);
        File.WriteAllText(Path.Combine(dir, "Game.vcproj"), Vcproj("Game", Guid1, version, gcc, win32, true));
        File.WriteAllText(Path.Combine(dir, "Engine.vcproj"), Vcproj("Engine", Guid2, version, gcc, win32, false));
        // The SNC name comes from the library itself; for "Debug|PS3" it is "Debug_SNC|PS3", as
        // MapsSwitchesThroughTheSwitchTable asserts.
        return (sln, gcc, VisStudProject.GetSNCConfigName(gcc));
    }

    /// <summary>
    /// Keys are bare file names, and dictionary equality compares keys too, so an extra file left
    /// behind, such as a backup or a log, makes two snapshots differ.
    /// </summary>
    static Dictionary<string, string> Snapshot(string dir) =>
        Directory.GetFiles(dir).ToDictionary(f => Path.GetFileName(f), File.ReadAllText);

    [Theory]
    [InlineData("2003")]
    [InlineData("2005")]
    [InlineData("2008")]
    public void ConvertsAndRestoresASolution(string format)
    {
        string dir = ProcessRunner.NewTempDir();
        var (sln, gcc, snc) = WriteSolution(dir, format);
        // Taken before any load, so the backups written on save can be checked against it.
        var originals = Snapshot(dir);
        var log = new List<string>();

        // As SelectConfigurationsFrm and ConversionOptionsFrm do it.
        VisStudSolution solution = VisStudConverter.LoadSolution(sln, false, log.Add);
        Assert.Equal(2, solution.Projects.Count);
        foreach (VisStudProject proj in solution.Projects)
        {
            proj.SaveChanges = true;
            foreach (VisStudConfigurations conf in proj.Configs)
                conf.doConversion = conf.IsPS3GCCConfig();
        }
        solution.removeOldSncConfigs = false;
        solution.SaveChanges = true;
        solution.convertCompilerSwitches = solution.convertLinkerSwitches = solution.convertPreprocDefines = true;
        solution.convertPCHSettings = solution.convertMakeFself = solution.copyUnknownGCCFlags = true;
        solution.AddMultiByteSupport = false;
        solution.verboseProgressMessages = true;
        // DoConversion changes the documents in memory; SaveAll then writes them and the backups.
        solution.DoConversion();
        solution.SaveAll();

        var game = new System.Xml.XmlDocument();
        game.Load(Path.Combine(dir, "Game.vcproj"));
        var config = game.SelectSingleNode($"//Configuration[@Name='{snc}']");
        Assert.NotNull(config);
        // "_SNC" is appended to the GCC configuration's output directory.
        Assert.Equal("PS3_Debug_SNC", config.Attributes["OutputDirectory"].Value);
        // __GCC__ becomes __SNC__, and _VSI_ALTCONF_ names the GCC configuration the SNC one was
        // made from.
        Assert.Equal($"SN_TARGET_PS3;_DEBUG;__SNC__;_VSI_ALTCONF_=\"{gcc}\"", config.SelectSingleNode("Tool[@Name='VCCLCompilerTool']/@PreprocessorDefinitions").Value);
        // Worked example: "-g -fno-rtti -ffast-math" gives "-Xc+=exceptions -g -Xc-=rtti
        // -Xfastmath=1"; the exceptions switch leads because GCC did not turn exceptions off.
        Assert.Equal("-Xc+=exceptions -g -Xc-=rtti -Xfastmath=1", config.SelectSingleNode("Tool[@Name='VCCLCompilerTool']/@AdditionalOptions").Value);
        // "-Wl,--oml" loses its "-Wl," prefix; with convertMakeFself the linker gets
        // "-oformat=fself" and a .self output, so the make_fself post-build step is dropped from
        // the SNC configuration while the GCC one keeps it.
        Assert.Equal("--exceptions --oml -oformat=fself", config.SelectSingleNode("Tool[@Name='VCLinkerTool']/@AdditionalOptions").Value);
        Assert.Equal("$(OutDir)/Game.self", config.SelectSingleNode("Tool[@Name='VCLinkerTool']/@OutputFile").Value);
        Assert.Null(config.SelectSingleNode("Tool[@Name='VCPostBuildEventTool']/@CommandLine"));
        Assert.NotNull(game.SelectSingleNode($"//Configuration[@Name='{gcc}']/Tool[@Name='VCPostBuildEventTool']/@CommandLine"));
        // Engine has no post-build step yet still gains the configuration.
        Assert.Contains(snc, File.ReadAllText(Path.Combine(dir, "Engine.vcproj")));

        string slnText = File.ReadAllText(sln);
        // In the 2003 format the solution's configuration lines use the name without "|Win32", and
        // the ActiveCfg values add it back.
        string slnName = format == "2003" ? snc.Replace("|Win32", "") : snc;
        string slnValue = format == "2003" ? slnName + "|Win32" : snc;
        Assert.Contains($"\t\t{slnName} = {slnName}", slnText);
        foreach (var g in new[] { Guid1, Guid2 })
            Assert.Contains($"\t\t{g}.{slnName}.ActiveCfg = {slnValue}", slnText);
        // Progress lines are logged with a leading " - ".
        Assert.Contains(" - Added configuration: " + snc, log);
        // Each file that existed before conversion has a backup holding its original text.
        foreach (var f in originals.Keys)
            Assert.Equal(originals[f], File.ReadAllText(Path.Combine(dir, f + ".before_conversion")));

        // As RevertSolutionFrm does it.
        VisStudConverter.LoadSolution(sln, false, log.Add).RestoreBackups();
        // Equal keys mean the backups are gone as well as the files restored.
        Assert.Equal(originals, Snapshot(dir));
        Assert.Contains("Restored: " + sln, log);
    }

    [Fact]
    public void MapsSwitchesThroughTheSwitchTable()
    {
        string dir = ProcessRunner.NewTempDir();
        WriteSolution(dir, "2008");
        // The project is built directly, so the switch rules can be tried without a conversion.
        var project = new VisStudProject(Path.Combine(dir, "Game.vcproj"), Guid1, false, null);

        // Exceptions go on unless GCC turned them off; a switch and its argument are one token;
        // unknown switches are copied, or dropped when the user clears that option.
        Assert.Equal("-g -Xc-=rtti -include stdafx.h -Wall", project.ConvertCommandLine(VisStudProject.ToolType.COMPILER, "-g -fno-exceptions -fno-rtti -include stdafx.h -Wall"));
        // "-Werror" maps to "-Xquit=1" and "-w" to "-Xdiag=0"; "-O2" passes through unchanged.
        Assert.Equal("-Xc+=exceptions -Xquit=1 -Xdiag=0 -O2", project.ConvertCommandLine(VisStudProject.ToolType.COMPILER, "-Werror -w -O2"));
        project.copyUnknownGCCFlags = false;
        // With copying off, "-Wall" is dropped; "-mcallprof=1" maps to "-Xcallprof=1" and the
        // second "-mcallprof=2" leaves nothing in the result.
        Assert.Equal("-Xc+=exceptions -Xcallprof=1", project.ConvertCommandLine(VisStudProject.ToolType.COMPILER, "-mcallprof=1 -Wall -mcallprof=2"));
        // The three PRX switches produce nothing; "-Wl,-Map=..." keeps its quoted argument and
        // loses the prefix.
        Assert.Equal("--exceptions -Map=\"$(OutDir)/$(TargetName).map\"", project.ConvertCommandLine(VisStudProject.ToolType.LINKER, "-mprx -zgenprx -zgenstub -Wl,-Map=\"$(OutDir)/$(TargetName).map\""));
        // The empty entry between the semicolons is removed, __GCC__ becomes __SNC__, and the
        // given configuration name goes into _VSI_ALTCONF_.
        Assert.Equal("SN_TARGET_PS3;__SNC__;_VSI_ALTCONF_=\"Debug|PS3\"", project.ConvertPreprocessorDefines("SN_TARGET_PS3;;__GCC__", "Debug|PS3"));
        // The preprocessor tool type has no switch table here, so ConvertCommandLine rejects it.
        Assert.Throws<ArgumentException>(() => project.ConvertCommandLine(VisStudProject.ToolType.PREPROCESSOR, "-g"));

        // A plain "Debug" name gains "_SNC" before the platform.
        Assert.Equal("Debug_SNC|PS3", VisStudProject.GetSNCConfigName("Debug|PS3"));
        // A name starting with "PS3" gets "SNC" right after it.
        Assert.Equal("PS3 SNC (D3D) Release|PS3", VisStudProject.GetSNCConfigName("PS3 (D3D) Release|PS3"));
        // Other names get " SNC" appended before the platform.
        Assert.Equal("My Release SNC|PS3", VisStudProject.GetSNCConfigName("My Release|PS3"));

        // A mapping entry that is not one GCC and one SNC name is fatal.
        string bad = Path.Combine(dir, "bad.xml");
        // A Switch entry with a GCC name and no SNC name.
        File.WriteAllText(bad, "<AddSNCConfig><SwitchConversions Tool='Compiler'><Switch><GCC Name='-g'/></Switch></SwitchConversions></AddSNCConfig>");
        var e = Assert.Throws<Exception>(() => new SwitchConverter(bad).GetConversion(VisStudProject.ToolType.COMPILER, "-g"));
        // The message names GCC2SNCSwitches.xml even though the file loaded here is bad.xml.
        Assert.Equal("Fatal error: the switch conversion file GCC2SNCSwitches.xml is not valid.", e.Message);
    }

    [Fact]
    public void RejectsWhatIsNotAPS3Solution()
    {
        string dir = ProcessRunner.NewTempDir();
        var (sln, _, _) = WriteSolution(dir, "2008");
        // A .vcproj given as the solution is refused as an unsupported format.
        var e = Assert.Throws<Exception>(() => VisStudConverter.LoadSolution(Path.Combine(dir, "Game.vcproj"), false, s => { }));
        Assert.Equal("Fatal error: the solution file format is not supported.", e.Message);

        // Without SN_TARGET_PS3 in either project, no project counts as PS3, and loading throws
        // ApplicationException.
        foreach (var p in new[] { "Game.vcproj", "Engine.vcproj" })
            File.WriteAllText(Path.Combine(dir, p), File.ReadAllText(Path.Combine(dir, p)).Replace("SN_TARGET_PS3;", ""));
        var e2 = Assert.Throws<ApplicationException>(() => VisStudConverter.LoadSolution(sln, false, s => { }));
        Assert.Equal("No PS3 projects were found in the solution.", e2.Message);
    }

    [Fact]
    public void ReadsDefineListsEndingInThePS3Define()
    {
        // Game's GCC configuration and an old SNC one both end their defines in SN_TARGET_PS3.
        string dir = ProcessRunner.NewTempDir();
        var (sln, _, snc) = WriteSolution(dir, "2008");
        string game = Path.Combine(dir, "Game.vcproj");
        // Moves SN_TARGET_PS3 to the end of the GCC defines, renames the Win32 configuration to
        // the SNC name with output directory "Old", and gives it SNC defines ending in
        // SN_TARGET_PS3.
        File.WriteAllText(game, File.ReadAllText(game).Replace("SN_TARGET_PS3;_DEBUG;__GCC__", "_DEBUG;__GCC__;SN_TARGET_PS3")
            .Replace("Debug|Win32\" OutputDirectory=\"Debug\"", snc + "\" OutputDirectory=\"Old\"").Replace("WIN32;_DEBUG", "_DEBUG;__SNC__;SN_TARGET_PS3"));
        VisStudSolution solution = VisStudConverter.LoadSolution(sln, false, s => { });
        Assert.Equal(2, solution.Projects.Count);
        // With old SNC configurations removed, exactly one configuration of that name must remain,
        // and its output directory shows it is the new one.
        solution.removeOldSncConfigs = true;
        solution.DoConversion();
        var config = Assert.Single(((VisStudProject)solution.Projects[0]).GetNodes($"Configurations/Configuration[@Name='{snc}']").Cast<System.Xml.XmlNode>());
        Assert.Equal("PS3_Debug_SNC", config.Attributes["OutputDirectory"].Value);
    }

    // Runs the wizard from its first page on an STA thread; each step waits for a page (or a
    // message box) of the given type, then acts on it. Returns the message box texts shown.
    static List<string> Walk(params (string form, Action<Form> act)[] steps)
    {
        var messages = new List<string>();
        // Exceptions on the wizard thread, assertions included, are caught and rethrown on the
        // test thread after Join.
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                // The flag is static and shared by every walk, so it is cleared before each run.
                WizardTemplateFrm.bEndWizard = false;
                int next = 0;
                // Mono does not tick a timer again while its Tick handler runs, and the actions
                // open modal pages: each action hands on to a new timer first.
                Action watch = null;
                watch = () =>
                {
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        // Takes the last visible open form of the expected type; if none is shown
                        // yet, the tick returns and tries again 100 ms later.
                        var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && next < steps.Length && f.GetType().Name == steps[next].form);
                        if (form == null)
                            return;
                        // The timer stops before acting, so one page is never matched twice.
                        timer.Stop();
                        var act = steps[next++].act;
                        // A message box's text is read from its private field by reflection before
                        // the box is closed.
                        if (form.GetType().Name == "MessageBoxForm")
                            messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        // The next watcher starts before act, because act may open a modal page
                        // and not return until that page closes.
                        if (next < steps.Length)
                            watch();
                        act(form);
                    };
                    timer.Start();
                };
                watch();
                // ShowDialog blocks until the wizard closes; every step must have been used by
                // then.
                new ToolIntroductionFrm().ShowDialog();
                Assert.Equal(steps.Length, next);
            }
            catch (Exception e) { error = e; }
        });
        // Windows Forms needs an STA thread; as a background thread, a hung wizard cannot keep the
        // test process alive.
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        // Waits at most 60 seconds.
        Assert.True(thread.Join(60000), "the wizard did not end");
        if (error != null)
            throw error;
        return messages;
    }

    /// <summary>
    /// The search includes nested controls, and Single requires exactly one match.
    /// </summary>
    static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    static Action<Form> Click(string button) => f => Control<Button>(f, button).PerformClick();

    /// <summary>
    /// Types a path, then presses Next.
    /// </summary>
    static Action<Form> EnterPath(string path) => f => { Control<TextBox>(f, "txtPath").Text = path; Control<Button>(f, "btnNext").PerformClick(); };

    /// <summary>
    /// Closing a message box returns to the page that raised it, which the next step then expects
    /// again.
    /// </summary>
    static readonly Action<Form> CloseMessage = f => f.Close();

    [Fact]
    public void WalksTheWizardToConvertAndRestore()
    {
        string dir = ProcessRunner.NewTempDir();
        var (sln, _, _) = WriteSolution(dir, "2008");
        var originals = Snapshot(dir);

        // Convert only the Engine project; a missing path and an empty choice are refused first.
        var messages = Walk(
            ("ToolIntroductionFrm", Click("btnNext")),
            ("SelectSolutionFrm", EnterPath(Path.Combine(dir, "Nothing.sln"))),
            ("MessageBoxForm", CloseMessage),
            ("SelectSolutionFrm", EnterPath(sln)),
            ("SelectConfigurationsFrm", f =>
            {
                // With every row unchecked, Next raises the "Select at least one configuration"
                // message and the page stays open.
                foreach (ListViewItem item in Control<ListView>(f, "lstvConfig").Items)
                    item.Checked = false;
                Control<Button>(f, "btnNext").PerformClick();
            }),
            ("MessageBoxForm", CloseMessage),
            ("SelectConfigurationsFrm", f =>
            {
                // SubItems[1] holds the project name; only Engine's row is checked.
                Control<ListView>(f, "lstvConfig").Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "Engine").Checked = true;
                Control<Button>(f, "btnNext").PerformClick();
            }),
            ("ConversionOptionsFrm", Click("btnNext")),
            ("ConversionCompleteFrm", Click("btnCancel")));
        // The texts arrive in step order: the missing file first, then the empty choice.
        Assert.Equal(new[] { $"The file '{Path.Combine(dir, "Nothing.sln")}' does not exist.", "Select at least one configuration to convert." }, messages);
        Assert.Contains("Debug_SNC|PS3", File.ReadAllText(Path.Combine(dir, "Engine.vcproj")));
        // Game was not selected, so its project file is unchanged.
        Assert.Equal(originals["Game.vcproj"], File.ReadAllText(Path.Combine(dir, "Game.vcproj")));
        // The log is named after the solution, not after the converted project.
        Assert.Contains(" - Added configuration: Debug_SNC|PS3", File.ReadAllText(Path.Combine(dir, "Game_conversion_log.txt")));

        // The solution now has backups: the wizard offers to restore it.
        Walk(
            ("ToolIntroductionFrm", Click("btnNext")),
            ("SelectSolutionFrm", EnterPath(sln)),
            ("UserOptions", Click("btnNext")),
            ("RevertSolutionFrm", Click("btnNext")),
            ("RevertionCompletedFrm", Click("btnCancel")));
        // The log files were not in the original snapshot, so each is removed before the final
        // comparison.
        File.Delete(Path.Combine(dir, "Game_conversion_log.txt"));
        Assert.Contains("Restored: " + sln, File.ReadAllText(Path.Combine(dir, "Game_restore_log.txt")));
        File.Delete(Path.Combine(dir, "Game_restore_log.txt"));
        // The restore walk brought back every converted file and removed the backups.
        Assert.Equal(originals, Snapshot(dir));
    }
}
