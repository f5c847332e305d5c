using System;
using Microsoft.Win32;

namespace BrineRel
{
    static class GlobalValues
    {
        // The installed product version, read from the registry.
        public static string ProductVersion
        {
            get
            {
                try
                {
                    using RegistryKey r = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BELRAVEL\ProDG Visual Studio Integration 2010", false);
                    if (r != null)
                    {
                        // Throws if the "Version" value is absent, and the catch then returns the
                        // placeholder.
                        return r.GetValue("Version").ToString();
                    }
                }
                catch (System.Exception)
                {
                }
                return "x.x.x.x";
            }
        }

        // Maximum number of parallel projects
        public static int ParallelProjectsLimit
        {
            get { return 32; }
        }

        // The installation folder for VSI
        public static string VsiInstallDirUnEval
        {
            // Unexpanded; VsiInstallDir expands it.
            get { return @"%SCE_ROOT_DIR%\Common\BrineRel"; }
        }

        // Returns the evaluated VSI Install Directory
        public static string VsiInstallDir
        {
            get { return Helper.EvalForVsStyleEnvVars(VsiInstallDirUnEval); }
        }

        // Returns the Registry Key for VSI
        public static string VsiRegistryKey
        {
            get { return @"SOFTWARE\BELRAVEL\BrineRel 2010"; }
        }

        // Returns the Registry Key for IncrediBuild.
        public static string IncrediRegistryKey
        {
            get { return @"SOFTWARE\Xoreax\IncrediBuild\Builder"; }
        }

        // Returns the Visual Studio Install Directory
        public static string VisualStudioInstallDir
        {
            get
            {
                // Returns the Visual Studio 2010 Install Directory
                using RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0");
                if (rk != null)
                {
                    // Unlike the other accessors, this one has no catch, so registry errors reach
                    // the caller.
                    return rk.GetValue("InstallDir").ToString();
                }
                return "";
            }
        }
    }
}
