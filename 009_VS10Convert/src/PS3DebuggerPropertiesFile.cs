/*
 * Writes debugger settings into an existing MSBuild XML file, inside the PropertyGroup whose
 * Condition attribute equals a given string. The caller sets the properties and then calls
 * WritePropertiesToUserFile. That method loads the file and turns each set value into one element
 * through AddSinglePropertyInstance, then saves the file once. AddSinglePropertyInstance either
 * updates a same-named element already in a matching group, or appends a new element to the first
 * matching group, creating that group if none exists.
 */
using System;
using System.IO;
using System.Xml;

namespace VS10Convert
{
    class PS3DebuggerPropertiesFile
    {
        protected string _filepath;
        protected string _condition;
        /// <summary>
        /// Non-null only while WritePropertiesToUserFile runs; AddSinglePropertyInstance does
        /// nothing when it is null.
        /// </summary>
        protected XmlFile _xmlfile;
        
        /// <summary>
        /// Only stores the path and condition; the file is not opened until
        /// WritePropertiesToUserFile is called.
        /// </summary>
        public PS3DebuggerPropertiesFile(string filePath, string condition)
        {
            _filepath = filePath;
            _condition = condition;
        }

        public string Command { get; set; }
        public string CommandArguments { get; set; }
        public string DebugCommandLine { get; set; }
        public string RunCommandLine { get; set; }
        public string TunerCommandLine { get; set; }
        public bool DebugCleanTty { get; set; }
        public string FileServingDir { get; set; }
        public string HomeDirectory { get; set;}
        public string DebugProjectFile { get;set; }
        
        /// <summary>
        /// Soft is 0, so an unset ResetType is Soft and produces no element.
        /// </summary>
        public enum Reset { Soft = 0, Hard = 1, Quick = 2, Exit = 3 }
        public Reset ResetType { get; set; }

        /// <summary>
        /// Returns false when the file is missing or when any exception occurs while loading,
        /// editing or saving; in that case nothing is written.
        /// </summary>
        public bool WritePropertiesToUserFile()
        {
            if (!File.Exists(_filepath))
                return false;

            try
            {
                _xmlfile = new XmlFile(_filepath);           // existing file
                // The "ms" prefix is bound to the MSBuild namespace so that the
                // "/ms:Project/ms:PropertyGroup" queries match elements in that default namespace.
                _xmlfile.AddNamespace(/*prefix*/"ms", /*URI*/"http://schemas.microsoft.com/developer/msbuild/2003");

            // Empty or null strings are skipped, so an existing value is never cleared by an unset
            // property.
            if (!string.IsNullOrEmpty(Command))
                    AddSinglePropertyInstance("LocalDebuggerCommand", Command);

                if (!string.IsNullOrEmpty(CommandArguments))
                    AddSinglePropertyInstance("LocalDebuggerCommandArguments", CommandArguments);
                
                if (!string.IsNullOrEmpty(DebugCommandLine))
                    AddSinglePropertyInstance("LocalDebuggerCommandLine", DebugCommandLine);

                if (!string.IsNullOrEmpty(RunCommandLine))
                    AddSinglePropertyInstance("LocalRunCommandLine", RunCommandLine);
                
                if (!string.IsNullOrEmpty(TunerCommandLine))
                    AddSinglePropertyInstance("LocalTunerCommandLine", TunerCommandLine);

                // Written only as "true"; a false value adds nothing and leaves any existing
                // element unchanged.
                if (DebugCleanTty)
                    AddSinglePropertyInstance("LocalDebuggerClearTty", "true");
                
                if (!string.IsNullOrEmpty(FileServingDir))
                    AddSinglePropertyInstance("LocalDebuggerFileServingDirectory", FileServingDir);
                
                if (!string.IsNullOrEmpty(HomeDirectory))
                    AddSinglePropertyInstance("LocalDebuggerHomeDirectory", HomeDirectory);
                
                if (!string.IsNullOrEmpty(DebugProjectFile))
                    AddSinglePropertyInstance("LocalDebuggerProjectFile", DebugProjectFile);
                
                // The value is the enum member name, so Hard is written as "Hard", not 1.
                if (ResetType != PS3DebuggerPropertiesFile.Reset.Soft)
                    AddSinglePropertyInstance("LocalDebuggerResetType", ResetType.ToString());

                _xmlfile.Save(/*filename*/null);
                // Clearing the field makes later AddSinglePropertyInstance calls do nothing
                // outside a write.
                _xmlfile = null;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A same-named element found in any group with a matching Condition is updated in place,
        /// and the method returns. Only when none exists is a new element appended, to the first
        /// matching group or to a newly created one.
        /// </summary>
        private void AddSinglePropertyInstance(string Name, string Value)
        {
            if (_xmlfile == null)
                return;

            XmlNode condNode = null;
            XmlNodeList name = _xmlfile.GetNodes("/ms:Project/ms:PropertyGroup");
            foreach (XmlNode node in name)
            {
                XmlAttributeCollection atts = node.Attributes;
                if (atts != null)
                {
                    for (int count = 0; count < atts.Count; count++)
                        if (atts[count].Name == "Condition" && atts[count].Value == _condition)
                        {
                            // Only the first group with a matching Condition is kept as the target
                            // for a new element, even when there are several.
                            if (condNode == null)
                                condNode = node;

                            XmlNodeList collec = node.ChildNodes;
                            foreach (XmlNode element in collec)
                            {
                                if (element.Name == Name)
                                {
                                    // Already fixed up 
                                    if (element.InnerText.Equals(Value))
                                        return;

                                    // Get value for updating node
                                    element.InnerText = Value;
                                    return;
                                }
                            }
                        }
                }
            }

            // Create the new PropertyGroup if it doesn't exist
            XmlNode node1 = _xmlfile.GetNode("/ms:Project");
            // Without a Project root element, nothing is added.
            if (node1 == null)
                return;

            if (condNode == null)
            {
                // Create a new property group
                XmlElement propgrp = _xmlfile.CreateElement("PropertyGroup", "", "ms");
                // The new group gets the same Condition, so the next call for another property
                // finds it and reuses it.
                propgrp.SetAttribute("Condition", _condition);
                condNode = node1.AppendChild(propgrp);
            }

            // Create our element
            {
                XmlElement element = _xmlfile.CreateElement(Name, Value, "ms");
                condNode.AppendChild(element);
            }
        }
    }
}
