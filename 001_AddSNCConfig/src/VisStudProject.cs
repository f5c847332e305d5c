/*
 * Reads a Visual Studio project file and adds SNC copies of its PS3 GCC configurations, then
 * rewrites the compiler, linker, preprocessor and post-build settings of those copies. On load,
 * configurations are recorded only if some tool's PreprocessorDefinitions names SN_TARGET_PS3.
 * AddSNCConfigs clones each PS3 GCC configuration and its per-file settings under a name from
 * GetSNCConfigName, and registers the clone together with its source name. The fixup methods then
 * act only on configurations marked as generated, translating switches and defines through a
 * SwitchConverter loaded from GCC2SNCSwitches.xml beside the running assembly.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Resources;


namespace AddSNCConfig
{
	public class VisStudProject : XmlFile
	{
        public delegate void OnProgress(string description);

		/// <summary>
		/// The guid argument may be empty, in which case GUID reads ProjectGUID from the file. For
		/// a non-PS3 project, configs stays empty, so AddSNCConfigs adds nothing and the fixups
		/// change nothing.
		/// </summary>
		public VisStudProject (string projectFile, String guid, bool saveChanges, OnProgress onProgress) : base(projectFile)
		{
            
            this.onProgress = onProgress;
            this.guid       = guid;
            this.saveChanges = saveChanges;

            // load configurations, only if valid PS3 project
            if (IsPS3Project(this))
            {
                LoadConfigurations();
            } 
		}

        #region Public Properties

        public bool SaveChanges
        {
            get { return saveChanges; }
            set { saveChanges = value; }
        }

        public ArrayList Configs
        {
            get { return configs; }
        }

        public bool isValidPS3Proj
        {
            get { return IsValidPS3Proj; }
            private set { IsValidPS3Proj = value; }
        }

        /// <summary>
        /// Returns the guid given to the constructor if it is non-empty, else the root element's
        /// ProjectGUID attribute; only an empty attribute value reaches the fatal error.
        /// </summary>
        public String GUID
        {
            get
            {
                if (guid != "" && guid != null)
                {
                    return guid;
                }
                else
                {
                    String tempguid = GetAttribute("/VisualStudioProject", "ProjectGUID");
                    if (tempguid != "")
                    {
                        return tempguid;
                    }
                }
                Error.FatalError(Localisation.FromRes("CantFindGUIDError") + Name);
                return guid;
            }
        }

        public String Name
        {
            get
            {
                return GetAttribute("/VisualStudioProject", "Name");
            }
        }

        #endregion


		public enum ToolType
        {
            NONE,
            PREPROCESSOR,
            COMPILER,
            LINKER
        }

		#region Variables

        /// <summary>
        /// When true, ConvertCommandLine keeps switches that have no entry in the conversion file;
        /// switches mapped to an empty SNC name are dropped either way.
        /// </summary>
        public bool copyUnknownGCCFlags = true;

        protected ArrayList         configs                 = new ArrayList();
        /// <summary>
        /// Each project instance loads its own copy of the conversion file, from the directory of
        /// the running assembly.
        /// </summary>
        protected SwitchConverter   converter               = new SwitchConverter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\GCC2SNCSwitches.xml");

		private bool saveChanges;

        public OnProgress onProgress;

        /// <summary>
        /// Gates the per-switch unknown-option warnings and the per-configuration messages in
        /// FixupCompilerSwitchDetails.
        /// </summary>
        public bool verboseProgressMessages;

        private bool IsValidPS3Proj;

        private String guid;

        private static ResourceManager resMgr = new ResourceManager("AddSNCConfig.Source.StringTable", Assembly.GetExecutingAssembly());

		
		#endregion

        #region Private Methods

        /// <summary>
        /// Raises a fatal error when the file is missing or read-only; the missing-file message is
        /// built from two resource strings placed around the path.
        /// </summary>
        private void CheckReadOnlyAttribute(String ProjectPath)
        {
            FileInfo fileInfo = new FileInfo(ProjectPath);
            // Need to refresh to get the lastest file attributes.
            fileInfo.Refresh();

            if (fileInfo.Exists == false)
            {
                Error.FatalError(FromRes("FileNotExistsError1") + ProjectPath + FromRes("FileNotExistsError2"));
            }

            if (fileInfo.IsReadOnly == true)
            {
                Error.FatalError(FromRes("FileIsReadOnlyError"));
            }
        }

        /// <summary>
        /// Falls back to the key itself when the string table has no entry or an empty one, so a
        /// missing resource still yields readable text such as FileNotExistsError1.
        /// </summary>
        private String FromRes(String name)

        {
            String x = resMgr.GetString(name);

            if (x != null && x.Length > 0)
            {
                return x;
            }

            return name;
        }

        /// <summary>
        /// Besides returning the answer, this sets IsValidPS3Proj, which isValidPS3Proj exposes; a
        /// project with no matching definition leaves the flag false. For example,
        /// "_DEBUG;SN_TARGET_PS3" is tested as "_DEBUG;SN_TARGET_PS3;" and matches.
        /// </summary>
        private bool IsPS3Project(VisStudProject Project)
        {
            ArrayList array = Project.GetAttributes("/VisualStudioProject/Configurations/Configuration/*", "Tool", "PreprocessorDefinitions");

            foreach (String str in array)
            {
                // The semicolon keeps longer names such as SN_TARGET_PS3_SPU out; one is appended
                // so a definition list that ends in SN_TARGET_PS3 is recognised too.
                if ((str + ";").Contains("SN_TARGET_PS3;"))
                {
                    IsValidPS3Proj = true;
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Records one configuration. origName is null for configurations read from the file and is
		/// the GCC source name for generated ones. Its compiler defines are cached. GenPrx is set
		/// when the linker's AdditionalOptions contain -mprx or -zgenprx, which later adds
		/// -oformat=prx and keeps the fself post-build step untouched.
		/// </summary>
		private void AddConfig(string name, string origName)
		{
			VisStudConfigurations c = new VisStudConfigurations(name, origName);

			string xpath = string.Format("/VisualStudioProject/Configurations/Configuration[@Name='{0}']/Tool[@Name='VCCLCompilerTool']", name);
			c.CompilerPreprocessorDefines = GetAttribute(xpath, "PreprocessorDefinitions");

            xpath = string.Format("/VisualStudioProject/Configurations/Configuration[@Name='{0}']/Tool[@Name='VCLinkerTool']", name);
            String Linker = GetAttribute(xpath, "AdditionalOptions");
            if (Linker != null)
                if (Linker.Contains("-mprx") || Linker.Contains("-zgenprx"))
                    c.GenPrx = true;

			configs.Add(c);
		}

        // Append the configurations to our (private) configs member-variable
		private void LoadConfigurations()
		{
			// Each Configuration element's Name, for example "Debug|PS3", becomes one entry with
			// no source name.
			ArrayList configNames = GetAttributes("/VisualStudioProject/Configurations/*", "Configuration", "Name");
			foreach(string name in configNames)
				AddConfig(name, null);
		}

        /// <summary>
        /// Exact, case-sensitive comparison against every recorded name, generated ones included.
        /// </summary>
        protected bool ConfigAlreadyExists(string configName)
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if (configName == conf.Name)
                    return true;
            }
            return false;
        }
		
        // add SNC builds to this file, returns a list of the new SNC 
        // configs added to the file
        public ArrayList AddSNCConfigs()
        {
            ArrayList newConfigs = new ArrayList();

            // Notify progress.
            if (onProgress != null)
                onProgress(String.Format("Processing: {0} ({1})", this.FileName, Name));

            // Get a copy of the file if we don't already have one saved
            if (!File.Exists(this.FileName + ".before_conversion") && saveChanges)
            {
                // The copy is made only when saving and only if no .before_conversion file exists
                // yet, so a rerun keeps the first original.
                FileInfo newFile = new FileInfo(this.FileName + ".before_conversion");
                File.Copy(this.FileName, this.FileName + ".before_conversion", true);
            }

            // Iterates a snapshot array because AddConfig appends to configs inside the loop, and
            // changing an ArrayList while a foreach runs over it throws.
            foreach (VisStudConfigurations conf in (VisStudConfigurations[])configs.ToArray(typeof(VisStudConfigurations)))
            {
                if (conf.doConversion && conf.IsPS3GCCConfig())
                {
                    // Inform user.
                    if (onProgress != null)
                        onProgress(" - Configuration: " + conf.Name);

                    string newName = GetSNCConfigName(conf.Name);

                    // An SNC name that is already present, for example from an earlier run, is
                    // skipped rather than duplicated.
                    if (ConfigAlreadyExists(newName))
                    {
                        if (onProgress != null)
                            onProgress(Localisation.FromRes("SkippingExistingConfiguration"));
                    }
                    else
                    {
                        if (conf.IsPS3GCCConfig())
                        {
                            // first copy over the project configuration
                            XmlNode configNode = GetNode("/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']");
                            // The Configuration element is copied under newName into the same
                            // parent; per-file FileConfiguration elements with the old name are
                            // copied the same way, so files keep their own settings.
                            CopyNode(configNode.ParentNode, configNode, newName);

                            // then copy over any project configurations for individual files
                            foreach (XmlNode node in GetNodes("/VisualStudioProject/Files//*/FileConfiguration[@Name='" + conf.Name + "']"))
                            {
                                CopyNode(node.ParentNode, node, newName);
                            }

                            if (onProgress != null)
                                onProgress(Localisation.FromRes("AddedConfiguration") + newName);

                            // The source name is later read back as OrigName by
                            // ConvertPreprocessorDefines and by the per-file switch fixup.
                            AddConfig(newName, conf.Name);
                            newConfigs.Add(newName);
                        }

                        if (onProgress != null)
                            onProgress("");
                    }
                }
            }


            return newConfigs;
        }

        // remove all SNC configurations from project
        public void RemoveSNCConfigs()
        {
            // A snapshot is taken again because configs.Remove inside the loop would break a live
            // enumeration. Each SNC configuration loses its project node and every per-file
            // FileConfiguration of the same name before it leaves configs.
            foreach (VisStudConfigurations conf in (VisStudConfigurations[])configs.ToArray(typeof(VisStudConfigurations)))
            {
                if (conf.IsPS3SNCConfig())
                {
                    // first remove the project configuration
                    XmlNode configNode = GetNode("/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']");
                    RemoveNode(configNode);

                    // then remove any project configurations for individual files
                    foreach (XmlNode node in GetNodes("/VisualStudioProject/Files//*/FileConfiguration[@Name='" + conf.Name + "']"))
                    {
                        RemoveNode(node);
                    }

                    // remove the config itself
                    configs.Remove(conf);

                    // inform user
                    if (onProgress != null)
                        onProgress(Localisation.FromRes("RemovedConfiguration") + conf.Name);
                }
            }
        }

        /// <summary>
        /// Inserts the SNC marker before the platform suffix. "Debug|PS3" gives "Debug_SNC|PS3",
        /// "Release" gives "Release_SNC", and a spaced name without "PS3 ", such as "My Debug|PS3",
        /// gives "My Debug SNC|PS3". Only the first "PS3 " in the name is used.
        /// </summary>
        public static string GetSNCConfigName(string gccConfigName)
        {
            string sncConfigName = null;

            if (gccConfigName.IndexOf(' ') < 0)
            {
                // no spaces, no 'PS3' configuration name - we will just append _SNC
                int pipeIdx = gccConfigName.IndexOf('|');
                if (pipeIdx < 0)
                    sncConfigName = gccConfigName + "_SNC";
                else
                    sncConfigName = gccConfigName.Substring(0, pipeIdx) + "_SNC" + gccConfigName.Substring(pipeIdx);
            }
            else
            {
                int pidx = gccConfigName.IndexOf("PS3 ");
                if (pidx >= 0)
                {
                    // normal spaced configuration name.  For example, "PS3 (D3D) Release|PS3".  We
                    // just need to add an 'SNC ' after "PS3 ". For example, "PS3 SNC (D3D) Release|PS3".
                    sncConfigName = gccConfigName.Substring(0, pidx + 4) + "SNC " + gccConfigName.Substring(pidx + 4);
                }
            else
                {
                    int pipeIdx = gccConfigName.IndexOf('|');
                    if (pipeIdx < 0)
                        sncConfigName = gccConfigName + " SNC";
                    else
                        sncConfigName = gccConfigName.Substring(0, pipeIdx) + " SNC" + gccConfigName.Substring(pipeIdx);
                }
            }
            return sncConfigName;
        }

        /// <summary>
        /// Swaps the compiler marker define in generated configurations: "NDEBUG;__GCC__" becomes
        /// "NDEBUG;__SNC__", while defines without __GCC__ get ";__SNC__" appended. The cached
        /// defines and the file attribute are both updated.
        /// </summary>
        public void MakeGeneratedConfsBuildWithSNC()
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if (conf.IsGenerated)
                {
                    if (conf.CompilerPreprocessorDefines.IndexOf("__GCC__") < 0)
                        conf.CompilerPreprocessorDefines += ";__SNC__";
                    else
                        conf.CompilerPreprocessorDefines = conf.CompilerPreprocessorDefines.Replace("__GCC__", "__SNC__");

                    string xpath = string.Format("/VisualStudioProject/Configurations/Configuration[@Name='{0}']/Tool[@Name='VCCLCompilerTool']", conf.Name);
                    SetAttribute(xpath, "PreprocessorDefinitions", conf.CompilerPreprocessorDefines);
                }
            }
        }


        /// <summary>
        /// Reads the definitions from the file rather than the cached CompilerPreprocessorDefines,
        /// then tags them with the name of the source GCC configuration.
        /// </summary>
        public void ConvertPreprocessorDefines()
        {
            foreach (VisStudConfigurations conf in configs)
            {                    
                if (conf.IsGenerated)
                {
                    string xpath = string.Format("/VisualStudioProject/Configurations/Configuration[@Name='{0}']/Tool[@Name='VCCLCompilerTool']", conf.Name);
                    XmlNode node = GetNode(xpath);
                    string newdefs = ConvertPreprocessorDefines(GetAttribute(node, "PreprocessorDefinitions"), conf.OrigName);
                    if (newdefs != null)
                        SetAttribute(node, "PreprocessorDefinitions", newdefs);
                }
            }
        }

        /// <summary>
        /// Appends --multibyte_chars to the compiler AdditionalOptions of every generated
        /// configuration.
        /// </summary>
        public void EnableMultiByte()
        {
            //This disables the requirement for projects to use _T or TEXT statements.
            foreach (VisStudConfigurations conf in configs)
            {
                if (conf.IsGenerated)
                {
                    string xpath = string.Format("/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCCLCompilerTool']");
                    XmlNode node = GetNode(xpath);
                    AppendAttribute(xpath, "AdditionalOptions", "--multibyte_chars");
                }
            }
        }

		/// <summary>
		/// Splits on ';' (TokenEnumerator drops empty pieces) and maps each define through the
		/// PREPROCESSOR section. A define with no mapping, or an empty one, is kept as is, unlike
		/// command-line switches. Example: "NDEBUG;SN_TARGET_PS3" from "Release|PS3", with no
		/// mappings, gives NDEBUG;SN_TARGET_PS3;_VSI_ALTCONF_="Release|PS3".
		/// </summary>
		public string ConvertPreprocessorDefines(string defines, string oldConfName)
		{
			// Empty or null input returns "" without the _VSI_ALTCONF_ tag.
			if (defines == "" || defines == null)
				return "";

			StringBuilder newdefs = new StringBuilder();


			TokenEnumerator toks = new TokenEnumerator(defines.Split(new char [] {';'}));
			while (toks.HasMoreTokens)
			{
				string tok = toks.GetNextToken();
				string substitution = converter.GetConversion(ToolType.PREPROCESSOR, tok);

				if (substitution == null || substitution == "")
					substitution = tok;

				if (substitution.Length > 0)
				{
					if (newdefs.Length > 0)
						newdefs.Append(';');
					newdefs.Append(substitution);
				}
			}

			newdefs.Append(';').Append("_VSI_ALTCONF_=\"").Append(oldConfName).Append('"');

			return newdefs.ToString();
		}

		/// <summary>
		/// Convert a set of tool command-line switches to an equivalent list for a different tool.
		/// For example, 'cc1plus' is the tool that generally converts C and/or C++ source files
		/// into object files.  This function allows us to take the command line for 'cc1plus'
		/// that may have been generated by a Visual Studio GCC project file and convert it into
		/// an equivalent command line for SNC.
		/// </summary>
		/// <param name="tool">The name of the tool whose command line we process.</param>
		/// <param name="commandLine">The current command line.</param>
		/// <returns>The converted command line.</returns>
		public string ConvertCommandLine(ToolType tool, string commandLine)
		{
			StringBuilder newopts = new StringBuilder();

            if (tool != ToolType.COMPILER && tool != ToolType.LINKER)
            {
                throw new ArgumentException("Invalid tool-type (must be COMPILER or LINKER)", "tool");
            }

			// A null command line passes through as null, which every caller here treats as
			// leaving the attribute unchanged.
			if (commandLine == null)
				return null;

            // The output starts with the default switches, so an exceptions setting comes first,
            // even for an empty command line.
            newopts = AddDefaultSwitches(tool, commandLine);

            // Splitting on single spaces leaves empty pieces where spaces repeat; TokenEnumerator
            // drops them.
            TokenEnumerator toks = new TokenEnumerator(commandLine.Split(new char [] {' '}));
			while (toks.HasMoreTokens)
			{
				string tok = toks.GetNextToken();
				if (tok != "")
				{
					string nexttok = toks.PeekNextToken();
					// A following token that does not start with '-' or '@' is taken as this
					// switch's argument and looked up together with it: "-o out.elf -g" yields "-o
					// out.elf" and "-g". Only one argument is joined.
					if (nexttok != null && (nexttok[0] != '-' && nexttok[0] != '@'))
					{
						toks.GetNextToken();
						tok += ' ' + nexttok;
					}
	
					string substitution = converter.GetConversion(tool, tok);

					// A non-empty mapping replaces the switch. A null mapping means unknown, and
					// the switch is copied when copyUnknownGCCFlags is set. An empty mapping drops
					// the switch, since neither branch accepts "".
					if (substitution != null && substitution != "")
					{
						if (newopts.Length > 0)
							newopts.Append(' ');
						newopts.Append(substitution);
					}
                    else if (copyUnknownGCCFlags && substitution != "")
	                {
                        // copy unknown types through harmlessly, optionally
	                    if (newopts.Length > 0)
		                    newopts.Append(' ');
	                    newopts.Append(tok);

                        if (onProgress != null && verboseProgressMessages)
                        {
                            // Inform user.
                            onProgress(Localisation.FromRes("UnknownGCCOptionWarning") + tok);
                        }
	                }
				}
			}
			return newopts.ToString();
		}

        /// <summary>
        /// Unless the GCC line turns exceptions off with -fno-exceptions (matched as a substring),
        /// the tool's mapping for -fexceptions is emitted. SNC builds therefore get exceptions on
        /// by default whenever the conversion file maps that switch.
        /// </summary>
        private StringBuilder AddDefaultSwitches(ToolType tool, string commandLine)
        {
            StringBuilder newopts = new StringBuilder("");

            if ( ! commandLine.Contains("-fno-exceptions") )
            {
                string substitution = converter.GetConversion(tool, "-fexceptions");

                if ( substitution != null )
                {
                    if (newopts.Length > 0)
                        newopts.Append(' ');

                    newopts.Append(substitution);
                }

                return newopts;
            }
            else
            {
                return newopts;
            }
        }

		private void FixupPerFileCompilerSwitchDetails()
		{
			foreach (VisStudConfigurations conf in configs)
			{
				if (conf.IsGenerated)
				{
					string xpath = "/VisualStudioProject/Files//*/FileConfiguration[@Name='" + conf.Name + "']/Tool[@Name='VCCLCompilerTool']";
					XmlNodeList nodes = GetNodes(xpath);
					foreach (XmlNode node in nodes)
					{
						string opt = GetAttribute(node, "AdditionalOptions");
						string usePCH = GetAttribute(node, "UsePrecompiledHeader");

                        // An empty per-file option list, with precompiled-header use not set to
                        // "0", takes the project-level options of the source GCC configuration
                        // (OrigName). Those options are still unconverted, whereas
                        // FixupCompilerSwitchDetails has already converted the generated
                        // configuration's. If several nodes match, the last one wins.
                        if (opt == String.Empty && usePCH != "0" )
                        {
                            // if per-file additional options aren't defined, get the switches from the config defaults
                            string parentPath = "/VisualStudioProject/Configurations/Configuration[" +
                                                " @Name='" + conf.OrigName + "']/Tool[@Name='VCCLCompilerTool']";
                            XmlNodeList paratNodes = GetNodes(parentPath);

                            foreach (XmlNode parat in paratNodes)
                            {
                                // should have only 1 node with the name to be gotten. but foreach is used here 
                                // to go over the nodeList. because the interface does not support array and 
                                // the builtin nodeList has an interator controling the position.. so there is 
                                // no easy way to get parameters directly.
                                opt = GetAttribute(parat, "AdditionalOptions");
                            }
                        }

                        // An empty opt still produces the default switches from
                        // ConvertCommandLine.
                        string newOpt = ConvertCommandLine(ToolType.COMPILER, opt);

						if (newOpt != null)
							SetAttribute(node, "AdditionalOptions", newOpt);
					}
				}
			}
		}

        /// <summary>
        /// Converts the linker AdditionalOptions of each generated configuration; PRX
        /// configurations, marked by GenPrx at load, also get -oformat=prx after the converted
        /// switches.
        /// </summary>
        public void FixupLinkerSwitchDetails()
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if (conf.IsGenerated)
                {
                    // Move on to our next configuration
                    string xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCLinkerTool']";

                    // Convert the linker's switches into something we can use.
                    string newOpt = ConvertCommandLine(VisStudProject.ToolType.LINKER, GetAttribute(xpath, "AdditionalOptions"));
                    if (newOpt != null)
                        SetAttribute(xpath, "AdditionalOptions", newOpt);

                    if (conf.GenPrx)
                        AppendAttribute(xpath, "AdditionalOptions", "-oformat=prx");
                }
            }
        }

		/// <summary>
		/// Converts the compiler options at project level first, then those of each per-file
		/// override.
		/// </summary>
		public void FixupCompilerSwitchDetails()
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if (conf.IsGenerated)
                {
                    if (onProgress != null && verboseProgressMessages)
                    {
                        // Inform user.
                        onProgress(" - Configuration: " + conf.Name);
                    }

                    // Move on to our next configuration
                    String xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCCLCompilerTool']";

                    // get the additional command-line options
                    string newOpt = ConvertCommandLine(ToolType.COMPILER, GetAttribute(xpath, "AdditionalOptions"));
                    if (newOpt != null)
                        SetAttribute(xpath, "AdditionalOptions", newOpt);
                }
            }
            // Also convert the compiler switches of the per-file configurations
            FixupPerFileCompilerSwitchDetails();
        }

        /// <summary>
        /// Appends _SNC to both directories, so "Debug" becomes "Debug_SNC" and the SNC build does
        /// not share output or intermediate files with the GCC configuration it was copied from.
        /// Each call appends the suffix again.
        /// </summary>
        public void RenameSNCConfigurationOutputDirs()
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if (conf.IsGenerated)
                {
                    // Move on to our next configuration
                    string xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']";

                    // Needed for the Dependencies menu/compile step in Visual Studio to work correctly - see bug 6731
                    XmlNode node = GetNode(xpath);
                    SetAttribute(node, "OutputDirectory", GetAttribute(node, "OutputDirectory") + "_SNC");
                    SetAttribute(node, "IntermediateDirectory", GetAttribute(node, "IntermediateDirectory") + "_SNC");
                }
            }
        }

        /// <summary>
        /// A file set to create the precompiled header ("1") is switched to "0" and given SNC's
        /// --create_pch instead. The configuration's project-level compiler options get the
        /// matching --use_pch, and both name $(IntDir)/$(TargetName).pch.
        /// </summary>
        public void CopyPrecompiledHeaderSettings()
        {
            foreach (VisStudConfigurations conf in configs)
            {
                if ( conf.IsGenerated )
                {
                    string xpath = "/VisualStudioProject/Files//*/FileConfiguration[@Name='" + conf.Name + "']/Tool[@Name='VCCLCompilerTool']";
                    XmlNodeList nodes = GetNodes(xpath);

                    foreach (XmlNode node in nodes)
                    {
                        if (GetAttribute(node, "UsePrecompiledHeader") == "1")
                        {
                            SetAttribute(node, "UsePrecompiledHeader", "0");
                            AppendAttribute(node, "AdditionalOptions", "--create_pch=\"$(IntDir)/$(TargetName).pch\"");

                            // Reassigning xpath here does not affect the loop, which iterates the
                            // node list already fetched.
                            xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCCLCompilerTool']";
                            AppendAttribute(xpath, "AdditionalOptions" , "--use_pch=\"$(IntDir)/$(TargetName).pch\"");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to generated non-PRX configurations; PRX ones keep their post-build steps.
        /// </summary>
        public void FixupGeneratedConfsMakeFselfStage()
        {
            // Remove the "fself" and "make signed ELF" postbuild steps,
            // Add in -oformat=fself and change the output_file suffix to ".self".
            foreach (VisStudConfigurations conf in configs)
            {
                if ( conf.IsGenerated && conf.GenPrx == false )
                {
                    string xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCPostBuildEventTool']";
                    // The command line and the description are tested and removed independently of
                    // each other.
                    string makeFself = GetAttribute(xpath, "CommandLine");
                    // Remove the "fself" step
                    if ( makeFself != null && makeFself.IndexOf( "make_fself" ) >= 0 )
                        RemoveAttribute(xpath, "CommandLine");

                    string makeFselfDescr = GetAttribute(xpath, "Description");
                        // Remove the "fself" step
                    if ( makeFselfDescr != null && makeFselfDescr.IndexOf( "Fake Signing ELF" ) >= 0 )
                        RemoveAttribute(xpath, "Description");

                    xpath = "/VisualStudioProject/Configurations/Configuration[@Name='" + conf.Name + "']/Tool[@Name='VCLinkerTool']";
                    AppendAttribute(xpath, "AdditionalOptions", "-oformat=fself");
                    // Rewrites .elf to .self in OutputFile, so the file name matches the fself
                    // output format added just above.
                    ReplaceAttribute(xpath, "OutputFile", ".elf", ".self" );
                }
            }
        }

	#endregion
	}
}
