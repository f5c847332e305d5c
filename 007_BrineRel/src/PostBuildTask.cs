using System;
using EnvDTE;

namespace BrineRel
{
    /// <summary>
    /// Class for describing a task to perform after a sucessful build of a project's configuration.
    /// </summary>
    class PostBuildTask
    {
        /// <summary>
        /// ConfigID and Type are fixed at construction; both have private setters, so a task never
        /// changes after it is created.
        /// </summary>
        public PostBuildTask(string configid, string type)
        {
            ConfigID = configid;
            Type = type;
        }

        public string ConfigID { get; private set; }
        public string Type { get; private set; }

        /// <summary>
        /// Type is held as a string, so these values are not enforced by the constructor.
        /// </summary>
        public enum BuiltinType
        {
            DBGSTART,       // Start debugging the specified executable
            STEPINTO,
            STEPOVER,
            RUNTOCURSOR,
            EXECUTE,        // Ask the debugger to launch the specified executable (don't attach it)
            PREPROCESS,     // Not actually a build task
            DISASSEMBLE     // Not actually a build task
        };
    }
}
