// Part of the IDE stand-in (see Program.cs): the editor and Solution Explorer side of the IDE: open
// documents and the active one with its caret (ItemOperations.OpenFile, /Edit), the items selected in
// Solution Explorer (/Select), the startup project (/StartupProject), and DTE.GetObject("VCProjects")
// for the VC project engine. /WaitFor lets the IDE idle until an Output pane shows a text, as a user
// waits for a program's output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VisualStudioStandIn
{
    /// <summary>What the user has open and selected.</summary>
    class EditorModel
    {
        public List<DocumentModel> Docs { get; } = new List<DocumentModel>();
        public DocumentModel Active { get; set; }
        public List<VCFileModel> Selected { get; } = new List<VCFileModel>();

        public EditorModel()
        {
            Builder.SelectedFiles = () => Selected.Select(f => Tuple.Create(f.Project, f.FullPath));   // what Build.Compile compiles
        }

        /// <summary>Opens a file in an editor (or activates it when open), caret at the given line and column.</summary>
        public DocumentModel Open(string file, int line = 1, int column = 1)
        {
            string path = File.Exists(file) ? file : file.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path)) throw new FileNotFoundException("The file " + file + " does not exist.", file);
            path = Path.GetFullPath(path);
            DocumentModel doc = Docs.FirstOrDefault(d => d.FullName == path);
            if (doc == null) Docs.Add(doc = new DocumentModel(this, path));
            doc.Line = line;
            doc.Column = column;
            Active = doc;
            Console.WriteLine("[IDE] opened file " + path + " (" + File.ReadAllLines(path).Length + " lines), caret at " + line + "," + column);
            return doc;
        }

        // /Edit <file>[:<line>[:<column>]]
        public static void Edit(string arg)
        {
            Match m = Regex.Match(arg, @"^(.*?)(?::(\d+))?(?::(\d+))?$");
            Program.Ide.Editor.Open(m.Groups[1].Value, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1,
                                    m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 1);
        }

        // /Select "<file>[;<file>...]": files of the solution's projects, relative to the solution folder or full.
        public static void Select(string arg)
        {
            var ide = Program.Ide;
            ide.Editor.Selected.Clear();
            string dir = Path.GetDirectoryName(ide.TheSolution.FullName);
            foreach (string name in arg.Split(';').Where(s => s.Trim() != ""))
            {
                string full = Path.GetFullPath(Path.Combine(dir, name.Trim().Replace('\\', Path.DirectorySeparatorChar)));
                VCFileModel file = ide.TheSolution.ProjectList.SelectMany(p => p.VC.FileList).FirstOrDefault(f => f.FullPath == full);
                if (file == null) throw new ArgumentException("No project of the solution holds " + name);
                ide.Editor.Selected.Add(file);
            }
            Console.WriteLine("[IDE] selected " + string.Join(", ", ide.Editor.Selected.Select(f => f.FullPath)));
        }

        // /StartupProject <name>: the project the IDE starts; an empty name leaves the solution without one.
        public static void SetStartup(string name)
        {
            var solution = Program.Ide.TheSolution;
            solution.StartupProjectName = name == "" ? "" : solution.Projects.Item(name).UniqueName;
            Console.WriteLine("[IDE] startup project: " + (name == "" ? "none" : solution.StartupProjectName));
        }

        // /WaitFor <text>: the IDE stays idle until an Output pane shows the text (at most 60 s).
        public static void WaitFor(string text)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!Program.Ide.Output.Panes.Any(p => p.Text.ToString().Contains(text)))
            {
                if (DateTime.Now > end) throw new TimeoutException("No Output pane showed \"" + text + "\".");
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>DTE.ActiveSolutionProjects: the projects of the selected items, else the startup project.</summary>
        public object SelectedProjects(SolutionModel solution)
        {
            if (Selected.Count == 0) return solution.SelectedProjects();
            return Selected.Select(f => f.Project).Distinct().Select(p => Com.Wrap<Project>(p)).ToArray();
        }
    }

    [Com(typeof(Document))]
    class DocumentModel
    {
        private readonly EditorModel _editor;
        public DocumentModel(EditorModel editor, string path) { _editor = editor; FullName = path; }
        public string FullName { get; }
        public string Name { get { return System.IO.Path.GetFileName(FullName); } }
        public string Path { get { return System.IO.Path.GetDirectoryName(FullName) + System.IO.Path.DirectorySeparatorChar; } }
        public bool Saved { get { return true; } }
        public int Line { get; set; }
        public int Column { get; set; }
        public void Save(string FileName = "") { }
        public void Activate() { _editor.Active = this; }
        public object Object(string ModelKind = "") { return ModelKind == "TextDocument" ? new TextDocumentModel(this) : null; }
    }

    [Com(typeof(TextDocument))]
    class TextDocumentModel
    {
        private readonly DocumentModel _doc;
        public TextDocumentModel(DocumentModel doc) { _doc = doc; }
        public DocumentModel Parent { get { return _doc; } }
        public CaretModel Selection { get { return new CaretModel(_doc); } }
    }

    /// <summary>The caret: an empty selection at the document's line and column.</summary>
    [Com(typeof(TextSelection), typeof(VirtualPoint))]
    class CaretModel
    {
        private readonly DocumentModel _doc;
        public CaretModel(DocumentModel doc) { _doc = doc; }
        public int TopLine { get { return _doc.Line; } }
        public int BottomLine { get { return _doc.Line; } }
        public int Line { get { return _doc.Line; } }
        public int LineCharOffset { get { return _doc.Column; } }
        public CaretModel AnchorPoint { get { return this; } }
        public CaretModel ActivePoint { get { return this; } }
        public bool IsEmpty { get { return true; } }
    }

    [Com(typeof(Documents))]
    class DocumentList : IEnumerable
    {
        private readonly EditorModel _editor;
        public DocumentList(EditorModel editor) { _editor = editor; }
        public int Count { get { return _editor.Docs.Count; } }
        public IEnumerator GetEnumerator() { return _editor.Docs.ToList().GetEnumerator(); }
    }

    /// <summary>ItemOperations: OpenFile opens the file in an editor and makes it the active document.</summary>
    [Com(typeof(ItemOperations))]
    class FileOpener
    {
        private readonly EditorModel _editor;
        public FileOpener(EditorModel editor) { _editor = editor; }
        public DocumentModel OpenFile(string FileName, string ViewKind = "{00000000-0000-0000-0000-000000000000}")
        {
            return _editor.Open(FileName);
        }
    }

    /// <summary>Solution Explorer's selection (DTE.SelectedItems).</summary>
    [Com(typeof(SelectedItems))]
    class SelectionList : IEnumerable
    {
        private readonly List<SelectedFile> _items;
        public SelectionList(EditorModel editor) { _items = editor.Selected.Select(f => new SelectedFile(f)).ToList(); }
        public int Count { get { return _items.Count; } }
        public SelectedFile Item(object index) { return index is int n ? _items[n - 1] : _items.First(i => i.Name == index.ToString()); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    [Com(typeof(SelectedItem))]
    class SelectedFile
    {
        private readonly VCFileModel _file;
        public SelectedFile(VCFileModel file) { _file = file; }
        public string Name { get { return _file.Name; } }
        public FileItem ProjectItem { get { return new FileItem(_file); } }
        public object Project { get { return null; } }
    }

    [Com(typeof(ProjectItem))]
    class FileItem
    {
        private readonly VCFileModel _file;
        public FileItem(VCFileModel file) { _file = file; }
        public string Name { get { return _file.Name; } }
        public object Object { get { return _file; } }
        public ProjectModel ContainingProject { get { return _file.Project; } }
        public short FileCount { get { return 1; } }
        public string get_FileNames(short index) { return _file.FullPath; }
    }

    /// <summary>DTE.GetObject("VCProjects"): the C++ projects, whose properties hold the VC project engine.</summary>
    [Com(typeof(Projects))]
    class VCProjectsObject : IEnumerable
    {
        private readonly SolutionModel _solution;
        public VCProjectsObject(SolutionModel solution) { _solution = solution; }
        public int Count { get { return _solution.ProjectList.Count; } }
        public IEnumerator GetEnumerator() { return _solution.ProjectList.ToList().GetEnumerator(); }
        public EngineProperties Properties { get { return new EngineProperties(); } }
    }

    [Com(typeof(Properties))]
    class EngineProperties
    {
        public EngineProperty Item(object index)
        {
            if (index.ToString() != "VCProjectEngine") throw new ArgumentException("Property \"" + index + "\" not found.");
            return new EngineProperty();
        }
        public int Count { get { return 1; } }
    }

    [Com(typeof(Property))]
    class EngineProperty
    {
        public string Name { get { return "VCProjectEngine"; } }
        public object Object { get { return new EngineModel(); } }
        public object Value { get { return Object; } }
    }

    /// <summary>The VC project engine: Evaluate expands $(Name) from the environment, as the engine's global macros.</summary>
    [Com(typeof(VCProjectEngine))]
    class EngineModel
    {
        public string Evaluate(string In)
        {
            return Regex.Replace(In ?? "", @"\$\(([A-Za-z0-9_]+)\)", m => Environment.GetEnvironmentVariable(m.Groups[1].Value) ?? "");
        }
    }
}
