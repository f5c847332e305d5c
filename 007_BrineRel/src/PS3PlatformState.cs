using System.Windows.Forms;
using EnvDTE80;

namespace BrineRel
{
    /// <summary>The rest of PS3Platform: its name and the IDE objects it keeps.</summary>
    partial class PS3Platform
    {
        public const string PLATFORM = "PS3";

        private static DTE2 _dte;
        private static IWin32Window _idewindow;
    }

    /// <summary>The rest of PS3Debug: the debugger session and the search paths of the last launch.</summary>
    partial class PS3Debug
    {
        private externaldebuggerLib.PS3DebugSession _ps3dbg;

        private string PrxSearchPaths { get; set; }
        private string SpuSearchPaths { get; set; }
    }

    /// <summary>The rest of PS3Execute: the running ps3run and the pane its output goes to.</summary>
    partial class PS3Execute
    {
        private const string OUTPUTPANE = "PS3 TTY";
        private System.Diagnostics.Process _runProc;
    }

    /// <summary>The rest of NGPExecute: the running psp2run and the pane its output goes to.</summary>
    partial class NGPExecute
    {
        private const string OUTPUTPANE = "PSVita TTY";
        private System.Diagnostics.Process _runProc;
    }
}
