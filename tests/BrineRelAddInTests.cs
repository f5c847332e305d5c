/*
 * Runs devenv.exe under mono with the BrineRel add-in against a solution written into a temp
 * folder, and checks what the run prints and what the add-in saves. Display starts one private
 * Xvfb server, which xUnit shares across each test class that takes it as a fixture. Each test
 * class instance writes a two-project solution, one project per platform. Tests then set up SDK
 * folders, registry values and environment variables, and read the output of RunIde. RunIde is
 * also called from the build and debug test classes, so its environment rules hold for them too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

// The add-in as the IDE stand-in (devenv.exe) loads it from BrineRel.AddIn, under a private Xvfb
// display, with the registry and the SDK folders in a temp folder.
public partial class BrineRelAddInTests : IClassFixture<BrineRelAddInTests.Display>
{
    /// <summary>
    /// Owns the Xvfb process for the lifetime of the fixture; Name is only valid after the
    /// constructor returns.
    /// </summary>
    public class Display : IDisposable
    {
        private readonly Process _xvfb;
        public string Name { get; }

        public Display()
        {
            // -displayfd 1 makes Xvfb pick a free display number and write it to standard output,
            // so parallel servers do not collide.
            var info = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            _xvfb = Process.Start(info);
            // Standard error is drained with a no-op handler so Xvfb never blocks on a full pipe.
            _xvfb.ErrorDataReceived += delegate { };
            _xvfb.BeginErrorReadLine();
            // The first stdout line is the bare number, such as "5", which becomes ":5".
            Name = ":" + _xvfb.StandardOutput.ReadLine().Trim();
            // Handed out only once an X client can connect to it (at most 20 s).
            for (int i = 0; i < 200; i++)
            {
                IntPtr display = XOpenDisplay(Name);
                if (display != IntPtr.Zero) { XCloseDisplay(display); break; }
                Thread.Sleep(100);
            }
        }

        [DllImport("libX11")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

        public void Dispose()
        {
            // Kill throws if the server has already exited; the catch keeps fixture teardown from
            // failing the run.
            try { _xvfb.Kill(); _xvfb.WaitForExit(5000); } catch (Exception) { }
        }
    }

    private readonly string _display;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test asks for its own directory and
    /// writes its solution, registry and settings there.
    /// </summary>
    private readonly string _dir = ProcessRunner.NewTempDir();

    public BrineRelAddInTests(Display display)
    {
        _display = display.Name;
        // Both projects map to the one solution configuration Debug|Mixed Platforms, each with its
        // own platform, so a single solution reaches both platforms.
        File.WriteAllText(Path.Combine(_dir, "demo.sln"),
            "Microsoft Visual Studio Solution File, Format Version 11.00\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"game_ps3\", \"game_ps3\\game_ps3.vcxproj\", \"{11111111-1111-1111-1111-111111111111}\"\nEndProject\n" +
            "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"game_vita\", \"game_vita\\game_vita.vcxproj\", \"{22222222-2222-2222-2222-222222222222}\"\nEndProject\n" +
            "Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n\t\tDebug|Mixed Platforms = Debug|Mixed Platforms\n\tEndGlobalSection\n" +
            "\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" +
            "\t\t{11111111-1111-1111-1111-111111111111}.Debug|Mixed Platforms.ActiveCfg = Debug|PS3\n" +
            "\t\t{22222222-2222-2222-2222-222222222222}.Debug|Mixed Platforms.ActiveCfg = Debug|PSVita\n" +
            "\tEndGlobalSection\nEndGlobal\n");
        // Each entry is "project|platform"; the name sets the folder and file, and the platform
        // sets the configuration that the project declares.
        foreach (var p in new[] { "game_ps3|PS3", "game_vita|PSVita" })
        {
            string name = p.Split('|')[0], platform = p.Split('|')[1];
            Directory.CreateDirectory(Path.Combine(_dir, name));
            File.WriteAllText(Path.Combine(_dir, name, name + ".vcxproj"),
                "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <ItemGroup><ProjectConfiguration Include=\"Debug|" + platform + "\" /></ItemGroup>\n" +
                "  <PropertyGroup Condition=\"'$(Configuration)|$(Platform)'=='Debug|" + platform + "'\"><ConfigurationType>Application</ConfigurationType></PropertyGroup>\n" +
                "</Project>\n");
        }
    }

    /// <summary>
    /// Creates the folder if needed and returns its full path, for example Sdk("ps3") gives
    /// _dir/sdk/ps3; creating an existing folder again succeeds, so repeated calls are harmless.
    /// </summary>
    private string Sdk(string path)
    {
        string full = Path.Combine(_dir, "sdk", path);
        Directory.CreateDirectory(full);
        return full;
    }

    // Writes a value as Mono keeps the registry: one values.xml per key, key names in lower case.
    private void Registry(string hive, string key, string name, string type, string value)
    {
        // LocalMachine goes under _dir/registry, the folder RunIde passes as MONO_REGISTRY_PATH;
        // every other hive goes under the HOME that RunIde sets.
        string root = hive == "LocalMachine" ? Path.Combine(_dir, "registry") : Path.Combine(_dir, "home", ".mono", "registry");
        // For example SOFTWARE\Xoreax\IncrediBuild\Builder becomes
        // LocalMachine/software/xoreax/incredibuild/builder under that root.
        string dir = Path.Combine(root, hive, key.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(dir);
        // Overwrites the key's values.xml, so each call leaves just one value in that key.
        File.WriteAllText(Path.Combine(dir, "values.xml"), "<values><value name=\"" + name + "\" type=\"" + type + "\">" + value + "</value></values>");
    }

    /// <summary>
    /// Reads the file the add-in writes for its own CurrentUser key; it throws if the add-in saved
    /// nothing.
    /// </summary>
    private string Settings()
    {
        return File.ReadAllText(Path.Combine(_dir, "home", ".mono", "registry", "CurrentUser", "software", "belravel", "brinerel 2010", "values.xml"));
    }

    private string Ide(string arguments, Dictionary<string, string> sdks) => RunIde(_dir, _display, "demo.sln " + arguments, sdks);

    // Runs the IDE stand-in in dir with the add-in and the arguments, the platforms' SDK variables set to sdks only.
    internal static string RunIde(string dir, string display, string arguments, IDictionary<string, string> sdks, int timeout = 120000)
    {
        // The add-in is loaded by the /AddIn argument; callers' arguments follow it unchanged, and
        // the working directory is the test folder so relative paths resolve there.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(ProcessRunner.BinDir, "devenv.exe") + "\" /AddIn \""
                                        + Path.Combine(ProcessRunner.BinDir, "BrineRel.AddIn") + "\" " + arguments)
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
        // DISPLAY points the IDE's windows at the private Xvfb server.
        info.EnvironmentVariables["DISPLAY"] = display;
        // HOME and MONO_REGISTRY_PATH move both registry hives into dir, so the add-in reads and
        // writes only what the test set up.
        info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // These variables are removed from the inherited environment so that sdks alone decides
        // which platforms look installed.
        foreach (string v in new[] { "SN_PS3_PATH", "BELRAVEL_PS3_ROOT", "BELRAVEL_PSP2_SDK_DIR", "BELRAVEL_ROOT_DIR", "SN_COMMON_PATH" })
            info.EnvironmentVariables.Remove(v);
        foreach (var sdk in sdks) info.EnvironmentVariables[sdk.Key] = sdk.Value;
        using (var p = Process.Start(info))
        {
            // Both streams are read asynchronously before the wait, so neither pipe can fill and
            // stall the child while the test waits for it to exit.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            // On timeout the process is killed and the output read so far becomes the exception
            // message.
            if (!p.WaitForExit(timeout)) { p.Kill(); throw new TimeoutException(output.Result); }
            // A nonzero exit fails the test with both streams in the message.
            Assert.True(p.ExitCode == 0, output.Result + err.Result);
            return output.Result;
        }
    }

    [Fact]
    public void LoadAndUnload_RegistersTheCommandsOfTheInstalledPlatformsAndSavesTheToolbar()
    {
        // Only one platform's SDK variable is set, so the other platform's commands, such as
        // AttachToProcess, must not be registered.
        var ps3 = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3") };
        string run = Ide("/ListCommands", ps3);
        Assert.Contains("OnConnection(ext_cm_Startup)", run);
        Assert.Contains("[Commands] BrineRel.Connect.PreprocessFiles \"Preprocess\"", run);
        Assert.Contains("[Commands]     on Item at 4", run);
        Assert.Contains("[Commands] BrineRel.Connect.DebuggerObjectModuleLoad", run);
        Assert.DoesNotContain("AttachToProcess", run);
        Assert.Contains("[Toolbar] BrineRel position=msoBarTop row=4 visible=True buttons=BrineRel.Connect.AboutDialog, BrineRel.Connect.LaunchTuner", run);
        Assert.Contains("OnBeginShutdown", run);
        // Commands placed on no bar stay registered; the others are deleted on unload.
        Assert.Contains("add-in commands still registered: BrineRel.Connect.OpenDocumentInDebugger\n", run);
        string saved = Settings();
        // The saved file has a line break before each type attribute, so the asserted text keeps
        // it; position 1 is the value saved for msoBarTop.
        Assert.Contains("<value name=\"ToolbarPosition\"\ntype=\"int\">1</value>", saved);
        Assert.Contains("<value name=\"ToolbarRowIndex\"\ntype=\"int\">4</value>", saved);
        Assert.Contains("<value name=\"ShowToolbar\"\ntype=\"string\">True</value>", saved);

        // Loaded into a running IDE: both platforms, and the toolbar where the user left it.
        var both = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3"), ["BELRAVEL_PSP2_SDK_DIR"] = Sdk("vita") };
        // Overwrites the saved settings with a floating bar (position 4) on row 2, hidden, to
        // check that a load after startup restores them.
        File.WriteAllText(Path.Combine(_dir, "home", ".mono", "registry", "CurrentUser", "software", "belravel", "brinerel 2010", "values.xml"),
            "<values><value name=\"ToolbarPosition\" type=\"int\">4</value><value name=\"ToolbarRowIndex\" type=\"int\">2</value>"
            + "<value name=\"ShowToolbar\" type=\"string\">False</value></values>");
        run = Ide("/ConnectMode AfterStartup /ListCommands", both);
        Assert.Contains("[Commands] BrineRel.Connect.AttachToProcess", run);
        Assert.Contains("[Toolbar] BrineRel position=msoBarFloating row=2 visible=False", run);

        // In UISetup mode the commands are created but no toolbar is built.
        run = Ide("/ConnectMode UISetup /ListCommands", both);
        Assert.Contains("[Commands] BrineRel.Connect.DisassembleFiles", run);
        Assert.DoesNotContain("[Toolbar]", run);

        // In CommandLine mode the add-in connects but registers no command at all.
        run = Ide("/ConnectMode CommandLine /ListCommands", both);
        Assert.Contains("OnConnection(ext_cm_CommandLine)", run);
        Assert.DoesNotContain("[Commands]", run);
    }

    [Fact]
    public void AboutDialog_ListsEachToolWithItsVersionOrNotFound_AndCopiesTheInfo()
    {
        // The version string in this key is what the dialog shows in its version label.
        Registry("LocalMachine", @"SOFTWARE\BELRAVEL\ProDG Visual Studio Integration 2010", "Version", "string", "2.5.0.1");
        string root = Sdk("ps3root");
        // The spaces and newline around the number are trimmed in the dialog, which shows
        // "123.004".
        File.WriteAllText(Path.Combine(root, "version-SDK"), " 123.004 \n");
        string bin = Sdk(Path.Combine("ps3root", "host-win32", "sn", "bin"));
        // A real executable is copied so that it has file version info to report; the empty file
        // next to it has none and is listed as "version unknown".
        File.Copy(Path.Combine(ProcessRunner.BinDir, "cmdparallel.exe"), Path.Combine(bin, "ps3ppusnc.exe"));
        File.WriteAllText(Path.Combine(bin, "ps3snarl.exe"), "");
        var ps3 = new Dictionary<string, string> { ["SN_PS3_PATH"] = Sdk("ps3"), ["BELRAVEL_PS3_ROOT"] = root };
        // The expected compiler version is read from the same copied file rather than fixed in the
        // test.
        string version = FileVersionInfo.GetVersionInfo(Path.Combine(bin, "ps3ppusnc.exe")).FileVersion;

        // The script dumps the dialog with the first category, switches to PS3 SNC and dumps
        // again, copies the info, prints the clipboard, and closes.
        string run = Ide("/Command BrineRel.Connect.AboutDialog /Script \"dump;set:cmbCategories=PS3 SNC;dump;click:btCopyInfo;clipboard;click:btOk\"", ps3);
        Assert.Contains("Label lVersion: Version 2.5.0.1", run);
        // The first dump lists the category whose tools are absent, so it shows this message
        // instead of components.
        Assert.Contains("ListBox lbComponents: The tools for this platform are not installed.", run);
        Assert.Contains("ListBox lbComponents: PS3 SDK: 123.004 | Compiler: " + version + " | Assembler: not found | Librarian: version unknown"
                        + " | Linker: not found | Debugger: not found | Target Manager: not found | Tuner: not installed (optional)", run);
        // The copied text holds the version line, a blank line, then one component per line.
        Assert.Contains("[Clipboard] Version 2.5.0.1\n[Clipboard] \n[Clipboard] PS3 SDK: 123.004\n[Clipboard] Compiler: " + version, run);
    }

    [Fact]
    public void OptionsPages_OpenWithTheSavedSettings_SaveOnOk_RefuseAMissingProfile_AndClampTheProjectCount()
    {
        // Registers an existing folder for the builder key, so the Distributed Build page can be
        // opened.
        Registry("LocalMachine", @"SOFTWARE\Xoreax\IncrediBuild\Builder", "Folder", "string", Sdk("ib"));
        string missing = Path.Combine(_dir, "missing.xml"), profile = Path.Combine(_dir, "profile.xml");
        File.WriteAllText(profile, "<Profile />");
        // Five pages are opened in order, and the script's steps are consumed page by page:
        // General sets the TTY box; Distributed Build gets 99 projects and a missing profile path,
        // and its OK is refused with a message; later openings dump, cancel, set a real profile
        // path, and enter a non-numeric count.
        string run = Ide("/ToolsOptions \"BrineRel\\General\" /ToolsOptions \"BrineRel\\Distributed Build\" /ToolsOptions \"BrineRel\\General\""
                         + " /ToolsOptions \"BrineRel\\Distributed Build\" /ToolsOptions \"BrineRel\\Distributed Build\" /Script \""
                         + "set:cbTtyOutputWin=true;click:OK;"
                         + "set:cbAlwaysDistrib=true;set:tbMaxDistribProjs=99;set:tbProfileXmlPath=" + missing + ";click:OK;dump;click:OK;"
                         + "dump;click:Cancel;"
                         + "dump;set:tbProfileXmlPath=" + profile + ";click:OK;"
                         + "dump;set:tbMaxDistribProjs=abc;click:OK\"", new Dictionary<string, string>());
        // The missing path is refused through a dialog, not logged as an IDE error.
        Assert.Contains("[Dialog]   message: Invalid path: \"" + missing + "\"", run);
        Assert.DoesNotContain("[IDE] error", run);
        Assert.Contains("CheckBox cbTtyOutputWin: [x] Send target TTY output to the Output window", run);
        Assert.Contains("CheckBox cbAlwaysDistrib: [x] Always build distributed", run);
        Assert.Contains("TextBox tbMaxDistribProjs: 32\n", run);
        // The refused path was never saved, so the next opening still shows the default path.
        Assert.Contains("TextBox tbProfileXmlPath: %SCE_ROOT_DIR%\\Common\\BrineRel\\incredibuild.xml\n", run);
        Assert.Contains("TextBox tbProfileXmlPath: " + profile + "\n", run);
        string saved = Settings();
        Assert.Contains("<value name=\"TtyToOutputWindow\"\ntype=\"string\">True</value>", saved);
        // The reopened page showed the count clamped, and its OK saved that.
        Assert.Contains("<value name=\"MaxDistribBuildProjs\"\ntype=\"int\">32</value>", saved);
        // Only the existing profile path was accepted and saved.
        Assert.Contains("<value name=\"XgeProfilePath\"\ntype=\"string\">" + profile + "</value>", saved);
    }
}
