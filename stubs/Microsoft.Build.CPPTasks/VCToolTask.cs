// Stands in for the VC++ task library's VCToolTask (Microsoft.Build.CPPTasks), which no package
// serves: the switch table the tasks fill through their properties and the command line built from
// it in SwitchOrderList order. Only the members the 005/006 tasks call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace Microsoft.Build.CPPTasks
{
    public abstract class VCToolTask : ToolTask
    {
        private readonly Dictionary<string, ToolSwitch> activeToolSwitches = new Dictionary<string, ToolSwitch>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ToolSwitch> activeToolSwitchesValues = new Dictionary<string, ToolSwitch>(StringComparer.OrdinalIgnoreCase);
        private string additionalOptions = string.Empty;

        protected VCToolTask(ResourceManager taskResources) : base(taskResources)
        {
        }

        protected Dictionary<string, ToolSwitch> ActiveToolSwitches => activeToolSwitches;

        /// <summary>Names of the switches in command-line order; "AlwaysAppend" and
        /// "AdditionalOptions" stand for those texts.</summary>
        protected abstract ArrayList SwitchOrderList { get; }

        protected virtual string AlwaysAppend { get { return string.Empty; } set { } }

        public string AdditionalOptions
        {
            get { return additionalOptions; }
            set { additionalOptions = value ?? string.Empty; }
        }

        public string ToolArchitecture { get; set; }

        public static string EnsureTrailingSlash(string directoryName)
        {
            if (!string.IsNullOrEmpty(directoryName) && !directoryName.EndsWith("\\") && !directoryName.EndsWith("/"))
                directoryName += Path.DirectorySeparatorChar;
            return directoryName;
        }

        protected bool IsPropertySet(string propertyName)
        {
            return !string.IsNullOrEmpty(propertyName) && activeToolSwitches.ContainsKey(propertyName);
        }

        protected void AddActiveSwitchToolValue(ToolSwitch switchToAdd)
        {
            if (switchToAdd.Type != ToolSwitchType.Boolean || switchToAdd.BooleanValue)
                activeToolSwitchesValues[switchToAdd.Name ?? ""] = switchToAdd;
        }

        /// <summary>The switch text mapped to value (compared ignoring case); an unknown value is
        /// logged as an error and gives "".</summary>
        protected string ReadSwitchMap(string propertyName, string[][] switchMap, string value)
        {
            if (switchMap != null)
            {
                foreach (string[] pair in switchMap)
                {
                    if (string.Equals(pair[0], value, StringComparison.OrdinalIgnoreCase))
                        return pair[1];
                }
            }
            Log.LogErrorWithCodeFromResources("ArgumentOutOfRange", propertyName, value);
            return string.Empty;
        }

        /// <summary>A task whose switch checks logged an error runs no tool.</summary>
        protected override bool ValidateParameters()
        {
            return !Log.HasLoggedErrors && base.ValidateParameters();
        }

        protected virtual void PostProcessSwitchList()
        {
        }

        protected override string GenerateFullPathToTool()
        {
            return string.IsNullOrEmpty(ToolPath) ? ToolName : Path.Combine(ToolPath, ToolName);
        }

        protected override string GenerateCommandLineCommands()
        {
            return string.Empty;
        }

        protected override string GenerateResponseFileCommands()
        {
            return GenerateResponseFileCommandsExceptSwitches(new string[0]);
        }

        /// <summary>The command line as the task runs it: command-line part, then response-file
        /// part.</summary>
        public string GenerateCommandLine()
        {
            return (GenerateCommandLineCommands() + " " + GenerateResponseFileCommands()).Trim();
        }

        protected virtual string GenerateResponseFileCommandsExceptSwitches(string[] switchesToRemove)
        {
            PostProcessSwitchList();
            var builder = new CommandLineBuilder(true);
            bool additionalOptionsWritten = false;
            foreach (string name in SwitchOrderList)
            {
                if (name == "AlwaysAppend")
                {
                    builder.AppendSwitch(AlwaysAppend);
                }
                else if (name == "AdditionalOptions")
                {
                    builder.AppendSwitch(AdditionalOptions);
                    additionalOptionsWritten = true;
                }
                else if (IsPropertySet(name) && (switchesToRemove == null || Array.IndexOf(switchesToRemove, name) < 0))
                {
                    ToolSwitch property = activeToolSwitches[name];
                    if (!IsArgument(property) && !IsOverridden(property))
                        GenerateCommandsAccordingToType(builder, property);
                }
            }
            if (!additionalOptionsWritten)
                builder.AppendSwitch(AdditionalOptions);
            return builder.ToString();
        }

        /// <summary>A switch with a set parent that names it in an ArgumentRelation is written by
        /// that parent.</summary>
        private bool IsArgument(ToolSwitch property)
        {
            foreach (string parent in property.Parents)
            {
                if (!IsPropertySet(parent))
                    continue;
                foreach (ArgumentRelation relation in activeToolSwitches[parent].ArgumentRelationList)
                {
                    if (relation.Argument == property.Name)
                        return true;
                }
            }
            return false;
        }

        private bool IsOverridden(ToolSwitch property)
        {
            string written = (property.Type == ToolSwitchType.Boolean && !property.BooleanValue) ? property.ReverseSwitchValue : property.SwitchValue;
            written = (written ?? "").TrimStart('/', '-');
            foreach (KeyValuePair<string, string> pair in property.Overrides)
            {
                if (!string.Equals(pair.Key, written, StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (string option in AdditionalOptions.Split(' '))
                {
                    if (option.Length >= 2 && string.Equals(pair.Value, option.Substring(1), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        private string RelatedArguments(ToolSwitch property, string parentValue)
        {
            string text = "";
            foreach (ArgumentRelation relation in property.ArgumentRelationList)
            {
                if (!IsPropertySet(relation.Argument) || !string.Equals(relation.Value, parentValue, StringComparison.OrdinalIgnoreCase))
                    continue;
                ToolSwitch argument = activeToolSwitches[relation.Argument];
                string value = argument.Type == ToolSwitchType.Boolean ? argument.SwitchValue : argument.Value;
                if (!string.IsNullOrEmpty(value))
                    text += relation.Separator + Quote(value);
            }
            return text;
        }

        private static string Quote(string value)
        {
            return value.IndexOf(' ') >= 0 && !value.StartsWith("\"") ? "\"" + value + "\"" : value;
        }

        private void GenerateCommandsAccordingToType(CommandLineBuilder builder, ToolSwitch property)
        {
            switch (property.Type)
            {
                case ToolSwitchType.Boolean:
                    if (property.BooleanValue)
                    {
                        if (!string.IsNullOrEmpty(property.SwitchValue))
                            builder.AppendSwitch(property.SwitchValue + RelatedArguments(property, "true"));
                    }
                    else if (!string.IsNullOrEmpty(property.ReverseSwitchValue))
                    {
                        builder.AppendSwitch(property.ReverseSwitchValue + RelatedArguments(property, "false"));
                    }
                    break;
                case ToolSwitchType.Integer:
                    if (property.IsValid)
                        builder.AppendSwitch(property.SwitchValue + property.Separator + property.Number);
                    break;
                case ToolSwitchType.String:
                    if (property.MultiValues)
                    {
                        if (!string.IsNullOrEmpty(property.SwitchValue))
                            builder.AppendSwitch(property.SwitchValue + RelatedArguments(property, property.Value));
                    }
                    else if (!string.IsNullOrEmpty(property.Value))
                    {
                        builder.AppendSwitch(property.SwitchValue + property.Separator + Quote(property.Value) + RelatedArguments(property, property.Value));
                    }
                    break;
                case ToolSwitchType.File:
                case ToolSwitchType.Directory:
                    if (!string.IsNullOrEmpty(property.Value))
                        builder.AppendSwitch(property.SwitchValue + property.Separator + Quote(property.Value));
                    break;
                case ToolSwitchType.StringArray:
                    if (property.StringList != null)
                    {
                        foreach (string item in property.StringList)
                        {
                            if (!string.IsNullOrEmpty(item))
                                builder.AppendSwitch(property.SwitchValue + property.Separator + Quote(item));
                        }
                    }
                    break;
                case ToolSwitchType.ITaskItemArray:
                    if (property.TaskItemArray != null)
                    {
                        foreach (ITaskItem item in property.TaskItemArray)
                            builder.AppendSwitch(property.SwitchValue + Quote(item.ItemSpec));
                    }
                    break;
            }
        }

        /// <summary>Windows starts an .exe by name from PATH, and a .NET one directly; elsewhere a
        /// .NET .exe (the stand-in tools, cmdparallel) is started through mono.</summary>
        protected override ProcessStartInfo GetProcessStartInfo(string pathToTool, string commandLineCommands, string responseFileSwitch)
        {
            ProcessStartInfo info = base.GetProcessStartInfo(pathToTool, commandLineCommands, responseFileSwitch);
            // Unlike the real VCToolTask, which starts the tool directly, this stub starts mono
            // when the directory separator is '/' and the tool path ends in ".exe", passing the
            // tool path as mono's first argument. A bare name that is neither an existing file nor
            // found in a PATH directory is still handed to mono unchanged.
            if (Path.DirectorySeparatorChar == '/' && pathToTool.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                string path = pathToTool;
                if (!File.Exists(path) && Path.GetFileName(path) == path)
                {
                    foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                    {
                        if (dir.Length > 0 && File.Exists(Path.Combine(dir, path)))
                        {
                            path = Path.Combine(dir, path);
                            break;
                        }
                    }
                }
                info.Arguments = "\"" + path + "\" " + info.Arguments;
                info.FileName = "mono";
            }
            return info;
        }
    }
}
