using System;
using System.IO;
using System.Collections;

namespace AddSNCConfig
{
	/// <summary>
	/// Summary description for VisStudSolution2005.
	/// </summary>
	public class VisStudSolution2005 : VisStudSolution
	{
		/// <summary>
		/// 2005 project file has different sections.
		/// To detect and use the right one - we check whether there's solution plaforms or not...
		/// </summary>
		bool hasSolutionPlatforms = false;
		bool hasPS3SolutionPlatform = false;

		/// <summary>
		/// Constructor - just calls the base
		/// </summary>
		/// <param name="solutionFile"></param>
		public VisStudSolution2005(string solutionFile, VisStudSolution.OnProgress onProgress) : base(solutionFile, onProgress)
		{
		}

		/// <summary>
		/// Constructor - just calls the base
		/// </summary>
		/// <param name="solutionFile"></param>
		public VisStudSolution2005(string solutionFile, bool saveChanges, VisStudSolution.OnProgress onProgress) : base(solutionFile, saveChanges, onProgress)
		{
		}

		/// <summary>
		/// Reads the first SolutionConfigurationPlatforms section. It also sets the two platform
		/// flags that the link-writing and duplicate-check methods depend on, so it must run before
		/// them.
		/// </summary>
		protected override ArrayList GetSolutionConfigNames()
		{
			ArrayList configs = new ArrayList();

			StreamReader sln = new StreamReader(solutionFile);

			string line;
			while((line = sln.ReadLine()) != null)
			{
				if(line.IndexOf("GlobalSection(SolutionConfigurationPlatforms) = preSolution") >= 0)
				{
					while((line = sln.ReadLine()) != null)
					{
						if(line.IndexOf("EndGlobalSection") >= 0)
							break;

						configs.Add(CleanupConfigName(line));
					}

					break;
				}
			}

			// line is null only when the end of the file was reached, meaning no section or no
			// EndGlobalSection was found.
			if(line == null && onProgress != null)
				onProgress(Localisation.FromRes("InvalidSolutionConfiguration"));

			//Check if there's a solution platform related to PS3, and other not defined, or not related to Win32.
			//PS3 solution platform could be a user defined one
			//Win32 platform found.
			
			foreach(string s in (string[])configs.ToArray(typeof(string)))
			{
				if(s.IndexOf("|PS3") >= 0)
					hasPS3SolutionPlatform = true;
				
				//All what is not defined as config sole platform
				if(s.IndexOf("|Win32") < 0)
					hasSolutionPlatforms = true;
			}

			if(this.hasSolutionPlatforms && !this.hasPS3SolutionPlatform && onProgress != null)
				onProgress(Localisation.FromRes("UnableToDetermineSolutionPlatform") + "'Win32'");

			sln.Close();

			return configs;
		}

		protected override void AddLinkFromSlnConfigToVcprojConfig(string guid, string config)
		{
			string backupFile = MakeFileBackup(solutionFile, ".backup");

			File.Delete(solutionFile);
		    
			string cfgPlatform = config;

            // In a solution that has a PS3 platform, the key side uses |PS3 and the value keeps
            // the project's own config name.
            if (this.hasPS3SolutionPlatform)
                cfgPlatform = cfgPlatform.Replace("|Win32", "|PS3");

		   

			StreamWriter solution = new StreamWriter(solutionFile);

			StreamReader backup = new StreamReader(backupFile);

			string line;
			while((line = backup.ReadLine()) != null)
			{
				solution.WriteLine(line);

                // Both lines are written straight after the section header, so each new pair is
                // placed at the top of the section.
                if (line.IndexOf("GlobalSection(ProjectConfigurationPlatforms) = postSolution") >= 0 || line.IndexOf("GlobalSection(ProjectConfiguration) = postSolution") >= 0) 
                {
					//Write For 2003 And 2005 
					solution.WriteLine("\t\t" + guid + "." + cfgPlatform + ".ActiveCfg = " + config);
					solution.WriteLine("\t\t" + guid + "." + cfgPlatform + ".Build.0 = " + config);
				}
			}
			backup.Close();
			solution.Close();

			File.Delete(backupFile);
		}


		private bool LineExistAlreadySolCfgPlatforms(string GUID, string CfgName)
		{
			bool result = false;

			string Finder = CfgName;

			StreamReader backup = new StreamReader(solutionFile);

            if (this.hasPS3SolutionPlatform) Finder = Finder.Replace("|Win32", "|PS3");
			
			string line;

			while((line = backup.ReadLine()) != null)
			{
				if (line.Contains("GlobalSection(ProjectConfigurationPlatforms) = postSolution"))
				{
					// The inner loop stops at an exact "\tEndGlobalSection", so that section's
					// closing line must be indented with a single tab.
					while ((line = backup.ReadLine()) != null && line != "\tEndGlobalSection")
						if (line ==  "\t\t" + GUID + "." + Finder + ".ActiveCfg = " + CfgName )
						{
							result = true;
							break;
						}
				}
			}

			backup.Close();

			return result;
		}

		/// <summary>
		/// Performs the required conversion work for the type of solution file being handled
		/// </summary>
		public override void DoConversion()
		{
			if(GccConfigsPresent() == true)
			{
				//Make Sln Backup *.before_conversion
				if(this.saveChanges)
					MakeFileBackup(this.solutionFile, ".before_conversion");


				if(removeOldSncConfigs)
					RemoveSNCConfigs();


				//Get Gcc Configs
				ArrayList solutionConfigs = GetSolutionConfigNames();

				//Browse projects and keep theirs SNC configs
				foreach(VisStudProject proj in projects)
				{
					ArrayList configNames = proj.AddSNCConfigs();

					foreach(string configName in configNames)
					{
						//Add SNC Config To the Gcc solution if doesn't already exist
						if(!solutionConfigs.Contains(configName))
						{
							AddSolutionConfig(configName);
							// Adding the name to the list stops a later project with the same
							// config from adding the solution line twice.
							solutionConfigs.Add(configName);
						}

						// The file is re-read for every config, so each link is written at most
						// once per GUID and config, even across repeated runs.
						if (LineExistAlreadySolCfgPlatforms(proj.GUID, configName) == false)
						{       
							//Link Cfg Sln To Correspoding SNC Cfg project
							AddLinkFromSlnConfigToVcprojConfig(proj.GUID, configName);
						}
					}
				}

				// Fixups run after every project has its SNC configs, because they operate on
				// those generated configurations.
				DoSpecificFixups();
			}
			else
			{
				throw new ApplicationException("Error: None of the projects contain GCC configurations");
			}
		}
	}
}
