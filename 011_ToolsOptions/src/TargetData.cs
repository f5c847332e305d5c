namespace ToolsOptions
{
    /// <summary>
    /// One build target of the Directories page: the console value under "Supported" that enables
    /// it, the registry key under "Target Info" that holds its own lists, the name shown in the
    /// target list, and the include folders, library folders and default libraries being edited.
    /// </summary>
    public class TargetData
    {
        public string TargetKey;
        public string Supported;
        public string TargetName;
        public string[] IncDirs = new string[] { "" };
        public string[] LibDirs = new string[] { "" };
        public string[] StdLibs = new string[] { "" };

        public TargetData(string Supported, string TargetKey, string TargetName)
        {
            this.Supported = Supported;
            this.TargetKey = TargetKey;
            this.TargetName = TargetName;
        }
    }
}
