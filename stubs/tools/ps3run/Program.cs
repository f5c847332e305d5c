// Stand-in for ps3run: "[switches] [-w] [-p] [-f <file serving dir>] [-h <home dir>] <elf> [args]".
// Loads the ELF on the target (this machine, see Common/Target.cs) and runs it with its arguments,
// in the home directory, else the file serving directory. -p passes the program's TTY output on to
// stdout, -w waits for it to end and returns its exit code. Other switches are shown as passed on.
using System;
using System.Collections.Generic;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        return Tool.Start(Run, args);
    }

    static int Run(List<string> args)
    {
        bool wait = false, tty = false;
        string fileServing = null, home = null;
        var other = new List<string>();
        int i = 0;
        for (; i < args.Count && args[i].StartsWith("-"); i++)
        {
            switch (args[i])
            {
                case "-w": wait = true; break;
                case "-p": tty = true; break;
                case "-f": fileServing = Value(args, ++i, "-f"); break;
                case "-h": home = Value(args, ++i, "-h"); break;
                default: other.Add(args[i]); break;
            }
        }
        if (i >= args.Count)
            throw new ToolException("usage: " + Tool.Name + " [switches] [-w] [-p] [-f dir] [-h dir] <elf> [args]");
        string elf = args[i];
        List<string> programArgs = args.Skip(i + 1).ToList();
        Console.WriteLine(Tool.Name + ": loading " + elf + (other.Count > 0 ? " (switches " + string.Join(" ", other) + ")" : "")
                          + (fileServing != null ? ", file serving " + fileServing : "") + (home != null ? ", home " + home : ""));
        Console.WriteLine(Tool.Name + ": running with arguments: " + string.Join(" ", programArgs));
        int rc = Target.Run(elf, programArgs, home ?? fileServing, line => { if (tty) Console.WriteLine(line); });
        Console.WriteLine(Tool.Name + ": program exited with code " + rc);
        return wait ? rc : 0;
    }

    static string Value(List<string> args, int i, string name)
    {
        if (i >= args.Count)
            throw new ToolException(name + " needs a value");
        return args[i];
    }
}
