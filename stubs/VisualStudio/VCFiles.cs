// Part of the IDE stand-in (see Program.cs): the source files of a C++ project as the VC project
// engine gives them (VCFile, its VCFileConfiguration per project configuration, the compiler tool
// with the object file it writes) and the tools of a configuration, read from the .vcxproj's
// ClCompile items and item definitions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VisualStudioStandIn
{
    partial class VCProjectModel
    {
        private List<VCFileModel> _files;

        public List<VCFileModel> FileList
        {
            get
            {
                // Read from the .vcxproj once and cached, so later edits to the XML are not seen;
                // only ClCompile items are taken, so headers and other files that Visual Studio's
                // VCProject.Files lists are left out.
                return _files ?? (_files = _project.Xml.Root.Elements(ProjectModel.Ns + "ItemGroup").Elements(ProjectModel.Ns + "ClCompile")
                    .Select(e => new VCFileModel(this, _project, e)).ToList());
            }
        }

        public VCList Files
        {
            get { return new VCList(FileList, (o, key) => ((VCFileModel)o).Name.Equals(key, StringComparison.OrdinalIgnoreCase) || ((VCFileModel)o).FullPath == key); }
        }

        internal VCConfigModel Config(string name)
        {
            return _configs.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }

    partial class VCConfigModel
    {
        /// <summary>VCConfiguration.Tools: the compiler, and for a Makefile configuration the NMake tool.</summary>
        public VCList Tools
        {
            get
            {
                // Visual Studio also gives the linker, librarian and other tools of the
                // configuration, which this list leaves out.
                var tools = new List<object> { new CompilerToolModel(this, null) };
                if (Property("ConfigurationType") == "Makefile") tools.Add(new NMakeToolModel(this));
                return new VCList(tools, (o, key) => o.GetType().Name.StartsWith(key));
            }
        }
    }

    [Com(typeof(VCFile), typeof(VCProjectItem))]
    class VCFileModel
    {
        private readonly VCProjectModel _vcproject;
        public VCFileModel(VCProjectModel vcproject, ProjectModel project, XElement item)
        {
            _vcproject = vcproject;
            Project = project;
            Item = item;
            RelativePath = (string)item.Attribute("Include");
            FullPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project.FullName), RelativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }

        public ProjectModel Project { get; }
        public XElement Item { get; }
        public string RelativePath { get; }
        public string FullPath { get; }
        public string Name { get { return Path.GetFileName(FullPath); } }
        public string Extension { get { return Path.GetExtension(FullPath); } }
        public string ItemType { get { return "ClCompile"; } }
        public object project { get { return _vcproject; } }
        public object Parent { get { return _vcproject; } }

        public VCList FileConfigurations
        {
            get
            {
                var configs = Project.ConfigList.Select(c => new VCFileConfigModel(this, _vcproject.Config(c.FullName))).ToList();
                return new VCList(configs, (o, key) => ((VCFileConfigModel)o).Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    [Com(typeof(VCFileConfiguration))]
    class VCFileConfigModel
    {
        private readonly VCFileModel _file;
        private readonly VCConfigModel _config;
        public VCFileConfigModel(VCFileModel file, VCConfigModel config) { _file = file; _config = config; }

        public string Name { get { return _config.Name; } }
        public object File { get { return _file; } }
        public object ProjectConfiguration { get { return _config; } }
        public object Tool { get { return new CompilerToolModel(_config, _file); } }
        /// <summary>
        /// Always false, whereas Visual Studio reads the file's ExcludedFromBuild setting for the
        /// configuration.
        /// </summary>
        public bool ExcludedFromBuild { get { return false; } }
        public string Evaluate(string In) { return _config.Evaluate(In); }
    }

    /// <summary>The compiler tool of a configuration, or of one file in it (its own metadata first).</summary>
    [Com(typeof(VCCLCompilerTool))]
    class CompilerToolModel
    {
        private readonly VCConfigModel _config;
        private readonly VCFileModel _file;
        public CompilerToolModel(VCConfigModel config, VCFileModel file) { _config = config; _file = file; }

        private string Metadata(string name)
        {
            string own = _file?.Item.Elements(ProjectModel.Ns + name).Where(_config.Applies).Select(e => e.Value).LastOrDefault();
            return own ?? (string)_config.ToolDefinition("CL", false)?.Element(ProjectModel.Ns + name);
        }

        public string ToolName { get { return "CL"; } }
        // The console platforms' default object file name, as the build writes it.
        public string ObjectFile { get { return Metadata("ObjectFileName") ?? "$(IntDir)%(Filename).o"; } }
        public string AdditionalOptions { get { return Metadata("AdditionalOptions") ?? ""; } }
        public string PreprocessorDefinitions { get { return Metadata("PreprocessorDefinitions") ?? ""; } }
    }

    [Com(typeof(VCNMakeTool))]
    class NMakeToolModel
    {
        private readonly VCConfigModel _config;
        public NMakeToolModel(VCConfigModel config) { _config = config; }
        public string ToolName { get { return "NMake"; } }
        public string Output { get { return _config.Evaluate(_config.Property("NMakeOutput") ?? ""); } }
        public string BuildCommandLine { get { return _config.Property("NMakeBuildCommandLine") ?? ""; } }
    }
}
