// Part of the IDE stand-in (see Program.cs): the open solution and its C++ projects, read from the
// .sln and .vcxproj files: solution configurations and their project mapping, each project's
// configurations and platforms, and the properties its configurations set (the rules the add-in
// reads, evaluated with the usual $(...) macros).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;

namespace VisualStudioStandIn
{
    [Com(typeof(Solution), typeof(Solution2))]
    partial class SolutionModel
    {
        private readonly Ide _ide;
        public SolutionModel(Ide ide) { _ide = ide; Build = new SolutionBuildModel(this); }

        public string FullName { get; private set; } = "";
        public string FileName { get { return FullName; } }
        public bool IsOpen { get { return FullName != ""; } }
        public List<ProjectModel> ProjectList { get; } = new List<ProjectModel>();
        public List<SolutionConfigModel> Configs { get; } = new List<SolutionConfigModel>();
        public SolutionConfigModel Active { get; set; }
        public SolutionBuildModel Build { get; }
        public string StartupProjectName { get; set; }

        public ProjectList Projects { get { return new ProjectList(ProjectList); } }
        public SolutionBuildModel SolutionBuild { get { return Build; } }
        public int Count { get { return ProjectList.Count; } }
        public ProjectModel Item(object index) { return Projects.Item(index); }

        public void Open(string FileName)
        {
            FullName = Path.GetFullPath(FileName);
            string dir = Path.GetDirectoryName(FullName);
            var guids = new Dictionary<string, ProjectModel>(StringComparer.OrdinalIgnoreCase);
            string section = null;
            foreach (string raw in File.ReadAllLines(FullName))
            {
                string line = raw.Trim();
                Match m = Regex.Match(line, "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"");
                // Only entries whose path ends in "proj" become projects, so solution folders and
                // other entries are skipped, though Visual Studio lists solution folders among
                // Solution.Projects too.
                if (m.Success && m.Groups[2].Value.EndsWith("proj", StringComparison.OrdinalIgnoreCase))
                {
                    var project = new ProjectModel(this, m.Groups[1].Value, m.Groups[2].Value, Path.Combine(dir, m.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar)));
                    ProjectList.Add(project);
                    guids[m.Groups[3].Value] = project;
                    continue;
                }
                if (line.StartsWith("GlobalSection(")) { section = line.Substring(14, line.IndexOf(')') - 14); continue; }
                if (line.StartsWith("EndGlobalSection")) { section = null; continue; }
                string[] kv = line.Split(new[] { '=' }, 2);
                if (kv.Length != 2) continue;
                string key = kv[0].Trim(), value = kv[1].Trim();
                if (section == "SolutionConfigurationPlatforms")
                {
                    string[] cp = key.Split('|');
                    Configs.Add(new SolutionConfigModel(this, cp[0], cp.Length > 1 ? cp[1] : ""));
                }
                else if (section == "ProjectConfigurationPlatforms")
                {
                    // {GUID}.Debug|PS3.ActiveCfg = Debug|PS3 ; {GUID}.Debug|PS3.Build.0 = Debug|PS3
                    int dot = key.IndexOf('.');
                    ProjectModel project;
                    if (dot < 0 || !guids.TryGetValue(key.Substring(0, dot), out project)) continue;
                    string rest = key.Substring(dot + 1);
                    if (rest.EndsWith(".ActiveCfg")) project.SolutionMap[rest.Substring(0, rest.Length - 10)] = value;
                    else if (rest.EndsWith(".Build.0")) project.BuildIn.Add(rest.Substring(0, rest.Length - 8));
                }
            }
            // The first listed solution configuration becomes active and the first project becomes
            // the startup project, whereas Visual Studio restores both from the solution's user
            // options when it has them.
            Active = Configs.FirstOrDefault();
            if (StartupProjectName == null && ProjectList.Count > 0) StartupProjectName = ProjectList[0].UniqueName;
        }

        /// <summary>
        /// SaveFirst is ignored and no solution events are raised here, whereas Visual Studio's
        /// Close raises them and can save first.
        /// </summary>
        public void Close(bool SaveFirst = false)
        {
            FullName = "";
            ProjectList.Clear();
            Configs.Clear();
            Active = null;
        }

