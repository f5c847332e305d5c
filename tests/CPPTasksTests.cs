/*
 * Builds small C projects with `dotnet msbuild` and checks the tool command lines in the log and
 * the files the tasks write. Project makes a fresh folder with inc/shared.h, src/main.c,
 * src/add.c, an obj folder and p.proj, whose Build target holds the given task calls, and loads
 * each named task from the ps3 or PSVita dll. MSBuild runs the build in that folder with Bin
 * passed as a property and returns the exit code and the log. Compiled then reads back which
 * objects a given compiler was run for.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The 005/006 MSBuild tasks, run as a user runs them: `dotnet msbuild` on a project file that loads
// the net10.0 task dll with UsingTask, with the toolchain stand-ins of bin/tools.
public class CPPTasksTests
{
    /// <summary>
    /// The bin folder next to the test binary's folder. It holds the task dlls under net10.0 and
    /// the tools, and each build gets it as $(Bin).
    /// </summary>
    static readonly string Bin = Path.GetFullPath(Path.Combine(ProcessRunner.BinDir, "..", "..", "bin"));
    /// <summary>
    /// Both sources include this header, so touching it reaches both compiles in the tracked tests.
    /// </summary>
    const string Header = "#define TWO 2\nint add(int a, int b);\n";

    // Writes inc/shared.h, src/main.c, src/add.c and a project whose Build target is body.
    static string Project(string body, string[] ps3Tasks, string[] vitaTasks)
    {
        string dir = ProcessRunner.NewTempDir();
        Directory.CreateDirectory(Path.Combine(dir, "inc"));
        Directory.CreateDirectory(Path.Combine(dir, "src"));
        Directory.CreateDirectory(Path.Combine(dir, "obj"));
        File.WriteAllText(Path.Combine(dir, "inc", "shared.h"), Header);
        File.WriteAllText(Path.Combine(dir, "src", "main.c"), "#include \"shared.h\"\nint main(void) { return add(1, TWO); }\n");
        File.WriteAllText(Path.Combine(dir, "src", "add.c"), "#include \"shared.h\"\nint add(int a, int b) { return a + b; }\n");
        // Each ps3 name maps to the ps3 dll and each PSVita name to the PSVita dll, so a task such
        // as SNCCL comes from whichever list the test puts it in.
        string usings = string.Concat(ps3Tasks.Select(t => "<UsingTask TaskName=\"" + t + "\" AssemblyFile=\"$(Bin)/net10.0/BELRAVEL.Build.CPPTasks.ps3.dll\" />"))
            + string.Concat(vitaTasks.Select(t => "<UsingTask TaskName=\"" + t + "\" AssemblyFile=\"$(Bin)/net10.0/BELRAVEL.Build.CPPTasks.PSVita.dll\" />"));
        // ClCompile lists main.c before add.c, with ObjectFileName obj/, which is why compiles
        // show up as main and then add.
        File.WriteAllText(Path.Combine(dir, "p.proj"), "<Project DefaultTargets=\"Build\"><PropertyGroup><Tools>$(Bin)/tools</Tools></PropertyGroup>" + usings
            + "<ItemGroup><ClCompile Include=\"src/main.c;src/add.c\" ObjectFileName=\"obj/\" /></ItemGroup><Target Name=\"Build\">" + body + "</Target></Project>");
        return dir;
    }

    static int MSBuild(string dir, out string log, string path = null)
    {
        // -nr:false leaves no build node alive after the run, and -v:n sets normal verbosity for
        // the log the tests search.
        var info = new ProcessStartInfo("dotnet", "msbuild p.proj -nologo -nr:false -v:n \"-p:Bin=" + Bin + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = dir,
        };
        // A given PATH replaces the inherited one; the parallel test uses it to hide or show
        // cmdparallel.exe.
        info.EnvironmentVariables["PATH"] = path ?? Environment.GetEnvironmentVariable("PATH");
        info.EnvironmentVariables["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";
        using (var p = Process.Start(info))
        {
            // Standard error is drained in the background while standard output is read, so
            // neither pipe can fill and stall the build. The log holds all of stdout followed by
            // all of stderr, not interleaved.
            var err = p.StandardError.ReadToEndAsync();
            log = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            log += err.Result;
            return p.ExitCode;
        }
    }

    static string[] Compiled(string log, string tool)
    {
        // Returns object base names, in log order, from "<tool> -o [obj/]<name>.o". For example
        // "ppu-lv2-gcc.exe -o obj/main.o -c" gives main and "-o add.o" gives add. A
        // spu-lv2-gcc.exe line does not contain the tool text, and "-o obj/gcc.elf" has no .o, so
        // neither gives a name.
        return Regex.Matches(log, Regex.Escape(tool) + @" -o (?:obj/)?(\w+)\.o").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    // An item list of one source with the object file it compiles to.
    static string Item(string name, string source, string obj) =>
        "<ItemGroup><" + name + " Include=\"" + source + "\" ObjectFileName=\"" + obj + "\" /></ItemGroup>";

    /// <summary>
    /// The tracked form of a compile: all ClCompile sources, includes from inc, and tracking logs
    /// in obj, so a later build can skip sources whose inputs and command line are unchanged.
    /// </summary>
    static string Tracked(string task) =>
        "<" + task + " Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" TrackerLogDirectory=\"obj\" MinimalRebuildFromTracking=\"true\" TrackFileAccess=\"true\" />";

    [Fact]
    public void CompileTasksRunOneToolPerSourceAndWriteObjects()
    {
        // Three ps3 compilers in one build. GCC compiles both sources with tracking, SPU compiles
        // add.c into obj/spu.o, and SNC compiles main.c into obj/snc.o, with inc as a system
        // folder and shared.h forced in.
        string body = Tracked("GCCCL")
            + Item("Spu", "src/add.c", "obj/spu.o") + "<SPUCL Sources=\"@(Spu)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />"
            + Item("Snc", "src/main.c", "obj/snc.o") + "<SNCCL Sources=\"@(Snc)\" ToolPath=\"$(Tools)\" SystemIncludeDirectories=\"inc\" ForcedIncludeFiles=\"inc/shared.h\" />";
        string dir = Project(body, new[] { "GCCCL", "SPUCL", "SNCCL" }, new string[0]);
        string vita = Project("<SNCCL Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />", new string[0], new[] { "SNCCL" });

        Assert.True(MSBuild(dir, out string log) == 0, log);
        Assert.Equal(new[] { "main", "add" }, Compiled(log, "ppu-lv2-gcc.exe"));
        Assert.Contains("spu-lv2-gcc.exe -o obj/spu.o -c", log);
        // SystemIncludeDirectories becomes -J, and ForcedIncludeFiles becomes -include.
        Assert.Contains("ps3ppusnc.exe -o obj/snc.o -c -Xmserrors -Xdepmode=1 -MD -I. -Jinc -include inc/shared.h", log);
        Assert.All(new[] { "main.o", "add.o", "spu.o", "snc.o" }, o => Assert.True(File.Exists(Path.Combine(dir, "obj", o)), o));
        Assert.True(MSBuild(vita, out log) == 0, log);
        // The PSVita SNCCL runs psp2snc.exe instead.
        Assert.Equal(new[] { "main", "add" }, Compiled(log, "psp2snc.exe"));
        Assert.True(File.Exists(Path.Combine(vita, "obj", "main.o")) && File.Exists(Path.Combine(vita, "obj", "add.o")), log);
    }

    [Fact]
    public void CompileErrorsBecomeMSBuildErrorsWithFileAndLine()
    {
        // ContinueOnError lets SNCCL still run after GCCCL fails, so each compiler reports the
        // same error once.
        string dir = Project("<GCCCL Sources=\"src/add.c\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" ContinueOnError=\"ErrorAndContinue\" />"
            + Item("Snc", "src/add.c", "obj/snc.o") + "<SNCCL Sources=\"@(Snc)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />", new[] { "GCCCL" }, new[] { "SNCCL" });
        // Drops the semicolon after the return. Its line, "  return a + b", is 14 characters long,
        // so the error is expected at column 15.
        File.WriteAllText(Path.Combine(dir, "src", "add.c"), "#include \"shared.h\"\nint add(int a, int b)\n{\n  return a + b\n}\n");

        Assert.NotEqual(0, MSBuild(dir, out string log));
        string at = Regex.Escape(Path.Combine(dir, "src", "add.c")) + @"\(4,15\): error : expected ';' before '}' token";
        // \d+> allows the number and > that prefix log lines. Two matches means one error from
        // each compiler, both with file and position.
        Assert.Equal(2, Regex.Matches(log, @"\d+>" + at).Count);
    }

    [Fact]
    public void MultiProcessorCompilationRunsTheCompilesThroughCmdparallel()
    {
        // Both sources go through the parallel runner with a limit of two.
        string dir = Project("<GCCCL Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" MultiProcessorCompilation=\"true\" ProcessorNumber=\"2\" />", new[] { "GCCCL" }, new string[0]);

        // With a PATH of only /usr/bin and /bin, cmdparallel.exe cannot be found, and the task
        // fails before writing any object.
        MSBuild(dir, out string log, "/usr/bin:/bin");
        Assert.Contains("GCCCL : error : Failed to locate: \"cmdparallel.exe\"", log);
        Assert.False(File.Exists(Path.Combine(dir, "obj", "main.o")));
        // With bin first on the PATH the runner is found, and both objects appear.
        Assert.True(MSBuild(dir, out log, Bin + ":/usr/bin:/bin") == 0, log);
        Assert.True(File.Exists(Path.Combine(dir, "obj", "main.o")) && File.Exists(Path.Combine(dir, "obj", "add.o")), log);
    }

    [Fact]
    public void LinkAndConvertTasksWriteTheirOutputs()
    {
        // Compiles the sources, links them with GCC into a map file and with SNC into a fself
        // file, links an SPU file whose name has a space, and turns that file into a ppu object.
        string ps3 = "<GCCCL Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />"
            + "<GCCLink Sources=\"obj/main.o;obj/add.o\" OutputFile=\"obj/gcc.elf\" ToolPath=\"$(Tools)\" GenerateSnMapFile=\"NormalMapFile\" MapFileName=\"obj/gcc.map\" />"
            + "<SNCLink Sources=\"obj/main.o;obj/add.o\" OutputFile=\"obj/snc.self\" OutputFormat=\"FSELFFile\" ToolPath=\"$(Tools)\" />"
            + "<SPULink Sources=\"obj/add.o\" OutputFile=\"obj/my spu.elf\" ToolPath=\"$(Tools)\" EntrySymbol=\"add\" />"
            + "<SPUElfConvert InputFile=\"obj/my spu.elf\" OutputFile=\"obj/spu_embed.o\" ToolPath=\"$(Tools)\" />";
        string dir = Project(ps3, new[] { "GCCCL", "GCCLink", "SNCLink", "SPULink", "SPUElfConvert" }, new string[0]);
        string vita = Project("<SNCCL Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />"
            + "<SNCLink Sources=\"obj/main.o;obj/add.o\" OutputFile=\"obj/app.self\" ToolPath=\"$(Tools)\" />", new string[0], new[] { "SNCCL", "SNCLink" });

        Assert.True(MSBuild(dir, out string log) == 0, log);
        // The objects are wrapped in a start/end group, and the map switch goes through -Wl.
        Assert.Contains("ppu-lv2-gcc.exe -o obj/gcc.elf -Wl,-Map=obj/gcc.map -Wl,--start-group obj/main.o obj/add.o -Wl,--end-group", log);
        Assert.Contains("ps3ppuld.exe -oformat=fself -o obj/snc.self --start-group obj/main.o obj/add.o --end-group", log);
        // The name with a space is quoted; the other name is not.
        Assert.Contains("spu_elf-to-ppu_obj.exe \"obj/my spu.elf\" obj/spu_embed.o", log);
        Assert.All(new[] { "gcc.elf", "gcc.map", "snc.self", "my spu.elf", "spu_embed.o" }, o => Assert.True(File.Exists(Path.Combine(dir, "obj", o)), o));
        Assert.True(MSBuild(vita, out log) == 0, log);
        Assert.True(File.Exists(Path.Combine(vita, "obj", "app.self")), log);

        // A fresh project with no compile, so obj/add.o is missing and the linker's message must
        // come out as an MSBuild error.
        Assert.NotEqual(0, MSBuild(Project("<SNCLink Sources=\"obj/add.o\" OutputFile=\"obj/x.self\" ToolPath=\"$(Tools)\" />", new[] { "SNCLink" }, new string[0]), out log));
        Assert.Contains("error : obj/add.o: No such file or directory", log);
    }

    [Fact]
    public void SnarlArchivesThroughItsMriScript()
    {
        string dir = Project("<GCCCL Sources=\"@(ClCompile)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" />"
            + "<Snarl Sources=\"obj/add.o;obj/main.o\" OutputFile=\"obj/lib.a\" ToolPath=\"$(Tools)\" />", new[] { "GCCCL" }, new[] { "Snarl" });

        Assert.True(MSBuild(dir, out string log) == 0, log);
        // The archiver gets a script: create, one addmod per source in the given order, save, end.
        // \s+ accepts any line breaks between the steps.
        Assert.Matches(@"psp2snarl.exe create obj/lib.a\s+addmod obj/add.o\s+addmod obj/main.o\s+save\s+end", log);
        string members = File.ReadAllText(Path.Combine(dir, "obj", "lib.a"));
        // The archive starts with the ar magic, and each member name ends with /.
        Assert.StartsWith("!<arch>", members);
        Assert.Contains("add.o/", members);
        Assert.Contains("main.o/", members);
    }

    [Fact]
    public void TrackedCompileRebuildsOnlyWhatAChangeReaches()
    {
        string dir = Project(Tracked("GCCCL"), new[] { "GCCCL" }, new string[0]);
        // Five builds: the first, one with nothing changed, one after touching the header, one
        // after touching add.c, and one after deleting main.o.
        string[] log = new string[5];
        Assert.True(MSBuild(dir, out log[0]) == 0, log[0]);
        Assert.True(MSBuild(dir, out log[1]) == 0, log[1]);
        // Only the write time changes, so the tracking has to react to the newer timestamp alone.
        File.SetLastWriteTimeUtc(Path.Combine(dir, "inc", "shared.h"), DateTime.UtcNow);
        MSBuild(dir, out log[2]);
        File.SetLastWriteTimeUtc(Path.Combine(dir, "src", "add.c"), DateTime.UtcNow);
        MSBuild(dir, out log[3]);
        File.Delete(Path.Combine(dir, "obj", "main.o"));
        MSBuild(dir, out log[4]);

        // A header change rebuilds both sources, since both include it. A change to add.c rebuilds
        // only add, and a missing main.o rebuilds only main.
        Assert.Equal(new[] { "main", "add" }, Compiled(log[0], "ppu-lv2-gcc.exe"));
        Assert.Empty(Compiled(log[1], "ppu-lv2-gcc.exe"));
        Assert.Equal(new[] { "main", "add" }, Compiled(log[2], "ppu-lv2-gcc.exe"));
        Assert.Equal(new[] { "add" }, Compiled(log[3], "ppu-lv2-gcc.exe"));
        Assert.Equal(new[] { "main" }, Compiled(log[4], "ppu-lv2-gcc.exe"));
        Assert.False(File.Exists(Path.Combine(dir, "obj", "add.d")));
    }

    [Fact]
    public void TrackedCompileRebuildsWhenTheCommandLineChanges()
    {
        // Objects beside the project file: their .d files are found there too.
        string dir = Project(Tracked("GCCCL").Replace("@(ClCompile)", "src/main.c;src/add.c").Replace("/>", "PreprocessorDefinitions=\"$(Defs)\" />"), new[] { "GCCCL" }, new string[0]);
        string proj = Path.Combine(dir, "p.proj");
        Assert.True(MSBuild(dir, out string log) == 0, log);
        MSBuild(dir, out log);
        Assert.Empty(Compiled(log, "ppu-lv2-gcc.exe"));
        // Adds FAST to Defs. No file changes, only the compile command line, yet both sources must
        // rebuild.
        File.WriteAllText(proj, File.ReadAllText(proj).Replace("<Tools>", "<Defs>FAST</Defs><Tools>"));
        MSBuild(dir, out log);

        Assert.Equal(new[] { "main", "add" }, Compiled(log, "ppu-lv2-gcc.exe"));
        Assert.Contains("-DFAST", log);
    }

    [Fact]
    public void BELRAVELMessageLogsCodedTextsAndRejectsUnknownCodesAndTypes()
    {
        // one\;two keeps its semicolon inside one argument, so the message shows one;two. No Type
        // gives a warning and Error gives an error. The unknown code and the Note type each give
        // their own coded error, and ContinueOnError lets the later calls run.
        string dir = Project("<BELRAVELMessage Code=\"BELRAVEL1000\" Arguments=\"one\\;two;three\" />"
            + "<BELRAVELMessage Code=\"BELRAVEL1000\" Type=\"Error\" Arguments=\"stop\" ContinueOnError=\"ErrorAndContinue\" />"
            + "<BELRAVELMessage Code=\"BELRAVEL4242\" ContinueOnError=\"ErrorAndContinue\" />"
            + "<BELRAVELMessage Code=\"BELRAVEL1000\" Type=\"Note\" />", new string[0], new[] { "BELRAVELMessage" });

        Assert.NotEqual(0, MSBuild(dir, out string log));
        Assert.Contains("warning BELRAVEL1000: one;two", log);
        Assert.Contains("error BELRAVEL1000: stop", log);
        Assert.Contains("error BELRAVEL1002: There is no message with the code \"BELRAVEL4242\"", log);
        Assert.Contains("error BELRAVEL1001: \"Note\" is not a valid message type", log);
    }

    [Fact]
    public void CommandLinesFollowTheSwitchRules()
    {
        // Order from SwitchOrderList, AlwaysAppend first and AdditionalOptions last; arrays give
        // one switch per entry; mapped values; a boolean's reverse switch, dropped when
        // AdditionalOptions holds its opposite; a child written through its parent's relation.
        string dir = Project("<GCCCL Sources=\"src/add.c\" ToolPath=\"$(Tools)\" AdditionalOptions=\" -DLAST  \" OptimizationLevel=\"Level3\" AdditionalIncludeDirectories=\"inc;my inc\" PreprocessorDefinitions=\"A;B=1\" CompileAs=\"CompileAsC\" SignedChar=\"true\" UnrollLoops=\"false\" />"
            + Item("R1", "src/add.c", "obj/r1.o") + "<SNCCL Sources=\"@(R1)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" RuntimeTypeInfo=\"false\" />"
            + Item("R2", "src/add.c", "obj/r2.o") + "<SNCCL Sources=\"@(R2)\" ToolPath=\"$(Tools)\" AdditionalIncludeDirectories=\"inc\" RuntimeTypeInfo=\"true\" AdditionalOptions=\"-Xc-=rtti\" />"
            + "<GCCCL Sources=\"src/add.c\" ToolPath=\"$(Tools)\" OptimizationLevel=\"Fastest\" ContinueOnError=\"ErrorAndContinue\" />", new[] { "GCCCL" }, new[] { "SNCCL" });
        // The second include folder is made after Project and before the build.
        Directory.CreateDirectory(Path.Combine(dir, "my inc"));

        MSBuild(dir, out string log);
        Assert.Contains("ppu-lv2-gcc.exe -x c -o add.o -c -iquote. -fpch-deps -MD -MV -Iinc -I\"my inc\" -DA -DB=1 -O3 -fsigned-char -DLAST " + Path.Combine(dir, "src", "add.c"), log);
        Assert.Contains("psp2snc.exe -o obj/r1.o -c -Xmserrors -Xdepmode=1 -MD -Iinc -Xc-=rtti ", log);
        Assert.Contains("psp2snc.exe -o obj/r2.o -c -Xmserrors -Xdepmode=1 -MD -Iinc -Xc-=rtti ", log);
        Assert.DoesNotContain("-Xc+=rtti", log);
        Assert.Contains("error MSB8006: \"Fastest\" is not a valid value for the OptimizationLevel parameter.", log);
        Assert.Single(Regex.Matches(log, @"ppu-lv2-gcc\.exe -").Cast<Match>());
        Assert.True(File.Exists(Path.Combine(dir, "obj", "r2.o")), log);
    }
}
