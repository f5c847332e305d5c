// Helpers for the devkit stand-ins (ps3run, psp2run, the tuner): the "target" is this machine.
// The toolchain stand-ins write host objects (their linker runs ld -r), so a relocatable ELF is
// linked into a host program with this machine's gcc before it runs; an executable ELF runs as it is.
using System;
using System.Collections.Generic;
using System.IO;

static class Target
{
    /// <summary>Checks that the file is an ELF file and answers its type (1 relocatable, 2 executable, 3 shared).</summary>
    public static int ElfType(string elf)
    {
        Tool.RequireInput(elf);
        byte[] head = new byte[18];
        using (var f = File.OpenRead(elf))
            if (f.Read(head, 0, head.Length) < head.Length || head[0] != 0x7f || head[1] != 'E' || head[2] != 'L' || head[3] != 'F')
                throw new ToolException(elf + ": not an ELF file");
        return head[16];
    }

    /// <summary>Loads the ELF and runs it with its arguments in the given folder; each line of its
    /// TTY output goes to onTty. Returns the program's exit code.</summary>
    public static int Run(string elf, List<string> args, string workDir, Action<string> onTty)
    {
        string program = elf;
        string temp = null;
        if (ElfType(elf) == 1)
        {
            temp = Path.Combine(Path.GetTempPath(), Tool.Name + "-" + Guid.NewGuid().ToString("N"));
            var errors = new List<string>();
            if (Tool.Run("gcc", new[] { "-o", temp, elf }, errors.Add) != 0)
                throw new ToolException(elf + ": cannot be loaded: " + string.Join(" ", errors));
            program = temp;
        }
        try
        {
            string cwd = Environment.CurrentDirectory;
            if (!string.IsNullOrEmpty(workDir))
            {
                if (!Directory.Exists(workDir))
                    throw new ToolException(workDir + ": No such directory");
                Environment.CurrentDirectory = workDir;
            }
            try
            {
                return Tool.Run(program, args, onTty);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
        finally
        {
            if (temp != null)
                File.Delete(temp);
        }
    }
}
