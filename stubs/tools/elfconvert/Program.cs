// Stand-in for spu_elf-to-ppu_obj: "[--format=F] [--strip-mode=M] [--verbose] input.elf output.o".
// The input must be an ELF file; this machine's ld embeds it whole as data in the output object
// (ld -r -b binary), so a main program can link it in.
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
        var files = args.Where(a => !a.StartsWith("-")).ToList();
        bool verbose = args.Contains("--verbose");
        if (files.Count != 2)
            throw new ToolException("usage: " + Tool.Name + " [options] <input elf> <output object>");
        string input = files[0], output = files[1];
        Tool.RequireInput(input);
        byte[] head = new byte[4];
        using (var f = File.OpenRead(input))
            f.Read(head, 0, 4);
        if (head[0] != 0x7f || head[1] != 'E' || head[2] != 'L' || head[3] != 'F')
            throw new ToolException(input + ": not an ELF file");
        if (verbose)
            Console.WriteLine(Tool.Name + ": embedding " + input);
        int rc = Tool.Run("ld", new[] { "-r", "-b", "binary", "-o", output, input }, line => Console.WriteLine(Tool.Name + ": error: " + line));
        if (rc == 0)
            Console.WriteLine(Tool.Name + ": wrote " + output);
        return rc;
    }
}
