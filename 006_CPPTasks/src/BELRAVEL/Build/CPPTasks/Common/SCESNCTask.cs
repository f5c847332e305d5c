/*
 * Base for SNC compiler tasks that supplies the dependency-file parser, the extra write-tlog
 * outputs and the compiler flags. Every compile gets the fixed flags from AlwaysAppend. It also
 * gets the CompileAs switch, which the setter builds into ActiveToolSwitches and
 * GenerateCommandLineCommands emits. GetReadTLogTextFromDependencyFile turns a dependency file
 * into the paths recorded as read inputs.
 */
namespace BELRAVEL.Build.CPPTasks.Common
{
    using Microsoft.Build.CPPTasks;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Resources;

    public abstract class SCESNCTask : BELRAVELCompilerTask
    {
        protected SCESNCTask(ResourceManager taskResources) : base(taskResources)
        {
        }

        /// <summary>
        /// Skips the first line. On each later line it keeps the text after the first ": ", removes
        /// quotes and trims it, and drops lines that end up empty. Lines are split only on \r\n and
        /// read with the system default encoding. Any exception while reading returns the paths
        /// collected before it, which may be none.
        /// </summary>
        protected override string[] GetReadTLogTextFromDependencyFile(string DepFile)
        {
            List<string> files = new List<string>();
            try
            {
                using (StreamReader inputStream = new StreamReader(DepFile, System.Text.Encoding.Default))
                {
                    string readToEnd = inputStream.ReadToEnd();
                    string[] separator = new string[] { "\r\n" };
                    string[] strArray = readToEnd.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    int index = 1;
                    while (index < strArray.Length)
                    {
                        string str;
                        string item = strArray[index];
                        str = item;
                        int startIndex = str.IndexOf(": ");
                        if (startIndex != -1)
                        {
                            str = str.Substring(startIndex + 2);
                        }
                        str = HelperUtils.RemoveQuotesFromPath(str).Trim();
                        if (!string.IsNullOrEmpty(str))
                        {
                            files.Add(str);
                        }
                        index++;
                    }
                }
            }
            catch (Exception)
            {
            }
            return files.ToArray();
        }

        protected override string[] GetAdditionalWriteTLogOutputsForSource()
        {
            // Only when PrecompiledHeader is Create does the precompiled header output file join
            // the write tlog. Any other value, or no value, adds nothing.
            if (base.IsPropertySet("PrecompiledHeader") && (base.ActiveToolSwitches["PrecompiledHeader"].Value == "Create"))
            {
                return new string[] { base.ActiveToolSwitches["PrecompiledHeaderOutputFile"].Value };
            }
            return new string[0];
        }

        protected override string GenerateCommandLineCommands()
        {
            // The CompileAs map gives Default an empty flag. So only CompileAsC (-Tc) or
            // CompileAsCpp (-Tp) produces text here, and an unset CompileAs gives an empty string.
            if (base.IsPropertySet("CompileAs") && (this.CompileAs != "Default"))
            {
                return base.ActiveToolSwitches["CompileAs"].SwitchValue;
            }
            return "";
        }

        protected override string AlwaysAppend
        {
            get
            {
                // Preprocessing to a file replaces -c and the dependency options with -E;
                // -Xmserrors is passed in both cases.
                if (this.PreprocessToFile)
                {
                    return "-E -Xmserrors";
                }
                return "-c -Xmserrors -Xdepmode=1 -MD";
            }
        }

        public string PlatformToolset { get { return "SNC"; } }

        public virtual string CompileAs
        {
            get
            {
                if (!base.IsPropertySet("CompileAs"))
                {
                    return null;
                }
                return base.ActiveToolSwitches["CompileAs"].Value;
            }

            set
            {
                string[][] switchMap;
                // Removing the old entry first lets the property be set again without a duplicate
                // key in ActiveToolSwitches.
                base.ActiveToolSwitches.Remove("CompileAs");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.String);
                switch2.DisplayName = "Compile As";
                switch2.Description = "";
                switch2.ArgumentRelationList = new ArrayList();
                switchMap = new string[][] { new string[] { "Default", "" }, new string[] { "CompileAsC", "-Tc" }, new string[] { "CompileAsCpp", "-Tp" } };
                // ReadSwitchMap looks up the value in the table above to get the flag text, for
                // example CompileAsCpp gives -Tp.
                switch2.SwitchValue = base.ReadSwitchMap("CompileAs", switchMap, value);
                switch2.Name = "CompileAs";
                switch2.Value = value;
                switch2.MultiValues = true;
                base.ActiveToolSwitches.Add("CompileAs", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }
    }
}
