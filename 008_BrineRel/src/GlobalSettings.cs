/*
 * Reads, writes, removes and checks per-user settings kept as named values under one registry key
 * in HKEY_CURRENT_USER, and supplies a hard-coded default for each setting. Each value is named by
 * the text of its ID member. Every registry call sits in a try block whose catch swallows any
 * failure. When that happens, reads give null or false, and writes and removals do nothing.
 * GetVsiSettingOrDefaultValue joins the stored value to the defaults table, so callers get the
 * default whenever nothing is stored or the key cannot be read.
 */
using System;

using Microsoft.Win32;

namespace BrineRel
{
    static class GlobalSettings
    {
        public static object GetVsiSetting(ID Setting)
        {
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey);
                // OpenSubKey gives null for a missing key, so a missing key and a missing value
                // both end as null here.
                if (rk != null)
                {
                    return rk.GetValue(Setting.ToString());
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        public static object GetVsiSettingOrDefaultValue(ID Setting)
        {
            // Falls back only on null, so any stored value wins over the default, even one of a
            // different type.
            return GetVsiSetting(Setting) ?? GetVsiSettingDefault(Setting);
        }

        public static void SetVsiSetting(ID Setting, object Value)
        {
            // The key is opened writable and created when absent, so the first write of any
            // setting also creates the key.
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey, true) ??
                                 Registry.CurrentUser.CreateSubKey(GlobalValues.VsiRegistryKey);
     
                if (rk != null)
                {
                    rk.SetValue(Setting.ToString(), Value);
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static void RemoveVsiSetting(ID Setting)
        {
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey, true);
                if (rk != null)
                {
                    // DeleteValue throws when the value is absent; the catch below turns that into
                    // a no-op.
                    rk.DeleteValue(Setting.ToString());
                }
            }
            catch (System.Exception)
            {
            }
        }

        public static bool IsVsiSettingStored(ID Setting)
        {
            try
            {
                using RegistryKey rk = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey);
                if (rk != null)
                {
                    // Unlike GetVsiSetting, this reports only whether a value exists, which lets a
                    // caller tell a stored setting from one that would take its default.
                    return rk.GetValue(Setting.ToString()) != null;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static object GetVsiSettingDefault(ID Setting)
        {
            switch (Setting)
            {
                case ID.AlwaysBuildDistrib: return false;
                case ID.DistribSystemPref: return DistributedBuild.Type.DBS;
                case ID.IDEConcurrentBuilds: return 1;
                case ID.MaxDistribBuildProjs: return 30;
                case ID.PreDebugDistribBuild: return false;
                case ID.ShowToolbar: return true;
                case ID.ToolbarPosition: return 1;
                case ID.ToolbarRowIndex: return 0;
                // Returned unexpanded, with the environment variable still embedded in the path.
                case ID.XgeProfilePath: return GlobalValues.VsiInstallDirUnEval + "\\incredibuild.xml";
                case ID.TtyToOutputWindow: return false;
                case ID.UserPreproDefsToAll: return null;
            }
            // An ID value outside the listed cases has no default and gives null.
            return null;
       }

        #region IDE and VSI Setting Identifiers
        /// <summary>
        /// Member names are the registry value names, so renaming a member orphans any value
        /// already stored under the old name.
        /// </summary>
        public enum ID
        {
            // VSI Global Settings
            AlwaysBuildDistrib,
            DistribSystemPref,
            IDEConcurrentBuilds,
            MaxDistribBuildProjs,
            PreDebugDistribBuild,
            ShowToolbar,
            ToolbarPosition,
            ToolbarRowIndex,
            XgeProfilePath,

            // Build Options
            TtyToOutputWindow,
            UserPreproDefsToAll
        }
        #endregion
    }
}
