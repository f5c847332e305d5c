/*
 * Converts a project's build configurations for one target platform. It renames each
 * configuration, flattens compiler and linker additional-option strings into named properties, and
 * adds the current directory to the include path. It also decodes debugger settings packed into
 * ForcedUsingFiles and writes them to the project's .user file. VSConfig_NGP overrides hooks of
 * VSConfig, and FixupConfiguration runs them in a fixed order. _projConfUsingPch carries pch state
 * from the configuration-level options call to later per-file calls. NGPDebuggerPropertiesFile
 * gathers the debugger values and writes each one into the .user PropertyGroup whose Condition
 * matches the configuration.
 */
using System;

using System.Xml;

namespace VS10Convert
{
    /// <summary>
    /// Specialises VSConfig by overriding the name transform, the fixup sequence and the
    /// option-flattening hooks; PlatformName supplies the platform half of every fixed-up name.
    /// </summary>
    public class VSConfig_NGP : VSConfig
    {
        /// <summary>
        /// Set to true once a non-conditional (configuration-level) options string uses a pch, and
        /// never reset afterwards. Conditional per-file calls read it to mark files without their
        /// own pch switch as NotUsing, so it only affects per-file calls made after the
        /// configuration-level one.
        /// </summary>
        protected bool _projConfUsingPch;

        /// <summary>
        /// Only a name with exactly one '|' is checked. Any other shape leaves NeedsFixingup at
        /// whatever the base constructor set.
        /// </summary>
        public VSConfig_NGP(string Name, XmlFile ProjFile)
            : base(Name, ProjFile)
        {
            string[] NameAndPlatform = Name.Split('|');
            if (NameAndPlatform.GetLength(0) == 2)
            {
                // For example, "Release|Win32" gives true, while "Release|" followed by
                // PlatformName gives false.
                this.NeedsFixingup = (NameAndPlatform[1] != PlatformName);
            }
        }

        /// <summary>
        /// Only the configuration half is rewritten; if OldName has no '|', the whole name is
        /// treated as that half. For example, "Debug|Win32" becomes "Debug|" plus PlatformName.
        /// </summary>
        public override string TransformName(string OldName)
        {
            // Split Old name Goo|Win32, these get mangled independently by VS
            string[] NameAndPlatform = OldName.Split('|');

            string myFixName = NameAndPlatform[0];
            // Each replacement removes a marker together with one adjacent space or underscore, so
            // no doubled separator is left behind. A configuration half that is exactly the bare
            // marker matches none of the eight patterns and is kept.
            myFixName = myFixName.Replace("PSP2 ", "");
            myFixName = myFixName.Replace(" PSP2", "");
            myFixName = myFixName.Replace("PSP2_", "");
            myFixName = myFixName.Replace("_PSP2", "");
            myFixName = myFixName.Replace("VITA ", "");
            myFixName = myFixName.Replace(" VITA", "");
            myFixName = myFixName.Replace("VITA_", "");
            myFixName = myFixName.Replace("_VITA", "");

            // The old platform half is discarded, so every source platform maps onto PlatformName.
            return myFixName + "|" + PlatformName;
        }

        public override void FixupConfiguration()
        {
            // FixedupName must be set first, because ProcessGenProjProperyString builds the .user
            // Condition from it.
            FixedupName = TransformName(Name);

            // Runs before the linker steps so that FixupConfigTypeForPrx, called inside it, still
            // sees the prx switches that FixupLinkerAddOpts later strips.
            FixupGeneralProperties();
            // Before the compiler pass, so the RuntimeTypeInfo it makes from -Xc+=rtti/-Xc-=rtti stays.
            RemoveUnusedCompilerProperties();
            FixupCompilerProperties();
            FixupItems();
            FixupLinkerProperties();
            FixupLibProperties();
            FixupProjectOutput();
            FixupPostBuild();
            // Reads and then removes ForcedUsingFiles from _clCompile. WasFixedup below is only
            // reached if none of these steps throws.
            DecodeGeneralProjectProperties();
            RemoveUnusedLinkerProperties();
            RemoveUnusedLibrarianProperties();
            FixupPlatform();
            FixupAllConditionalNodes();

            WasFixedup = true;
        }


