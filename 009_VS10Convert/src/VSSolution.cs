using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace VS10Convert
{
    /// <summary>
    /// Fixes project files listed in a 2010 solution and then rewrites its configuration sections
    /// to match any renamed configurations.
    /// </summary>
    class VSSolution
    {
        private static Regex PROJECT_REGEX;
        private static Regex CONFIG_REGEX;

        private string solutionFile;
        protected bool _projsFixedup;
        protected ArrayList _projects = new ArrayList();

        static VSSolution()
        {
            // Upper-case hex only, so a GUID written in lower case does not match.
            string gidp = @"\{[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+\}";

            // Project("{849D9123-DE34-4A23-8990-3289C87E5DBA}") = "..\Tool\Tool.vsdir", "..\Tool\Tool.vsdir", "{DE58A56B-63F6-4B8C-907A-D15ECF6FB430}"
            PROJECT_REGEX = new Regex("Project\\(\"" +
                                         gidp + "\\\"" +
                                         "\\) = \"(?<projname>[^\\\"]+)\", \"(?<projfile>[^\\\"]+)\", \"(?<projguid>" +
                                         gidp + ")\"", RegexOptions.Compiled);
            
            //    {B08B6301-3342-443A-91AE-E7EBF985E09D}.Debug|Win32.ActiveCfg = Debug|Win32
            //    {A6356DBB-D7D9-4860-A34E-82AE54C1B634}.RebuildAll|Win32.ActiveCfg = RebuildAll|Win32
            CONFIG_REGEX = new Regex("\\s(?<projguid>" + gidp + ")" + "." + "(?<solconf>[^.]+)" + "." + "(?<conftype>[^ ]+)" +
                                      " = (?<projconf>[^$]+)", RegexOptions.Compiled);
        }

        public VSSolution(string solutionFile)
        {
            this.solutionFile = solutionFile;    // full path & filename
        }

        public void ProcessSolution()
        {
            System.Console.WriteLine(string.Format("Processing file: \"{0}\"", solutionFile));
            ProcessProjectFiles();
            // The solution is rewritten only when at least one project was changed.
            if (_projsFixedup)
                WriteOutSolutionFile();
        }

        protected void ProcessProjectFiles()
        {
            using StreamReader reader = new StreamReader(solutionFile);
            string line = reader.ReadLine();
            while (line != null)
            {
                Match m = PROJECT_REGEX.Match(line);
                if (m.Success)
                {
                    // Project paths are resolved relative to the solution folder; listed files
                    // that do not exist are skipped.
                    string projfullpath = Path.Combine(Path.GetDirectoryName(solutionFile), m.Groups["projfile"].Value.Replace('\\', Path.DirectorySeparatorChar));
                    if (File.Exists(projfullpath))
                    {
                        VSProject proj = new VSProject(projfullpath, m.Groups["projguid"].Value);
                        _projects.Add(proj);
                        if (proj.HasConfigsToConvert)
                        {
                            proj.Fixup();
                            proj.Save(null);
                            _projsFixedup = true;
                        }

                    }
                }
                line = reader.ReadLine();
            }
            reader.Close();
        }


        // For XML files such as project files, the StreamReader.CurrentEncoding allows us to save the
        // xml doc out in the correct format. The solution files are not XML, so the solution save code
        // below writes them back with the encoding detected from the original file.
        protected string GetSolutionFileAsText()
        {
            string whole;
            using (StreamReader reader = new StreamReader(solutionFile))
                whole = reader.ReadToEnd();

            return whole;
        }

        protected Encoding GetSolutionFileEncoding()
        {
            Encoding details;
            using (StreamReader reader = new StreamReader(solutionFile))
            {
                // The encoding is detected on the first read.
                reader.Peek();
                details = reader.CurrentEncoding;
            }

            if (details != Encoding.UTF8)
                return details;

            using (FileStream fs = new FileStream(solutionFile, FileMode.Open))
            {
                byte[] bom = new byte[3];
                fs.Read(bom, 0, 3);
                // Test first three bytes for the BOM
                if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
                    return Encoding.UTF8;
                else
                    return Encoding.Default; // compatible with ASCII
            }
        }

        /// <summary>
        /// Returns null when no loaded project has this GUID.
        /// </summary>
        protected VSProject GetProjectFromGuid(Guid guid)
        {
            return (from VSProject proj in _projects
                    where proj.ProjGuid == guid
                    select proj).FirstOrDefault<VSProject>();
        }

        protected void WriteOutSolutionFile()
        {
            // Maps each old solution configuration name to its renamed form; a later line with the
            // same old name overwrites the earlier value.
            Dictionary<string, string> solutionConfigsMap = new Dictionary<string, string>();

            // This code takes the entire file and rewrites it, because it is important that we do NOT
            // change the pre-existing portions of the sln file. 
            // Reading in the old file and keeping track of what we needed to add as we go...
            List<string> addSolutionConfigs = new List<string>();

            string everything = GetSolutionFileAsText();
            string output = "";

            // Add new project configuration types if needed
            using (StringReader lines = new StringReader(everything))
            {
                string line = lines.ReadLine();
                // This first pass only collects names; the section is scanned up to its
                // EndGlobalSection line.
                while (line != null && !line.Contains("GlobalSection(ProjectConfigurationPlatforms) = postSolution"))
                    line = lines.ReadLine();

                while (line != null && !line.Contains("EndGlobalSection"))
                {
                    Match m = CONFIG_REGEX.Match(line);
                    if (m.Success)
                    {
                        string projguid = m.Groups["projguid"].Value;
                        string solconfig = m.Groups["solconf"].Value;
                        string projconfig = m.Groups["projconf"].Value;

                        VSProject proj = GetProjectFromGuid(new Guid(projguid));
                        if (proj != null && proj.WasFixedup)
                        {
                            string newconfig = proj.GetNewSolConfigName(projconfig, solconfig);
                            if (newconfig != solconfig)
                                solutionConfigsMap[solconfig] = newconfig;
                        }

                        // Keeps the first-seen order with no duplicates, and this order is the
                        // order the names are written in.
                        if (!addSolutionConfigs.Contains(solconfig))
                            addSolutionConfigs.Add(solconfig);
                    }
                    line = lines.ReadLine();
                }
            }
            // Old names are mapped once the map is complete, so the rows of projects that were not
            // renamed take the new names too, and no old name is left.
            addSolutionConfigs = addSolutionConfigs.Select(c => solutionConfigsMap.ContainsKey(c) ? solutionConfigsMap[c] : c).Distinct().ToList();

            // Write out everything until the "GlobalSection(SolutionConfigurationPlatforms) = preSolution" line
            using (StringReader lines = new StringReader(everything))
            {
                string line = lines.ReadLine();
                while (line != null && !line.Contains("GlobalSection(SolutionConfigurationPlatforms) = preSolution"))
                {
                    output = output + line + "\r\n";
                    line = lines.ReadLine();
                }

                // When we get to this point we write everything, strip lines until the EndGlobalSection comes,
                // writing out new stuff and then the remaining lines.
                output = output + line + "\r\n";

                line = lines.ReadLine();
                // The old solution configuration lines are dropped and rebuilt from the collected
                // list.
                while (line != null && !line.Contains("EndGlobalSection"))
                    line = lines.ReadLine();

                // Write out the new solution configurations
                foreach (string solconfig in addSolutionConfigs)
                    output = output + "\t\t" + solconfig + " = " + solconfig + "\r\n";

                // Write the EndGlobalSection, and all remaining lines
                output = output + line + "\r\n";
                line = lines.ReadLine();
                while (line != null)
                {
                    Match m = CONFIG_REGEX.Match(line);
                    if (m.Success)
                    {
                        string newline = line;
                        string projguid = m.Groups["projguid"].Value;
                        string solconfig = m.Groups["solconf"].Value;
                        string solconftype = m.Groups["conftype"].Value;
                        string projconfig = m.Groups["projconf"].Value;

                        // If the project was fixed up, then need to fixup the new project
                        // configuration names
                        string newprojconfig = projconfig;
                        foreach (VSProject proj in from VSProject proj in _projects
                                                   where proj.ProjGuid == new Guid(projguid)
                                                   select proj)
                        {
                            if (proj.WasFixedup)
                            {
                                newprojconfig = proj.GetNewProjConfigName(projconfig);
                                break;
                            }
                            break;
                        }
                        if (newprojconfig != projconfig || solutionConfigsMap.ContainsKey(solconfig))
                        {
                            // Use the updated solution name pair we kept track of above
                            if (solutionConfigsMap.ContainsKey(solconfig))
                                solconfig = solutionConfigsMap[solconfig];

                            // The line is rebuilt with two leading tabs, so other
                            // whitespace in the original line is not kept.
                            newline = "\t\t" + projguid + "." + solconfig + "." + solconftype + " = " + newprojconfig;
                        }

                        output = output + newline + "\r\n";
                    }
                    else
                    {
                        output = output + line + "\r\n";
                    }

                    line = lines.ReadLine();
                }
            }


            // The file is written in the encoding detected from itself, so what StreamReader
            // reports decides the encoding used.
            using (StreamWriter writer = new StreamWriter(solutionFile, false, GetSolutionFileEncoding()))
                writer.Write(output);
        }
    }
}
