using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using EnvDTE80;

namespace BrineRel
{
    using System.IO;
    using Microsoft.VisualStudio.CommandBars;
    using EnvDTE;
    using Microsoft.VisualStudio.VCProjectEngine;
    /// <summary>
    /// Callback the host passes to providers so they can register a command. Offset, bitmap and
    /// toolbar are optional, so a plain registration needs only name, description and command bar.
    /// The return value reports whether the command was added.
    /// </summary>
    public delegate bool AddCommandDelegate(string name, string desc, CommandBar commandBar, int offset = 0, string bitmap = null, bool toolbar = false);

    /// <summary>
    /// All commands issued must be sent down to a platform provider
    /// that handles the build of the platform
    /// </summary>    
    public interface IPlatformInfo
        : IPlatformCommands,
          IPlatformUtility
    {
        /// <summary>
        /// get the platform name
        /// </summary>
        String PlatformName { get; }

        /// <summary>
        /// return whether the passed Configuration is supported by 
        /// this platform
        /// </summary>
        /// <param name="Config">Active configuration</param>
        /// <returns>true if supported</returns>
        Boolean IsPlatformConfiguration(Configuration Config);

        /// <summary>
        /// Matches a platform by its name string, unlike IsPlatformConfiguration, which checks a
        /// whole Configuration.
        /// </summary>
        Boolean IsPlatform(String platform);

        /// <summary>
        /// Whether the platform is installed.
        /// </summary>
        Boolean IsInstalled { get; }

        /// <summary>
        /// return the debugger interface for this platform
        /// </summary>
        IPlatformDebugger Debugger { get; }

        /// <summary>
        /// return the executer interface for this platform
        /// </summary>
        IPlatformExecuter Executer { get; }

        /// <summary>
        /// return the about box information for this platform
        /// </summary>
        IAboutInfo AboutInfo { get; }
    }

    /// <summary>
    /// All commands issued must be sent down to a platform provider
    /// that handles the build of the platform
    /// </summary>
    public interface IPlatformInfoEx : 
        IPlatformInfo,
        IPlatformCommands,
        IPlatformUtility
    {
        /// <summary>
        /// initialise the platform - this is required in V10
        /// </summary>
        /// <param name="dte"></param>
        /// <returns></returns>
        Boolean Init(DTE2 Dte, ResourceManager SharedResources);

        /// <summary>
        /// called when solution is closed or when VSI closes
        /// to let the platform close and write files as needed
        /// </summary>
        void Closing();
    }

    /// <summary>
    /// Selects how IPlatformDebugger.Start begins a session. RUNTOCURSOR is the one case that needs
    /// the FileCursorPosition argument.
    /// </summary>
    public enum DebugType { START, STEPINTO, STEPOVER, RUNTOCURSOR };

    /// <summary>
    /// a platform's implementation of debugging
    /// </summary>
    public interface IPlatformDebugger
    {
        /// <summary>
        /// whether the debugger is running
        /// </summary>
        bool IsDebuggerRunning { get; }

        /// <summary>
        /// Attempt to start a debug within the environment
        /// </summary>
        /// <param name="config">Configuration of run</param>
        /// <param name="type">Type of run to start</param>
        /// <param name="cursor">Optional: runto location if needed</param>
        /// <returns>true if started</returns>
        Boolean Start(EnvDTE.Configuration config, DebugType type, FileCursorPosition cursor);

        /// <summary>
        /// project is built outside VS studio, you need to load it somehow..
        /// </summary>
        /// <param name="paths">paths to OBJ file to load</param>
        void ObjectModuleLoad(System.Collections.Generic.List<string> paths);
    }

    /// <summary>
    /// a platform's implementation of an program runner
    /// </summary>
    public interface IPlatformExecuter
    {
        /// <summary>
        /// Run the program
        /// </summary>
        /// <param name="config">Active configuration</param>
        /// <param name="captureout">capture the output</param>
        void Run(EnvDTE.Configuration config, bool captureout);
    }

    /// <summary>
    /// all commands sent through VSI service
    /// </summary>
    public interface IPlatformCommands
    {
        /// <summary>
        /// A list of commands supported by this platform, this will 
        /// return any list of commands handled by the context sensitive handlers
        /// </summary>
        /// <param name="AddToUi">Add a toolbar image</param>
        /// <param name="AddCommand">AddCommand helper for VSI</param>
        /// <returns></returns>
        Boolean AddSupportedCommands(Boolean AddToUi, AddCommandDelegate AddCommand);

        /// <summary>
        /// A list of commands with bitmaps to add the toolbar projects with
        /// </summary>
        /// <param name="VsiToolBar">Toolbar to add to</param>
        /// <param name="AddCommand">AddCommand helper for VSI</param>
        /// <returns></returns>
        Boolean AddToolbarCommands(CommandBar VsiToolBar, AddCommandDelegate AddCommand);