        protected override void FixupGeneralProperties()
        {
            // The base fixups run first, then the linker options are inspected for a prx output
            // format.
            base.FixupGeneralProperties();

            FixupConfigTypeForPrx();
        }

        // Look for use of PRX switches - If contained, need to change the app type to dll
        protected void FixupConfigTypeForPrx()
        {
            // A missing linker options node counts as empty text, so the configuration type stays
            // unchanged. Either the single-dash or double-dash form triggers the change, and
            // ConfigurationType is only rewritten if that node exists.
            XmlNode LinkAddOptsNode = GetLinkAdditionalOptions();
            string LinkAddOpts = LinkAddOptsNode == null ? "" : LinkAddOptsNode.InnerText.Trim();

            if (TextContainSwitch(LinkAddOpts, "-oformat=prx") || TextContainSwitch(LinkAddOpts, "--oformat=prx"))
            {
                XmlNode LinkNode = GetNodeForProperty("ConfigurationType");
                if (LinkNode != null)
                    LinkNode.InnerText = "DynamicLibrary";
            }

        }


        // Attempts to flatten additional options into named properties.
        protected override void FixupCompilerAddOpts(XmlNode addopts, bool makeConditional)
        {
            // makeConditional is true for per-file option nodes, as the NotUsing branch below
            // shows. The copy is never changed, so it always equals the parameter.
            bool newMakeConditional = makeConditional;
            // Each ConvertSwitchToProperty call returns the remaining text, which feeds the next
            // call, and adds the named property alongside addopts.
            string addoptstext = FormatAddOpts(addopts.InnerText);

            addoptstext = ConvertSwitchToProperty(addoptstext, "-g", "GenerateDebugInformation", "true", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-g0", "GenerateDebugInformation", "false", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O0", "OptimizationLevel", "Level0", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O1", "OptimizationLevel", "Level1", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O2", "OptimizationLevel", "Level2", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O3", "OptimizationLevel", "Level3", makeConditional, addopts);
            // -O3, -O4 and -O5 all collapse to the same Level3 value.
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O4", "OptimizationLevel", "Level3", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-O5", "OptimizationLevel", "Level3", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Os", "OptimizationLevel", "Levels", makeConditional, addopts); 
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Od", "OptimizationLevel", "Leveld", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xdiag=0", "Warnings", "TurnOffWarnings", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xdiag=2", "Warnings", "WarningsAndRemarks", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xquit=1", "TreatMessagesasErrors", "WarningsAsErrors", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xquit=2", "TreatMessagesasErrors", "BothAsErrors", makeConditional, addopts);

            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xfastmath=1", "FastMath", "true", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xfastmath=0", "FastMath", "false", makeConditional, addopts);

            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xc+=exceptions", "CppExceptions", "true", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xc-=exceptions", "CppExceptions", "false", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xc+=rtti", "RuntimeTypeInfo", "true", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xc-=rtti", "RuntimeTypeInfo", "false", makeConditional, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Xthumb=0", "InstructionSet", "ARM", makeConditional, addopts);

            // Used only to stop the NotUsing default from being applied to a node that creates the
            // pch.
            bool foundCreatePCHSwitch = false;
            // The exact default path form converts directly. Any other --create_pch=value form
            // produces two properties with quotes trimmed, for example --create_pch="obj/x.pch"
            // gives PrecompiledHeaderOutputFile obj/x.pch. A null value adds nothing but still
            // counts as found.
            if (TextContainSwitch(addoptstext, "--create_pch=\"$(IntDir)$(TargetName).pch\""))
            {
                addoptstext = ConvertSwitchToProperty(addoptstext, "--create_pch=\"$(IntDir)$(TargetName).pch\"", "PrecompiledHeader", "Create", makeConditional, addopts);
                foundCreatePCHSwitch = true;
            }
            else if (TextContainSwitchWithValue(addoptstext, "--create_pch", "="))
            {
                string outFile = GetSwitchValue(addoptstext, "--create_pch", "=");

                if (outFile != null)
                {
                    string outfileFormatted = outFile.Trim('\"');
                    CreateNewProperty("PrecompiledHeader", "Create", makeConditional, addopts);
                    CreateNewProperty("PrecompiledHeaderOutputFile", outfileFormatted, makeConditional, addopts);
                    addoptstext = RemoveSwitchAndValueFromText(addoptstext, "--create_pch", outFile, "=");
                }
                foundCreatePCHSwitch = true;
            }

            // Mirrors the create branch. A configuration-level use switch also arms
            // _projConfUsingPch for later per-file calls.
            if (TextContainSwitch(addoptstext, "--use_pch=\"$(IntDir)$(TargetName).pch\""))
            {
                addoptstext = ConvertSwitchToProperty(addoptstext, "--use_pch=\"$(IntDir)$(TargetName).pch\"", "PrecompiledHeader", "Use", makeConditional, addopts);

                // When we use pch, we need to scan for existing files in the project which have no specificied pch - we need to set this to "not using"
                if (newMakeConditional == false)
                    _projConfUsingPch = true;
            }
            else if (TextContainSwitchWithValue(addoptstext, "--use_pch", "="))
            {
                string inFile = GetSwitchValue(addoptstext, "--use_pch", "=");

                if (inFile != null)
                {
                    string infileFormatted = inFile.Trim('\"');
                    CreateNewProperty("PrecompiledHeader", "Use", makeConditional, addopts);
                    // The input path goes into the same PrecompiledHeaderOutputFile property that
                    // the create branch uses.
                    CreateNewProperty("PrecompiledHeaderOutputFile", infileFormatted, makeConditional, addopts);
                    addoptstext = RemoveSwitchAndValueFromText(addoptstext, "--use_pch", inFile, "=");
                }

                // When we use pch, we need to scan for existing files in the project which have no specificied pch - we need to set this to "not using"
                if (newMakeConditional == false)
                    _projConfUsingPch = true;
            }
            else // If we didnt encounter either of the --use or --create switches in the current config being fixed up, but at least 1 earlier in this project, set the file to not use the pch file
            {
                // Example: the configuration-level options contain --use_pch, which sets the flag.
                // A later file whose options have neither pch switch then gets NotUsing. A file
                // that only creates the pch is left alone.
                if (makeConditional && !foundCreatePCHSwitch && _projConfUsingPch)
                {
                    // This sets an undefined pch for the file, meaning it dont go looking for one
                    CreateNewProperty("PrecompiledHeader", "NotUsing", true, addopts);
                }
            }

            // Once the remaining switches are cleaned, a node left with nothing but the inherit
            // macro is deleted from its parent instead of being kept.
            addoptstext = RemoveWin32AddOpts(addoptstext);

            if (addoptstext == "%(AdditionalOptions)")
            {
                addopts.ParentNode.RemoveChild(addopts);
                return;
            }

            addopts.InnerText = addoptstext;
        }


