namespace AddSNCConfig_GUI.Properties
{
    /// <summary>
    /// The wizard's user settings; the solution file chosen last through Browse is kept between runs.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("")]
        public string LastBrowsedDirectoryPath
        {
            get { return ((string)(this["LastBrowsedDirectoryPath"])); }
            set { this["LastBrowsedDirectoryPath"] = value; }
        }
    }
}
