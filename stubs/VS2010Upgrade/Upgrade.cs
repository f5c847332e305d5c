// Stand-in for the Visual Studio 2010 command line upgrade, "devenv.com <x.sln> /Upgrade", that
// VS10Convert runs on the x_10.sln copy of a VS2005/VS2008 solution. It rewrites the solution in
// place to the 2010 format (header lines, .vcproj -> .vcxproj) and writes, beside each .vcproj it
// lists, a .vcxproj in the shape the 2010 upgrade gives (project configurations, per-configuration
// property groups, ClCompile/Link/Lib/PostBuildEvent settings, file items) and an empty
// .vcxproj.user when there is none. The .vcproj files are left as they are. Exit code 0 on success,
// 1 with a message on bad arguments or input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

static class Upgrade
{
    const string MSBuildNs = "http://schemas.microsoft.com/developer/msbuild/2003";

    static int Main(string[] args)
    {
        // Only a solution path followed by /Upgrade is accepted here; anything else prints the
        // usage line and returns 1. Devenv also accepts a project file in the first place, along
        // with other switches.
        if (args.Length != 2 || !args[1].Equals("/Upgrade", StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine("Usage: devenv.com <solution.sln> /Upgrade");
            return 1;
        }
        try
        {
            UpgradeSolution(LocalPath(args[0]));
            Console.WriteLine("Upgrade complete.");
            return 0;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
        {
            Console.WriteLine("Error: " + e.Message);
            return 1;
        }
    }

    static string LocalPath(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

    static void UpgradeSolution(string sln)
    {
        if (!File.Exists(sln))
            throw new FileNotFoundException("The solution file '" + sln + "' could not be found.");
        string[] lines = File.ReadAllLines(sln);
        int header = Array.FindIndex(lines, l => Regex.IsMatch(l, @"^Microsoft Visual Studio Solution File, Format Version (9|10)\.00$"));
        if (header < 0)
            throw new InvalidDataException("'" + sln + "' is not a VS2005/VS2008 solution file.");
        lines[header] = "Microsoft Visual Studio Solution File, Format Version 11.00";
        var project = new Regex("^(Project\\(\"\\{[^}]+\\}\"\\) = \"[^\"]*\", \")([^\"]+)\\.vcproj(\", \"\\{[^}]+\\}\")$");
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].StartsWith("# Visual Studio 200"))
                lines[i] = "# Visual Studio 2010";
            Match m = project.Match(lines[i]);
            if (m.Success)
            {
                string vcproj = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(sln)), LocalPath(m.Groups[2].Value) + ".vcproj");
                UpgradeProject(vcproj);
                lines[i] = m.Groups[1].Value + m.Groups[2].Value + ".vcxproj" + m.Groups[3].Value;
            }
        }
        File.WriteAllText(sln, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(true));
        Console.WriteLine("Upgraded solution: " + sln);
    }

    // --- one project ---

    static XmlDocument doc;

    static XmlElement Add(XmlNode parent, string name, string text = null, string condition = null)
    {
        XmlElement e = doc.CreateElement(name, MSBuildNs);
        if (condition != null)
            e.SetAttribute("Condition", condition);
        if (text != null)
            e.InnerText = text;
        parent.AppendChild(e);
        return e;
    }

    static string Cond(string config) => "'$(Configuration)|$(Platform)'=='" + config + "'";

    static string Attr(XmlNode node, string name) => node?.Attributes?[name]?.Value;

    static XmlNode Tool(XmlNode config, string name) => config.SelectSingleNode("Tool[@Name='" + name + "']");

    static string Macros(string value) => value.Replace("$(ConfigurationName)", "$(Configuration)").Replace("$(PlatformName)", "$(Platform)");

    static void UpgradeProject(string vcproj)
    {
        var source = new XmlDocument();
        try
        {
            source.Load(vcproj);
        }
        catch (XmlException e)
        {
            throw new InvalidDataException("'" + vcproj + "' could not be read: " + e.Message);
        }
        XmlElement vs = source.DocumentElement;
        if (vs.Name != "VisualStudioProject")
            throw new InvalidDataException("'" + vcproj + "' is not a Visual C++ project file.");
        XmlNodeList configs = vs.SelectNodes("Configurations/Configuration");

        doc = new XmlDocument();
        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
        XmlElement project = doc.CreateElement("Project", MSBuildNs);
        project.SetAttribute("DefaultTargets", "Build");
        project.SetAttribute("ToolsVersion", "4.0");
        doc.AppendChild(project);

        XmlElement pcs = Add(project, "ItemGroup");
        pcs.SetAttribute("Label", "ProjectConfigurations");
        foreach (XmlNode c in configs)
        {
            string[] parts = Attr(c, "Name").Split('|');
            XmlElement pc = Add(pcs, "ProjectConfiguration");
            pc.SetAttribute("Include", Attr(c, "Name"));
            Add(pc, "Configuration", parts[0]);
            Add(pc, "Platform", parts[1]);
        }

        XmlElement globals = Add(project, "PropertyGroup");
        globals.SetAttribute("Label", "Globals");
        Add(globals, "ProjectGuid", Attr(vs, "ProjectGUID"));
        Add(globals, "RootNamespace", Attr(vs, "RootNamespace") ?? Attr(vs, "Name"));
        if (Attr(vs, "Keyword") != null)
            Add(globals, "Keyword", Attr(vs, "Keyword"));
        Add(project, "Import").SetAttribute("Project", @"$(VCTargetsPath)\Microsoft.Cpp.Default.props");

        foreach (XmlNode c in configs)
        {
            XmlElement pg = Add(project, "PropertyGroup", null, Cond(Attr(c, "Name")));
            pg.SetAttribute("Label", "Configuration");
            Add(pg, "ConfigurationType", Map("ConfigurationType", Attr(c, "ConfigurationType") ?? "1"));
            if (Attr(c, "CharacterSet") != null)
                Add(pg, "CharacterSet", Map("CharacterSet", Attr(c, "CharacterSet")));
        }
        Add(project, "Import").SetAttribute("Project", @"$(VCTargetsPath)\Microsoft.Cpp.props");
        Add(project, "ImportGroup").SetAttribute("Label", "ExtensionSettings");
        foreach (XmlNode c in configs)
        {
            XmlElement ig = Add(project, "ImportGroup", null, Cond(Attr(c, "Name")));
            ig.SetAttribute("Label", "PropertySheets");
            XmlElement user = Add(ig, "Import");
            user.SetAttribute("Project", @"$(UserRootDir)\Microsoft.Cpp.$(Platform).user.props");
            user.SetAttribute("Condition", @"exists('$(UserRootDir)\Microsoft.Cpp.$(Platform).user.props')");
            user.SetAttribute("Label", "LocalAppDataPlatform");
            // Only the references are rewritten to point at .props files. The 2010 upgrade also
            // converts the .vsprops sheets themselves into .props files, and this stub writes no
            // such files.
            foreach (string sheet in (Attr(c, "InheritedPropertySheets") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                Add(ig, "Import").SetAttribute("Project", sheet.Replace(@"$(VCInstallDir)VCProjectDefaults\UpgradeFrom", "$(VCTargetsPath)Microsoft.CPP.UpgradeFrom")
                                                              .Replace("UpgradeFromVC71.vsprops", "UpgradeFromVC71.props").Replace(".vsprops", ".props"));
        }
        Add(project, "PropertyGroup").SetAttribute("Label", "UserMacros");
        XmlElement dirs = Add(project, "PropertyGroup");
        Add(dirs, "_ProjectFileVersion", "10.0.30319.1");
        foreach (XmlNode c in configs)
            foreach (var dir in new[] { ("OutputDirectory", "OutDir"), ("IntermediateDirectory", "IntDir") })
                if (Attr(c, dir.Item1) != null)
                    Add(dirs, dir.Item2, Macros(Attr(c, dir.Item1)).TrimEnd('\\') + "\\", Cond(Attr(c, "Name")));

        foreach (XmlNode c in configs)
        {
            XmlElement idg = Add(project, "ItemDefinitionGroup", null, Cond(Attr(c, "Name")));
            ToolSettings(Tool(c, "VCCLCompilerTool"), Add(idg, "ClCompile"), null);
            if (Tool(c, "VCLinkerTool") != null)
                ToolSettings(Tool(c, "VCLinkerTool"), Add(idg, "Link"), null);
            if (Tool(c, "VCLibrarianTool") != null)
                ToolSettings(Tool(c, "VCLibrarianTool"), Add(idg, "Lib"), null);
            foreach (string step in new[] { "PreBuildEvent", "PostBuildEvent" })
            {
                XmlNode tool = Tool(c, "VC" + step + "Tool");
                if (!string.IsNullOrEmpty(Attr(tool, "CommandLine")))
                {
                    XmlElement e = Add(idg, step);
                    Add(e, "Command", Attr(tool, "CommandLine"));
                    if (Attr(tool, "Description") != null)
                        Add(e, "Message", Attr(tool, "Description"));
                }
            }
        }

        var groups = new Dictionary<string, XmlElement>();
        // Files nested in Filter folders are gathered into one flat list by the "//" path. The
        // 2010 upgrade keeps that folder layout in a .vcxproj.filters file beside the project,
        // which this stub never writes.
        foreach (XmlNode file in vs.SelectNodes("Files//File"))
        {
            string include = Attr(file, "RelativePath");
            if (include.StartsWith(".\\"))
                include = include.Substring(2);
            string kind = ItemType(Path.GetExtension(include).ToLowerInvariant());
            if (!groups.ContainsKey(kind))
                groups[kind] = Add(project, "ItemGroup");
            XmlElement item = Add(groups[kind], kind);
            item.SetAttribute("Include", include);
            foreach (XmlNode fc in file.SelectNodes("FileConfiguration"))
            {
                string cond = Cond(Attr(fc, "Name"));
                if (Attr(fc, "ExcludedFromBuild") == "true")
                    Add(item, "ExcludedFromBuild", "true", cond);
                if (kind == "ClCompile")
                    ToolSettings(Tool(fc, "VCCLCompilerTool"), item, cond);
            }
        }
        Add(project, "Import").SetAttribute("Project", @"$(VCTargetsPath)\Microsoft.Cpp.targets");
        Add(project, "ImportGroup").SetAttribute("Label", "ExtensionTargets");

        string vcxproj = Path.ChangeExtension(vcproj, ".vcxproj");
        Save(doc, vcxproj);
        if (!File.Exists(vcxproj + ".user"))
        {
            var user = new XmlDocument();
            user.AppendChild(user.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = user.CreateElement("Project", MSBuildNs);
            root.SetAttribute("ToolsVersion", "4.0");
            user.AppendChild(root);
            Save(user, vcxproj + ".user");
        }
        Console.WriteLine("Converted project: " + vcproj + " -> " + vcxproj);
    }

    static string ItemType(string extension)
    {
        switch (extension)
        {
            case ".c": case ".cc": case ".cpp": case ".cxx": return "ClCompile";
            case ".h": case ".hh": case ".hpp": case ".hxx": return "ClInclude";
            case ".rc": return "ResourceCompile";
            default: return "None";
        }
    }

    // Tool attribute -> MSBuild metadata. Lists get the 2010 inheritance macro appended, numbered
    // enumerations become their 2010 names; anything else is carried over as it stands.
    static readonly Dictionary<string, string> Inherit = new Dictionary<string, string>
    {
        { "AdditionalOptions", " %(AdditionalOptions)" },
        { "PreprocessorDefinitions", ";%(PreprocessorDefinitions)" },
        { "AdditionalIncludeDirectories", ";%(AdditionalIncludeDirectories)" },
        { "ForcedIncludeFiles", ";%(ForcedIncludeFiles)" },
        { "ForcedUsingFiles", ";%(ForcedUsingFiles)" },
        { "AdditionalDependencies", ";%(AdditionalDependencies)" },
        { "AdditionalLibraryDirectories", ";%(AdditionalLibraryDirectories)" },
        { "DisableSpecificWarnings", ";%(DisableSpecificWarnings)" },
    };

    static readonly Dictionary<string, string[]> Enums = new Dictionary<string, string[]>
    {
        { "ConfigurationType", new[] { "Makefile", "Application", "DynamicLibrary", "", "StaticLibrary", "", "", "", "", "", "Utility" } },
        { "CharacterSet", new[] { "NotSet", "Unicode", "MultiByte" } },
        { "Optimization", new[] { "Disabled", "MinSpace", "MaxSpeed", "Full" } },
        { "WarningLevel", new[] { "TurnOffAllWarnings", "Level1", "Level2", "Level3", "Level4" } },
        { "DebugInformationFormat", new[] { "", "OldStyle", "", "ProgramDatabase", "EditAndContinue" } },
        { "RuntimeLibrary", new[] { "MultiThreaded", "MultiThreadedDebug", "MultiThreadedDLL", "MultiThreadedDebugDLL" } },
        { "BasicRuntimeChecks", new[] { "Default", "StackFrameRuntimeCheck", "UninitializedLocalUsageCheck", "EnableFastChecks" } },
        { "UsePrecompiledHeader", new[] { "NotUsing", "Create", "Use" } },
        { "CompileAs", new[] { "Default", "CompileAsC", "CompileAsCpp" } },
        { "LinkIncremental", new[] { "", "false", "true" } },
        { "SubSystem", new[] { "NotSet", "Console", "Windows" } },
        { "TargetMachine", new[] { "NotSet", "MachineX86" } },
    };

    static string Map(string name, string value)
    {
        // A number outside its table is written as the bare number, and so is a setting with no
        // table. The entries held as "" give an empty value, for example ConfigurationType 3 or
        // DebugInformationFormat 2. The 2010 upgrade writes a name for each enumerated setting it
        // converts.
        if (Enums.TryGetValue(name, out string[] names) && int.TryParse(value, out int n) && n >= 0 && n < names.Length)
            return names[n];
        return value;
    }

    static void ToolSettings(XmlNode tool, XmlElement target, string condition)
    {
        if (tool == null)
            return;
        foreach (XmlAttribute a in tool.Attributes)
        {
            if (a.Name == "Name")
                continue;
            string name = a.Name == "UsePrecompiledHeader" ? "PrecompiledHeader" : a.Name;
            string value = Macros(Map(a.Name, a.Value));
            if (name == "AdditionalDependencies")
                value = string.Join(";", value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (Inherit.TryGetValue(name, out string inherit))
            {
                if (value.Trim() == "")
                    continue;
                value = value.TrimEnd(';') + inherit;
            }
            Add(target, name, value, condition);
        }
    }

    // As the 2010 IDE writes its project files: UTF-8 with a byte order mark, two-space indent, and
    // carriage returns inside values kept as character references.
    static void Save(XmlDocument d, string path)
    {
        var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(true), Indent = true, IndentChars = "  ", NewLineChars = "\r\n", NewLineHandling = NewLineHandling.Entitize };
        using (XmlWriter w = XmlWriter.Create(path, settings))
            d.Save(w);
    }
}
