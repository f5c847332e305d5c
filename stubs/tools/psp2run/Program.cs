// Stand-in for psp2run: "[switches] [/r] [/t:<target>] [/workingDirectory:<dir>] [/mappingFile:<file>]
// [/console] /elf <elf> [args]". Loads the ELF on the target (this machine, see Common/Target.cs)
// and runs it with its arguments in the working directory; /console passes its TTY output on to
// stdout, /r reboots the target first. Other switches are shown as passed on.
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
        bool console = false, reboot = false;
        string target = "default", workDir = null, elf = null;
        var other = new List<string>();
        int i = 0;
        for (; i < args.Count && elf == null; i++)
        {
            string a = args[i];
            if (a == "/console") console = true;
            else if (a == "/r") reboot = true;
            else if (a.StartsWith("/t:")) target = a.Substring(3);
            else if (a.StartsWith("/workingDirectory:")) workDir = a.Substring(18);
            else if (a.StartsWith("/mappingFile:")) Tool.RequireInput(a.Substring(13));
            else if (a == "/elf") elf = i + 1 < args.Count ? args[++i] : throw new ToolException("/elf needs a file");
            else other.Add(a);
        }
        if (elf == null)
            throw new ToolException("usage: " + Tool.Name + " [switches] [/t:target] [/console] /elf <file> [args]");
        List<string> programArgs = args.Skip(i).ToList();
        if (reboot)
            Console.WriteLine(Tool.Name + ": rebooting target " + target);
        Console.WriteLine(Tool.Name + ": loading " + elf + " on target " + target + (other.Count > 0 ? " (switches " + string.Join(" ", other) + ")" : ""));
        Console.WriteLine(Tool.Name + ": running with arguments: " + string.Join(" ", programArgs));
        int rc = Target.Run(elf, programArgs, workDir ?? Path.GetDirectoryName(Path.GetFullPath(elf)), line => { if (console) Console.WriteLine(line); });
        Console.WriteLine(Tool.Name + ": program exited with code " + rc);
        return rc;
    }
}
