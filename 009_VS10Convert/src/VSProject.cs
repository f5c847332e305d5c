/*
 * Loads an MSBuild-format C++ project through XmlFile, collects the project configurations that
 * VSConfig reports as needing fix-up, and inserts a conditional Makefile targets import ahead of
 * the Microsoft.Cpp.targets import. Fixup then runs its steps in a fixed order. First, pending
 * configurations are fixed and upgrade imports are removed. Next, missing Configuration|Platform
 * combinations are added to the ProjectConfigurations item group. Last, missing headers are
 * reported from the first stored configuration. WasFixedup links the first two steps, and the two
 * name-lookup methods map old configuration names to their fixed-up forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace VS10Convert
{
    public class VSProject : XmlFile
    {
        /// <summary>
        /// Holds only VSConfig objects that were non-null and needed fixing up when the project was
        /// loaded, and every reader casts them back to VSConfig.
        /// </summary>
        ArrayList _configs = new ArrayList();

        public System.Guid ProjGuid { get; set; }

        public VSProject(string projectFile, string projGuid)
                : base (projectFile)
        {
            // The Guid constructor throws when projGuid is null or not in a GUID format, so
            // construction stops before any configuration is examined.
            ProjGuid = new System.Guid(projGuid);
            WasFixedup = false;

            // Must be registered before CreateConfigs and InsertMakefileImport, because their
            // XPath queries and CreateElement calls use the "ms" prefix to reach elements in the
            // MSBuild default namespace.
            AddNamespace("ms", "http://schemas.microsoft.com/developer/msbuild/2003");

            // determine configurations in the project
            CreateConfigs();

            // add import for "Platforms\<platform>\BELRAVEL.Makefile.<platform>.targets" file
            InsertMakefileImport();
        }

        protected void CreateConfigs()
        {
            // Takes every direct child of each ItemGroup and keeps the Include value of those
            // named ProjectConfiguration, such as "Debug|Win32".
            ArrayList configNames = GetAttributes("/ms:Project/ms:ItemGroup/*", "ProjectConfiguration", "Include");

            foreach (string configName in configNames)
            {
                VSConfig config = VSConfig.CreatePlatformConfig(configName, this);

                // The factory can return null, so null results are dropped along with
                // configurations that need no fix-up, and _configs may end up empty.
                if ((config != null) && (config.NeedsFixingup))
                {
                    _configs.Add(config);
                }
            }
        }

        protected void InsertMakefileImport()
        {
            XmlElement node = CreateElement("Import", "", "ms");
            // The import only takes effect for Makefile configuration types, and only when the
            // platform-specific targets file exists under VCTargetsPath.
            node.SetAttribute("Condition", @"'$(ConfigurationType)' == 'Makefile' and Exists('$(VCTargetsPath)\Platforms\$(Platform)\BELRAVEL.Makefile.$(Platform).targets')");
            node.SetAttribute("Project", @"$(VCTargetsPath)\Platforms\$(Platform)\BELRAVEL.Makefile.$(Platform).targets");

            // The new element is placed before the first Import whose Project exactly matches the
            // Microsoft.Cpp.targets path. If none matches, the element is never attached and the
            // document is left unchanged.
            XmlNodeList importNodes = GetNodes("/ms:Project/ms:Import");
            if (importNodes != null)
            {
                foreach (XmlNode importNode in importNodes)
                {
                    XmlAttributeCollection atts = importNode.Attributes;
                    if (atts != null)
                    {
                        for (var i = 0; i < atts.Count; i++)
                        {
                            if (atts[i].Name == "Project" && atts[i].Value == @"$(VCTargetsPath)\Microsoft.Cpp.targets")
                            {
                                importNode.ParentNode.InsertBefore(node, importNode);
                                return;
                            }
                        }
                    }
                }
            }
        }

        public bool HasConfigsToConvert
        {
            // Re-queries NeedsFixingup on each stored configuration, so the result reflects their
            // current state. It is false when nothing was stored.
            get { return _configs.Cast<VSConfig>().Any(config => config.NeedsFixingup); }
        }

        public void Fixup()
        {
            // Returning here when nothing was collected also keeps WarnOnMissingHeadersFiles from
            // indexing an empty list.
            if (_configs.Count == 0)
            {
                return;
            }

            Console.WriteLine(string.Format("Fixing up project file: \"{0}\"", FileName));

            // fixup ProDG configurations
            FixupProDGConfigurations();

            // add any missing project configurations
            AddAnyMissingConfigCombinations();

            // Give a warning on any missing files
            WarnOnMissingHeadersFiles();
        }

        protected void FixupProDGConfigurations()
        {
            foreach (VSConfig config in _configs)
            {
                if (config.NeedsFixingup)
                {
                    config.FixupConfiguration();
                    // Runs once per fixed configuration, and after the first pass the matching
                    // imports are already gone, so later calls remove nothing.
                    FixupUpgradeImports();
                    WasFixedup = true;
                    Console.WriteLine(string.Format("Configuration: {0} -> {1}", config.Name, config.FixedupName));
                }
            }
        }

        protected void AddAnyMissingConfigCombinations()
        {
            // Combinations are only filled in when at least one configuration was fixed in this
            // run, or when a caller set WasFixedup through its public setter.
            if (!WasFixedup)
            {
                return;
            }

            // first find the project configurations node
            XmlNode projConfsNode = null;

            // Build up dictionaries of the entered project adn platform names
            var pcs = new HashSet<String>();
            var projs = new HashSet<String>();
            var plats = new HashSet<String>();
             

            // find project configurations node
            XmlNodeList paths = GetNodes("/ms:Project/ms:ItemGroup");
            // Only the first ItemGroup labelled ProjectConfigurations is read, and the break stops
            // the attribute scan once it has been handled.
            foreach (XmlNode path in paths)
            {
                XmlAttributeCollection atts = path.Attributes;
                if (atts != null)
                {
                    for (var i = 0; i < atts.Count; i++)
                    {
                        if (projConfsNode == null && atts[i].Name == "Label" && atts[i].Value == "ProjectConfigurations")
                        {
                            // examine each child for project configuration
                            XmlNodeList children = path.ChildNodes;
                            foreach (XmlNode child in children.Cast<XmlNode>().Where(child => child.Name == "ProjectConfiguration"))
                            {
                                XmlAttributeCollection childAtts = child.Attributes;

                                for (var j = 0; j < childAtts.Count; j++)
                                {
                                    if (childAtts[j].Name == "Include")
                                    {
                                        // Look up the index of the | manually
                                        string entry = childAtts[j].Value;
                                        // Entries are split at the first '|'. For example,
                                        // "Debug|PS3" gives proj "Debug" and plat "PS3". Entries
                                        // without a '|' are ignored.
                                        int index = entry.IndexOf('|');
                                        if (index != -1)
                                        {                                        
                                            string proj = entry.Substring(0, index), plat = entry.Substring(index + 1);
                                            
                                            // Store the enntrys in the hash tables
                                            pcs.Add(entry);
                                            projs.Add(proj);
                                            plats.Add(plat);
                                        }
                                    }
                                }
                            }
                            projConfsNode = path;
                            break;
                        }
                    }
                }
            }

            // The full cross product has projs.Count*plats.Count entries. For example,
            // Debug|Win32, Release|Win32 and Debug|PS3 give 3 < 2*2, so Release|PS3 is appended.
            // Nothing is added when every pair exists or when no labelled group was found.
            if (pcs.Count < projs.Count*plats.Count && projConfsNode != null)
            {
            
                // Find any missing combinations and add them in as needed
                foreach (var proj in projs)
                {
                    foreach (var plat in plats)
                    {
                        string entryName = proj + "|" + plat;
                        if (!pcs.Contains(entryName))
                        {
                            AddNewProjectConfigurationEntry(proj, plat, projConfsNode);
                        }
                    }
                }
                
            }

        }

        protected void AddNewProjectConfigurationEntry(string Name, string Platform, XmlNode ProjConfsNode)
        {
            // Builds a ProjectConfiguration element whose Include is "Name|Platform", with
            // Configuration and Platform children in the MSBuild namespace, and appends it at the
            // end of the group.
            XmlElement paths = CreateElement("ProjectConfiguration", "", "ms");
            paths.SetAttribute("Include", Name + "|" + Platform);

            XmlElement configLabel = CreateElement("Configuration", Name, "ms");
            XmlElement platformName = CreateElement("Platform", Platform, "ms");
            paths.AppendChild(configLabel);
            paths.AppendChild(platformName);
            ProjConfsNode.AppendChild(paths);
        }

        protected void WarnOnMissingHeadersFiles()
        {
            // Only the first stored configuration is queried. Fixup has already returned if the
            // list is empty.
            VSConfig config = (VSConfig)_configs[0];
            
            var missingHeaders = config.GetMissingIncludedHeaders();
            if (missingHeaders.Length > 0)
            {
                Console.WriteLine("Warning: Some header files included in this project could not be located.");
                Console.WriteLine("         These files should be removed from the project to prevent Visual");
                Console.WriteLine("         Studio marking it as always out of date.");
                foreach (var headerFile in missingHeaders)
                {
                    Console.WriteLine("Warning: Could not locate \"" + headerFile + "\"");
                }
            }
        }
                
        protected void FixupUpgradeImports()
        {
            // find reference to previous VS upgrade file and remove it
            XmlNodeList paths = GetNodes("/ms:Project/ms:ImportGroup/*");
            if (paths != null)
            {
                foreach (XmlNode path in paths)
                {
                    XmlAttributeCollection atts = path.Attributes;
                    if (atts != null)
                    {
                        for (var i = 0; i < atts.Count; i++)
                        {
                            if (atts[i].Name == "Project" &&
                                atts[i].Value.Contains(@"$(VCTargetsPath)Microsoft.CPP.UpgradeFrom"))
                            {
                                path.ParentNode.RemoveChild(path);
                                break;
                            }
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// FixupProDGConfigurations sets this to true as soon as any configuration is fixed, which
        /// lets AddAnyMissingConfigCombinations run.
        /// </summary>
        public bool WasFixedup { get; set; }

        // Find the project configuration name from legacy project matching VSConfig
        public string GetNewProjConfigName(string ProjConfName)
        {
            // Uses the first configuration whose Name equals ProjConfName. FixedupName is returned
            // only when that configuration reports WasFixedup, and otherwise, or with no match,
            // the input comes back unchanged.
            foreach (VSConfig config in _configs.Cast<VSConfig>().Where(config => config.Name == ProjConfName))
            {
                return config.WasFixedup ? config.FixedupName : ProjConfName;
                
            }

            return ProjConfName;
        }

        // Find the solution configuration name matching VSConfig
        public string GetNewSolConfigName(string ProjConfName, string SolConfName)
        {
            // Matches on the project configuration name but transforms the solution name, through
            // TransformName, only when that configuration was fixed up.
            foreach (VSConfig config in _configs.Cast<VSConfig>().Where(config => config.Name == ProjConfName))
            {
                return config.WasFixedup ? config.TransformName(SolConfName) : SolConfName;
                
            }

            return SolConfName;
        }
    }
}
