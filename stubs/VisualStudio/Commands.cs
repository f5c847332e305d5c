// Part of the IDE stand-in (see Program.cs): the IDE's named commands and its command bars
// (menus, context menus and toolbars) with the controls that commands place on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStandIn
{
    [Com(typeof(Commands), typeof(Commands2))]
    class CommandTable : IEnumerable
    {
        public const string IdeCommandSet = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";
        private readonly List<NamedCommand> _commands = new List<NamedCommand>();
        private readonly Ide _ide;
        private int _nextAddInId = 1;

        public CommandTable(Ide ide)
        {
            _ide = ide;
            // The IDE's own commands that add-ins hook, with their command set ids.
            string[] names = {
                "Debug.Start", "Debug.StepInto", "Debug.StepOver", "Debug.RunToCursor", "Debug.StartWithoutDebugging",
                "Debug.StopDebugging", "Build.BuildSolution", "Build.RebuildSolution", "Build.BuildSelection",
                "Build.RebuildSelection", "Build.BuildOnlyProject", "Build.RebuildOnlyProject", "Build.Compile",
                "Build.Cancel", "View.Output", "ClassViewContextMenus.ClassViewProject.Build",
                "ClassViewContextMenus.ClassViewProject.Rebuild", "ClassViewContextMenus.ClassViewProject.Debug.Startnewinstance",
                "ClassViewContextMenus.ClassViewProject.Debug.StepIntonewinstance" };
            // Only these commands are defined here, numbered 1000 upward in list order within the
            // IDE command set, while the IDE itself defines many more commands and gives these
            // ones its own ids in that set.
            for (int i = 0; i < names.Length; i++)
                _commands.Add(new NamedCommand(this, names[i], IdeCommandSet, 1000 + i, null));
        }

        public IEnumerable<NamedCommand> All { get { return _commands; } }

        public NamedCommand Find(string name)
        {
            return _commands.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // Commands.Item: by full name, or by command set GUID and id; unknown names throw as in the IDE.
        public NamedCommand Item(object index, int ID = -1)
        {
            string key = index as string;
            NamedCommand found = ID == -1 || key == null
                ? (key != null ? Find(key) : (index is int n && n >= 1 && n <= _commands.Count ? _commands[n - 1] : null))
                : _commands.FirstOrDefault(c => string.Equals(c.Guid, key, StringComparison.OrdinalIgnoreCase) && c.ID == ID);
            if (found == null) throw new ArgumentException("Command \"" + index + "\" not found.");
            return found;
        }

        public int Count { get { return _commands.Count; } }
        public IEnumerator GetEnumerator() { return _commands.ToList().GetEnumerator(); }

        /// <summary>
        /// MSOButton, ContextUIGUIDs, vsCommandStatusValue and ControlType are ignored in this
        /// stub, whereas the IDE uses them for the button image source, the contexts that enable
        /// the command, its initial status and the kind of control; the bitmap is only kept as
        /// text.
        /// </summary>
        public NamedCommand AddNamedCommand2(AddInInstance AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton,
            object Bitmap, ref object[] ContextUIGUIDs, int vsCommandStatusValue, int CommandStyleFlags, vsCommandControlType ControlType)
        {
            string full = AddInInstance.ProgID + "." + Name;
            if (Find(full) != null) throw new ArgumentException("Command \"" + full + "\" already exists.");
            var command = new NamedCommand(this, full, AddInInstance.Guid, _nextAddInId++, AddInInstance)
            {
                ButtonText = ButtonText, Tooltip = Tooltip,
                Bitmap = Bitmap == null || Bitmap == Type.Missing ? "" : Bitmap.ToString(),
                Style = (vsCommandStyle)CommandStyleFlags,
            };
            _commands.Add(command);
            return command;
        }

        public void Remove(NamedCommand command)
        {
            _commands.Remove(command);
            foreach (CommandBarModel bar in _ide.Bars.AllBars)
                bar.Items.RemoveAll(c => c.Command == command);
        }
    }

    [Com(typeof(Command))]
    class NamedCommand
    {
        private readonly CommandTable _table;

        public NamedCommand(CommandTable table, string name, string guid, int id, AddInInstance addIn)
        {
            _table = table; Name = name; Guid = guid; ID = id; AddIn = addIn;
        }

        public string Name { get; }
        public string Guid { get; }
        public int ID { get; }
        public AddInInstance AddIn { get; }
        public string ButtonText { get; set; }
        public string Tooltip { get; set; }
        public string Bitmap { get; set; }
        public vsCommandStyle Style { get; set; }
        public string LocalizedName { get { return Name; } }
        /// <summary>
        /// Always true in this stub, while the IDE's IsAvailable follows the command's current
        /// status.
        /// </summary>
        public bool IsAvailable { get { return true; } }

        // Command.AddControl: a button for this command at a 1-based position of the bar.
        public ControlModel AddControl(CommandBarModel Owner, int Position = 1)
        {
            var control = new ControlModel(Owner, ButtonText ?? Name) { Command = this };
            int at = Math.Max(0, Math.Min(Position - 1, Owner.Items.Count));
            Owner.Items.Insert(at, control);
            return control;
        }

        public void Delete()
        {
            _table.Remove(this);
        }
    }

    [Com(typeof(CommandBars))]
    class CommandBarSet : IEnumerable
    {
        private readonly List<CommandBarModel> _bars = new List<CommandBarModel>();
        private int _nextRow = 1;

        public CommandBarSet()
        {
            var menuBar = NewBar("MenuBar", MsoBarPosition.msoBarTop, false);
            foreach (string menu in new[] { "File", "Edit", "View", "Project", "Build", "Debug", "Tools", "Window", "Help" })
                menuBar.Items.Add(new ControlModel(menuBar, menu) { Popup = new CommandBarModel(menu, this) });
            var build = menuBar.Find("Build").Popup;
            foreach (string item in new[] { "Build Solution", "Rebuild Solution", "Clean Solution", "Build Selection", "Rebuild Selection" })
                build.Items.Add(new ControlModel(build, item));
            var context = NewBar("Project and Solution Context Menus", MsoBarPosition.msoBarPopup, false);
            foreach (string menu in new[] { "Project", "Solution", "Item" })
                context.Items.Add(new ControlModel(context, menu) { Popup = new CommandBarModel(menu, this) });
            var project = context.Find("Project").Popup;
            foreach (string item in new[] { "Build", "Rebuild", "Clean" })
                project.Items.Add(new ControlModel(project, item));
            project.Items.Add(new ControlModel(project, "Project Only") { Popup = new CommandBarModel("Project Only", this) });
            var itemBar = NewBar("Item", MsoBarPosition.msoBarPopup, false);
            foreach (string item in new[] { "Open", "Compile", "Exclude From Project", "Properties" })
                itemBar.Items.Add(new ControlModel(itemBar, item));
            NewBar("Standard", MsoBarPosition.msoBarTop, true);
            NewBar("Build", MsoBarPosition.msoBarTop, true);
        }

        private CommandBarModel NewBar(string name, MsoBarPosition position, bool visible)
        {
            var bar = new CommandBarModel(name, this) { Position = position, Visible = visible };
            if (position == MsoBarPosition.msoBarTop) bar.RowIndex = _nextRow++;
            _bars.Add(bar);
            return bar;
        }

        public IEnumerable<CommandBarModel> TopBars { get { return _bars; } }

        public IEnumerable<CommandBarModel> AllBars
        {
            get
            {
                var all = new List<CommandBarModel>();
                Action<CommandBarModel> walk = null;
                walk = b => { all.Add(b); foreach (var c in b.Items) if (c.Popup != null) walk(c.Popup); };
                foreach (var b in _bars) walk(b);
                return all;
            }
        }

        public CommandBarModel get_Item(object Index)
        {
            CommandBarModel bar = Index is int n ? (n >= 1 && n <= _bars.Count ? _bars[n - 1] : null)
                : _bars.FirstOrDefault(b => b.Name == Index.ToString());
            if (bar == null) throw new ArgumentException("Command bar \"" + Index + "\" not found.");
            return bar;
        }

        // CommandBars.Add: a new toolbar (temporary ones last for this session only).
        public CommandBarModel Add(object Name, object Position, object MenuBar, object Temporary)
        {
            var position = Position == null || Position == Type.Missing ? MsoBarPosition.msoBarTop : (MsoBarPosition)System.Convert.ToInt32(Position);
            var bar = NewBar(Name.ToString(), position, false);
            if (position != MsoBarPosition.msoBarTop) bar.RowIndex = _nextRow++;
            bar.Temporary = Temporary is bool t && t;
            return bar;
        }

        public void Remove(CommandBarModel bar) { _bars.Remove(bar); }

        public int Count { get { return _bars.Count; } }
        public IEnumerator GetEnumerator() { return _bars.ToList().GetEnumerator(); }
    }

    [Com(typeof(CommandBar))]
    class CommandBarModel
    {
        private readonly CommandBarSet _set;

        public CommandBarModel(string name, CommandBarSet set) { Name = name; _set = set; Enabled = true; }

        public string Name { get; set; }
        public MsoBarPosition Position { get; set; }
        public int RowIndex { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool Temporary { get; set; }
        public List<ControlModel> Items { get; } = new List<ControlModel>();
        public ControlList Controls { get { return new ControlList(this); } }

        public ControlModel Find(string caption)
        {
            return Items.FirstOrDefault(c => c.Caption.Replace("&", "") == caption);
        }

        public void Delete() { _set.Remove(this); }
    }

    [Com(typeof(CommandBarControls))]
    class ControlList : IEnumerable
    {
        private readonly CommandBarModel _bar;
        public ControlList(CommandBarModel bar) { _bar = bar; }

        public int Count { get { return _bar.Items.Count; } }

        public ControlModel get_Item(object Index)
        {
            ControlModel c = Index is int n ? (n >= 1 && n <= _bar.Items.Count ? _bar.Items[n - 1] : null) : _bar.Find(Index.ToString());
            if (c == null) throw new ArgumentException("Control \"" + Index + "\" not found on " + _bar.Name + ".");
            return c;
        }

        public IEnumerator GetEnumerator() { return _bar.Items.ToList().GetEnumerator(); }
    }

    [Com(typeof(CommandBarControl), typeof(CommandBarButton), typeof(CommandBarPopup))]
    class ControlModel
    {
        public ControlModel(CommandBarModel parent, string caption) { Parent = parent; Caption = caption; Visible = Enabled = true; }

        public CommandBarModel Parent { get; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public NamedCommand Command { get; set; }
        public CommandBarModel Popup { get; set; }
        public CommandBarModel CommandBar
        {
            get { if (Popup == null) throw new InvalidCastException(Caption + " is not a popup."); return Popup; }
        }
        public int Index { get { return Parent.Items.IndexOf(this) + 1; } }
        public void Delete() { Parent.Items.Remove(this); }
    }

    [Com(typeof(AddIn))]
    class AddInInstance
    {
        public string ProgID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Guid { get; set; }
        public string SatelliteDllPath { get; set; }
        public bool Connected { get; set; }
        public object Object { get; set; }
    }
}
