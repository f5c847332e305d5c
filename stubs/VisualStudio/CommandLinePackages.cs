// Part of the IDE stand-in (see Program.cs): a command-line switch that a package registers with
// DemandLoad (HKLM SOFTWARE\Microsoft\VisualStudio\10.0\AppCommandLine\<Switch>, values Package =
// its GUID and DemandLoad = 1) loads that package at startup when the IDE is started with it, as
// Visual Studio 2010 does.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace VisualStudioStandIn
{
    partial class ShellModel
    {
        public void LoadCommandLinePackages(Dictionary<string, string> options)
        {
            foreach (string option in options.Keys)
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0\AppCommandLine\" + option))
                {
                    Guid package;
                    if (key == null || !Guid.TryParse(key.GetValue("Package") as string ?? "", out package)
                        || Convert.ToInt32(key.GetValue("DemandLoad") ?? 0) != 1) continue;
                    Console.WriteLine("[IDE] command-line switch /" + option + " loads its package");
                    IVsPackage loaded;
                    LoadPackage(ref package, out loaded);
                }
        }
    }
}
