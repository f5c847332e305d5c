// Stand-in for ps3tuner: "[switches] [-f <file serving dir>] [-h <home dir>] <elf> [args]". The
// tuner is a window of its own; this one checks that the ELF can be loaded and prints the session
// it was asked to open (program, arguments, folders and switches).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        return Tool.Start(Run, args);
    }

    static int Run(List<string> args)
    {
        string fileServing = null, home = null;
        var other = new List<string>();
        int i = 0;
        for (; i < args.Count && args[i].StartsWith("-"); i++)
        {
            if (args[i] == "-f" || args[i] == "-h")
            {
                if (i + 1 >= args.Count)
                    throw new ToolException(args[i] + " needs a value");
                if (!Directory.Exists(args[i + 1]))
                    throw new ToolException(args[i + 1] + ": No such directory");
                if (args[i] == "-f") fileServing = args[++i]; else home = args[++i];
            }
            else
            {
                other.Add(args[i]);
            }
        }
        if (i >= args.Count)
            throw new ToolException("usage: " + Tool.Name + " [switches] [-f dir] [-h dir] <elf> [args]");
        string elf = args[i];
        Target.ElfType(elf);
        Console.WriteLine(Tool.Name + ": tuning session for " + elf + " with arguments: " + string.Join(" ", args.Skip(i + 1))
                          + (fileServing != null ? "; file serving " + fileServing : "") + (home != null ? "; home " + home : "")
                          + (other.Count > 0 ? "; switches " + string.Join(" ", other) : ""));
        return 0;
    }
}