        protected override void FixupLinkerAddOpts(XmlNode addopts)
        {
            // The prx switches are dropped here without creating a property; the configuration
            // type change has already been made from them in FixupGeneralProperties. All
            // conversions pass false, so linker properties are always configuration-level.
            string addoptstext = FormatAddOpts(addopts.InnerText);
            addoptstext = RemoveSwitchFromText(addoptstext, "--oformat=prx");
            addoptstext = RemoveSwitchFromText(addoptstext, "-oformat=prx");
            addoptstext = RemoveSwitchFromText(addoptstext, "--prx-stub-output-dir=\"$(OutDir)\"");
            addoptstext = RemoveSwitchFromText(addoptstext, "-prx-stub-output-dir=\"$(OutDir)\"");
            addoptstext = RemoveSwitchFromText(addoptstext, "--prx-stub-output-dir=$(OutDir)");
            addoptstext = RemoveSwitchFromText(addoptstext, "-prx-stub-output-dir=$(OutDir)");

            // Convert Info stripping switches
            addoptstext = ConvertSwitchToProperty(addoptstext, "-S", "InfoStripping", "StripDebug", false, addopts);
            // -S and -s map to different InfoStripping values.
            addoptstext = ConvertSwitchToProperty(addoptstext, "-s", "InfoStripping", "StripSymsAndDebug", false, addopts);

            // Convert Data stripping switches
            addoptstext = ConvertSwitchToProperty(addoptstext, "-strip-unused", "DataStripping", "StripFuncs", false, addopts);
            addoptstext = ConvertSwitchToProperty(addoptstext, "-strip-unused-data", "DataStripping", "StripFuncsAndData", false, addopts);

            // Convert GenerateSnMapFile switches - NOTE: These should come after all other switches, since we rely on removal of all non matching switches removal in the 'ConvertSwitchToProperty' method :(
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Map=\"$(OutDir)/$(TargetName).map\" -sn-full-map", "GenerateSnMapFile", "FullMapFile", false, addopts);
            // The longer form carrying -sn-full-map is tried first, so that pair becomes
            // FullMapFile; only the bare -Map with that path becomes NormalMapFile.
            addoptstext = ConvertSwitchToProperty(addoptstext, "-Map=\"$(OutDir)/$(TargetName).map\"", "GenerateSnMapFile", "NormalMapFile", false, addopts);

