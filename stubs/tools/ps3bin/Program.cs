// Stand-in for ps3bin and psp2bin: "-d <object>" or "-i <object> -d [--display-source]" prints the
// disassembly of an object or ELF file to stdout (this machine's objdump -d, with the source
// interleaved for --display-source).
using System;
using System.Collections.Generic;

static class Program
{
    static int Main(string[] args)
    {
        return Tool.Start(Run, args);
    }

    static int Run(List<string> args)
    {
        string input = null;
        bool disassemble = false, source = false;
        for (int i = 0; i < args.Count; i++)
        {
            switch (args[i])
            {
                case "-d": disassemble = true; break;
                case "-i": input = i + 1 < args.Count ? args[++i] : throw new ToolException("-i needs a file"); break;
                case "--display-source": source = true; break;
                default:
                    if (args[i].StartsWith("-") || input != null)
                        throw new ToolException("unknown option " + args[i]);
                    input = args[i];
                    break;
            }
        }
        if (input == null || !disassemble)
            throw new ToolException("usage: " + Tool.Name + " -d <file> | -i <file> -d [--display-source]");
        Tool.RequireInput(input);
        var errors = new List<string>();
        int rc = Tool.Run("objdump", source ? new[] { "-d", "-S", input } : new[] { "-d", input },
                          line => { if (line.Split(' ')[0].EndsWith("objdump:")) errors.Add(line); else Console.WriteLine(line); });
        foreach (string e in errors)
            Console.WriteLine(Tool.Name + ": error: " + e.Substring(e.IndexOf(' ') + 1).Trim());
        return rc;
    }
}
