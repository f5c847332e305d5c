/*
 * Wraps the Visual Studio automation object stored by Init so the rest of the add-in can query the
 * open solution, its projects, configurations, selections and build result, and write to an output
 * pane. Most members catch any exception and return null, an empty string or an empty collection,
 * so callers must check results. Solution walks skip the miscellaneous-files node and recurse
 * through solution folders, whose items wrap nested projects. Projects and configurations are
 * matched through unique names and 'Config|Platform' strings. Init must run first, since most
 * members read the shared static reference.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;
using Extensibility;

using Microsoft.VisualStudio.VCProjectEngine;

using IServiceProvider = System.IServiceProvider;
using Constants = EnvDTE.Constants;

namespace BrineRel
{
	internal static class DTEHelper
	{
		/// <summary>
		/// Stays null until Init; members that dereference it then fall into their catch blocks and
		/// return their fallback values.
		/// </summary>
		private static EnvDTE80.DTE2 _dte;
		
		public static void Init(EnvDTE80.DTE2 dte)
		{
			_dte = dte;
		}
		
		public static EnvDTE80.DTE2 DTE
		{
			get { return _dte; }
		}
		
		public static IWin32Window IDEWindowHandle
		{
			get {
				try {
					// HWnd is an int in the automation model, so it is cast to IntPtr before
					// wrapping; any failure yields null.
					return new WindowWrapper((System.IntPtr)_dte.MainWindow.HWnd);
				} catch (Exception) {
					return null;
				}
			}
		}
		
		
		public static bool IsSolutionItemFolder(Project proj)
		{
			// Solution folders report this kind; a null project counts as not a folder, so a
			// failed 'as' cast can be passed straight in.
			return proj == null ? false : proj.Kind == Constants.vsProjectKindSolutionItems;
		}
		
		public static bool IsSolutionMiscFolder(Project proj)
		{
			return proj == null ? false : proj.Kind == Constants.vsProjectKindMisc;
		}

		
		public static Project StartupProject
		{
			get {
				try {
					// StartupProjects holds unique-name strings; only the first is used, and an
					// empty array throws and gives null.
					var projs = (Array)_dte.Solution.SolutionBuild.StartupProjects;
					
					var sp = (string)projs.GetValue(0);
					
					return ProjectFromUnique(sp);
				}
				catch (Exception) { return null; }
			}
		}
		
		public static Project FirstSelectedProject
		{
			get {
				try {
					var projs = (Array)_dte.ActiveSolutionProjects;
					
					var proj = (Project)projs.GetValue(0);
					
					// A selected solution folder is replaced by its first item (DTE collections
					// are 1-based) until a real project appears; if that item is not a Project the
					// cast throws and null is returned.
					while (IsSolutionItemFolder(proj)) {
						var item = proj.ProjectItems.Item(1);
						proj = (Project)item.Object;
					}
					
					return proj;
				}
				catch (Exception) { return null; }
			}
		}
		
		public static Array SelectedProjectItems
		{
			get {
				try {
					List<ProjectItem> itms = new List<ProjectItem>();
					
					foreach (SelectedItem sitm in _dte.SelectedItems) {
						// The inner try lets one unreadable selection be skipped without losing
						// the rest.
						try {
							var itm = sitm.ProjectItem;
							
							itms.Add(itm);
						}
						catch (Exception) { }
					}
					
					return itms.ToArray();
				}
				catch (Exception) { return null; }
			}
		}
		
		public static Array SelectedProjectFiles
		{
			get {
				try {
					List<VCFile> files = new List<VCFile>();
					
					foreach (SelectedItem sitm in _dte.SelectedItems) {
						try {
							var itm = sitm.ProjectItem;
							// Selections that are not C++ files fail this cast and are dropped, so
							// the result can be shorter than the selection.
							var file = (VCFile)itm.Object;
							
							files.Add(file);
						}
						catch (Exception) { }
					}
					
					return files.ToArray();
				}
				catch (Exception) { return null; }
			}
		}
		
		/// <summary>
		/// Returns the first top-level or folder-nested project whose UniqueName matches, or null
		/// when none matches or enumeration throws.
		/// </summary>
		public static Project ProjectFromUnique(string unique)
		{
			try {
				foreach (Project proj in _dte.Solution.Projects) {
					if (IsSolutionMiscFolder(proj))
						continue;
					
					if (IsSolutionItemFolder(proj)) {
						var p = ProjectFromUnique_Recurse(unique, proj);
						if (p != null)
							return p;
					}
					else {
						if (proj.UniqueName == unique)
							return proj;
					}
				}
			}
			catch (Exception) { }
			
			return null;
		}
		
		private static Project ProjectFromUnique_Recurse(string unique, Project project)
		{
			try {
				// Depth first: items that are not projects are ignored, and nested solution
				// folders are searched before later siblings.
				foreach (ProjectItem item in project.ProjectItems) {
					var proj = item.Object as Project;
					
					if (proj != null) {
						if (IsSolutionItemFolder(proj)) {
							var p = ProjectFromUnique_Recurse(unique, proj);
							if (p != null)
								return p;
						}
						else {
							if (proj.UniqueName == unique)
								return proj;
						}
					}
				}
			}
			catch (Exception) { }
			
			return null;
		}
		
		public static List<Project> GetListOfProjects()
		{
			// Same traversal as ProjectFromUnique, but every real project is collected; an
			// exception stops the walk and returns what was gathered so far.
			var list = new List<Project>();
			
			try {
				foreach (Project proj in _dte.Solution.Projects)
				{
					if (IsSolutionMiscFolder(proj))
						continue;
					
					if (IsSolutionItemFolder(proj))
						GetListOfProjects_Recurse(proj, ref list);
					else
						list.Add(proj);
				}
			}
			catch (Exception) { }
			
			return list;
		}
		
		private static Project GetListOfProjects_Recurse(Project project, ref List<Project> list)
		{
			try {
				// Errors are caught here, so a failing folder is skipped and the caller's loop
				// continues.
				foreach (ProjectItem item in project.ProjectItems) {
					var proj = item.Object as Project;
					
					if (proj != null) {
						if (IsSolutionItemFolder(proj))
							GetListOfProjects_Recurse(proj, ref list);
						else
							list.Add(proj);
					}
				}
			}
			catch (Exception) { }
			
			return null;
		}
		
		
		public static Configuration GetProjectActiveConfiguration(Project project)
		{
			if (project == null)
				return null;
			
			try {
				return project.ConfigurationManager.ActiveConfiguration;
			}
			catch (Exception) { return null; }
		}
		
		public static SolutionConfiguration2 ActiveSolutionConfiguration
		{
			get {
				try {
					return _dte.Solution.SolutionBuild.ActiveConfiguration as SolutionConfiguration2;
				} catch (Exception) {
					return null;
				}
			}
		}
		
		public static string FullConfigurationName(SolutionContext solctx)
		{
			return solctx.ConfigurationName + "|" + solctx.PlatformName; //e.g. 'Debug|Win32'
		}
		
		public static string FullConfigurationName(Configuration config)
		{
			return config.ConfigurationName + "|" + config.PlatformName; //e.g. 'Debug|Win32'
		}
		
		public static VCConfiguration GetVCConfigurationForProject(Configuration config)
		{
			try
			{
				var proj   = (Project)config.Owner;
				var vcproj = (VCProject)(proj.Object);
				// VC configurations are keyed by 'Config|Platform', so the DTE names are joined
				// that way; non-C++ projects fail the VCProject cast and give null.
				return vcproj.Configurations.Item(FullConfigurationName(config));
			}
			catch (Exception) { return null; }
		}
		
		public static List<Configuration> GetActiveProjectConfigurations()
		{
			// Mirrors GetListOfProjects, but collects each project's active configuration and
			// omits projects that have none.
			var listconfigs = new List<Configuration>();
			
			try {
				foreach (Project proj in _dte.Solution.Projects)
				{
					if (IsSolutionMiscFolder(proj))
						continue;
					
					if (IsSolutionItemFolder(proj))
						GetActiveProjectConfigurations_Recurse(proj, ref listconfigs);
					else
					{
						var conf = GetProjectActiveConfiguration(proj);
						
						if (conf != null)
							listconfigs.Add(conf);
					}
				}
			}
			catch (Exception) { }
			
			return listconfigs;
		}
		
		//get configuration for the active build config
		private static void GetActiveProjectConfigurations_Recurse(Project proj, ref List<Configuration> listconfigs)
		{
			try {
				foreach (ProjectItem item in proj.ProjectItems) {
					var project = item.Object as Project;
					
					if (project != null) {
						if (IsSolutionItemFolder(project))
							GetActiveProjectConfigurations_Recurse(project, ref listconfigs);
						else
						{
							var conf = GetProjectActiveConfiguration(project);
							
							if (conf != null)
								listconfigs.Add(conf);
						}
					}
				}
			}
			catch (Exception) { }
		}
		
		
		/// <summary>
		/// Collects transitive build dependencies depth first, each once, in the order first
		/// reached; the starting project is not seeded into the set.
		/// </summary>
		public static List<Project> GetDependenciesOfProject(Project project)
		{
			var listdeps = new List<Project>();
			
			var inlist   = new HashSet<string>() { };
			
			GetDependenciesOfProject_Recurse(project, ref listdeps, ref inlist);
			
			return listdeps;
		}

		private static void GetDependenciesOfProject_Recurse(Project project, ref List<Project> listdeps, ref HashSet<string> inlist)
		{
			try {
				// Example: A needs B and C, and B needs C. B is added, recursion adds C, then A's
				// loop finds C already present, giving [B, C].
				var sols = (Array)_dte.Solution.SolutionBuild.BuildDependencies.Item(project.UniqueName).RequiredProjects;
				
				if (sols.Length == 0)
					return;
				
				foreach (Project sol in sols)
				{
					var proj = sol.UniqueName;
					
					// Marking by unique name before recursing stops cycles and repeated entries.
					if (!inlist.Contains(proj))
					{
						listdeps.Add(sol);
						inlist.Add(proj);

						
						GetDependenciesOfProject_Recurse(sol, ref listdeps, ref inlist);
					}
				}
			}
			catch (Exception) { }
		}


		public static Project GetProjectFromConfig(Configuration config)
		{
			return (Project)config.Owner;
		}
		
		public static string GetProjectDirectory(Project project)
		{
			return System.IO.Path.GetDirectoryName(project.FullName);
		}
		
		
		/// <summary>
		/// Produces an ID such as 'app\\app.vcxproj&amp;Debug|Win32' that GetProjectConfigFromID
		/// parses back; empty string on failure.
		/// </summary>
		public static string GetProjectConfigID(Configuration config)
		{
			try {
				var project = (Project)config.Owner;
				return project.UniqueName + "&" + FullConfigurationName(config);
			} catch (Exception) { return ""; }
		}

		public static Configuration GetProjectConfigFromID(string Id)
		{
			if (string.IsNullOrEmpty(Id))
				return null;
			
			// Text before the first '&' is taken as the unique name, the rest as the
			// 'Config|Platform' key.
			int n = Id.IndexOf('&');
			
			if (n == -1)
				return null;
			
			try {
				string s1 = Id.Substring(0, n);
				string s2 = Id.Substring(n + 1);
				
				var proj = ProjectFromUnique(s1);
				
				// ConfigurationManager is 1-based; a null project from a failed lookup throws
				// here, giving null.
				for (int i = 1, l = proj.ConfigurationManager.Count; i <= l; ++i) {
					var conf = proj.ConfigurationManager.Item(i);
					
					if (FullConfigurationName(conf) == s2)
						return conf;
				}
				
			}
			catch (Exception) { }
			
			return null;
		}
		
		

		/// <summary>
		/// Maps each project name to its 'Config|Platform' in the given or active solution
		/// configuration, omitting projects with ShouldBuild off; a repeated project name makes Add
		/// throw, so the whole result becomes empty.
		/// </summary>
		public static Dictionary<string, string> GetSolutionBuildConfigs(SolutionConfiguration2 solconf = null)
		{
			try {
				if (solconf == null)
					solconf = ActiveSolutionConfiguration;
				
				var dict = new Dictionary<string, string>();
				
				foreach (SolutionContext ctx in solconf.SolutionContexts) {
					if (ctx.ShouldBuild) {
						dict.Add(ctx.ProjectName, FullConfigurationName(ctx));
					}
				}
				
				return dict;
			}
			catch (Exception) { return new Dictionary<string, string>(); }
		}
		
		
		public static VCProjectEngine GetVCProjectEngine
		{
			get {
				try {
					// The engine is reached through the VCProjects automation object's property
					// bag; null on any failure.
					var projects = (Projects)_dte.GetObject("VCProjects");
					var vcpe = projects.Properties.Item("VCProjectEngine").Object as VCProjectEngine;
					return vcpe;
				}
				catch (Exception) { return null; }
			}
		}
		
		public static VCNMakeTool GetNMakeTool(VCConfiguration vcconf)
		{
			try {
				// Returns the first NMake tool among the configuration's tools, or null when none
				// is present.
				foreach (object t in vcconf.Tools) {
					var nmake = t as VCNMakeTool;
					if (nmake != null)
						return nmake;
				}
			}
			catch (Exception) { }
			
			return null;
		}
		
		public static string GetFullObjectFilePath(VCFileConfiguration vcfileconf)
		{
			try {
				var convtool = (VCCLCompilerTool)(vcfileconf.Tool);
				// The object-file setting may hold macros and %(...) metadata, so it is expanded
				// per file; a relative result such as 'Debug\\' is joined to the project
				// directory.
				string opath = Evaluate(convtool.ObjectFile, vcfileconf);
				
				if (!System.IO.Path.IsPathRooted(opath))
				{
					VCProject proj = (VCProject)(((VCFile)vcfileconf.File).project);
					opath = System.IO.Path.Combine(proj.ProjectDirectory, opath);
				}
				
				return opath;
			}
			catch (Exception) { return ""; }
		}
		
		public static string Evaluate(string text)
		{
			try {
				var evaler = GetVCProjectEngine;
				// On any failure the text comes back unexpanded.
				return evaler.Evaluate(text);
			} catch (Exception) { return text; }
		}
		
		public static string Evaluate(string text, VCConfiguration config)
		{
			try {
				return config.Evaluate(text);
			} catch (Exception) { return text; }
		}
			
		
		public static string Evaluate(string text, VCFileConfiguration vcfileconf)
		{
			try {
				text = vcfileconf.Evaluate(text);
				
				// expand item metadata of the form %(Name)
				
				for (var n = text.IndexOf("%("); n != -1; n = text.IndexOf("%("))
				{
					// Each pass replaces the first %(Name) and rescans, e.g.
					// 'obj\\%(Filename).obj' for foo.cpp becomes 'obj\\foo.obj'; without a closing
					// ')' Substring throws and the text expanded so far is returned.
					var k = n + 2;
					var j = text.IndexOf(")", k + 1);
					
					var meta = text.Substring(k, j - k);
					
					var s = EvaluateItemMetadata(meta, vcfileconf);
					
					text = text.Substring(0, n) + s + text.Substring(j + 1);
				}
				
				return text;
			} catch (Exception) { return text; }
		}

		public static string EvaluateItemMetadata(string meta, VCFileConfiguration vcfileconf)
		{
			try {
				VCFile vcfile = (VCFile)vcfileconf.File;
				
				// Names are matched case-insensitively; 'directory' strips the root, so
				// 'C:\\src\\a.cpp' gives 'src'.
				string low = meta.ToLower();
				
				switch (low) {
					case "filename":     return System.IO.Path.GetFileNameWithoutExtension(vcfile.Name);
					case "fullpath":     return vcfile.FullPath;
					case "identity":     return vcfile.Name;
					case "rootdir":      return System.IO.Path.GetPathRoot(vcfile.FullPath);
					case "extension":    return System.IO.Path.GetExtension(vcfile.Name);
					case "relativedir":  return System.IO.Path.GetDirectoryName(vcfile.RelativePath);
					case "directory":    return System.IO.Path.GetDirectoryName(vcfile.FullPath).Remove(0, System.IO.Path.GetPathRoot(vcfile.FullPath).Length);
					
					// Recursive-dir and time metadata, and any unknown name, all evaluate to an
					// empty string.
					case "recursivedir": return "";
					
					case "modifiedtime": return "";
					case "createdtime" : return "";
					case "accessedtime": return "";
				}
			} catch (Exception) { }
			
			return "";
		}

		
		/// <returns>
		/// true if the last build action was successfull, false otherwise
		/// </returns>
		public static bool DidLastBuildSucceed
		{
			get {
				try {
					// LastBuildInfo counts projects that failed to build, so zero means success.
					return (_dte.Solution.SolutionBuild.LastBuildInfo == 0) ? true : false;
				} catch (Exception) { return false; }
			}
		}
		
		public static OutputWindowPane GetOutputPane(string Pane = "VSI")
		{
			OutputWindowPane owPane = null;
			
			// Looks the pane up by name and creates it only if the lookup throws, so repeated
			// calls reuse one pane; null if both fail.
			try        { owPane = _dte.ToolWindows.OutputWindow.OutputWindowPanes.Item(Pane); }
			catch (Exception) { try        { owPane = _dte.ToolWindows.OutputWindow.OutputWindowPanes.Add(Pane); }
				catch (Exception) { owPane = null; }
			}
			
			return owPane;
		}

		public static void OutputText(string Text, string Pane = "VSI")
		{
			OutputWindowPane	owPane = GetOutputPane(Pane);
			
			if (owPane != null) {
				try {
					owPane.Activate();
					// OutputString adds no line break, so callers must include their own.
					owPane.OutputString(Text);
				} catch(Exception) { }
			}
		}

		public static void ClearOutputPane(string Pane = "VSI")
		{
			OutputWindowPane	owPane = GetOutputPane(Pane);
			
			if (owPane != null) {
				try {
					owPane.Clear();
				} catch(Exception) { }
			}
		}

		public static void SaveOpenDocsInIDE()
		{
			try {
				foreach (Document doc in _dte.Documents) {
					// Only modified documents are written; an exception on one stops the remaining
					// saves.
					if (!doc.Saved) {
						doc.Save("");
					}
				}
			} catch (Exception) { }
		}
	}
}