            addoptstext = RemoveWin32AddOpts(addoptstext);

            // Check for the User Linker script item - this can impact the command
            string UserLinkerScript = GetUserLinkerScriptItem();
            // With a script present the text starts with "-T ", so it can never equal the inherit
            // macro, and the node is always kept.
            if (!string.IsNullOrEmpty(UserLinkerScript)) addoptstext = "-T " + UserLinkerScript + " " + addoptstext;

            if (addoptstext == "%(AdditionalOptions)")
            {
                addopts.ParentNode.RemoveChild(addopts);
                return;
            }

            addopts.InnerText = addoptstext;
        }

        protected override void FixupAdditionalIncludeDirectories(XmlNode addincdirs)
        {
            // Characters mangled by VS are restored before editing, then triple semicolons are
            // collapsed to one.
            string addincdirstext = RevertVsMangledChars(addincdirs.InnerText.Trim());

            addincdirstext = addincdirstext.Replace(";;;", ";");

            // The current directory is always added ahead of the inherit macro. For example,
            // "a;%(AdditionalIncludeDirectories)" becomes "a;.;%(AdditionalIncludeDirectories)",
            // "a" becomes "a;.;%(AdditionalIncludeDirectories)", and empty text becomes
            // ".;%(AdditionalIncludeDirectories)".
            int percentsign = addincdirstext.IndexOf("%(AdditionalIncludeDirectories)");

            if (percentsign != -1)
                addincdirstext = addincdirstext.Insert(percentsign, ".;");
            else if (addincdirstext.Length > 0)
                addincdirstext += ";.;%(AdditionalIncludeDirectories)";
            else
                addincdirstext = ".;%(AdditionalIncludeDirectories)";

            addincdirs.InnerText = addincdirstext;
        }



        /// <summary>
        /// ForcedUsingFiles carries debugger options as "\r"-separated "?Key=value" lines. A
        /// missing or empty node returns early and leaves the element in place; otherwise it is
        /// removed once decoded.
        /// </summary>
        protected void DecodeGeneralProjectProperties()
        {
            // Local debug and link arguments do not differ per configuration...

            XmlNode FilesNode = _xmlFile.GetNamedChild(_clCompile, "ForcedUsingFiles");
            if (FilesNode == null)
                return;
            string userstuff = FilesNode.InnerText;

            if (string.IsNullOrEmpty(userstuff))
                return;

            // Strips the inherit suffix so the last line parses cleanly, for example
            // "?DbgSaveProj\r?Target=x;%(ForcedUsingFiles)" leaves a last line of "?Target=x".
            userstuff = userstuff.Replace(";%(ForcedUsingFiles)", "");

            ProcessGenProjProperyString(userstuff);

            RemoveElement(_clCompile, "ForcedUsingFiles");
        }


