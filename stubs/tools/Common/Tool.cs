// Helpers shared by the toolchain stand-ins (stubs/tools): response files, running the machine's
// own gcc/ld/ar, and reporting errors in the tool's format.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

static class Tool
{
    /// <summary>The tool's name as it was started (ppu-lv2-gcc, psp2snc, ...).</summary>
    public static string Name => Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);

    /// <summary>The arguments with each @file replaced by the arguments it holds.</summary>
    public static List<string> ExpandArgs(IEnumerable<string> args)
    {
        var result = new List<string>();
        foreach (string arg in args)
        {
            if (arg.StartsWith("@") && arg.Length > 1)
            {
                string file = arg.Substring(1).Trim('"');
                // A missing response file is an error here, whereas gcc keeps such an @file as a
                // literal argument.
                if (!File.Exists(file))
                    throw new ToolException("cannot open response file '" + file + "'");
                result.AddRange(ExpandArgs(Split(File.ReadAllText(file))));
            }
            else
            {
                result.Add(arg);
            }
        }
        return result;
    }

    /// <summary>Splits a command line into arguments: blanks separate, double quotes group.</summary>
    public static List<string> Split(string text)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in text)
        {
            // Only double quotes group, and backslashes are kept as they are, whereas gcc's
            // response files also honour single quotes and backslash escapes.
            if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (!quoted && char.IsWhiteSpace(c))
            {
                if (any)
                    result.Add(current.ToString());
                current.Clear();
                any = false;
            }
            else
            {
                current.Append(c);
                any = true;
            }
        }
        if (any)
            result.Add(current.ToString());
        return result;
    }

    /// <summary>Runs a program of this machine, handing each output line to onLine; returns its
    /// exit code.</summary>
    public static int Run(string program, IEnumerable<string> args, Action<string> onLine, string stdin = null)
    {
        var line = new StringBuilder();
        foreach (string a in args)
            line.Append(line.Length > 0 ? " " : "").Append(a.IndexOfAny(new[] { ' ', '"' }) >= 0 || a.Length == 0 ? "\"" + a.Replace("\"", "\\\"") + "\"" : a);
        var info = new ProcessStartInfo(program, line.ToString())
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = stdin != null,
        };
        info.EnvironmentVariables["LC_ALL"] = "C";
        using (var p = new Process { StartInfo = info })
        {
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (p) onLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (p) onLine(e.Data); };
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                throw new ToolException("cannot run " + program + ": " + e.Message);
            }
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (stdin != null)
            {
                p.StandardInput.Write(stdin);
                p.StandardInput.Close();
            }
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    /// <summary>Runs main, printing a ToolException as "tool: error: text" with exit code 1.</summary>
    public static int Start(Func<List<string>, int> main, string[] args)
    {
        try
        {
            return main(ExpandArgs(args));
        }
        catch (ToolException e)
        {
            Console.WriteLine(Name + ": error: " + e.Message);
            return 1;
        }
    }

    public static void RequireInput(string file)
    {
        if (!File.Exists(file))
            throw new ToolException(file + ": No such file or directory");
    }

    /// <summary>Reads a make-style dependency file ("target: a.c b.h \" ...) into its
    /// prerequisites.</summary>
    public static List<string> ReadMakeDeps(string depFile)
    {
        string text = File.ReadAllText(depFile).Replace("\\\r\n", " ").Replace("\\\n", " ");
        int colon = text.IndexOf(": ");
        var names = new List<string>();
        var current = new StringBuilder();
        string body = colon < 0 ? "" : text.Substring(colon + 2);
        for (int i = 0; i < body.Length; i++)
        {
            char c = body[i];
            if (c == '\\' && i + 1 < body.Length && body[i + 1] == ' ')
            {
                current.Append(' ');
                i++;
            }
            else if (char.IsWhiteSpace(c))
            {
                if (current.Length > 0)
                    names.Add(current.ToString());
                current.Clear();
                if (c == '\n')
                    break;
            }
            else
            {
                current.Append(c);
            }
        }
        if (current.Length > 0)
            names.Add(current.ToString());
        return names;
    }
}

class ToolException : Exception
{
    public ToolException(string message) : base(message) { }
}
