namespace ToolsOptions
{
    /// <summary>
    /// One build target of the Directories page: the registry key under "Target Info" that holds
    /// its lists, the value under "Supported" that enables it, the name shown in the target list,
    /// and the include folders, library folders and default libraries being edited.
    /// </summary>
    public class TargetData
    {
        public string TargetKey;
        public string Supported;
        public string TargetName;
        public string[] IncDirs = new string[] { "" };
        public string[] LibDirs = new string[] { "" };
        public string[] StdLibs = new string[] { "" };

        public TargetData(string TargetKey, string Supported, string TargetName)
        {
            this.TargetKey = TargetKey;
            this.Supported = Supported;
            this.TargetName = TargetName;
        }
    }
}
