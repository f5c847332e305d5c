using System;
using System.Diagnostics;
using System.IO;

namespace BrineRel
{
    /// <summary>
    /// One tool line of the About dialog: found when its file exists; the version is the file's
    /// version, or the one read from a version file by the caller.
    /// </summary>
    class AboutToolInfo : IAboutToolInfo
    {
        private bool _versionFromFile;

        public AboutToolInfo(string name, string path) : this(name, path, false)
        {
        }

        public AboutToolInfo(string name, string path, bool optional)
        {
            Name = name;
            Path = path;
            Optional = optional;
            Found = File.Exists(LocalPath(path));
            Version = Found ? FileVersion(LocalPath(path)) : "";
        }

        public AboutToolInfo(string name, string path, string version)
        {
            Name = name;
            Path = path;
            Found = File.Exists(LocalPath(path));
            Version = version;
            _versionFromFile = true;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public bool Optional { get; set; }
        public bool Found { get; set; }
        public string Version { get; set; }

        public string Text
        {
            get
            {
                if (!Found)
                    return ResourceUtil.FormatResourceString(Optional ? "About_ToolNotInstalled_Format_Text" : "About_ToolMissing_Format_Text", Name);
                if (string.IsNullOrEmpty(Version))
                    return ResourceUtil.FormatResourceString("About_NoVersionNum_Format_Text", Name);
                return ResourceUtil.FormatResourceString(_versionFromFile ? "About_ToolVersionFile_Format_Text" : "About_ToolVersion_Format_Text", Name, Version);
            }
        }

        private static string FileVersion(string path)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(path).FileVersion ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        // The tool paths are built with backslashes; other systems want their own separator.
        private static string LocalPath(string path)
        {
            return System.IO.Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }
    }
}
