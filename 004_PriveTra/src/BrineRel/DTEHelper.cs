/*
 * A static class that keeps one Visual Studio automation object, set by Init, and wraps common
 * queries on it. It finds projects by unique name, lists projects with their active
 * configurations, walks build dependencies, expands VC macros and item metadata in strings, and
 * writes to output window panes. Init must run first: a member that reads _dte while it is unset
 * throws internally and usually returns null. Walks over the solution skip entries whose Kind
 * matches one GUID and recurse through the ProjectItems of entries matching another. Most members
 * catch every exception and return null, "", an empty collection, false or the input text instead
 * of throwing.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace BrineRel
{
    static class DTEHelper
    {
        // the main DTE object
        static private DTE2 _dte = null;
        /// <summary>
        /// Stores the automation object for every later call; calling it again replaces the object,
        /// and no check is made on the argument.
        /// </summary>
        static public void Init(DTE2 dte)
        {
            _dte = dte;
        }
        static public DTE2 DTE { get { return _dte; } }
        /// <summary>
        /// Wraps the main window's HWnd for use wherever an IWin32Window is needed; returns null if
        /// _dte is unset or reading the handle throws.
        /// </summary>
        static public IWin32Window IDEWindowHandle
        {
            get
            {
                try
                {
                    return new WindowWrapper((IntPtr)_dte.MainWindow.HWnd);
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// True only for a non-null project whose Kind string equals this GUID exactly; the
        /// comparison is ordinal and case-sensitive. The walks below treat such entries as
        /// containers and recurse into their items.
        /// </summary>
        static public bool IsSolutionItemFolder(Project proj)
        {
            return ((proj != null) &&
                    (proj.Kind == "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}"));
        }
        /// <summary>
        /// Same exact test against a second GUID; the solution-wide walks skip matching entries
        /// entirely.
        /// </summary>
        static public bool IsSolutionMiscFolder(Project proj)
        {
            return ((proj != null) &&
                    (proj.Kind == "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}"));
        }

        static public Project StartupProject
        {
            get
            {
                try
                {
                    // Only the first startup entry is used, read as a unique-name string; an empty
                    // array makes GetValue(0) throw, so the property returns null.
                    var prjs = (Array)_dte.Solution.SolutionBuild.StartupProjects;
                    var startprj = (string)prjs.GetValue(0);
                    return ProjectFromUnique(startprj);
                }
                catch (Exception) { return null; }
            }
        }

        // this member gets the first selected item in the solution explorer window
        static public Project FirstSelectedProject
        {
            get
            {
                try
                {
                    // Takes the first active project, then while it is a container replaces it
                    // with the Object of its first item. Automation collections are 1-based, hence
                    // Item(1). An empty container, or a first item that is not a Project, throws
                    // and yields null.
                    Project prj = (Project)((Array)_dte.ActiveSolutionProjects).GetValue(0);
                    while (IsSolutionItemFolder(prj))
                    {
                        ProjectItem subprj = prj.ProjectItems.Item(1);
                        prj = (Project)subprj.Object;
                    }
                    return prj;
                }
                catch (Exception) { return null; }
            }
        }

        // this member gets a list of ProjectItem objects of items selected in the solution explorer window
        static public Array SelectedProjectItems
        {
            get
            {
                try
                {
                    // Each selection gets its own try, so an entry whose ProjectItem cannot be
                    // read is skipped while the others are kept; the outer catch covers
                    // enumerating SelectedItems itself.
                    var retval = new List<ProjectItem>();
                    foreach (SelectedItem selitem in _dte.SelectedItems)
                    {
                        try
                        {
                            var item = selitem.ProjectItem;
                            retval.Add(item);
                        }
                        catch (Exception) { }
                    }
                    return retval.ToArray();
                }
                catch (Exception) { return null; }
            }
        }

        // this member gets a list of VCFile objects of files selected in the solution explorer window
        static public Array SelectedProjectFiles
        {
            get
            {
                try
                {
                    // Same per-item skipping, but each ProjectItem.Object is cast to VCFile, so a
                    // selected item that is not a VC file throws and is left out.
                    var retval = new List<VCFile>();
                    foreach (SelectedItem item in _dte.SelectedItems)
                    {
                        try
                        {
                            ProjectItem projitem = item.ProjectItem;
                            var vcitem = (VCFile)projitem.Object;
                            retval.Add(vcitem);
                        }
                        catch (Exception) { }
                    }
                    return retval.ToArray();
                }
                catch (Exception) { return null; }
            }
        }

        // this method gets a Project object from a unique name for a project
        static public Project ProjectFromUnique(string unique)
        {
            // Searches the top-level projects in order and returns the first whose UniqueName
            // matches exactly, descending into containers. A container with no match does not stop
            // the search; an exception at this level ends it and returns null.
            try
            {
                foreach (Project prj in _dte.Solution.Projects)
                {
                    if (IsSolutionMiscFolder(prj)) { continue; }
                    if (IsSolutionItemFolder(prj))
                    {
                        var sub = ProjectFromUnique_Recurse(unique, prj);
                        if (sub == null) { continue; }
                        return sub;
                    }
                    else if (prj.UniqueName == unique) { return prj; }
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Only items whose Object is a Project are considered, and nested containers are searched
        /// depth-first. An exception inside one container makes it yield null, and the caller moves
        /// on to the next sibling.
        /// </summary>
        static private Project ProjectFromUnique_Recurse(string unique, Project project)
        {
            try
            {
                foreach (ProjectItem prjitem in project.ProjectItems)
                {
                    var subprj = prjitem.Object as Project;
                    if (subprj == null) { continue; }
                    if (IsSolutionItemFolder(subprj))
                    {
                        var sub = ProjectFromUnique_Recurse(unique, subprj);
                        if (sub == null) { continue; }
                        return sub;
                    }
                    else if (subprj.UniqueName == unique) { return subprj; }
                }
            }
            catch (Exception) { }
            return null;
        }

        // this member gets an array of project files in solution
        static public List<Project> GetListOfProjects()
        {
            // Same walk as ProjectFromUnique, but it collects every non-container project in the
            // order found. If an exception stops the walk, the projects gathered so far are still
            // returned.
            var listprj = new List<Project>();
            try
            {
                foreach (Project prj in _dte.Solution.Projects)
                {
                    if (IsSolutionMiscFolder(prj)) { continue; }
                    if (IsSolutionItemFolder(prj))
                    {
                        GetListOfProjects_Recurse(prj, ref listprj);
                    }
                    else
                    {
                        listprj.Add(prj);
                    }
                }
            }
            catch (Exception) { }
            return listprj;
        }
        /// <summary>
        /// Always returns null; results are added to listprj, and callers ignore the return value.
        /// </summary>
        static private Project GetListOfProjects_Recurse(Project proj, ref List<Project> listprj)
        {
            try
            {
                foreach (ProjectItem prjitem in proj.ProjectItems)
                {
                    var subprj = prjitem.Object as Project;
                    if (subprj == null) { continue; }
                    if (IsSolutionItemFolder(subprj))
                    {
                        GetListOfProjects_Recurse(subprj, ref listprj);
                    }
                    else
                    {
                        listprj.Add(subprj);
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        // this gets the active configuration for a project (Configuration object)
        static public Configuration GetProjectActiveConfiguration(Project project)
        {
            // The null check comes before the try, so a null project returns null without touching
            // the automation model.
            if (project == null) { return null; }
            try
            {
                return project.ConfigurationManager.ActiveConfiguration;
            }
            catch (Exception) { return null; }
        }

        // get solution active solution configuration
        static public SolutionConfiguration2 ActiveSolutionConfiguration
        {
            get
            {
                try
                {
                    // The 'as' cast yields null rather than throwing when the active configuration
                    // is not a SolutionConfiguration2.
                    return _dte.Solution.SolutionBuild.ActiveConfiguration
                                        as SolutionConfiguration2;
                }
                catch (Exception) { }
                return null;
            }
        }

        // handy function for getting full configuration names from solution config or project config
        static public string FullConfigurationName(SolutionContext solctx)
        {
            // For example, ConfigurationName "Debug" and PlatformName "Win32" give "Debug|Win32".
            // GetVCConfigurationForProject and GetProjectConfigFromID look configurations up by
            // this exact form.
            return (solctx.ConfigurationName + "|" + solctx.PlatformName);
        }
        static public string FullConfigurationName(Configuration config)
        {
            return (config.ConfigurationName + "|" + config.PlatformName);
        }

        // get VCConfiguration corresponding to a project config
        static public VCConfiguration GetVCConfigurationForProject(Configuration config)
        {
            try
            {
                // Casting Owner to Project and Object to VCProject throws for a project that is
                // not VC, which returns null. The VC configuration collection is then indexed
                // late-bound by the "Debug|Win32"-style name.
                var project = (Project)config.Owner;
                var vcprj = (VCProject)project.Object;
                dynamic vcconfigs = vcprj.Configurations;
                return vcconfigs.Item(FullConfigurationName(config));
            }
            catch (Exception) { return null; }
        }

        // this gets all the current solution active project configurations as Configuration objects
        static public List<Configuration> GetActiveProjectConfigurations()
        {
            // Same walk as GetListOfProjects, collecting active configurations; a project whose
            // configuration cannot be read (null) is left out instead of adding a null entry.
            var listconfigs = new List<Configuration>();
            try
            {
                foreach (Project proj in _dte.Solution.Projects)
                {
                    if (IsSolutionMiscFolder(proj)) { continue; }
                    if (IsSolutionItemFolder(proj))
                    {
                        GetActiveProjectConfigurations_Recurse(proj, ref listconfigs);
                    }
                    else
                    {
                        var config = GetProjectActiveConfiguration(proj);
                        if (config != null) { listconfigs.Add(config); }
                    }
                }
            }
            catch (Exception) { }
            return listconfigs;
        }
        static private void GetActiveProjectConfigurations_Recurse(Project proj, ref List<Configuration> listconfigs)
        {
            try
            {
                foreach (ProjectItem prjitem in proj.ProjectItems)
                {
                    var subprj = prjitem.Object as Project;
                    if (subprj == null) { continue; }
                    if (IsSolutionItemFolder(subprj))
                    {
                        GetActiveProjectConfigurations_Recurse(subprj, ref listconfigs);
                    }
                    else
                    {
                        var config = GetProjectActiveConfiguration(subprj);
                        if (config != null) { listconfigs.Add(config); }
                    }
                }
            }
            catch (Exception) { }
        }

        // this gets all the projects that the given project depends upon (Project objects)
        static public List<Project> GetDependenciesOfProject(Project project)
        {
            // inlist holds the unique names already added, which stops duplicates and endless
            // recursion on cycles. The starting project is not put in it, so it appears in the
            // result only if a dependency chain leads back to it. Example: A requires B and C, and
            // B requires C; the result is [B, C], and C is skipped when A's loop reaches it again.
            var listdeps = new List<Project>();
            var inlist = new HashSet<string>();
            GetDependenciesOfProject_Recurse(project, ref listdeps, ref inlist);
            return listdeps;
        }
        static private void GetDependenciesOfProject_Recurse(Project project, ref List<Project> listdeps, ref HashSet<string> inlist)
        {
            try
            {
                // Reads this project's required projects from the solution's build dependencies.
                // If that lookup fails, the exception ends only this branch, and what has been
                // collected is kept.
                var deps = (Array)_dte.Solution.SolutionBuild.BuildDependencies.Item(project.UniqueName).RequiredProjects;
                if (deps.Length == 0) { return; }
                foreach (Project subdep in deps)
                {
                    string uid = subdep.UniqueName;
                    if (!inlist.Contains(uid))
                    {
                        listdeps.Add(subdep);
                        inlist.Add(uid);
                        GetDependenciesOfProject_Recurse(subdep, ref listdeps, ref inlist);
                    }
                }
            }
            catch (Exception) { }
        }

        // project stuff

        // this gets a Project object from a Configuration object
        static public Project GetProjectFromConfig(Configuration config)
        {
            // Not wrapped in a try: an Owner that is not a Project throws InvalidCastException to
            // the caller.
            return (Project)config.Owner;
        }

        // gets the project directory for a project
        static public string GetProjectDirectory(Project project)
        {
            // FullName is the project file's path, so this returns its folder; a null project
            // throws.
            return Path.GetDirectoryName(project.FullName);
        }

        // converts a Configuration object into a string representing a unique project config combination
        static public string GetProjectConfigID(Configuration config)
        {
            try
            {
                var project = (Project)config.Owner;
                // For example "App\\App.vcxproj&Debug|Win32"; GetProjectConfigFromID reverses
                // this, and failure gives "".
                return (project.UniqueName + "&" + FullConfigurationName(config));
            }
            catch (Exception) { return ""; }
        }

        // converts a project config ID back into a Configuration object
        static public Configuration GetProjectConfigFromID(string Id)
        {
            if (string.IsNullOrEmpty(Id)) { return null; }
            // Splits at the first '&', so the round trip works only when the unique name itself
            // contains no '&'.
            int split = Id.IndexOf('&'); if (split == -1) { return null; }
            try
            {
                string unique = Id.Substring(0, split);
                string fullconf = Id.Substring(split + 1);
                // If no project matches, project is null and the next line throws into the catch,
                // which returns null.
                var project = ProjectFromUnique(unique);
                var config_allproj = project.ConfigurationManager;
                int count = config_allproj.Count;
                // The configuration manager is indexed from 1 to Count; the first configuration
                // whose full name matches exactly is returned.
                for (int i = 1; i <= count; ++i)
                {
                    var config = config_allproj.Item(i, "");
                    if (FullConfigurationName(config) == fullconf) { return config; }
                }
            }
            catch (Exception) { }
            return null;
        }

        // converts SolutionConfiguration2 into Dictionary<ProjUniqueName, FullConfigName>
        static public Dictionary<string, string> GetSolutionBuildConfigs(SolutionConfiguration2 solconf = null)
        {
            try
            {
                // With no argument, the active solution configuration is used. Only contexts
                // marked ShouldBuild are included. A repeated ProjectName makes Add throw, and the
                // catch then returns an empty dictionary rather than a partial one.
                if (solconf == null) { solconf = ActiveSolutionConfiguration; }
                var retval = new Dictionary<string, string>();
                foreach (SolutionContext solctx in solconf.SolutionContexts)
                {
                    if (solctx.ShouldBuild) { retval.Add(solctx.ProjectName, FullConfigurationName(solctx)); }
                }
                return retval;
            }
            catch (Exception) { return new Dictionary<string, string>(); }
        }

        // gets VC project engine object for making VCProject objects
        static public VCProjectEngine GetVCProjectEngine
        {
            get
            {
                try
                {
                    // Reaches the engine through the "VCProjects" automation object's
                    // "VCProjectEngine" property; returns null if any step throws or the object is
                    // not a VCProjectEngine.
                    VCProjectEngine ve = ((Projects)_dte.GetObject("VCProjects"))
                                              .Properties.Item("VCProjectEngine")
                                              .Object as VCProjectEngine;
                    return ve;
                }
                catch (Exception) { return null; }
            }
        }

        // gets the VCNMake tool object from a VCConfiguration object
        static public VCNMakeTool GetNMakeTool(VCConfiguration vcconf)
        {
            try
            {
                // Tools is enumerated late-bound, and the first entry that is a VCNMakeTool is
                // returned; null if none is found or enumeration fails.
                foreach (var base_tool in (dynamic)vcconf.Tools)
                {
                    var retval = base_tool as VCNMakeTool;
                    if (retval != null) { return retval; }
                }
            }
            catch (Exception) { }
            return null;
        }

        // gets the full object file path from a file config
        static public string GetFullObjectFilePath(VCFileConfiguration vcfileconf)
        {
            try
            {
                // The file configuration's tool must be the compiler tool, or the cast throws and
                // "" is returned. ObjectFile is expanded with both macros and %(…) metadata. A
                // relative result such as "obj\\main.obj" is then joined to the VC project's
                // directory.
                var cl_tool = (VCCLCompilerTool)vcfileconf.Tool;
                string objfile = Evaluate(cl_tool.ObjectFile, vcfileconf);
                if (!Path.IsPathRooted(objfile))
                {
                    var project = (VCProject)((VCFile)vcfileconf.File).project;
                    // VC100+
                    objfile = Path.Combine(project.ProjectDirectory, objfile);
                }
                return objfile;
            }
            catch (Exception) { return ""; }
        }

        // VC property evaluation

        // tries to evaluate a string containing project config macros (VSI-global)
        static public string Evaluate(string text)
        {
            try
            {
                // If the engine getter returns null, the call throws and the text comes back
                // unchanged.
                return GetVCProjectEngine.Evaluate(text);
            }
            catch (Exception) { return text; }
        }

        // tries to evaluate a string containing project config macros (VC-specific)
        static public string Evaluate(string text, VCConfiguration config)
        {
            try
            {
                // Expands macros in the context of one VC configuration; on failure the text is
                // returned unchanged.
                return config.Evaluate(text);
            }
            catch (Exception) { return text; }
        }

        // tries to evaluate a string containing project config macros (VC-file-specific)
        static public string Evaluate(string text, VCFileConfiguration vcfileconf)
        {
            try
            {
                // The configuration's own evaluation runs first. Each "%(name)" that remains is
                // then replaced with EvaluateItemMetadata's value, searching again from the start
                // after each replacement. For main.cpp, "%(Filename).obj" becomes "main.obj".
                // Unsupported names become "", so they disappear. A "%(" without a closing ')'
                // makes Substring throw, and the text is returned as far as it had been rewritten.
                text = vcfileconf.Evaluate(text);
                int split = text.IndexOf("%(");
                while (split != -1)
                {
                    int start = split + 2;
                    int end = text.IndexOf(')', start + 1);
                    string meta = text.Substring(start, end - start);
                    string evaluated = EvaluateItemMetadata(meta, vcfileconf);
                    text = text.Substring(0, split) + evaluated + text.Substring(end + 1);
                    split = text.IndexOf("%(");
                }
                return text;
            }
            catch (Exception) { return text; }
        }

        // tries to evaluate item metadata of a file to a value, eg. %(Filename) in a VC property string
        // only works with eg. Filename, FullPath, Identity, RootDir, Extension, RelativeDir, Directory
        // RecursiveDir, ModifiedTime, CreatedTime, AccessedTime not supported
        static public string EvaluateItemMetadata(string meta, VCFileConfiguration vcfileconf)
        {
            try
            {
                // Matching is case-insensitive because meta is lowercased first. For FullPath
                // "C:\\src\\App\\main.cpp": filename gives "main", extension ".cpp", rootdir
                // "C:\\", and directory "src\\App", which is the folder with its root removed. Any
                // other name, including the four listed below, falls through to "".
                var vcfile = (VCFile)vcfileconf.File;
                meta = meta.ToLower();
                switch (meta)
                {
                    case "filename": return Path.GetFileNameWithoutExtension(vcfile.Name);
                    case "fullpath": return vcfile.FullPath;
                    case "identity": return vcfile.Name;
                    case "rootdir": return Path.GetPathRoot(vcfile.FullPath);
                    case "extension": return Path.GetExtension(vcfile.Name);
                    case "relativedir": return Path.GetDirectoryName(vcfile.RelativePath);
                    case "directory": return Path.GetDirectoryName(vcfile.FullPath).Remove(0, Path.GetPathRoot(vcfile.FullPath).Length);
                    case "recursivedir": break;
                    case "modifiedtime": break;
                    case "createdtime": break;
                    case "accessedtime": break;
                }
            }
            catch (Exception) { }
            return "";
        }

        // building stuff

        // returns TRUE if the last solution build succeeded, FALSE otherwise
        static public bool DidLastBuildSucceed
        {
            get
            {
                try
                {
                    // A zero LastBuildInfo counts as success and any other value as failure; an
                    // exception also gives false.
                    int result = _dte.Solution.SolutionBuild.LastBuildInfo;
                    return (result == 0 ? true : false);
                }
                catch (Exception) { return false; }
            }
        }

        // output window utils

        // this retrieves an instance to the VSI output pane
        static public OutputWindowPane GetOutputPane(string Pane = "VSI")
        {
            // Looks up the pane by name; if the lookup throws, a pane with that name is created.
            // Null is returned only when both steps fail. The default name is "VSI".
            OutputWindowPane pane = null;
            try
            {
                pane = _dte.ToolWindows.OutputWindow.OutputWindowPanes.Item(Pane);
            }
            catch (Exception)
            {
                try
                {
                    pane = _dte.ToolWindows.OutputWindow.OutputWindowPanes.Add(Pane);
                }
                catch (Exception) { pane = null; }
            }
            return pane;
        }
        // this just tries to output something to console
        static public void OutputText(string Text, string Pane = "VSI")
        {
            // The pane is activated before writing, and the text is written exactly as given, so
            // callers must add their own line breaks.
            OutputWindowPane pane = GetOutputPane(Pane);
            if (pane != null)
            {
                try
                {
                    pane.Activate();
                    pane.OutputString(Text);
                }
                catch (Exception) { }
            }
        }
        // this clears the output window pane
        static public void ClearOutputPane(string Pane = "VSI")
        {
            // Because GetOutputPane creates a missing pane, clearing a pane that does not exist
            // creates an empty one.
            OutputWindowPane pane = GetOutputPane(Pane);
            if (pane != null)
            {
                try
                {
                    pane.Clear();
                }
                catch (Exception) { }
            }
        }

        // misc

        // this function asks DTE to save all opened files in the IDE
        static public void SaveOpenDocsInIDE()
        {
            try
            {
                // Each unsaved document is saved in order; one exception ends the loop, so later
                // documents stay unsaved.
                foreach (Document doc in _dte.Documents)
                {
                    if (!doc.Saved) { doc.Save(""); }
                }
            }
            catch (Exception) { }
        }
    }
}