        /// <summary>
        /// return true if the string command is supported by this platform.
        /// </summary>
        /// <param name="Cmd">Command to check</param>
        /// <returns>true if handede</returns>
        Boolean IsSupportedCommand(String Cmd);

        /// <summary>
        /// Issued when DTE queries a command for the dropdown
        /// </summary>
        /// <param name="Cmd">command issued</param>
        /// <param name="Building">true if we are busy building automate commands</param>
        /// <returns>status (int enabled, supported, etc</returns>
        vsCommandStatus QueryCommandStatus(String Cmd, Boolean Building);

        /// <summary>
        /// return true if the command can be issued now
        /// </summary>
        /// <param name="Cmd">Command to check</param>
        /// <param name="Config">configuration required</param>
        /// <returns>true if the command can be run</returns>
        Boolean CanIssueCommand(String Cmd, out Configuration Config, out bool exclusiveCommand);

        /// <summary>
        /// return true if the command must have a debugger stopped
        /// </summary>
        /// <param name="Cmd">Command to check</param>
        /// <param name="Config">configuration being used</param>
        /// <returns>true if the command must have debugger stopped</returns>
        Boolean IsDebuggingDependentCommand(String Cmd, Configuration Config); 

        /// <summary>
        /// true if command must have supported compilation state for this project
        /// </summary>
        /// <param name="Cmd"></param>
        /// <param name="Config"></param>
        /// <returns></returns>
        Boolean IsCompilationDependentCommand(String Cmd, Configuration Config); 

        /// <summary>
        /// Handle a passed command issued by the VSI to the platform providers
        /// </summary>
        /// <param name="Cmd">Command passed from VSI</param>
        /// <param name="Config"></param>
        /// <param name="varIn"></param>
        /// <param name="varOut"></param>
        /// <returns></returns>
        Boolean HandleCommand(String Cmd, Configuration Config, ref object varIn, ref object varOut);
    }

    /// <summary>
    /// utilities
    /// </summary>
    public interface IPlatformUtility
    {
        /// <summary>
        /// return whether debug is okay
        /// </summary>
        /// <param name="Config">Configuration to test</param>
        /// <param name="Error">Error text if cannot debug</param>
        /// <returns>true if can debug</returns>
        Boolean IsDebuggableConfiguration(Configuration Config, out String Error);

        /// <summary>
        /// retrieve the platform's output file to run/debug
        /// </summary>
        /// <param name="Config">Configuration in use</param>
        /// <returns>filepath of platform's executable/process</returns>
        String GetDebugExecutablePath(Configuration Config);

        /// <summary>
        /// Retrieve the path to the pre-processed file
        /// </summary>
        /// <param name="vcfileconf">file VCFileConfiguration</param>
        /// <returns>preprocessed filename</returns>
        String GetPreprocessedFileName(VCFileConfiguration vcfileconf);

        /// <summary>
        /// generate the dissamble for a built filename
        /// </summary>
        /// <param name="vcfileconf">file VCFileConfiguration</param>
        /// <param name="DissasemblyFile">string to contain the assembly text</param>
        /// <returns>true if disassembly generated</returns>
        Boolean GetSnBinDisassembly(VCFileConfiguration vcfileconf, out String DissasemblyFile);

        /// <summary>
        /// return whether the filebuild is up-to-date
        /// </summary>
        /// <param name="Config">Configuration to test</param>
        /// <returns>true if up-to-date</returns>
        Boolean IsUpToDateConfiguration(Configuration Config);
    }

    /// <summary>
    /// About-box details a platform supplies: the categories to show, the tools listed under each
    /// category, and an optional help file name.
    /// </summary>
    public interface IAboutInfo
    {
        /// <summary>
        /// return the categories required to be displayed
        /// for instance (ie "About...", "Tools")
        /// </summary>
        String[] AboutToolCategories { get; }

        /// <summary>
        /// return each tool required scanned for MenuCategory
        /// </summary>
        /// <param name="category">requested category</param>
        /// <returns>list of informations</returns>
        IAboutToolInfo[] GetAboutToolList(String category);

        /// <summary>
        /// Provided if platform would like help filename to be added
        /// </summary>
        String HelpFileName { get; }
    }

    /// <summary>
    /// One tool entry in the about box. Every member except Text is settable, so the tool's details
    /// can be filled in after the object is created.
    /// </summary>
    public interface IAboutToolInfo
    {
        /// <summary>
        /// name of the tool
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// path of file 
        /// </summary>
        string Path { get; set; }
        /// <summary>
        /// is it an optional tool
        /// </summary>
        bool Optional { get; set; }
        /// <summary>
        /// wasit found originally
        /// </summary>
        bool Found { get; set; }
        /// <summary>
        /// versionstring
        /// </summary>
        String Version { get; set; }

        /// <summary>
        /// Read-only display text for the tool. It has no setter, unlike the other members.
        /// </summary>
        String Text { get; }
    }
}
