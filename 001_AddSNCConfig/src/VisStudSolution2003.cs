/*
 * Handles Format Version 8.00 solution files, whose configuration lists sit in plain-text global
 * sections. DoConversion adds SNC configurations to each project, then edits the .sln text so each
 * new configuration exists at solution level. It also links each one to its project with ActiveCfg
 * and Build.0 lines. Solution edits stream the file line by line, and a .before_conversion copy is
 * kept when changes are saved.
 */
using System;
using System.IO;
using System.Collections;

namespace AddSNCConfig
{
	public class VisStudSolution2003 : VisStudSolution
	{
        public VisStudSolution2003(string solutionFile, OnProgress onProgress) :
            base(solutionFile, onProgress)
        {

        }

        public VisStudSolution2003(string solutionFile, bool saveChanges, OnProgress onProgress) :
            base(solutionFile, saveChanges, onProgress)
        {
        }

        /// <summary>
        /// Collects each line between the SolutionConfiguration preSolution header and
        /// EndGlobalSection, cleaned by CleanupConfigName.
        /// </summary>
        protected override ArrayList GetSolutionConfigNames()
        {
            ArrayList retVal = new ArrayList();

            StreamReader reader = new StreamReader(solutionFile);
            String line;
            
            while((line = reader.ReadLine()) != null)
            {
                if(line.IndexOf("GlobalSection(SolutionConfiguration) = preSolution") >= 0)
                {
                    while((line = reader.ReadLine()) != null)
                        if(line.IndexOf("EndGlobalSection") >= 0)
                            break;
                        else
                            retVal.Add(CleanupConfigName(line));
                    break;
                }
            }

            // line is null only when the section is missing or never closed; after a normal break
            // it holds the EndGlobalSection line.
            if(line == null && onProgress != null)
                onProgress(Localisation.FromRes("InvalidSolutionConfiguration"));
            
            reader.Close();

            return retVal;
        }

        /// <summary>
        /// "Debug_SNC|Win32" becomes "Debug_SNC"; other platform suffixes stay.
        /// </summary>
        private string StripPlatform(string config)
        {
            return config.Replace("|Win32", "");
        }

        /// <summary>
        /// Rewrites the whole .sln: the original is moved aside into a .backup file and copied back
        /// line by line. Right after either project-configuration postSolution header, two lines
        /// are inserted; for config Debug_SNC and guid G they read G.Debug_SNC.ActiveCfg =
        /// Debug_SNC|Win32 and G.Debug_SNC.Build.0 = Debug_SNC|Win32. The backup is deleted once
        /// the new file is written.
        /// </summary>
        protected override void AddLinkFromSlnConfigToVcprojConfig(string guid, string config)
        {
            // Make a backup of the original .sln file.
            string backupFile = this.MakeFileBackup(solutionFile, ".backup");
             File.Delete(solutionFile);
             // Open our streams.
             StreamWriter w = new StreamWriter(solutionFile);
            StreamReader r = new StreamReader(backupFile);

            String line;

            // Write out our new .sln file, line by line.
			while ((line = r.ReadLine()) != null)
			{
				w.WriteLine(line);

				// First, add a special line.
				if(line.IndexOf("GlobalSection(ProjectConfigurationPlatforms) = postSolution") >= 0 ||
					line.IndexOf("GlobalSection(ProjectConfiguration) = postSolution") >= 0)
				{
					w.WriteLine("\t\t" + guid + "." + config + ".ActiveCfg = " + config + "|Win32");
					w.WriteLine("\t\t" + guid + "." + config + ".Build.0 = " + config + "|Win32");
				}
			}

            // Close our streams.
            r.Close();
            w.Close();

            File.Delete(backupFile);                 
        }

        /// <summary>
        /// Looks only inside ProjectConfiguration postSolution sections and stops at a line exactly
        /// equal to "\tEndGlobalSection". It needs an exact match with the ActiveCfg line that
        /// AddLinkFromSlnConfigToVcprojConfig writes, after stripping |Win32 from the name.
        /// </summary>
        private Boolean LineExistAlreadySolCfgPlatforms(String GUID, String CfgName)
        {
            StreamReader r = new StreamReader(solutionFile);
            String line, ConfigName = CfgName;

            ConfigName = ConfigName.Replace("|Win32", "");

			while ((line = r.ReadLine()) != null)
			{
  				if(line.Contains("GlobalSection(ProjectConfiguration) = postSolution"))
				{
                    while ((line = r.ReadLine()) != null && line != "\tEndGlobalSection")
                    {
                        if (line == "\t\t" + GUID + "." + ConfigName + ".ActiveCfg = " + ConfigName + "|Win32")
                        {
                            r.Close();
                            return true;
                        }
                    }
				}
			}
            r.Close();
            return false;
        }

        public override void DoConversion()
        {
            if (GccConfigsPresent())
            {
                if (saveChanges)
                {
                    // Get a copy of the file if we don't already have one saved
                    this.MakeFileBackup(solutionFile, ".before_conversion");
                }

                if (removeOldSncConfigs)
                {
                    // remove all SNC configurations from the projects and the .sln
                    RemoveSNCConfigs();
                }

                // Solution-level names are read once and then extended in memory, so a
                // configuration shared by several projects is added to the solution only once.
                ArrayList solConfigs = GetSolutionConfigNames();

                foreach (VisStudProject proj in projects)
                {
                    ArrayList newConfigs = proj.AddSNCConfigs();

                    foreach (String s in newConfigs)
                    {
                        String cleanedConfigName = StripPlatform(s);

                        // Check to see if we need to add this to the soln file.
                        if (!solConfigs.Contains(cleanedConfigName))
                        {
                            AddSolutionConfig(cleanedConfigName);
                            solConfigs.Add(cleanedConfigName);
                        }

                        // Passing the unstripped name works because the check strips |Win32
                        // itself.
                        if (LineExistAlreadySolCfgPlatforms(proj.GUID, s) == false) //don't change .sln if ALREADY CONNECTED
                            AddLinkFromSlnConfigToVcprojConfig(proj.GUID, cleanedConfigName);
                    }
                }

                DoSpecificFixups();
            }
        }
	}
}