        protected void ProcessGenProjProperyString(string userEncoded)
        {
            // Empty entries, such as those between consecutive "\r", are dropped; no lines at all
            // means nothing is written.
            string[] lines = userEncoded.Split(new[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 0)
                return;

            // The filename will be linked to the project, it will appear nested when opened
            string Condition = "'$(Configuration)|$(Platform)'=='" + FixedupName + "'";
            // With FixedupName "Debug|P", the Condition is
            // "'$(Configuration)|$(Platform)'=='Debug|P'". It is compared exactly against
            // Condition attributes in the project file name plus ".user".
            NGPDebuggerPropertiesFile UserFileToWrite = new NGPDebuggerPropertiesFile(_xmlFile.FileName + ".user", Condition);

            // Values are gathered regardless, but only written if a "?DbgSaveProj" line appears
            // anywhere in the list. Distributable is handled independently and adds a
            // Distributable=false element to _clCompile when "?DisallowDBS" is present.
            bool writeProps = false;
            bool Distributable = true;

            // Three flags are matched exactly and the rest by prefix. Unmatched lines, keys
            // recognised but ignored, and any exception from a line are skipped, so the remaining
            // lines still run.
            foreach (string line in lines)
            {
                try
                {
                    if (line == "?DbgSaveProj")
                    {
                        writeProps = true; // All the below ones only matter if this is true
                    }
                    else if (line.StartsWith("?DbgFilePath"))
                    {
                        // The value is everything after the first '='. Without an '=', IndexOf
                        // gives -1, and Substring(0) returns the whole line. For example,
                        // ?DbgFilePath="out\app" gives out\app.
                        UserFileToWrite.Command = line.Substring(line.IndexOf('=') + 1).Trim('\"');
                    }
                    else if (line.StartsWith("?Reboot"))
                    {
                        // Reboot is true only when the text after '=' is exactly "1".
                        UserFileToWrite.Reboot = (line.Substring(line.IndexOf('=') + 1) == "1");
                    }
                    else if (line.StartsWith("?WorkingDir"))
                    {
                        UserFileToWrite.WorkingDirectory = line.Substring(line.IndexOf('=') + 1).Trim('\"');
                    }
                    else if (line.StartsWith("?DbgElfArgs"))
                    {
                        // Arguments keep their quotes and spacing, unlike the path values above.
                        UserFileToWrite.CommandArguments = line.Substring(line.IndexOf('=') + 1);
                    }
                    else if (line.StartsWith("?RunCmdLine"))
                    {
                        UserFileToWrite.RunCommandLine = line.Substring(line.IndexOf('=') + 1);
                    }
                    else if (line.StartsWith("?Target"))
                    {
                        UserFileToWrite.Target = line.Substring(line.IndexOf('=') + 1);
                    }
                    else if (line.StartsWith("?MappingFile"))
                    {
                        UserFileToWrite.MappingFile = line.Substring(line.IndexOf('=') + 1);
                    }
                    else if (line == "?DisallowDBS")
                    {
                        Distributable = false;
                    }
                    else if (line.StartsWith("?RunElfArgs"))
                    {
                    }
                    else if (line.StartsWith("?RzrElfArgs"))
                    {
                    }
                    else if (line.StartsWith("?AddOptsDBS"))
                    {
                    }
                    else if (line == "?SysDepends")
                    {
                    }
                }
                catch (Exception)
                {
                }
            }

            // The .user file must already exist; otherwise nothing is written, and the false
            // result is not checked here.
            if (writeProps)
                UserFileToWrite.WritePropertiesToUserFile();


            // Distributable property is available to all projects
            if (Distributable == false)
                CreateAndAddNewElement(_clCompile, "Distributable", "false", false);
        }




        /// <summary>
        /// Used by the constructor comparison and by TransformName, and so ends up in every
        /// Condition built from FixedupName.
        /// </summary>
        protected override string PlatformName { get { return "PSVita"; } }

    }


    /// <summary>
    /// One instance per configuration: the setters collect values, then WritePropertiesToUserFile
    /// loads the .user file, updates it and saves it.
    /// </summary>
    internal class NGPDebuggerPropertiesFile
    {
        protected string _filepath;
        protected string _condition;
        /// <summary>
        /// Non-null only during a write; AddSinglePropertyInstance returns immediately when it is
        /// null.
        /// </summary>
        protected XmlFile _xmlfile;

        public string Command { get; set; }
        /// <summary>
        /// Reboot is only written when true, so false never clears an existing LocalDebuggerReboot.
        /// </summary>
        public bool Reboot { get; set; }
        public string CommandArguments { get; set; }
        public string Target { get; set; }
        public string WorkingDirectory { get; set; }
        public string MappingFile { get; set; }
        public string RunCommandLine { get; set; }

        /// <summary>
        /// Only stores the path and condition; the file is not touched until a write.
        /// </summary>
        public NGPDebuggerPropertiesFile(string filePath, string condition)
        {
            _filepath = filePath;
            _condition = condition;
        }


