using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BrineRel
{
    /// <summary>
    /// Set/reset VSI User settings stored in registry
    /// </summary>
    static class GlobalSettings
    {
        /// <summary>
        /// Enumerates the user settings for this VSI, stored in the registry
        /// </summary>
        public enum ID
        {
            /// <summary>
            /// Each enum member's name is used as the registry value name, so renaming a member
            /// orphans any value users already have stored.
            /// </summary>
            AlwaysBuildDistrib,     // Always build solutions/projects distributed
            DistribSystemPref,      // Distributed build system -- DBS, SNDBS or IncrediBuild
            IDEConcurrentBuilds,    // Number of projects to build at any one time
            MaxDistribBuildProjs,   // The maximum number of concurrent projects that the distributed build engine builds
            PreDebugDistribBuild,   // Build solutions/projects distributed before debugging
            ShowToolbar,            // Should the toolbar be visible?
            ToolbarPosition,        // Toolbar window location
            ToolbarRowIndex,        // Toolbar row
            XgeProfilePath,         // Path to the XGE build profile to use
            TtyToOutputWindow,      // Send output from TTY windows to output window
            UserPreproDefsToAll,    // List of user preprocessor definitions to add to all projects
        }

        /// <summary>
        /// Fetch the specified VSI setting value from the registry
        /// </summary>
        /// <param name="Setting">The setting to fetch</param>
        /// <returns>a dynamic object containing the setting value, or null if not found</returns>
        public static object GetVsiSetting(ID Setting)
        {
            // The key is opened read-only under HKEY_CURRENT_USER; a missing key, missing value or
            // access error all give null.
            try
            {
                using RegistryKey MyKey = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey);
                if (MyKey != null)
                {
                    return MyKey.GetValue(Setting.ToString());
                }

            } catch (Exception)
            {}
            return null;
        }

        /// <summary>
        /// Like GetVsiSetting, but if the setting is not currently in the registry,
        /// return the default value for the specified setting.
        /// </summary>
        public static object GetVsiSettingOrDefaultValue(ID Setting)
        {
            // A stored value always wins over the default, even when it has a different type from
            // the default.
            return GetVsiSetting(Setting) ?? GetVsiSettingDefault(Setting);
        }
        
        /// <summary>
        /// Stores the specified VSI setting value in the registry
        /// </summary>
        /// <param name="Setting">The id of the setting</param>
        /// <param name="Value">The value to store -- any registry storable type</param>
        public static void SetVsiSetting(ID Setting, object Value)
        {
            try
            {
                // The key is created when it does not exist yet, so the first write of any setting
                // also creates the key.
                using RegistryKey MyKey = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey, true) ?? 
                    Registry.CurrentUser.CreateSubKey(GlobalValues.VsiRegistryKey);

                if (MyKey != null)
                {
                    // The registry type is inferred from the value's runtime type, so an int is
                    // stored as DWORD and a string as text; failures are ignored.
                    MyKey.SetValue(Setting.ToString(), Value);
                }
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Removes the specified setting from the registry
        /// </summary>
        /// <param name="Setting">The id of the setting</param>
        public static void RemoveVsiSetting(ID Setting)
        {
            try
            {
                using RegistryKey MyKey = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey, true);
                if (MyKey != null)
                {
                    // Removing a value that is not stored throws inside the try and is silently
                    // ignored, so removing twice is harmless.
                    MyKey.DeleteValue(Setting.ToString());
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Determine whether the specified setting exists in the registry.
        /// </summary>
        /// <param name="Setting">The id of the setting</param>
        /// <returns> true if the setting is currently stored in the registry, false otherwise</returns>
        public static bool IsVsiSettingStored(ID Setting)
        {
            try
            {
                using RegistryKey MyKey = Registry.CurrentUser.OpenSubKey(GlobalValues.VsiRegistryKey);
                if (MyKey != null)
                {
                    return MyKey.GetValue(Setting.ToString()) != null;
                }
            } 
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Default values for settings that are not yet stored. UserPreproDefsToAll defaults to
        /// null, so GetVsiSettingOrDefaultValue can still return null for it.
        /// </summary>
        public static object GetVsiSettingDefault(ID Setting)
        {
            switch (Setting)
            {
                case ID.AlwaysBuildDistrib:     return false;
                case ID.DistribSystemPref:      return DistributedBuild.Type.DBS;
                case ID.IDEConcurrentBuilds:    return 1;
                case ID.MaxDistribBuildProjs:   return 30;
                case ID.PreDebugDistribBuild:   return false;
                case ID.ShowToolbar:            return true;
                case ID.ToolbarPosition:        return 1;
                case ID.ToolbarRowIndex:        return 0;
                // The path keeps the unexpanded environment variable, so it must be expanded
                // before it is used as a file path.
                case ID.XgeProfilePath:         return GlobalValues.VsiInstallDirUnEval + @"\incredibuild.xml";
                case ID.TtyToOutputWindow:      return false;
                case ID.UserPreproDefsToAll:    return null;
                default:                        return null;
            }
        }
    }
}
