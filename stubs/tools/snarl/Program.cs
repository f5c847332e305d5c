// Stand-in for the PSVita archiver psp2snarl: runs the MRI script named by -M <file> (or the older
// -vsi <file>) — create, addmod, addlib, save, end — with this machine's ar, after checking that
// every member it adds exists. Without arguments it prints its usage.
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
        int i = args.FindIndex(a => a == "-M" || a == "-vsi");
        if (args.Count == 0 || i < 0 || i + 1 >= args.Count)
        {
            Console.WriteLine("usage: " + Tool.Name + " [--disable-warning=N] -M [mri-script]");
            return args.Count == 0 ? 0 : 1;
        }
        string scriptFile = args[i + 1];
        Tool.RequireInput(scriptFile);
        var script = new List<string>();
        foreach (string raw in File.ReadAllLines(scriptFile))
        {
            string line = raw.Trim();
            if (line.Length == 0)
                continue;
            int space = line.IndexOf(' ');
            string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string operand = space < 0 ? "" : line.Substring(space + 1).Trim().Trim('"');
            if (command == "addmod" || command == "addlib")
                Tool.RequireInput(operand);
            else if (command != "create" && command != "save" && command != "end")
                throw new ToolException(scriptFile + ": unknown MRI command '" + command + "'");
            script.Add(operand.Length > 0 ? command + " " + operand : command);
        }
        string archive = script.Where(l => l.StartsWith("create ")).Select(l => l.Substring(7)).FirstOrDefault();
        if (archive == null)
            throw new ToolException(scriptFile + ": the script creates no archive");
        if (File.Exists(archive))
            File.Delete(archive);
        int rc = Tool.Run("ar", new[] { "-M" }, line => Console.WriteLine(Tool.Name + ": " + line), string.Join("\n", script) + "\n");
        if (rc == 0)
            Console.WriteLine(Tool.Name + ": wrote " + archive);
        return rc;
    }
}
