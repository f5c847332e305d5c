// Part of the IDE stand-in (see Program.cs): reads an .AddIn file, loads the add-in class it names
// and calls it as the IDE does (IDTExtensibility2, IDTCommandTarget). An exception the add-in throws
// into the IDE is printed and makes the stand-in's exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EnvDTE;
using Extensibility;

namespace VisualStudioStandIn
{
    class AddInHost
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/AutomationExtensibility";
        private readonly Ide _ide;
        private object _instance;

        public string File { get; }
        public string FriendlyName { get; }
        public string AssemblyPath { get; }
        public string ClassName { get; }
        public int LoadBehavior { get; }
        public bool CommandPreload { get; }
        public bool CommandLineSafe { get; }
        /// <summary>ToolsOptionsPage entries: "Category\SubCategory" -> (assembly, class).</summary>
        public Dictionary<string, Tuple<string, string>> OptionPages { get; } = new Dictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);
        public AddInInstance Instance { get; }

        public AddInHost(string file, Ide ide)
        {
            _ide = ide;
            File = Path.GetFullPath(file);
            XElement root = XDocument.Load(File).Root;
            XElement addin = root.Element(Ns + "Addin");
            string dir = Path.GetDirectoryName(File);
            FriendlyName = (string)addin.Element(Ns + "FriendlyName");
            AssemblyPath = Path.Combine(dir, ((string)addin.Element(Ns + "Assembly")).Trim());
            ClassName = ((string)addin.Element(Ns + "FullClassName")).Trim();
            LoadBehavior = (int?)addin.Element(Ns + "LoadBehavior") ?? 0;
            CommandPreload = (int?)addin.Element(Ns + "CommandPreload") == 1;
            CommandLineSafe = (int?)addin.Element(Ns + "CommandLineSafe") == 1;
            foreach (XElement category in root.Elements(Ns + "ToolsOptionsPage").Elements(Ns + "Category"))
                foreach (XElement sub in category.Elements(Ns + "SubCategory"))
                    OptionPages[(string)category.Attribute("Name") + "\\" + (string)sub.Attribute("Name")] =
                        Tuple.Create(Path.Combine(dir, ((string)sub.Element(Ns + "Assembly")).Trim()), ((string)sub.Element(Ns + "FullClassName")).Trim());
            Instance = new AddInInstance
            {
                ProgID = ClassName, Name = FriendlyName, Description = (string)addin.Element(Ns + "Description"),
                Guid = "{" + GuidFor(ClassName) + "}", SatelliteDllPath = Path.GetDirectoryName(AssemblyPath) + Path.DirectorySeparatorChar,
            };
        }

        // A stable command set GUID per add-in, as the IDE keeps one per add-in.
        private static Guid GuidFor(string progId)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(progId)));
        }

        public bool Loaded { get { return _instance != null; } }

        public void Connect(ext_ConnectMode mode)
        {
            if (_instance == null)
                _instance = Activator.CreateInstance(Assembly.LoadFrom(AssemblyPath).GetType(ClassName, true));
            Instance.Object = _instance;
            Instance.Connected = true;
            Console.WriteLine("[IDE] add-in " + ClassName + ": OnConnection(" + mode + ")");
            Array custom = new object[0];
            Guard("OnConnection", () => ((IDTExtensibility2)_instance).OnConnection(Com.Wrap(_ide), mode, Com.Wrap(Instance), ref custom));
        }

        public void StartupComplete()
        {
            Array custom = new object[0];
            Console.WriteLine("[IDE] add-in " + ClassName + ": OnStartupComplete");
            Guard("OnStartupComplete", () => ((IDTExtensibility2)_instance).OnStartupComplete(ref custom));
        }

        public void BeginShutdown()
        {
            Array custom = new object[0];
            Console.WriteLine("[IDE] add-in " + ClassName + ": OnBeginShutdown");
            Guard("OnBeginShutdown", () => ((IDTExtensibility2)_instance).OnBeginShutdown(ref custom));
        }

        public void Disconnect(ext_DisconnectMode mode)
        {
            Array custom = new object[0];
            Console.WriteLine("[IDE] add-in " + ClassName + ": OnDisconnection(" + mode + ")");
            Guard("OnDisconnection", () => ((IDTExtensibility2)_instance).OnDisconnection(mode, ref custom));
            Instance.Connected = false;
            _instance = null;
        }

        public vsCommandStatus QueryStatus(string command)
        {
            var status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            var target = _instance as IDTCommandTarget;
            if (target != null) Guard("QueryStatus", () => target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text));
            return status;
        }

        public bool Exec(string command, string args)
        {
            bool handled = false;
            object varIn = args, varOut = null;
            var target = _instance as IDTCommandTarget;
            if (target != null) Guard("Exec", () => target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled));
            return handled;
        }

        /// <summary>
        /// Here any exception the add-in throws from a call goes to Program.Fail. Visual Studio
        /// instead reports an add-in that fails in OnConnection with an error dialog that offers to
        /// remove it.
        /// </summary>
        public static void Guard(string where, Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Program.Fail("the add-in threw from " + where + ": " + e);
            }
        }
    }
}
