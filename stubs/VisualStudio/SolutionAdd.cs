// Part of the IDE stand-in (see Program.cs): Solution.AddFromFile. Exclusive closes the open
// solution first; a project added with no solution open makes a new (unsaved) solution named after
// it, with the project's configurations as its solution configurations.
using System;
using System.IO;
using System.Linq;
using EnvDTE;

namespace VisualStudioStandIn
{
    partial class SolutionModel
    {
        public ProjectModel AddFromFile(string FileName, bool Exclusive = false)
        {
            if (Exclusive && IsOpen)
            {
                Program.Raise("SolutionEvents.BeforeClosing", () => _ide.EventSet.Solution.RaiseBeforeClosing());
                Close();
                StartupProjectName = null;
                Program.Raise("SolutionEvents.AfterClosing", () => _ide.EventSet.Solution.RaiseAfterClosing());
            }
            string path = Path.GetFullPath(FileName);
            var project = new ProjectModel(this, Path.GetFileNameWithoutExtension(path), IsOpen ? path : Path.GetFileName(path), path);
            if (!IsOpen)
            {
                FullName = Path.ChangeExtension(path, ".sln");
                foreach (ConfigModel c in project.ConfigList)
                    Configs.Add(new SolutionConfigModel(this, c.ConfigurationName, c.PlatformName));
                Active = Configs.FirstOrDefault();
            }
            foreach (ConfigModel c in project.ConfigList)
                if (Configs.Any(s => s.FullName == c.FullName)) project.SolutionMap[c.FullName] = c.FullName;
            ProjectList.Add(project);
            if (StartupProjectName == null) StartupProjectName = project.UniqueName;
            Console.WriteLine("[IDE] added project " + path + " to solution " + FullName);
            return project;
        }
    }
}
