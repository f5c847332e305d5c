// Stand-in for the console's SNC compilers, ps3ppusnc and psp2snc (one program, two names).
// Compiling (-c, or -E to preprocess) hands the work to this machine's gcc with the switches both
// share (-I -D -U -O -g -include; -J<dir> is a system include directory; -Tc/-Tp pick C or C++);
// the SNC-only -X switches are accepted and left out. With -MD the dependency file beside the
// object holds one "object: file" line per file read (the source first), CRLF ended. Diagnostics
// come as "file(line,column): error: text" with -Xmserrors, else as "file", line N: error: text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

static class Program
{
    static readonly Regex Diagnostic = new Regex(@"^(?<file>[^:]+):(?<line>\d+):(?<col>\d+): (?<kind>(fatal )?error|warning): (?<text>.*)$");

    static int Main(string[] args)
    {
        return Tool.Start(Run, args);
    }

    static int Run(List<string> args)
    {
        var host = new List<string>();
        var sources = new List<string>();
        string output = null, language = null;
        bool deps = false, msErrors = false;
        for (int i = 0; i < args.Count; i++)
        {
            string a = args[i];
            if (a == "-c" || a == "-E" || a == "-g" || a.StartsWith("-O"))
                host.Add(a);
            else if ((a == "-o" || a == "-I" || a == "-D" || a == "-U" || a == "-include") && i + 1 < args.Count)
            {
                if (a == "-o")
                    output = args[++i];
                else
                    host.AddRange(new[] { a, args[++i] });
            }
            else if (a.StartsWith("-I") || a.StartsWith("-D") || a.StartsWith("-U"))
                host.Add(a);
            else if (a.StartsWith("-J"))
                host.AddRange(new[] { "-isystem", a.Substring(2) });
            else if (a == "-Tc" || a == "-Tp")
                language = a == "-Tc" ? "c" : "c++";
            else if (a == "-MD")
                deps = true;
            else if (a == "-Xmserrors")
                msErrors = true;
            else if (!a.StartsWith("-"))
                sources.Add(a);
        }
        if (!host.Contains("-c") && !host.Contains("-E"))
            throw new ToolException("only compiling (-c) and preprocessing (-E) are supported");
        if (sources.Count == 0)
            throw new ToolException("no input files");
        foreach (string s in sources)
            Tool.RequireInput(s);
        if (language != null)
            host.AddRange(new[] { "-x", language });
        if (output != null)
            host.AddRange(new[] { "-o", output });
        string depFile = deps && output != null ? Path.ChangeExtension(output, ".d") : null;
        string makeDeps = depFile == null ? null : depFile + ".make";
        if (makeDeps != null)
            host.AddRange(new[] { "-MD", "-MF", makeDeps });
        host.AddRange(sources);
        int rc = Tool.Run("gcc", host, line => Console.WriteLine(Format(line, msErrors)));
        if (makeDeps != null && File.Exists(makeDeps))
        {
            if (rc == 0)
                File.WriteAllText(depFile, string.Concat(Tool.ReadMakeDeps(makeDeps).Select(d => output + ": " + d + "\r\n")));
            File.Delete(makeDeps);
        }
        return rc;
    }

    static string Format(string line, bool msErrors)
    {
        Match m = Diagnostic.Match(line);
        if (!m.Success)
            return line;
        string kind = m.Groups["kind"].Value.Replace("fatal ", "");
        return msErrors
            ? string.Format("{0}({1},{2}): {3}: {4}", m.Groups["file"].Value, m.Groups["line"].Value, m.Groups["col"].Value, kind, m.Groups["text"].Value)
            : string.Format("\"{0}\", line {1}: {2}: {3}", m.Groups["file"].Value, m.Groups["line"].Value, kind, m.Groups["text"].Value);
    }
}
