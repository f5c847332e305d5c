// Part of the IDE stand-in (see Program.cs): the VC project engine objects of a C++ project
// (VCProject, VCConfiguration and its rule property storages), read from the .vcxproj: a rule named
// after a tool (CL, Link, Lib) holds that tool's item definition metadata for the configuration, any
// other rule (ConfigurationGeneral, the debugger rules) the configuration's properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VisualStudioStandIn
{
    [Com(typeof(IVCCollection))]
    class VCList : IEnumerable
    {
        private readonly IList _items;
        private readonly Func<object, string, bool> _match;
        public VCList(IList items, Func<object, string, bool> match) { _items = items; _match = match; }
        public int Count { get { return _items.Count; } }
        public virtual object Item(object index)
        {
            object found = index is int n ? (n >= 1 && n <= _items.Count ? _items[n - 1] : null)
                : _items.Cast<object>().FirstOrDefault(o => _match(o, index.ToString()));
            if (found == null) throw new ArgumentException("\"" + index + "\" not found.");
            return found;
        }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    [Com(typeof(VCProject))]
    partial class VCProjectModel
    {
        private readonly ProjectModel _project;
        private readonly List<VCConfigModel> _configs;

        public VCProjectModel(ProjectModel project)
        {
            _project = project;
            _configs = project.ConfigList.Select(c => new VCConfigModel(project, c)).ToList();
        }

        public string Name { get { return _project.Name; } }
        public string ProjectFile { get { return _project.FullName; } }
        public string ProjectDirectory { get { return Path.GetDirectoryName(_project.FullName) + Path.DirectorySeparatorChar; } }
        public object Object { get { return _project; } }
        public VCList Configurations { get { return new VCList(_configs, (o, key) => ((VCConfigModel)o).Name.Equals(key, StringComparison.OrdinalIgnoreCase)); } }
    }

    [Com(typeof(VCConfiguration))]
    partial class VCConfigModel
    {
        private static readonly string[] ToolRules = { "CL", "Link", "Lib" };
        private readonly ProjectModel _project;
        private readonly ConfigModel _config;

        public VCConfigModel(ProjectModel project, ConfigModel config) { _project = project; _config = config; }

        public string Name { get { return _config.FullName; } }
        public string ConfigurationName { get { return _config.ConfigurationName; } }
        public object project { get { return _project.VC; } }
        public ConfigurationTypes ConfigurationType
        {
            get
            {
                switch (Property("ConfigurationType"))
                {
                    case "Application": return ConfigurationTypes.typeApplication;
                    case "DynamicLibrary": return ConfigurationTypes.typeDynamicLibrary;
                    case "StaticLibrary": return ConfigurationTypes.typeStaticLibrary;
                    case "Makefile": return ConfigurationTypes.typeUnknown;
                    default: return ConfigurationTypes.typeGeneric;
                }
            }
        }

        public VCList Rules
        {
            get
            {
                return new LookupList(name => new RuleModel(this, name));
            }
        }

        public bool UpToDate { get { return Builder.UpToDate(_project, Evaluate("$(TargetPath)")); } }

        // $(Name) macros: the configuration's properties, the IDE's own macros, then the environment.
        public string Evaluate(string In)
        {
            string text = In ?? "";
            for (int depth = 0; depth < 10 && text.Contains("$("); depth++)
                text = Regex.Replace(text, @"\$\(([A-Za-z0-9_]+)\)", m => Macro(m.Groups[1].Value));
            return text;
        }

        private string Macro(string name)
        {
            string value = Property(name);
            if (value != null) return value;
            string dir = Path.GetDirectoryName(_project.FullName) + Path.DirectorySeparatorChar;
            string solutionDir = _project.Solution.IsOpen ? Path.GetDirectoryName(_project.Solution.FullName) + Path.DirectorySeparatorChar : dir;
            switch (name)
            {
                case "ProjectDir": return dir;
                case "ProjectName": return _project.Name;
                case "ProjectPath": return _project.FullName;
                case "ProjectFileName": return Path.GetFileName(_project.FullName);
                case "SolutionDir": return solutionDir;
                case "SolutionPath": return _project.Solution.FullName;
                case "SolutionName": return Path.GetFileNameWithoutExtension(_project.Solution.FullName);
                case "Configuration": case "ConfigurationName": return _config.ConfigurationName;
                case "Platform": case "PlatformName": return _config.PlatformName;
                case "OutDir": return "$(SolutionDir)$(Platform)" + Path.DirectorySeparatorChar + "$(Configuration)" + Path.DirectorySeparatorChar;
                case "IntDir": return "$(Platform)" + Path.DirectorySeparatorChar + "$(Configuration)" + Path.DirectorySeparatorChar;
                case "TargetName": return "$(ProjectName)";
                case "TargetExt": return Property("ConfigurationType") == "StaticLibrary" ? ".a" : ".elf";
                case "TargetDir": return Full(Evaluate("$(OutDir)"));
                case "TargetPath": return Full(Evaluate("$(OutDir)$(TargetName)$(TargetExt)"));
                case "TargetFileName": return "$(TargetName)$(TargetExt)";
            }
            return Environment.GetEnvironmentVariable(name) ?? "";
        }

        private string Full(string path)
        {
            string local = path.Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(local) ? local : Path.Combine(Path.GetDirectoryName(_project.FullName), local);
        }

        internal bool Applies(XElement e)
        {
            for (; e != null && e.Name.LocalName != "Project"; e = e.Parent)
            {
                string condition = (string)e.Attribute("Condition");
                if (string.IsNullOrEmpty(condition)) continue;
                // Only one 'left'=='right' comparison is understood, with $(Configuration) and
                // $(Platform) filled in on the left; any other condition (!=, and, or, Exists)
                // makes the element count as not applying, where MSBuild would evaluate it.
                Match m = Regex.Match(condition, @"^\s*'([^']*)'\s*==\s*'([^']*)'\s*$");
                if (!m.Success) return false;
                string left = m.Groups[1].Value.Replace("$(Configuration)", _config.ConfigurationName).Replace("$(Platform)", _config.PlatformName);
                if (!left.Equals(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        /// <summary>The unevaluated value a PropertyGroup of this configuration sets last, or null.</summary>
        internal string Property(string name)
        {
            // Only PropertyGroups in the project file itself are read, not imported .props or
            // .targets files, so a property MSBuild would take from an import or a platform
            // default comes back null here.
            return _project.Xml.Root.Elements(ProjectModel.Ns + "PropertyGroup").Elements(ProjectModel.Ns + name)
                .Where(Applies).Select(e => e.Value).LastOrDefault();
        }

        internal XElement ToolDefinition(string rule, bool create)
        {
            string tool = rule == "CL" ? "ClCompile" : rule;
            XElement def = _project.Xml.Root.Elements(ProjectModel.Ns + "ItemDefinitionGroup").Where(Applies).Elements(ProjectModel.Ns + tool).LastOrDefault();
            if (def == null && create)
            {
                var group = new XElement(ProjectModel.Ns + "ItemDefinitionGroup",
                    new XAttribute("Condition", "'$(Configuration)|$(Platform)'=='" + Name + "'"), def = new XElement(ProjectModel.Ns + tool));
                _project.Xml.Root.Add(group);
            }
            return def;
        }

        internal static bool IsToolRule(string rule) { return ToolRules.Contains(rule); }
    }

    [Com(typeof(IVCCollection))]
    class LookupList : VCList
    {
        private readonly Func<string, object> _make;
        public LookupList(Func<string, object> make) : base(new ArrayList(), (o, k) => false) { _make = make; }
        public override object Item(object index) { return _make(index.ToString()); }
    }

    [Com(typeof(IVCRulePropertyStorage))]
    class RuleModel
    {
        private readonly VCConfigModel _config;
        private readonly string _rule;

        public RuleModel(VCConfigModel config, string rule) { _config = config; _rule = rule; }

        public string GetUnevaluatedPropertyValue(string PropertyName)
        {
            if (!VCConfigModel.IsToolRule(_rule)) return _config.Property(PropertyName) ?? "";
            XElement def = _config.ToolDefinition(_rule, false);
            return (string)def?.Element(ProjectModel.Ns + PropertyName) ?? "";
        }

        public string GetEvaluatedPropertyValue(string PropertyName)
        {
            return _config.Evaluate(GetUnevaluatedPropertyValue(PropertyName));
        }

        public void SetPropertyValue(string PropertyName, string PropertyValue)
        {
            // Writing works on tool rules only: a ConfigurationGeneral or debugger property throws
            // here, whereas the VC project engine stores it in the project.
            if (!VCConfigModel.IsToolRule(_rule)) throw new NotImplementedException("IDE stand-in sets tool properties only");
            XElement def = _config.ToolDefinition(_rule, true);
            XElement e = def.Element(ProjectModel.Ns + PropertyName);
            if (e == null) def.Add(new XElement(ProjectModel.Ns + PropertyName, PropertyValue)); else e.Value = PropertyValue;
        }

        public void DeleteProperty(string PropertyName)
        {
            _config.ToolDefinition(_rule, false)?.Element(ProjectModel.Ns + PropertyName)?.Remove();
        }
    }
}
