/*
 * Runs cmdparallel.exe under Mono on a command file written into a fresh folder, with a limit on
 * how many commands run at once. Each test checks the exit code, the printed echo text and the
 * files the commands leave.
 */
using System.IO;
using System.Linq;
using Xunit;

public class CmdParallelTests
{
    static int Run(string commands, string maxParallel, out string output, out string dir)
    {
        dir = ProcessRunner.NewTempDir();
        File.WriteAllText(Path.Combine(dir, "cmds.txt"), commands);
        return ProcessRunner.Mono("cmdparallel.exe", "cmds.txt " + maxParallel, dir, out output);
    }

    [Fact]
    public void RunsCommandsAtMostTwoAtOnceAndPrintsEchoTextFirst()
    {
        // Each job writes + to the shared log when it starts and - when it ends, so the log traces
        // how many jobs run at once.
        string job = "/bin/sh -c \"echo + >> log; sleep 0.4; echo - >> log; touch {0}\"\n";
        string cmds = "echo building\n" + string.Join("", Enumerable.Range(1, 4).Select(i => string.Format(job, "out" + i)));
        int rc = Run(cmds, "2", out string output, out string dir);

        Assert.Equal(0, rc);
        Assert.Equal("building", output.Trim());
        Assert.All(Enumerable.Range(1, 4), i => Assert.True(File.Exists(Path.Combine(dir, "out" + i))));
        int running = 0, most = 0;
        foreach (string line in File.ReadAllLines(Path.Combine(dir, "log")))
            most = System.Math.Max(most, running += line == "+" ? 1 : -1);
        Assert.Equal(2, most);
    }

    [Fact]
    public void EchoLinesGatherForTheNextCommandAndTrailingOnesAreDropped()
    {
        // The space-only and empty lines print nothing. "echo never" has no command after it, so
        // it is not printed.
        int rc = Run("echo one\necho two\n \n/bin/sh -c \"echo ran\"\necho never\n\n", "1", out string output, out _);
        Assert.Equal(0, rc);
        Assert.Equal(new[] { "one", "two", "ran" }, output.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray());
    }

    [Fact]
    public void FirstFailingExitCodeEndsTheRun()
    {
        // With a limit of 1, the failing first command stops the run before the second starts, and
        // its code 3 becomes the exit code.
        int rc = Run("/bin/sh -c \"exit 3\"\n/bin/sh -c \"touch later\"\n", "1", out _, out string dir);
        Assert.Equal(3, rc);
        Assert.False(File.Exists(Path.Combine(dir, "later")));
    }

    [Fact]
    public void CommandThatCannotStartCountsAsFailing()
    {
        Assert.Equal(255, Run("/no/such/program\n", "1", out _, out _));
    }

    [Fact]
    public void QuotedProgramNameIsSplitFromItsArguments()
    {
        Assert.Equal(4, Run("\"/bin/sh\" -c \"exit 4\"\n", "1", out _, out _));
    }

    [Fact]
    public void WrongArgumentCountPrintsMessage()
    {
        string dir = ProcessRunner.NewTempDir();
        Assert.Equal(1, ProcessRunner.Mono("cmdparallel.exe", "only-one", dir, out string output));
        Assert.Contains("Invalid argumens", output);
    }
}
