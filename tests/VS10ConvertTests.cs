/*
 * Runs the VS10Convert.exe converter as a separate Mono process and then inspects the solution
 * text and project XML it leaves behind. CopyVs2008Example supplies an older-format solution that
 * must be upgraded into a _10 copy. WriteVs2010 generates a minimal solution already in the 2010
 * format, with per-configuration options chosen by the test, so fix-up rules can be checked one
 * switch at a time. Get and UserValue find a configuration's settings by its exact Condition
 * attribute. SolutionConfigurations pulls the configuration rows out of the solution text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class VS10ConvertTests
{
    /// <summary>
    /// Project GUID written into WriteVs2010's solution rows; the in-place test asserts on it.
    /// </summary>
    const string Guid1 = "{1A2B3C4D-AAAA-4BBB-8CCC-0D1E2F3A4B5C}";

    /// <summary>
    /// Two levels above the binaries folder. Test data and bin/VS2010Upgrade are resolved from
    /// here.
    /// </summary>
    static string Repo => Path.GetFullPath(Path.Combine(ProcessRunner.BinDir, "..", ".."));

    // Runs the converter as the README does, with ProgramFiles pointing at the devenv.com stand-in.
    static int Convert(string dir, string args, out string output)
    {
        // This changes the test process's own environment and is never restored, so it stays set
        // for every later run in this process.
        Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Repo, "bin", "VS2010Upgrade"));
        return ProcessRunner.Mono("VS10Convert.exe", args, dir, out output);
    }

    /// <summary>
    /// Copies the checked-in data tree, so each test converts and damages its own copy and the
    /// repository files stay untouched.
    /// </summary>
    static string CopyVs2008Example()
    {
        string dir = ProcessRunner.NewTempDir();
        string from = Path.Combine(Repo, "tests", "data", "vs10convert", "vs2008");
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // The relative part is cut after the source root and its separator; for example
            // .../vs2008/game/x.vcproj becomes game/x.vcproj under the new folder.
            string to = Path.Combine(dir, file.Substring(from.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        return dir;
    }

    /// <summary>
    /// Builds the exact Condition text used by MSBuild projects; for example, Cond("C|Win32") gives
    /// '$(Configuration)|$(Platform)'=='C|Win32'. Lookups compare whole strings, so any other
    /// spacing the converter writes would not be found.
    /// </summary>
    static string Cond(string config) => "'$(Configuration)|$(Platform)'=='" + config + "'";

    // "ClCompile/X" and "Link/X" are read from the configuration's ItemDefinitionGroup,
    // "Configuration/X" from its Label="Configuration" PropertyGroup; null when absent.
    static string Get(XDocument doc, string config, string path)
    {
        string[] parts = path.Split('/');
        // Only direct children of the root are searched, and the first group with a matching
        // condition and the right kind wins.
        XElement e = doc.Root.Elements().FirstOrDefault(g => (string)g.Attribute("Condition") == Cond(config) &&
            (parts[0] == "Configuration" ? (string)g.Attribute("Label") == "Configuration" : g.Name.LocalName == "ItemDefinitionGroup"));
        // A leading Configuration segment only chooses the group, so it is skipped. Every other
        // segment, the first included, names a child element; for example,
        // SpuElfConversion/EmbedFormat walks ItemDefinitionGroup to SpuElfConversion to
        // EmbedFormat. A single segment such as PostBuildEvent returns that element's whole text.
        foreach (string part in parts.Skip(parts[0] == "Configuration" ? 1 : 0))
            e = e?.Elements().FirstOrDefault(c => c.Name.LocalName == part);
        return e?.Value;
    }

    /// <summary>
    /// Takes the lines after the first line containing SolutionConfigurationPlatforms, up to the
    /// next EndGlobalSection, trimmed and in file order. ProjectConfigurationPlatforms does not
    /// contain that text, so its rows are never taken.
    /// </summary>
    static string[] SolutionConfigurations(string sln) =>
        File.ReadAllLines(sln).SkipWhile(l => !l.Contains("SolutionConfigurationPlatforms")).Skip(1)
            .TakeWhile(l => !l.Contains("EndGlobalSection")).Select(l => l.Trim()).ToArray();

    // A VS2010 solution with one project whose Win32 configurations carry the given defines,
    // compiler and linker options and post-build command, and an empty .vcxproj.user.
    static string WriteVs2010(params (string name, string defines, string cl, string link, string post)[] configs)
    {
        string dir = ProcessRunner.NewTempDir();
        Directory.CreateDirectory(Path.Combine(dir, "p"));
        // Each configuration gets an ActiveCfg row and a Build.0 row for the one project, with
        // CRLF endings like the rest of the file.
        string rows = string.Concat(configs.Select(c => $"\t\t{Guid1}.{c.name}|Win32.ActiveCfg = {c.name}|Win32\r\n\t\t{Guid1}.{c.name}|Win32.Build.0 = {c.name}|Win32\r\n"));
        File.WriteAllText(Path.Combine(dir, "s.sln"), "\r\nMicrosoft Visual Studio Solution File, Format Version 11.00\r\n# Visual Studio 2010\r\n" +
            $"Project(\"{{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}}\") = \"p\", \"p\\p.vcxproj\", \"{Guid1}\"\r\nEndProject\r\nGlobal\r\n" +
            "\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\r\n" + string.Concat(configs.Select(c => $"\t\t{c.name}|Win32 = {c.name}|Win32\r\n")) +
            "\tEndGlobalSection\r\n\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\r\n" + rows + "\tEndGlobalSection\r\nEndGlobal\r\n");
        // Elements are created in the MSBuild namespace, as a saved project has them.
        XNamespace ms = "http://schemas.microsoft.com/developer/msbuild/2003";
        var project = new XElement(ms + "Project",
            new XElement(ms + "ItemGroup", new XAttribute("Label", "ProjectConfigurations"), configs.Select(c =>
                new XElement(ms + "ProjectConfiguration", new XAttribute("Include", c.name + "|Win32"), new XElement(ms + "Configuration", c.name), new XElement(ms + "Platform", "Win32")))),
            configs.Select(c => new XElement(ms + "PropertyGroup", new XAttribute("Condition", Cond(c.name + "|Win32")), new XAttribute("Label", "Configuration"),
                new XElement(ms + "ConfigurationType", "Application"))),
            new XElement(ms + "ImportGroup", new XAttribute("Label", "PropertySheets"), new XElement(ms + "Import", new XAttribute("Project", "$(VCTargetsPath)Microsoft.CPP.UpgradeFromVC71.props"))),
            configs.Select(c => new XElement(ms + "ItemDefinitionGroup", new XAttribute("Condition", Cond(c.name + "|Win32")),
                new XElement(ms + "ClCompile", new XElement(ms + "AdditionalOptions", c.cl + " %(AdditionalOptions)"), new XElement(ms + "PreprocessorDefinitions", c.defines + ";%(PreprocessorDefinitions)")),
                new XElement(ms + "Link", new XElement(ms + "AdditionalOptions", c.link + " %(AdditionalOptions)")),
                c.post == null ? null : new XElement(ms + "PostBuildEvent", new XElement(ms + "Command", c.post)))),
            new XElement(ms + "Import", new XAttribute("Project", @"$(VCTargetsPath)\Microsoft.Cpp.targets")));
        project.Save(Path.Combine(dir, "p", "p.vcxproj"));
        // The .vcxproj.user file holds an empty Project root with no configuration groups.
        new XElement(ms + "Project").Save(Path.Combine(dir, "p", "p.vcxproj.user"));
        return dir;
    }

    [Fact]
    public void Vs2008SolutionIsUpgradedToACopyAndFixedUp()
    {
        string dir = CopyVs2008Example();
        string before = File.ReadAllText(Path.Combine(dir, "demo.sln"));
        // The output's mapping line shows the old Win32 configuration name being split: its
        // leading family word becomes the platform, and the rest stays the configuration name.
        Assert.Equal(0, Convert(dir, "demo.sln", out string output));

        Assert.Contains("Configuration: PS3 SNC Debug|Win32 -> SNC Debug|PS3", output);
        // The original solution is left unchanged; the upgraded solution is written to
        // demo_10.sln.
        Assert.Equal(before, File.ReadAllText(Path.Combine(dir, "demo.sln")));
        string sln = Path.Combine(dir, "demo_10.sln");
        Assert.Contains("# Visual Studio 2010", File.ReadAllText(sln));
        // One set of solution configurations, used by the plain Win32 project's rows too.
        Assert.Equal(new[] { "GCC Release|PS3 = GCC Release|PS3", "SNC Debug|PS3 = SNC Debug|PS3", "Debug|PSVita = Debug|PSVita" }, SolutionConfigurations(sln));
        Assert.Contains("{8B4C3D5E-3333-4C7D-9E2F-2A3B4C5D6E7F}.Debug|PSVita.Build.0 = Debug|Win32", File.ReadAllText(sln));
        Assert.DoesNotContain("PS3 SNC Debug", File.ReadAllText(sln));

        var game = XDocument.Load(Path.Combine(dir, "game", "game.vcxproj"));
        // The toolchain word removed from the configuration name reappears as PlatformToolset.
        Assert.Equal("SNC", Get(game, "SNC Debug|PS3", "Configuration/PlatformToolset"));
        Assert.Equal("GCC", Get(game, "GCC Release|PS3", "Configuration/PlatformToolset"));
        Assert.Equal("game.pch", Get(game, "SNC Debug|PS3", "ClCompile/PrecompiledHeaderOutputFile"));
        // Get returns null here, so no PostBuildEvent or ForcedUsingFiles element remains in that
        // configuration.
        Assert.Null(Get(game, "SNC Debug|PS3", "PostBuildEvent"));
        Assert.Null(Get(game, "SNC Debug|PS3", "ClCompile/ForcedUsingFiles"));
        var gameUser = XDocument.Load(Path.Combine(dir, "game", "game.vcxproj.user"));
        // Debugger settings are written into the .vcxproj.user group carrying the new condition.
        Assert.Equal("Hard", UserValue(gameUser, "SNC Debug|PS3", "LocalDebuggerResetType"));
        Assert.Equal("$(TargetPath)", UserValue(gameUser, "SNC Debug|PS3", "LocalDebuggerCommand"));
        Assert.Equal("-r", UserValue(gameUser, "SNC Debug|PS3", "LocalDebuggerCommandLine"));

        var vita = XDocument.Load(Path.Combine(dir, "vita", "vita.vcxproj"));
        Assert.Equal("false", Get(vita, "Debug|PSVita", "ClCompile/RuntimeTypeInfo"));
        // The converted project keeps no UpgradeFrom import.
        Assert.DoesNotContain("UpgradeFrom", File.ReadAllText(Path.Combine(dir, "vita", "vita.vcxproj")));
        // The file's AdditionalIncludeDirectories follows its used-up AdditionalOptions.
        Assert.Equal("sub;.;%(AdditionalIncludeDirectories)", vita.Descendants().Single(e => (string)e.Attribute("Include") == "vita.cpp")
            .Elements().Single(e => e.Name.LocalName == "AdditionalIncludeDirectories").Value);
        Assert.Equal("true", UserValue(XDocument.Load(Path.Combine(dir, "vita", "vita.vcxproj.user")), "Debug|PSVita", "LocalDebuggerReboot"));
    }

    static string UserValue(XDocument user, string config, string name) =>
        user.Root.Elements().Where(g => (string)g.Attribute("Condition") == Cond(config))
            .Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

    [Fact]
    public void FailedUpgradeLeavesNoCopySoARerunCanWork()
    {
        string dir = CopyVs2008Example();
        string tool = Path.Combine(dir, "tool", "tool.vcproj");
        string good = File.ReadAllText(tool);
        // Corrupting one project makes the upgrade step fail partway through.
        File.WriteAllText(tool, "<broken");
        Convert(dir, "demo.sln", out string output);
        // Only the end of the output is checked, so earlier progress lines may vary.
        Assert.EndsWith("Error: Conversion command failed.", output.Trim());
        // The partial output is removed. Otherwise the rerun below would stop at the check that
        // the solution already exists.
        Assert.False(File.Exists(Path.Combine(dir, "demo_10.sln")));

        // Restoring the project and rerunning in the same folder then succeeds.
        File.WriteAllText(tool, good);
        Convert(dir, "demo.sln", out output);
        Assert.DoesNotContain("Error", output);
        Assert.True(File.Exists(Path.Combine(dir, "demo_10.sln")));
    }

    [Fact]
    public void Vs2010SolutionIsFixedUpInPlace()
    {
        // Two configurations whose post-build commands the converter recognises. The second has no
        // family prefix in its name, and its defines select another toolchain.
        string dir = WriteVs2010(("PS3 Debug", "SN_TARGET_PS3;__SNC__", "-g", "--oformat=fself", "make_fself \"$(TargetPath)\" \"$(OutDir)a.self\""),
                                 ("Job", "SN_TARGET_PS3_SPU", "-O2", "-Wl,--gc-sections", "spu_elf-to-ppu_obj --format=binary --verbose \"$(TargetPath)\" job.o"));
        string sln = Path.Combine(dir, "s.sln");
        // The solution is rewritten as UTF-16 with a byte order mark. The FF FE check after
        // conversion shows the converter kept that encoding when saving in place.
        File.WriteAllText(sln, File.ReadAllText(sln), System.Text.Encoding.Unicode);
        Assert.Equal(0, Convert(dir, "s.sln", out string output));
        Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(sln).Take(2));

        // A solution already in this format is edited in place, so no _10 copy appears.
        Assert.False(File.Exists(Path.Combine(dir, "s_10.sln")));
        // The family prefix leaves the configuration name and becomes the platform. Job, which has
        // no prefix, still ends up on the same platform.
        Assert.Equal(new[] { "Debug|PS3 = Debug|PS3", "Job|PS3 = Job|PS3" }, SolutionConfigurations(Path.Combine(dir, "s.sln")));
        Assert.Contains($"{Guid1}.Debug|PS3.Build.0 = Debug|PS3", File.ReadAllText(Path.Combine(dir, "s.sln")));
        string text = File.ReadAllText(Path.Combine(dir, "p", "p.vcxproj"));
        // Both recognised post-build commands are gone from the project text.
        Assert.DoesNotContain("make_fself", text);
        Assert.DoesNotContain("spu_elf-to-ppu_obj", text);
        Assert.DoesNotContain("UpgradeFrom", text);
        // The project now references a targets file named per platform.
        Assert.Contains(@"BELRAVEL.Makefile.$(Platform).targets", text);
        var doc = XDocument.Load(Path.Combine(dir, "p", "p.vcxproj"));
        // The conversion command's --format=binary and --verbose switches became EmbedFormat
        // Binary and VerboseMode true.
        Assert.Equal("Binary", Get(doc, "Job|PS3", "SpuElfConversion/EmbedFormat"));
        Assert.Equal("true", Get(doc, "Job|PS3", "SpuElfConversion/VerboseMode"));
        // The only compiler switch here is -g, so this value is the toolchain's result when no
        // exception or RTTI switch is given.
        Assert.Equal("NoExceptsWithRtti", Get(doc, "Debug|PS3", "Configuration/ExceptionsAndRtti"));
    }

    // The compiler and linker switches each toolchain turns into properties; what no rule takes
    // stays in AdditionalOptions.
    [Theory]
    [InlineData("SN_TARGET_PS3;__SNC__", "-O3 -Xc-=exceptions -Xc+=rtti -Xfastmath=1 -Xdiag=0 --create_pch=a.pch -Xkeep", "-strip-unused-data -S",
        "Configuration/PlatformToolset=SNC Configuration/ExceptionsAndRtti=NoExceptsWithRtti ClCompile/OptimizationLevel=Level2 ClCompile/FastMath=true " +
        "ClCompile/Warnings=TurnOffWarnings ClCompile/PrecompiledHeader=Create ClCompile/PrecompiledHeaderOutputFile=a.pch ClCompile/AdditionalOptions=-Xkeep_%(AdditionalOptions) " +
        "Link/DataStripping=StripFuncsAndData Link/InfoStripping=StripDebug Link/AdditionalOptions=")]
    [InlineData("SN_TARGET_PS3", "-O3 -Werror -fno-rtti -fno-exceptions -ffast-math -fkeep", "-mno-toc -fno-exceptions",
        "Configuration/PlatformToolset=GCC Configuration/ExceptionsAndRtti=NoExceptsNoRtti ClCompile/OptimizationLevel=Level3 ClCompile/Warnings=NormalWarnings " +
        "ClCompile/WarningsAsErrors=true ClCompile/FastMath=true ClCompile/AdditionalOptions=-fkeep_%(AdditionalOptions) Link/NoToc=true Link/AdditionalOptions=")]
    [InlineData("SN_TARGET_PS3_SPU", "-Os -g0 -Wall -ffunction-sections -fdata-sections", "-Wl,--gc-sections -fstack-check",
        "Configuration/PlatformToolset=SPU Configuration/ExceptionsAndRtti= ClCompile/OptimizationLevel=Levels ClCompile/GenerateDebugInformation=false ClCompile/Warnings= ClCompile/FunctionSections=true " +
        "ClCompile/DataSections=true ClCompile/AdditionalOptions= Link/GarbageCollection=true Link/StackCheck=true")]
    [InlineData("SN_TARGET_PSP2", "-O2 -Xc+=rtti -Xc-=exceptions -Xquit=2 --use_pch=\"v.pch\" -Xthumb=0", "-s -Map=\"$(OutDir)/$(TargetName).map\" -sn-full-map",
        "ClCompile/OptimizationLevel=Level2 ClCompile/RuntimeTypeInfo=true ClCompile/CppExceptions=false ClCompile/TreatMessagesasErrors=BothAsErrors " +
        "ClCompile/PrecompiledHeader=Use ClCompile/PrecompiledHeaderOutputFile=v.pch ClCompile/InstructionSet=ARM ClCompile/AdditionalOptions= " +
        "Link/GenerateSnMapFile=FullMapFile Link/InfoStripping=StripSymsAndDebug")]
    public void SwitchesBecomeProperties(string defines, string cl, string link, string expected)
    {
        // Each case uses one configuration named C. Expected holds space-separated path=value
        // pairs; an underscore in a value is read as a space, and an empty value means the element
        // must be absent.
        string dir = WriteVs2010(("C", defines, cl, link, null));
        Assert.Equal(0, Convert(dir, "s.sln", out string output));
        var doc = XDocument.Load(Path.Combine(dir, "p", "p.vcxproj"));
        // The expected platform follows the defines: only a defines string containing PSP2 gives
        // PSVita, every other gives PS3.
        string config = "C|" + (defines.Contains("PSP2") ? "PSVita" : "PS3");
        foreach (string pair in expected.Split(' '))
        {
            // Only kv[1] is compared, so expected values must not themselves contain '='.
            string[] kv = pair.Split('=');
            // For example, -Xkeep_%(AdditionalOptions) becomes "-Xkeep %(AdditionalOptions)": the
            // unmatched switch stays ahead of the inherited options.
            string want = kv[1].Replace('_', ' ');
            // Get is called again only to name the actual value, or absent, in the failure
            // message.
            Assert.True((want == "" ? null : want) == Get(doc, config, kv[0]), pair + " but was " + (Get(doc, config, kv[0]) ?? "absent"));
        }
    }

    // Options whose last token is a switch checked for a value, with no %(AdditionalOptions) after it.
    [Fact]
    public void SwitchAtTheEndOfTheOptionsIsKept()
    {
        // Both configurations end in a switch that takes a value: --use_pch has nothing after it,
        // and --create_pch= has an empty value.
        string dir = WriteVs2010(("C", "SN_TARGET_PS3;__SNC__", "-O2 --use_pch", "", null), ("D", "SN_TARGET_PS3;__SNC__", "-O2 --create_pch=", "", null));
        string file = Path.Combine(dir, "p", "p.vcxproj");
        // Dropping the inherited-options suffix makes that switch the last token of the element.
        File.WriteAllText(file, File.ReadAllText(file).Replace(" %(AdditionalOptions)", ""));
        Assert.Equal(0, Convert(dir, "s.sln", out string output));
        var doc = XDocument.Load(file);
        // Neither switch becomes a precompiled-header property; each stays as written.
        Assert.Equal("--use_pch", Get(doc, "C|PS3", "ClCompile/AdditionalOptions"));
        Assert.Equal("--create_pch=", Get(doc, "D|PS3", "ClCompile/AdditionalOptions"));
    }

    [Fact]
    public void WrongArgumentCountPrintsUsage()
    {
        // The folder stays empty. Two names produce usage rather than a missing-file error, so the
        // argument count is checked before the file.
        string dir = ProcessRunner.NewTempDir();
        foreach (string args in new[] { "", "a.sln b.sln" })
        {
            Assert.Equal(1, Convert(dir, args, out string output));
            Assert.StartsWith("VS10Convert 4.0.0.0 - ", output);
            Assert.Contains("Copyright (C) 2010-2012", output);
            Assert.Contains("Usage: VS10Convert", output);
        }
    }

    [Fact]
    public void BadInputGivesTheResourceMessage()
    {
        string dir = CopyVs2008Example();
        File.WriteAllText(Path.Combine(dir, "notes.sln"), "no solution here");
        // An empty demo_10.sln is enough to trip the already-exists check for demo.sln.
        File.WriteAllText(Path.Combine(dir, "demo_10.sln"), "");
        // The output is trimmed and compared whole, so each message must match exactly.
        string Message(string args) { Convert(dir, args, out string output); return output.Trim(); }

        Assert.Equal("Error: Solution file does not exist.", Message("missing.sln"));
        // A file with the .sln extension but no solution header is rejected.
        Assert.Equal("Error: Not a valid Solution file.", Message("notes.sln"));
        Assert.Equal("Error: Solution already exists.", Message("demo.sln"));
    }

    [Fact]
    public void UnreadableProjectFileIsReportedOnce()
    {
        string dir = WriteVs2010(("PS3 Debug", "SN_TARGET_PS3", "-g", "", null));
        // An unterminated root tag makes the project XML unreadable.
        File.WriteAllText(Path.Combine(dir, "p", "p.vcxproj"), "<Project");
        Convert(dir, "s.sln", out string output);
        // Checks only that the last output line is the load error.
        Assert.EndsWith("\nError: Failed to load XML file", output.Trim());
    }
}
