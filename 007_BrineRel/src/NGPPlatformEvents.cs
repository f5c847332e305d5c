/*
 * Gives the platform its name and keeps the IDE, add-in site and debugger objects in fields. It
 * also hooks the DTE startup event and the solution open and close events to the class's handlers.
 * Both hook methods read the static _dte, so it must be set before either is called.
 */
using System;
using EnvDTE;
using EnvDTE80;

namespace BrineRel
{
    /// <summary>The rest of NGPPlatform: its name, shared state and the IDE events it hooks.</summary>
    partial class NGPPlatform
    {
        public const string PLATFORM = "PSVita";

        private static DTE2 _dte;
        private static BELRAVEL.IVSIAddinSite _package;
        private static bool _prodginstalled = false;
        private NGPDebug _ngpdbg;
        /// <summary>
        /// The event objects stay in fields because an EnvDTE events object with no reference can
        /// be collected, and its handlers then stop firing.
        /// </summary>
        private DTEEvents _dteEvents;
        private SolutionEvents _solutionEvents;

        private void RegisterForDteEvents()
        {
            _dteEvents = _dte.Events.DTEEvents;
            _dteEvents.OnStartupComplete += new _dispDTEEvents_OnStartupCompleteEventHandler(OnStartupComplete);
        }

        private void RegisterForSolutionEvents()
        {
            _solutionEvents = _dte.Events.SolutionEvents;
            _solutionEvents.Opened += new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
            _solutionEvents.BeforeClosing += new _dispSolutionEvents_BeforeClosingEventHandler(OnBeforeClosing);
            _solutionEvents.AfterClosing += new _dispSolutionEvents_AfterClosingEventHandler(OnAfterClosing);
        }
    }
}
