// Stands in for the VC++ task library's switch model (Microsoft.Build.CPPTasks): ToolSwitch,
// ToolSwitchType and ArgumentRelation, with the members the 005/006 tasks use.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace Microsoft.Build.CPPTasks
{
    public enum ToolSwitchType
    {
        Boolean,
        Integer,
        String,
        StringArray,
        File,
        Directory,
        ITaskItem,
        ITaskItemArray,
        AlwaysAppend,
    }

    /// <summary>Writes the value of the switch named Argument after its parent's switch, joined by
    /// Separator, when the parent's value is Value ("true" for a boolean parent).</summary>
    public class ArgumentRelation
    {
        public ArgumentRelation(string argument, string value, bool required, string separator)
        {
            Argument = argument;
            Value = value;
            Required = required;
            Separator = separator;
        }

        public string Argument { get; set; }
        public string Value { get; set; }
        public bool Required { get; set; }
        public string Separator { get; set; }
    }

    public class ToolSwitch
    {
        public ToolSwitch() { }

        public ToolSwitch(ToolSwitchType toolType)
        {
            Type = toolType;
        }

        public ToolSwitchType Type { get; set; }
        public string Name { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Description { get; set; } = "";
        public string SwitchValue { get; set; } = "";
        public string ReverseSwitchValue { get; set; } = "";
        public string Separator { get; set; } = "";
        public string Value { get; set; } = "";
        public bool BooleanValue { get; set; } = true;
        public int Number { get; set; }
        public bool IsValid { get; set; }
        public bool MultiValues { get; set; }
        public bool Required { get; set; }
        public string[] StringList { get; set; }
        public ITaskItem[] TaskItemArray { get; set; }
        public ArrayList ArgumentRelationList { get; set; } = new ArrayList();
        public LinkedList<string> Parents { get; } = new LinkedList<string>();
        /// <summary>Pairs (this switch, its opposite): when AdditionalOptions holds the opposite,
        /// this switch is left out.</summary>
        public LinkedList<KeyValuePair<string, string>> Overrides { get; } = new LinkedList<KeyValuePair<string, string>>();
    }
}
