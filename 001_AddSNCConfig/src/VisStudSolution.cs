using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;

namespace AddSNCConfig
{
	/// <summary>
	/// Base class for our 2003 and 2005 solution handling
	/// </summary>
	abstract public class VisStudSolution
	{
		/// <summary>
		/// Matches one Project(...) line of a .sln and captures the display name, the path relative
		/// to the solution, and the braced project GUID. Hex groups are upper-case only, so a
		/// lower-case GUID line is not matched and that project is skipped.
		/// </summary>
		private static Regex PROJECT_REGEX = new Regex(@"Project\(""\{[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+\}\""\) = ""(?<projname>[^\""]+)"", ""(?<projfile>[^\""]+)"", ""(?<projguid>\{[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+\})""", RegexOptions.Compiled);

		/// <summary>
		/// Called back to allow us to keep the front-end updated, report errors/warnings etc
		/// </summary>
		/// <param name="description">string containing the info. the client needs to provide</param>
		public delegate void OnProgress(string description);

		/// <summary>
		/// Can be hooked up by the client to get updates on what happens to the solution/project data
		/// </summary>
		public OnProgress onProgress;

        //'Verbose' mode stop progress messages giving the internal details of project files when in use by client
        public bool verboseProgressMessages = false;

		/// <summary>
		/// List of all the projects in this solution
		/// </summary>
		protected ArrayList projects = new ArrayList();

		protected string solutionFile;

		protected string solutionRootPath;

		/// <summary>
		/// Backup original files and do the modification of the solution/project or not..
		/// SSMigrateVisualStudioHelper needs the option to create configs but not save them
		/// </summary>
		protected bool saveChanges;
		public bool SaveChanges { get { return saveChanges; } set { saveChanges = value; } }

		public ArrayList Projects { get { return projects; } }

		//fixup options
		public bool convertCompilerSwitches = true;
		public bool convertLinkerSwitches = true;
		public bool convertPreprocDefines = true;
		public bool convertPCHSettings = true;
        public bool copyUnknownGCCFlags = true;
		public bool convertMakeFself = true;
        public bool AddMultiByteSupport = false;
		public bool removeOldSncConfigs = false;

		/// <summary>
		/// Loads up this solution and it's projects and checks them
		/// </summary>
		/// <param name="solutionFile">.sln file to load up</param>
		public VisStudSolution(string solutionFile, OnProgress onProgress)
		{
			this.onProgress = onProgress;

			this.solutionFile = solutionFile;

			saveChanges = false;

			solutionRootPath = Path.GetDirectoryName(solutionFile);

			// GetDirectoryName returns an empty string for a bare file name and null for a root or
			// null path; both become "" so Path.Combine in LoadProjects still works.
			if(solutionRootPath == string.Empty || solutionRootPath == null)
				solutionRootPath = "";

			// Loading runs in the constructor, so a solution without a valid project throws here
			// and no object is returned.
			LoadProjects();
		}

		/// <summary>
		/// Loads up this solution and it's projects and checks them
		/// </summary>
		/// <param name="solutionFile">.sln file to load up</param>
		public VisStudSolution(string solutionFile, bool saveChanges, OnProgress onProgress)
		{
			this.onProgress = onProgress;

			this.solutionFile = solutionFile;

			this.saveChanges = saveChanges;
		
			// Unlike the other constructor, this leaves a null root path as it is, and
			// Path.Combine would then throw on the first project line.
			solutionRootPath = Path.GetDirectoryName(solutionFile);

			LoadProjects();
		}

		/// <summary>
		/// Loads projects up from this solution file..
		/// </summary>
		protected void LoadProjects()
		{
			using StreamReader sln = new StreamReader(solutionFile);

			string line;
			while((line = sln.ReadLine()) != null)
			{
				// is this a project?
				Match match = PROJECT_REGEX.Match(line);
				if(match.Success)
				{
					// onProgress is called without a null check, so a client must pass a handler
					// or loading fails on the first project line.
					onProgress("considering: " + line);

					string projFile = Path.Combine(solutionRootPath, match.Groups["projfile"].Value);

					if(projFile == null || projFile.Length == 0)
						throw new ApplicationException(Localisation.FromRes("FatalError" + Localisation.FromRes("CantFindProjFile")));

					// Missing project files are skipped silently, as are projects that fail the
					// isValidPS3Proj test, so Projects may list fewer entries than the .sln does.
					if(File.Exists(projFile))
					{
						// add the project object to our list
						VisStudProject project = new VisStudProject(projFile, match.Groups["projguid"].Value, saveChanges, new VisStudProject.OnProgress(onProgress));

						if(project.isValidPS3Proj)
							projects.Add(project);
					}
				}
			}

			sln.Close();

			// An empty list is fatal, so every later method can assume at least one project.
			if(projects.Count == 0)
				throw new ApplicationException(Localisation.FromRes("NoProjectsFoundError"));
		}

		/// <summary>
		/// Checks to see if the solution contains GCC configurations
		/// </summary>
		/// <returns>true if one or more GCC configurations are present</returns>
		public bool GccConfigsPresent()
		{
			foreach(VisStudProject proj in Projects)
			{
				foreach(VisStudConfigurations config in proj.Configs)
				{
					if(config.IsPS3GCCConfig() == true)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets a list of the paths to all projects loaded
		/// </summary>
		/// <returns></returns>
		public ArrayList GetProjPaths()
		{
			ArrayList directories = new ArrayList();

			for(int i = 0; i < projects.Count; i++)
			{
				VisStudProject project = (VisStudProject)projects[i];

				if(project.FileName != "")
					directories.Add(project.FileName);
			}

			return directories;
		}

		/// <summary>
		/// Strips the leading tabs and the " = ..." part from a solution config line
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected string CleanupConfigName(string name)
		{
			// Expects a line such as "\t\tDebug|PS3 = Debug|PS3"; with no " = " the index is -1
			// and Remove throws.
			name = name.TrimStart('\t');

			int idx = name.IndexOf(" = ");

			name = name.Remove(idx, name.Length - idx);

			return name;
		}

		/// <summary>
		/// Adds the solution config
		/// </summary>
		protected void AddSolutionConfig(string name)
		{
			// The solution is rewritten by streaming its backup copy, so the backup has to exist
			// before the original is deleted.
			string backupFile = MakeFileBackup(solutionFile, ".backup");

			File.Delete(solutionFile);

			StreamWriter solution = new StreamWriter(solutionFile);

			StreamReader backup = new StreamReader(backupFile);

			string line;
			while((line = backup.ReadLine()) != null)
			{
				// Blank lines are dropped from the rewritten file as a side effect.
				if(line.Length == 0)
					continue;

				solution.WriteLine(line);

				// The new config line goes straight after the section header, so it becomes the
				// first entry of that section; both the 2005 and 2003 header names are accepted.
				if(line.IndexOf("GlobalSection(SolutionConfigurationPlatforms) = preSolution") >= 0 || line.IndexOf("GlobalSection(SolutionConfiguration) = preSolution") >= 0)
					solution.WriteLine("\t\t" + name + " = " + name);
			}
			backup.Close();
			solution.Close();

			File.Delete(backupFile);
		}

		/// <summary>
		/// Saves a backup of the file if it doesn't already exist and returns the backup file name
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		protected string MakeFileBackup(string filename, string extension)
		{
			// An existing backup is returned unchanged, so repeated calls keep the oldest copy.
			// For ".before_conversion" this keeps the state from before the first conversion.
			string backup = filename + extension;

			if(File.Exists(backup))
				return backup;
				
			//make a backup
			File.Copy(this.solutionFile, backup, true);

			FileInfo fi = new FileInfo(backup);

			// The copy keeps a read-only flag from its source; clearing it lets the backup be
			// deleted later.
			if((fi.Attributes & FileAttributes.ReadOnly) > 0)
				fi.Attributes = fi.Attributes & ~FileAttributes.ReadOnly;

			return backup;
		}

		/// <summary>
		/// If of the of the files (sln, vcproj) changes we have made backups (*.before_conversion)
		/// We need now to restore them in case a user switch back to a GCC configuration.
		/// THerefore it's a kind of revert action using theses backup files.
		/// </summary>
		public void RestoreBackups()
		{
			{
				// Project backups are restored only when the solution backup exists. Each backup
				// is deleted once it has been copied back, so a second call does nothing.
				if (File.Exists(solutionFile + ".before_conversion"))
				{
					try
					{
						File.Copy(solutionFile + ".before_conversion", solutionFile, true);

                        UncheckReadOnlyFlag(solutionFile + ".before_conversion");

						File.Delete(solutionFile + ".before_conversion");

						if (onProgress != null)
							onProgress(Localisation.FromRes("Restored") + solutionFile);
				
						foreach (VisStudProject proj in projects)
						{
							if (File.Exists(proj.FileName + ".before_conversion"))
							{
                                UncheckReadOnlyFlag(proj.FileName + ".before_conversion");

								File.Copy(proj.FileName + ".before_conversion", proj.FileName, true);								
								File.Delete(proj.FileName + ".before_conversion");

								if (onProgress != null)
									onProgress(Localisation.FromRes("Restored") + proj.FileName);
							}
						}
					}
					catch (Exception)
					{
						// Any copy, delete or attribute failure is reported as one generic error,
						// and files restored before it stay restored.
						throw new ApplicationException(Source.StringTable.CopyDeleteFileError);
					}				
				}
			}
		}

        private void UncheckReadOnlyFlag(string Path)
        {
            if ( (Path=="") || (Path==null) )
                return;

            FileInfo fileInfo = new FileInfo(Path);

            // Clears read-only so the File.Delete that follows can succeed.
            fileInfo.IsReadOnly = false;
        }

		/// <summary>
		/// Saves changes made to any of the projects associated with this solution
		/// </summary>
		public void SaveAll()
		{
			foreach(VisStudProject project in projects)
			{
				// Only projects flagged to keep their changes are written back to disk.
				if(project.SaveChanges)
					project.Save();
			}
		}

		/// <summary>
		/// Fix up all the loaded projects with stuff like the SNC output directories, build types etc
		/// </summary>
		protected void DoSpecificFixups()
		{
			foreach(VisStudProject project in projects)
			{
				//Output dir fixup
				project.RenameSNCConfigurationOutputDirs(); 
                // These flags are copied before the fixups below that read them.
                project.copyUnknownGCCFlags = this.copyUnknownGCCFlags;
                project.verboseProgressMessages = this.verboseProgressMessages;
				
				// The per-project heading is shown only in verbose mode.
				if(onProgress != null && verboseProgressMessages)
					onProgress("\r\n" + Localisation.FromRes("FixingUpProject") + "'" + project.Name +"'");

				//Builds using makefself to actually go via SNC
				if(convertMakeFself == true)
					project.MakeGeneratedConfsBuildWithSNC();

				//copy (or zap) gcc compiler switches
				if(convertCompilerSwitches)
					project.FixupCompilerSwitchDetails();

				//copy (or zap) gcc linker switches
				if(convertLinkerSwitches == true)
					project.FixupLinkerSwitchDetails();                    
				
				//convert gcc commands like (rm |del) to 'standard' ones like del in makefself
				if(convertMakeFself)
					project.FixupGeneratedConfsMakeFselfStage();

				//pch settings
				if(convertPCHSettings == true)
					project.CopyPrecompiledHeaderSettings();

				//preprocessor defines
				if(convertPreprocDefines == true)
					project.ConvertPreprocessorDefines();

                //Enable Multi-Byte for New Project only
                if (AddMultiByteSupport == true)
                    project.EnableMultiByte();
			}
		}

		/// <summary>
		/// Remove existing SNC configurations
		/// </summary>
		protected void RemoveSNCConfigs()
		{
			foreach(VisStudProject project in projects)
			{
				project.RemoveSNCConfigs();
			}

		}

		/// <summary>
		/// Performs the required conversion work for the type of solution file being handled
		/// </summary>
		abstract public void DoConversion();

		/// <summary>
		/// 2003 solution files don't have platforms and appear to treat all builds as the default platform
		/// I'm going to have to put a warning message in for the support staff that this solution file MIGHT need checking for
		/// validity and if possible it'd be nice if we asked them for a default platform for it..
		/// reason for needing this info:
		/// Think there might be problems if some projects get 'win32' as thier platform and others get 'PS3'
		/// </summary>
		abstract protected ArrayList GetSolutionConfigNames();

		/// <summary>
		/// The SLN settings for a vcproj don't show up in the same order in 2005 as they do in 2003. They're grouped per type, eg 
		/// 2003
		/// {projguid}.Debug|Win32.Build.0 = Debug|Win32
		/// {projguid}.Debug|Win32.ActiveCfg = Debug|Win32
		/// {projguid}.Release|Win32.Build.0 = Release|Win32
		/// {projguid}.Release|Win32.ActiveCfg = Release|Win32
		/// 2005
		/// {projguid}.Debug|Win32.Build.0 = Debug|Win32
		/// {projguid}.Release|Win32.Build.0 = Release|Win32
		/// {projguid}.Debug|Win32.ActiveCfg = Debug|Win32
		/// {projguid}.Release|Win32.ActiveCfg = Release|Win32
		/// We need to add two lines to the project configurations associated with the projects
		/// e.g {projguid}.Release_PS3_vc80_SNC.ActiveCfg = Release_PS3_vc80_SNC
		///	    {projguid}.Release_PS3_vc80_SNC.Build.0 = Release_PS3_vc80_SNC
		/// In two different types of sln file - were going to need to put this stuff in different places dependant on the file type..
		/// project can have multiple configurations
		/// </summary>
		abstract protected void AddLinkFromSlnConfigToVcprojConfig(string guid, string config);
	}
}