        public void SetActive(string name)
        {
            Active = Configs.FirstOrDefault(c => c.FullName.Equals(name, StringComparison.OrdinalIgnoreCase))
                     ?? throw new ArgumentException("The solution has no configuration " + name);
        }

        public object SelectedProjects()
        {
            ProjectModel startup = ProjectList.FirstOrDefault(p => p.UniqueName == StartupProjectName);
            return startup == null ? new object[0] : new object[] { Com.Wrap<Project>(startup) };
        }
    }

    [Com(typeof(Projects))]
    class ProjectList : IEnumerable
    {
        private readonly List<ProjectModel> _list;
        public ProjectList(List<ProjectModel> list) { _list = list; }
        public int Count { get { return _list.Count; } }
        public ProjectModel Item(object index)
        {
            ProjectModel p = index is int n ? _list.ElementAtOrDefault(n - 1)
                : _list.FirstOrDefault(x => x.UniqueName == index.ToString() || x.Name == index.ToString());
            if (p == null) throw new ArgumentException("Project \"" + index + "\" not found.");
            return p;
        }
        public IEnumerator GetEnumerator() { return _list.ToList().GetEnumerator(); }
    }

    [Com(typeof(SolutionBuild), typeof(SolutionBuild2))]
    partial class SolutionBuildModel
    {
        private readonly SolutionModel _solution;
        public SolutionBuildModel(SolutionModel solution) { _solution = solution; }

        public object StartupProjects
        {
            get { return _solution.StartupProjectName == null ? new object[0] : new object[] { _solution.StartupProjectName }; }
            // Only the first name of an array is kept, whereas Visual Studio accepts several
            // startup projects.
            set { _solution.StartupProjectName = value is Array a && a.Length > 0 ? a.GetValue(0).ToString() : value?.ToString(); }
        }
        public SolutionConfigModel ActiveConfiguration { get { return _solution.Active; } }
        /// <summary>
        /// A plain stored number that is writable here, whereas Visual Studio's read-only property
        /// gives the count of projects that failed the last build.
        /// </summary>
        public int LastBuildInfo { get; set; }
    }

    [Com(typeof(SolutionConfiguration), typeof(SolutionConfiguration2))]
    class SolutionConfigModel
    {
        private readonly SolutionModel _solution;
        public SolutionConfigModel(SolutionModel solution, string name, string platform) { _solution = solution; Name = name; PlatformName = platform; }
        public string Name { get; }
        public string PlatformName { get; }
        public string FullName { get { return Name + "|" + PlatformName; } }
        public ContextList SolutionContexts { get { return new ContextList(_solution, this); } }
        public void Activate() { _solution.Active = this; }
    }

    [Com(typeof(SolutionContexts))]
    class ContextList : IEnumerable
    {
        private readonly List<ContextModel> _list;
        public ContextList(SolutionModel solution, SolutionConfigModel config)
        {
            _list = solution.ProjectList.Where(p => p.SolutionMap.ContainsKey(config.FullName))
                .Select(p => new ContextModel(p, config.FullName)).ToList();
        }
        public int Count { get { return _list.Count; } }
        public ContextModel Item(object index) { return index is int n ? _list[n - 1] : _list.First(c => c.ProjectName == index.ToString()); }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    [Com(typeof(SolutionContext))]
    class ContextModel
    {
        private readonly ProjectModel _project;
        private readonly string _solutionConfig;
        public ContextModel(ProjectModel project, string solutionConfig) { _project = project; _solutionConfig = solutionConfig; }
        private string[] Mapped { get { return _project.SolutionMap[_solutionConfig].Split('|'); } }
        public string ProjectName { get { return _project.UniqueName; } }
        public string ConfigurationName { get { return Mapped[0]; } }
        public string PlatformName { get { return Mapped.Length > 1 ? Mapped[1] : ""; } }
        public bool ShouldBuild { get { return _project.BuildIn.Contains(_solutionConfig); } }
    }

