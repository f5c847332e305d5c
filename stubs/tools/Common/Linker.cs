// The link step shared by the linker stand-ins: checks the inputs and joins them with this
// machine's ld into one relocatable ELF (ld -r), writing a map file when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Linker
{
    /// <summary>args: -o out, -e symbol, -L dir, -lname, -Map[=]file, --start-group/--end-group and input
    /// files; other switches of the console linkers are accepted and have no effect here.</summary>
    public static int Link(List<string> args)
    {
        string output = null, map = null, entry = null;
        var dirs = new List<string>();
        var inputs = new List<string>();
        for (int i = 0; i < args.Count; i++)
        {
            string a = args[i];
            if (a == "-o" && i + 1 < args.Count)
                output = args[++i];
            else if (a == "-e" && i + 1 < args.Count)
                entry = args[++i];
            else if (a == "-L" && i + 1 < args.Count)
                dirs.Add(args[++i]);
            else if (a.StartsWith("-L"))
                dirs.Add(a.Substring(2));
            else if ((a == "-Map" || a == "--Map") && i + 1 < args.Count)
                map = args[++i];
            else if (a.StartsWith("-Map=") || a.StartsWith("--Map="))
                map = a.Substring(a.IndexOf('=') + 1);
            else if (a == "--start-group" || a == "--end-group")
                inputs.Add(a);
            else if (a.StartsWith("-l"))
            {
                string lib = dirs.Select(d => Path.Combine(d, "lib" + a.Substring(2) + ".a")).FirstOrDefault(File.Exists);
                if (lib == null)
                    throw new ToolException("cannot find library " + a);
                inputs.Add(lib);
            }
            else if (!a.StartsWith("-"))
            {
                Tool.RequireInput(a);
                inputs.Add(a);
            }
        }
        if (output == null)
            throw new ToolException("no output file given (-o)");
        if (!inputs.Any(x => !x.StartsWith("-")))
            throw new ToolException("no input files");
        var ld = new List<string> { "-r", "-o", output };
        if (map != null)
            ld.Add("-Map=" + map);
        if (entry != null)
            ld.AddRange(new[] { "-e", entry });
        ld.AddRange(inputs);
        int rc = Tool.Run("ld", ld, line => Console.WriteLine(!line.StartsWith("ld: ") ? line
            : Tool.Name + (line.StartsWith("ld: warning") ? ": " : ": error: ") + line.Substring(4)));
        if (rc == 0)
            Console.WriteLine(Tool.Name + ": wrote " + output);
        return rc;
    }
}
