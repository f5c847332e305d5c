// Stand-in for MSBuild's evaluation API (Microsoft.Build.Evaluation in Microsoft.Build.dll) as the IDE
// and its add-ins use it: the global project collection holds the projects the IDE has loaded, each
// with its path and global properties (Configuration, Platform, and what an add-in sets); the IDE
// builds each project with them. Only these members; projects are not evaluated here. Mono's own
// Microsoft.Build lacks SetGlobalProperty, and the package's needs Windows calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Build.Evaluation
{
    public class ProjectCollection
    {
        private readonly List<Project> _loaded = new List<Project>();

        public static ProjectCollection GlobalProjectCollection { get; } = new ProjectCollection();

        public ICollection<Project> LoadedProjects { get { lock (_loaded) return _loaded.ToList(); } }

        internal void Add(Project project) { lock (_loaded) _loaded.Add(project); }

        public void UnloadProject(Project project) { lock (_loaded) _loaded.Remove(project); }

        public void UnloadAllProjects() { lock (_loaded) _loaded.Clear(); }
    }

    public class Project
    {
        private readonly Dictionary<string, string> _globals;

        public Project(string projectFile, IDictionary<string, string> globalProperties, string toolsVersion, ProjectCollection projectCollection)
        {
            if (!File.Exists(projectFile)) throw new FileNotFoundException("The project file could not be loaded.", projectFile);
            FullPath = Path.GetFullPath(projectFile);
            _globals = new Dictionary<string, string>(globalProperties ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            ProjectCollection = projectCollection ?? ProjectCollection.GlobalProjectCollection;
            ProjectCollection.Add(this);
        }

        public string FullPath { get; }
        public ProjectCollection ProjectCollection { get; }

        /// <summary>A copy, as MSBuild gives a read-only view.</summary>
        public IDictionary<string, string> GlobalProperties { get { return new Dictionary<string, string>(_globals, StringComparer.OrdinalIgnoreCase); } }

        /// <summary>Sets a global property; true when its value changed.</summary>
        public bool SetGlobalProperty(string name, string escapedValue)
        {
            string old;
            if (_globals.TryGetValue(name, out old) && old == escapedValue) return false;
            _globals[name] = escapedValue;
            return true;
        }
    }
}
