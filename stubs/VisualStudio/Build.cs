// Part of the IDE stand-in (see Program.cs): building, as the Visual Studio 2010 IDE does it. Each
// project of the build, dependencies first (the .sln's ProjectDependencies), is built by MSBuild
// (here `dotnet msbuild`) with the configuration and platform the solution configuration maps it
// to, the IDE's own properties (SolutionDir...) and the global properties its loaded MSBuild project
// carries in the global project collection (which add-ins may set). Around it the build events are
// raised (OnBuildBegin, OnBuildProjConfigBegin/Done, OnBuildDone) and LastBuildInfo is set to the
// number of projects that failed. The IDE's Build.* commands, SolutionBuild.Build/Clean/BuildProject
// and BuildDependencies start it. The Environment\ProjectsAndSolution option ConcurrentBuilds is
// read when a build starts and printed (projects are built one after another here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using EnvDTE;
using MSBuildProject = Microsoft.Build.Evaluation.Project;
using MSBuildProjects = Microsoft.Build.Evaluation.ProjectCollection;

namespace VisualStudioStandIn
{
    partial class SolutionBuildModel
    {
        public vsBuildState BuildState { get; set; } = vsBuildState.vsBuildStateNotStarted;
        public DependencyList BuildDependencies { get { return new DependencyList(_solution); } }

        public void Build(bool WaitForBuildToFinish = false)
        {
            Builder.Run(_solution, null, null, true, vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
        }

        public void Clean(bool WaitForBuildToFinish = false)
        {
            Builder.Run(_solution, null, null, true, vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionClean);
        }

        // BuildProject("Debug|Win32", "p\\p.vcxproj"): the project and what it depends on.
        public void BuildProject(string SolutionConfiguration, string ProjectName, bool WaitForBuildToFinish = false)
        {
            Builder.Run(_solution, SolutionConfiguration, new[] { _solution.Projects.Item(ProjectName) }, true,
                vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionBuild);
        }
    }

    [Com(typeof(BuildDependencies))]
    class DependencyList : System.Collections.IEnumerable
    {
        private readonly SolutionModel _solution;
        public DependencyList(SolutionModel solution) { _solution = solution; }
        public int Count { get { return _solution.ProjectList.Count; } }
        public Dependency Item(object index) { return new Dependency(_solution, _solution.Projects.Item(index)); }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _solution.ProjectList.Select(p => new Dependency(_solution, p)).ToList().GetEnumerator();
        }
    }

    [Com(typeof(BuildDependency))]
    class Dependency
    {
        private readonly SolutionModel _solution;
        private readonly ProjectModel _project;
        public Dependency(SolutionModel solution, ProjectModel project) { _solution = solution; _project = project; }
        public ProjectModel Project { get { return _project; } }
        public object RequiredProjects
        {
            get { return Builder.DependenciesOf(_solution, _project).Select(p => Com.Wrap<Project>(p)).ToArray(); }
        }
    }

    /// <summary>The IDE's build machinery.</summary>
    static class Builder
    {
        private static Mutex _snDbsAgent;

        /// <summary>
        /// /SnDbsAgent: a running SN-DBS agent holds the global mutex SNDBS2_APP_MUTEX, by which
        /// add-ins see that distributed builds are available. Mono's named mutexes are seen only
        /// inside one process, so the IDE stand-in holds it for the agent.
        /// </summary>
        public static void HoldSnDbsAgentMutex()
        {
            _snDbsAgent = new Mutex(false, "Global\\SNDBS2_APP_MUTEX");
        }

        /// <summary>Files the Build.Compile command compiles (the selected files): project and full path.</summary>
        public static Func<IEnumerable<Tuple<ProjectModel, string>>> SelectedFiles = () => Enumerable.Empty<Tuple<ProjectModel, string>>();

        /// <summary>
        /// Loads each project of the open solution into MSBuild's global project collection with
        /// the configuration and platform of the active solution configuration, as the IDE does.
        /// </summary>
        public static void LoadProjects(SolutionModel solution)
        {
            foreach (ProjectModel p in solution.ProjectList)
            {
                ConfigModel c = p.ActiveConfig;
                if (c == null || Loaded(p, c.ConfigurationName, c.PlatformName) != null) continue;
                try
                {
                    new MSBuildProject(p.FullName, new Dictionary<string, string> { { "Configuration", c.ConfigurationName }, { "Platform", c.PlatformName } },
                        null, MSBuildProjects.GlobalProjectCollection);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[IDE] MSBuild could not load " + p.FullName + ": " + e.Message);
                }
            }
        }

        private static MSBuildProject Loaded(ProjectModel p, string cfg, string platform)
        {
            return MSBuildProjects.GlobalProjectCollection.LoadedProjects.FirstOrDefault(x =>
                string.Equals(x.FullPath, p.FullName, StringComparison.OrdinalIgnoreCase)
                && x.GlobalProperties.TryGetValue("Configuration", out string c) && c == cfg
                && x.GlobalProperties.TryGetValue("Platform", out string pl) && pl == platform);
        }

