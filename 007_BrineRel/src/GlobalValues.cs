using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.VCProjectEngine;
using IVCRulePropertyStorage = Microsoft.VisualStudio.VCProjectEngine.IVCRulePropertyStorage;
using Microsoft.Win32;
using Extensibility;

namespace BrineRel
{
    /// <summary>
    /// A collection of global read-only values
    /// </summary>
    static class GlobalValues
    {
        /// <summary>
        /// Gets this VSI's product version
        /// </summary>
        public static string ProductVersion
        {
            // Falls back to "x.x.x.x" when the key or its Version value is missing; a missing
            // Version makes ToString throw, and that is caught here too.
            get 
            {
                try
                {
                    RegistryKey vKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BELRAVEL\ProDG Visual Studio Integration 2010", false);
                    if (vKey != null)
                    {
                        return vKey.GetValue("Version").ToString();
                    }
                }
                catch (Exception)
                {}

                return "x.x.x.x";
            }
        }

        /// <summary>
        /// The maximum number of projects built in parallel.
        /// </summary>
        public static int ParallelProjectsLimit
        {
            get
            {
                return 32;
            }
        }

        /// <summary>
        /// Returns the installation directory of the VSI with its environment variables
        /// left unexpanded
        /// </summary>
        public static string VsiInstallDirUnEval
        {
            get
            {
                // The environment variable is left unexpanded here; VsiInstallDir expands it.
                return @"%SCE_ROOT_DIR%\Common\BrineRel";
            }
        }

        /// <summary>
        /// Returns the directory in which the VSI is installed
        /// </summary>
        public static string VsiInstallDir
        {
            get
            {
                return Helper.EvalForVsStyleEnvVars(VsiInstallDirUnEval);
            }
        }

        /// <summary>
        /// Returns the VSI Registry key
        /// </summary>
        public static string VsiRegistryKey
        {
            get
            {
                // Read relative to the HKEY_CURRENT_USER hive by GlobalSettings, not the local
                // machine hive.
                return @"SOFTWARE\BELRAVEL\BrineRel 2010";
            }
        }

        /// <summary>
        /// Returns the IncrediBuild registry key
        /// </summary>
        public static string IncrediRegistryKey
        {
            get
            {
                return @"SOFTWARE\Xoreax\IncrediBuild\Builder";
            }
        }

        /// <summary>
        /// Returns the Visual Studio installation directory
        /// </summary>
        public static string VisualStudioInstallDir
        {
            get
            {
                // Unlike ProductVersion, this getter has no try block, so a key without InstallDir
                // throws a NullReferenceException to the caller.
                RegistryKey vsRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\10.0");
                if (vsRegKey != null)
                {
                    return vsRegKey.GetValue("InstallDir").ToString();
                }
                return "";
            }
        }
    }
}