        /// <summary>
        /// Returns false if the file is missing or any step throws, and true after the save. Null
        /// or empty properties are skipped.
        /// </summary>
        public bool WritePropertiesToUserFile()
        {
            if (!System.IO.File.Exists(_filepath))
                return false;

            try
            {
                _xmlfile = new XmlFile(_filepath);

                // Binding the "ms" prefix lets the XPath queries below match the MSBuild
                // default-namespace elements.
                _xmlfile.AddNamespace("ms", "http://schemas.microsoft.com/developer/msbuild/2003");

                if (!string.IsNullOrEmpty(Command))
                {
                    AddSinglePropertyInstance("LocalDebuggerCommand", Command);
                }

                if (Reboot == true)
                {
                    AddSinglePropertyInstance("LocalDebuggerReboot", "true");
                }

                if (!string.IsNullOrEmpty(CommandArguments))
                {
                    AddSinglePropertyInstance("LocalDebuggerCommandArguments", CommandArguments);
                }

                if (!string.IsNullOrEmpty(Target))
                {
                    AddSinglePropertyInstance("LocalDebuggerTarget", Target);
                }

                if (!string.IsNullOrEmpty(WorkingDirectory))
                {
                    AddSinglePropertyInstance("LocalDebuggerWorkingDirectory", WorkingDirectory);
                }

                if (!string.IsNullOrEmpty(MappingFile))
                {
                    AddSinglePropertyInstance("LocalMappingFile", MappingFile);
                }

                if (!string.IsNullOrEmpty(RunCommandLine))
                {
                    AddSinglePropertyInstance("LocalRunCommandLine", RunCommandLine);
                }

                _xmlfile.Save();
                _xmlfile = null;

                return true;
            }
            catch (Exception)
            {
                _xmlfile = null;
                return false;
            }
        }

        /// <summary>
        /// Scans every PropertyGroup whose Condition equals _condition and remembers the first one.
        /// If any matching group already has a child with this name, its text is updated and the
        /// method returns. Otherwise the property is appended to the first match, or to a new
        /// group. Calling twice with one name therefore updates rather than duplicates.
        /// </summary>
        private void AddSinglePropertyInstance(string Name, string Value)
        {
            if (_xmlfile == null)
                return;

            XmlNode ConditionedPropertyGroup = null;

            XmlNodeList PropGroupNodes = _xmlfile.GetNodes("/ms:Project/ms:PropertyGroup");
            foreach (XmlNode PropGroupNode in PropGroupNodes)
            {
                XmlAttributeCollection attribs = PropGroupNode.Attributes;

                if (attribs != null)
                {
                    for (int i = 0; i < attribs.Count; i++)
                    {
                        // A Condition that differs only in spacing or quoting does not match,
                        // which leads to a new group being created.
                        if (attribs[i].Name == "Condition" && attribs[i].Value == _condition)
                        {
                            if (ConditionedPropertyGroup == null)
                                ConditionedPropertyGroup = PropGroupNode;

                            // Check here for exisitng properties of the right names, and correct them if they exist
                            XmlNodeList CurrentChildNodes = PropGroupNode.ChildNodes;
                            foreach (XmlNode childNode in CurrentChildNodes)
                            {
                                if (childNode.Name == Name)
                                {
                                    if (childNode.InnerText != Value)
                                        childNode.InnerText = Value;

                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // A file without a Project root gets nothing added.
            XmlNode MasterPropertyGroup = _xmlfile.GetNode("/ms:Project");
            if (MasterPropertyGroup == null)
                return;


            // Reaching here means we need to add this property group ourselves
            if (ConditionedPropertyGroup == null)
            {
                // Create the property group node first - set its attribs
                XmlElement newPropGroupElement = _xmlfile.CreateElement("PropertyGroup", "", "ms");
                newPropGroupElement.SetAttribute("Condition", _condition);
                // The new group is appended as the last child of Project. Later properties in the
                // same write find it through the Condition scan and reuse it.
                ConditionedPropertyGroup = MasterPropertyGroup.AppendChild(newPropGroupElement);
            }

            // Now add our property to that property group element
            XmlElement newPropElement = _xmlfile.CreateElement(Name, Value, "ms");
            // The new property always goes into the group chosen above, never into a non-matching
            // one.
            ConditionedPropertyGroup.AppendChild(newPropElement);
        }
    }
}