        /// <summary>The projects a project depends on directly (ProjectDependencies of the .sln).</summary>
        public static List<ProjectModel> DependenciesOf(SolutionModel solution, ProjectModel project)
        {
            var byGuid = new Dictionary<string, ProjectModel>(StringComparer.OrdinalIgnoreCase);
            var guids = new List<string>();
            ProjectModel current = null;
            bool inDeps = false;
            foreach (string raw in File.ReadAllLines(solution.FullName))
            {
                string line = raw.Trim();
                Match m = Regex.Match(line, "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\"\\s*,\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"");
                if (m.Success)
                {
                    current = solution.ProjectList.FirstOrDefault(p => p.UniqueName == m.Groups[1].Value);
                    if (current != null) byGuid[m.Groups[2].Value] = current;
                }
                else if (line.StartsWith("ProjectSection(ProjectDependencies)")) inDeps = current == project;
                else if (line.StartsWith("EndProjectSection")) inDeps = false;
                else if (inDeps && line.Contains("=")) guids.Add(line.Split('=')[0].Trim());
            }
            return guids.Where(byGuid.ContainsKey).Select(g => byGuid[g]).Distinct().ToList();
        }

        /// <summary>The IDE's Build.* commands; false for a command that is not one of them.</summary>
        public static bool RunCommand(string name)
        {
            SolutionModel solution = Program.Ide.TheSolution;
            var selected = ((Array)Program.Ide.ActiveSolutionProjects).Cast<object>().Select(o => (ProjectModel)Com.Unwrap(o)).ToList();
            vsBuildAction build = vsBuildAction.vsBuildActionBuild, rebuild = vsBuildAction.vsBuildActionRebuildAll;
            switch (name)
            {
                case "Build.BuildSolution": Run(solution, null, null, true, vsBuildScope.vsBuildScopeSolution, build); return true;
                case "Build.RebuildSolution": Run(solution, null, null, true, vsBuildScope.vsBuildScopeSolution, rebuild); return true;
                case "Build.BuildSelection":
                case "ClassViewContextMenus.ClassViewProject.Build": Run(solution, null, selected, true, vsBuildScope.vsBuildScopeProject, build); return true;
                case "Build.RebuildSelection":
                case "ClassViewContextMenus.ClassViewProject.Rebuild": Run(solution, null, selected, true, vsBuildScope.vsBuildScopeProject, rebuild); return true;
                case "Build.BuildOnlyProject": Run(solution, null, selected, false, vsBuildScope.vsBuildScopeProject, build); return true;
                case "Build.RebuildOnlyProject": Run(solution, null, selected, false, vsBuildScope.vsBuildScopeProject, rebuild); return true;
                case "Build.Compile":
                    var files = SelectedFiles().ToList();
                    Run(solution, null, files.Select(f => f.Item1).Distinct().ToList(), false, vsBuildScope.vsBuildScopeProject, build,
                        "ClCompile", p => string.Join(";", files.Where(f => f.Item1 == p).Select(f => f.Item2)));
                    return true;
                case "Build.Cancel":
                    Console.WriteLine("[IDE] no build is running");
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the given projects (null: the whole solution) under a solution configuration
        /// (null: the active one), with their dependencies first when withDependencies is set.
        /// compileTarget and selectedFiles serve Build.Compile (the ClCompile target on the files).
        /// </summary>
        public static void Run(SolutionModel solution, string solutionConfig, IList<ProjectModel> projects, bool withDependencies,
            vsBuildScope scope, vsBuildAction action, string compileTarget = null, Func<ProjectModel, string> selectedFiles = null)
        {
            Ide ide = Program.Ide;
            string config = solutionConfig ?? (solution.Active == null ? "" : solution.Active.FullName);
            var order = new List<ProjectModel>();
            Action<ProjectModel> add = null;
            add = p => { if (order.Contains(p)) return; if (withDependencies) foreach (var d in DependenciesOf(solution, p)) add(d); order.Add(p); };
            foreach (ProjectModel p in projects ?? solution.ProjectList) add(p);
            order = order.Where(p => p.SolutionMap.ContainsKey(config) && (projects != null || p.BuildIn.Contains(config))).ToList();

            object concurrent = OptionPage.Get("Environment\\ProjectsAndSolution").Item("ConcurrentBuilds").Value;
            Console.WriteLine("[IDE] " + action.ToString().Replace("vsBuildAction", "").ToLowerInvariant() + " " + config + ": "
                              + string.Join(", ", order.Select(p => p.Name)) + " (ConcurrentBuilds " + concurrent + ")");
            var build = solution.Build;
            build.BuildState = vsBuildState.vsBuildStateInProgress;
            OutputPane pane = ide.Output.Panes.First(p => p.Name == "Build");
            pane.Clear();
            Program.Raise("BuildEvents.OnBuildBegin", () => ide.EventSet.Build.RaiseBegin(scope, action));
            int failed = 0, succeeded = 0;
            foreach (ProjectModel p in order)
            {
                string[] cp = p.SolutionMap[config].Split('|');
                string cfg = cp[0], platform = cp.Length > 1 ? cp[1] : "";
                Program.Raise("BuildEvents.OnBuildProjConfigBegin", () => ide.EventSet.Build.RaiseProjBegin(p.UniqueName, cfg, platform, config));
                pane.OutputString("------ " + (action == vsBuildAction.vsBuildActionClean ? "Clean" : action == vsBuildAction.vsBuildActionBuild ? "Build" : "Rebuild All")
                                  + " started: Project: " + p.Name + ", Configuration: " + cfg + " " + platform + " ------\n");
                string target = compileTarget ?? (action == vsBuildAction.vsBuildActionClean ? "Clean" : action == vsBuildAction.vsBuildActionBuild ? "Build" : "Rebuild");
                bool ok = MSBuild(solution, p, cfg, platform, target, selectedFiles == null ? null : selectedFiles(p), pane);
                if (ok) succeeded++; else failed++;
                Program.Raise("BuildEvents.OnBuildProjConfigDone", () => ide.EventSet.Build.RaiseProjDone(p.UniqueName, cfg, platform, config, ok));
            }
            pane.OutputString("========== " + (action == vsBuildAction.vsBuildActionClean ? "Clean" : action == vsBuildAction.vsBuildActionBuild ? "Build" : "Rebuild All")
                              + ": " + succeeded + " succeeded, " + failed + " failed, 0 skipped ==========\n");
            build.LastBuildInfo = failed;
            build.BuildState = vsBuildState.vsBuildStateDone;
            Program.Raise("BuildEvents.OnBuildDone", () => ide.EventSet.Build.RaiseDone(scope, action));
        }

        // One project through `dotnet msbuild`; its output goes to the Build pane.
        private static bool MSBuild(SolutionModel solution, ProjectModel p, string cfg, string platform, string target, string files, OutputPane pane)
        {
            var props = new List<KeyValuePair<string, string>>();
            MSBuildProject loaded = Loaded(p, cfg, platform);
            if (loaded != null) props.AddRange(loaded.GlobalProperties.Where(kv => kv.Key != "Configuration" && kv.Key != "Platform"));
            string dir = Path.GetDirectoryName(solution.FullName) + Path.DirectorySeparatorChar;
            props.Add(new KeyValuePair<string, string>("SolutionDir", dir));
            props.Add(new KeyValuePair<string, string>("SolutionPath", solution.FullName));
            props.Add(new KeyValuePair<string, string>("SolutionName", Path.GetFileNameWithoutExtension(solution.FullName)));
            props.Add(new KeyValuePair<string, string>("BuildingInsideVisualStudio", "true"));
            if (files != null) props.Add(new KeyValuePair<string, string>("SelectedFiles", files));
            string args = "msbuild \"" + p.FullName + "\" -nologo -nodeReuse:false -v:m -t:" + target + " \"-p:Configuration=" + cfg + "\" \"-p:Platform=" + platform + "\""
                          + string.Concat(props.Select(kv => " \"-p:" + kv.Key + "=" + kv.Value.Replace(";", "%3B") + "\""));
            Console.WriteLine("[IDE] dotnet " + args);
            var info = new ProcessStartInfo("dotnet", args)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(p.FullName) };
            info.EnvironmentVariables["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";
            info.EnvironmentVariables["DOTNET_NOLOGO"] = "1";
            using (var process = System.Diagnostics.Process.Start(info))
            {
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (pane) pane.OutputString(e.Data + "\n"); };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    lock (pane) pane.OutputString(line + "\n");
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        /// <summary>VCConfiguration.UpToDate: the output exists and is not older than the project file or a source it compiles.</summary>
        public static bool UpToDate(ProjectModel project, string targetPath)
        {
            if (!File.Exists(targetPath)) return false;
            DateTime built = File.GetLastWriteTimeUtc(targetPath);
            string dir = Path.GetDirectoryName(project.FullName);
            var inputs = new List<string> { project.FullName };
            inputs.AddRange(project.Xml.Descendants(ProjectModel.Ns + "ClCompile").Select(e => (string)e.Attribute("Include")).Where(i => i != null)
                .Select(i => Path.Combine(dir, i.Replace('\\', Path.DirectorySeparatorChar))));
            return inputs.All(i => !File.Exists(i) || File.GetLastWriteTimeUtc(i) <= built);
        }
    }
}
