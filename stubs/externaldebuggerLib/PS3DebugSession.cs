// Stand-in for the PS3 debugger's COM library (externaldebuggerLib): the session object the add-in
// drives. Called members only. It runs no debugger; it prints each request it gets, so a run shows
// what the debugger was asked to load, open or run, and counts as running once a Debug was asked.
// The library comes with the PS3 tools: without them (SN_PS3_PATH unset) the class is not registered.
using System;
using System.Runtime.InteropServices;

namespace externaldebuggerLib
{
    public interface IPS3DebugSession
    {
        void Init(object dte, bool visible, bool reserved);
        bool IsDebuggerRunning();
        void BringWindowToFront();
        void CloseDebugger();
        void OpenFiles(string paths);
        void ObjectModuleLoad(string paths);
        void Debug(string elfPath, bool execute, string projectDir, string debuggerSwitches, string debugArgs, bool clearTty,
                   string fileServingDir, string homeDir, string resetType, string projectFile, string prxPaths, string spuPaths);
    }

    public interface PS3DebugSession : IPS3DebugSession
    {
    }

    [Guid("756F11EA-A486-42AD-A104-579AC5A8CA06")]
    public class PS3DebugSessionClass : PS3DebugSession
    {
        private bool _running;

        public PS3DebugSessionClass()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SN_PS3_PATH")))
                throw new COMException("Class not registered", unchecked((int)0x80040154));
        }

        private static void Say(string text)
        {
            Console.WriteLine("[ps3 debugger] " + text);
        }

        public void Init(object dte, bool visible, bool reserved) { Say("Init(" + visible + ", " + reserved + ")"); }
        public bool IsDebuggerRunning() { return _running; }
        public void BringWindowToFront() { Say("BringWindowToFront()"); }
        public void CloseDebugger() { Say("CloseDebugger()"); _running = false; }
        public void OpenFiles(string paths) { Say("OpenFiles(" + paths + ")"); }
        public void ObjectModuleLoad(string paths) { Say("ObjectModuleLoad(" + paths + ")"); }

        public void Debug(string elfPath, bool execute, string projectDir, string debuggerSwitches, string debugArgs, bool clearTty,
                          string fileServingDir, string homeDir, string resetType, string projectFile, string prxPaths, string spuPaths)
        {
            Say(string.Format("Debug(elf={0}, execute={1}, projdir={2}, switches={3}, args={4}, cleartty={5}, fileserving={6}, home={7}, reset={8}, project={9}, prx={10}, spu={11})",
                elfPath, execute, projectDir, debuggerSwitches, debugArgs, clearTty, fileServingDir, homeDir, resetType, projectFile, prxPaths, spuPaths));
            _running = true;
        }
    }
}
