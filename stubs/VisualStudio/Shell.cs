// Part of the IDE stand-in (see Program.cs): IVsShell, which loads and sites a package on request.
// A package is found among the assemblies beside devenv.exe that are built on the Shell stand-in:
// the class derived from Microsoft.VisualStudio.Shell.Package whose GUID is asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioStandIn
{
    [Com(typeof(IVsShell))]
    partial class ShellModel
    {
        private readonly Ide _ide;
        private readonly Dictionary<Guid, IVsPackage> _loaded = new Dictionary<Guid, IVsPackage>();

        public ShellModel(Ide ide) { _ide = ide; }

        public IEnumerable<IVsPackage> Loaded { get { return _loaded.Values; } }

        public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            _loaded.TryGetValue(guidPackage, out ppPackage);
            return 0;
        }

        public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
        {
            if (_loaded.TryGetValue(guidPackage, out ppPackage)) return 0;
            // Looks for the package by loading the .dll files beside this assembly that reference
            // Microsoft.VisualStudio.Shell.15.0, whereas Visual Studio finds a package through its
            // registration.
            Type type = FindPackageType(guidPackage);
            if (type == null)
            {
                Console.WriteLine("[IDE] no package {" + guidPackage + "} is installed");
                return unchecked((int)0x80004005);
            }
            ppPackage = (IVsPackage)Activator.CreateInstance(type);
            _loaded[guidPackage] = ppPackage;
            ppPackage.SetSite(Com.Wrap<IOleServiceProvider>(_ide));
            Console.WriteLine("[IDE] package " + type.FullName + " {" + guidPackage + "} (" + ProductName(type) + ") loaded and sited");
            return 0;
        }

        // The product name the registration attribute gives, "#<id>" naming a string of the package's VSPackage resources.
        private static string ProductName(Type package)
        {
            var registration = package.GetCustomAttribute<Microsoft.VisualStudio.Shell.InstalledProductRegistrationAttribute>();
            if (registration == null) return "no product registration";
            string name = registration.ProductName ?? "";
            if (!name.StartsWith("#")) return name;
            try
            {
                string table = package.Assembly.GetManifestResourceNames().First(n => n.EndsWith("VSPackage.resources"));
                return new System.Resources.ResourceManager(table.Substring(0, table.Length - 10), package.Assembly).GetString(name.Substring(1));
            }
            catch (Exception e)
            {
                return "product name " + name + " missing: " + e.Message;
            }
        }

        private static Type FindPackageType(Guid guid)
        {
            string dir = Path.GetDirectoryName(typeof(ShellModel).Assembly.Location);
            foreach (string dll in Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(dll);
                    Assembly probe = Assembly.ReflectionOnlyLoadFrom(dll);
                    if (!probe.GetReferencedAssemblies().Any(r => r.Name == "Microsoft.VisualStudio.Shell.15.0")) continue;
                    Assembly assembly = Assembly.LoadFrom(dll);
                    Type found = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && t.GUID == guid
                        && typeof(Microsoft.VisualStudio.Shell.Package).IsAssignableFrom(t));
                    if (found != null) return found;
                }
                catch (Exception) { }
            }
            return null;
        }
    }
}
