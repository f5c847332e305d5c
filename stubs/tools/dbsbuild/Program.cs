// Stand-in for dbsbuild, the SN-DBS distributed build client. The compile tasks hand it a script of
// compiler command lines: `dbsbuild -p "<project>" -id <session> -k [-l] -s "<script>"`; it runs
// them here, one after another on this machine (-l: jobs that must stay local; there is no build
// farm), prints each job's output, goes on after a failure (-k) and returns the first failing exit
// code. A tool .exe is started through mono off Windows. The session master
// (`-es <h> -ef <h> -er <h> -master -id <session>`) would signal the ready event whose handle the
// IDE passed on; such handles reach no other process here, so it says so and fails (the add-in then
// builds locally).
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

    static Func<string, string> Value(List<string> args)
    {
        return name => { int i = args.IndexOf(name); return i >= 0 && i + 1 < args.Count ? args[i + 1] : null; };
    }

    static int Run(List<string> args)
    {
        var value = Value(args);
        string id = value("-id"), script = value("-s");
        if (args.Contains("-master"))
            throw new ToolException("session " + id + ": cannot signal the ready event (handle " + value("-er") + ") of another process here");
        if (id == null || script == null)
        {
            Console.WriteLine("usage: " + Tool.Name + " -p <project> -id <session> [-k] [-l] -s <script>");
            return args.Count == 0 ? 0 : 1;
        }
        Tool.RequireInput(script);
        var jobs = File.ReadAllLines(script).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        Console.WriteLine(Tool.Name + ": project " + (value("-p") ?? "") + ", session " + id + ": " + jobs.Count + " job(s), run on this machine");
        int result = 0;
        foreach (string job in jobs)
        {
            List<string> words = Tool.Split(job);
            string program = words[0];
            words.RemoveAt(0);
            if (Path.DirectorySeparatorChar == '/' && program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                words.Insert(0, program);
                program = "mono";
            }
            int code = Tool.Run(program, words, Console.WriteLine);
            if (code != 0 && result == 0) result = code;
            if (code != 0 && !args.Contains("-k")) break;
        }
        return result;
    }
}
