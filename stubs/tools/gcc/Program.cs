// Stand-in for the console's GCC drivers, ppu-lv2-gcc and spu-lv2-gcc (one program, two names).
// Compiling (-c, or -E to preprocess) hands the work to this machine's gcc, with the switches it
// shares with the console compiler; -MD writes the dependency file beside the object, with CRLF
// line ends as the Windows tool does. Without -c/-E it links: every input must exist, and the
// machine's ld joins them into one relocatable ELF (ld -r). Errors come in GCC's format
// ("file:line:column: error: text", "tool: error: text").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Program
{
    // Switches the machine's gcc understands the same way; anything else is the console
    // compiler's own and is left out.
    static readonly string[] Shared = { "-I", "-D", "-U", "-O", "-g", "-W", "-w", "-ansi", "-std=", "-fsigned-char", "-funsigned-char", "-ffast-math", "-fno-strict-aliasing", "-funroll-loops", "-fpermissive", "-fms-extensions", "-fpch-deps", "-iquote" };
    static readonly string[] TakesValue = { "-I", "-D", "-U", "-x", "-include", "-iquote", "-o", "-L", "-e" };

    static int Main(string[] args)
    {
        return Tool.Start(Run, args);
    }

    static int Run(List<string> args)
    {
        if (args.Contains("-c") || args.Contains("-E"))
            return Compile(args);
        return Link(args);
    }

    static int Compile(List<string> args)
    {
        var host = new List<string>();
        var sources = new List<string>();
        string output = null;
        bool deps = false;
        for (int i = 0; i < args.Count; i++)
        {
            string a = args[i];
            string value = TakesValue.Contains(a) && i + 1 < args.Count ? args[++i] : null;
            if (a == "-c" || a == "-E")
                host.Add(a);
            else if (a == "-o")
                output = value;
            else if (a == "-MD")
                deps = true;
            else if (a == "-x" || a == "-include")
                host.AddRange(new[] { a, value });
            else if (value != null && Shared.Contains(a))
                host.AddRange(new[] { a, value });
            else if (a.StartsWith("-"))
            {
                if (Shared.Any(s => a.StartsWith(s)) && !a.StartsWith("-Wl,"))
                    host.Add(a);
            }
            else
                sources.Add(a);
        }
        if (sources.Count == 0)
            throw new ToolException("no input files");
        foreach (string s in sources)
            Tool.RequireInput(s);
        if (output != null)
            host.AddRange(new[] { "-o", output });
        string depFile = null;
        if (deps && output != null)
        {
            depFile = Path.ChangeExtension(output, ".d");
            host.AddRange(new[] { "-MD", "-MF", depFile });
        }
        host.AddRange(sources);
        int rc = Tool.Run("gcc", host, Console.WriteLine);
        if (rc == 0 && depFile != null && File.Exists(depFile))
            File.WriteAllText(depFile, File.ReadAllText(depFile).Replace("\r\n", "\n").Replace("\n", "\r\n"));
        return rc;
    }

    static int Link(List<string> args)
    {
        var linker = new List<string>();
        for (int i = 0; i < args.Count; i++)
        {
            string a = args[i];
            if (a.StartsWith("-Wl,"))
                linker.AddRange(a.Substring(4).Split(','));
            else if (a == "-o" || a == "-L" || a == "-e")
            {
                linker.Add(a);
                if (i + 1 < args.Count)
                    linker.Add(args[++i]);
            }
            else if (a.StartsWith("-L") || a.StartsWith("-l") || !a.StartsWith("-"))
                linker.Add(a);
        }
        return Linker.Link(linker);
    }
}