    [Com(typeof(Project))]
    class ProjectModel
    {
        public const string VcProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        private readonly SolutionModel _solution;

        public ProjectModel(SolutionModel solution, string name, string uniqueName, string path)
        {
            _solution = solution;
            Name = name;
            UniqueName = uniqueName;
            FullName = Path.GetFullPath(path);
            Xml = XDocument.Load(FullName);
            foreach (XElement pc in Xml.Descendants(Ns + "ProjectConfiguration"))
            {
                string[] cp = ((string)pc.Attribute("Include") ?? "").Split('|');
                ConfigList.Add(new ConfigModel(this, cp[0], cp.Length > 1 ? cp[1] : ""));
            }
            VC = new VCProjectModel(this);
        }

        public static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        public XDocument Xml { get; }
        public Dictionary<string, string> SolutionMap { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> BuildIn { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public List<ConfigModel> ConfigList { get; } = new List<ConfigModel>();
        public VCProjectModel VC { get; }
        public SolutionModel Solution { get { return _solution; } }

        public string Name { get; }
        public string UniqueName { get; }
        public string FullName { get; }
        public string FileName { get { return FullName; } }
        /// <summary>
        /// Every project reports the Visual C++ project kind, whatever its file holds.
        /// </summary>
        public string Kind { get { return VcProjectKind; } }
        public bool Saved { get; set; } = true;
        public ConfigManager ConfigurationManager { get { return new ConfigManager(this); } }
        public object Object { get { return VC; } }
        /// <summary>
        /// Always an empty collection, unlike Visual Studio, which lists the project's items.
        /// </summary>
        public ItemList ProjectItems { get { return new ItemList(); } }

        public ConfigModel ActiveConfig
        {
            get
            {
                string mapped;
                if (_solution.Active == null || !SolutionMap.TryGetValue(_solution.Active.FullName, out mapped)) return ConfigList.FirstOrDefault();
                return ConfigList.FirstOrDefault(c => c.FullName.Equals(mapped, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Save(string FileName = "")
        {
            Xml.Save(string.IsNullOrEmpty(FileName) ? FullName : FileName);
            Saved = true;
            Console.WriteLine("[IDE] saved project " + (string.IsNullOrEmpty(FileName) ? FullName : FileName));
        }
    }

    [Com(typeof(ProjectItems))]
    class ItemList : IEnumerable
    {
        public int Count { get { return 0; } }
        public IEnumerator GetEnumerator() { return new object[0].GetEnumerator(); }
    }

    [Com(typeof(ConfigurationManager))]
    class ConfigManager : IEnumerable
    {
        private readonly ProjectModel _project;
        public ConfigManager(ProjectModel project) { _project = project; }
        public ConfigModel ActiveConfiguration { get { return _project.ActiveConfig; } }
        public int Count { get { return _project.ConfigList.Count; } }
        public ConfigModel Item(object index, string Platform = "")
        {
            ConfigModel c = index is int n ? _project.ConfigList.ElementAtOrDefault(n - 1)
                : _project.ConfigList.FirstOrDefault(x => x.ConfigurationName == index.ToString() && (Platform == "" || x.PlatformName == Platform));
            if (c == null) throw new ArgumentException("Configuration \"" + index + "\" not found.");
            return c;
        }
        public IEnumerator GetEnumerator() { return _project.ConfigList.ToList().GetEnumerator(); }
    }

    [Com(typeof(Configuration))]
    class ConfigModel
    {
        private readonly ProjectModel _project;
        public ConfigModel(ProjectModel project, string name, string platform) { _project = project; ConfigurationName = name; PlatformName = platform; }
        public string ConfigurationName { get; }
        public string PlatformName { get; }
        public string FullName { get { return ConfigurationName + "|" + PlatformName; } }
        public object Owner { get { return _project; } }
        /// <summary>
        /// Always true, whereas Visual Studio reports whether the configuration can be built.
        /// </summary>
        public bool IsBuildable { get { return true; } }
        public ProjectModel Project { get { return _project; } }
    }
}
