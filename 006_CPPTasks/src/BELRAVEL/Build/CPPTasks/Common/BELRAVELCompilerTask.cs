using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Security.Permissions;

using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Build.CPPTasks;

namespace BELRAVEL.Build.CPPTasks.Common
{
    public abstract class BELRAVELCompilerTask : VCToolTask
    {
        protected abstract string CommandTLogName { get; }

        protected abstract string[] ReadTLogNames { get; }

        protected abstract string[] WriteTLogNames { get; }

        public ITaskItem[] ExcludedInputPaths { get;set; }

        public bool MinimalRebuildFromTracking { get;set; }

        public virtual bool BuildingInIDE { get; set; }

        public virtual string ProjectName { get;set; }

        public virtual bool MultiProcessorCompilation { get;set; }

        public virtual int ProcessorNumber { get;set; }

        public virtual bool Distributable { get;set; }

        public virtual bool DistributedBuild { get;set; }

        public virtual string DistributedBuildId { get;set; }

        public virtual bool BuildingViaIncrediBuild { get;set; }
            
        public virtual bool PreprocessToFile { get;set; }

        [Output]
        public bool SkippedExecution { get;set; }

        protected CanonicalTrackedInputFiles SourceDependencies { get;set; }

        private ITaskItem[] sources;
        [Output]
        public ITaskItem[] SourcesCompiled { get;set; }

        [Output]
        public string[] ObjectFiles { get;set; }

        [Required]
        public virtual ITaskItem[] Sources
        {
            get
            {
                // An empty array reads back as null, so an empty source list looks the same as an
                // unset one; a null array throws here because Length is read before any check.
                if (sources.Length > 0)
                {
                    return sources;
                }
                else
                {
                    return null;
                }
            }

            set { sources = value; }
        }

        public ITaskItem TLogCommandFile { get;set; }

        public ITaskItem[] TLogReadFiles { get;set;}

        public ITaskItem[] TLogWriteFiles { get;set; }

        protected ITaskItem[] TrackedInputFiles
        {
            get { return Sources; }
        }

        public bool TrackFileAccess { get;set; }

        protected string TrackerIntermediateDirectory
        {
            get { return TrackerLogDirectory ?? ""; }
        }

        public virtual string TrackerLogDirectory
        {
            get
            {
                if (!IsPropertySet("TrackerLogDirectory"))
                {
                    return null;
                }

                return ActiveToolSwitches["TrackerLogDirectory"].Value;
            }

            set
            {
                ActiveToolSwitches.Remove("TrackerLogDirectory");
                ToolSwitch switch2 = new ToolSwitch(ToolSwitchType.Directory)
                {
                    DisplayName = "Tracker Log Directory",
                    Description = "Tracker Log Directory.",
                    ArgumentRelationList = new ArrayList()
                };
                switch2.Value = VCToolTask.EnsureTrailingSlash(value);
                ActiveToolSwitches.Add("TrackerLogDirectory", switch2);
                base.AddActiveSwitchToolValue(switch2);
            }
        }

        protected BELRAVELCompilerTask(ResourceManager taskResources)
            : base(taskResources)
        {
            pathToLog = "";
            ObjectExt = ".o";
            RemoveDependencyFiles = true;
            BuildingViaIncrediBuild = false;
            MaxIncrediBuildCompiles = 30;
        }

        public override void Cancel()
        {
            base.ToolCanceled.Set();
        }
   
        protected override Encoding ResponseFileEncoding
        { 
            get{ return Encoding.Default; }
        }

        protected virtual ITaskItem[] AssignOutOfDateSources(ITaskItem[] ofdSources)
        {
            // Replaces the backing array, so from here on Sources, TrackedInputFiles and the tlog
            // builders see only the out-of-date subset, not the full input list.
            sources = ofdSources;
            return ofdSources;
        }
         
        private void ComputeObjectAndDepFiles()
        {
            ObjectFiles = new string[Sources.Length];

            if (PreprocessToFile)
            {
                int fileIndex = 0;
                foreach (ITaskItem source in Sources)
                {
                    string objFile = Helpers.GetOutputFileName(source.ItemSpec, 
                        source.GetMetadata("ObjectFileName"), ObjectExt);
                    // In preprocess mode ObjectFile metadata points at the .i file, while
                    // ObjectFiles still reports the .o path; no DepFile metadata is set in this
                    // mode. For example, obj\a.o gives obj\a.i.
                    string preProcFile = Path.Combine(Path.GetDirectoryName(objFile), Path.GetFileNameWithoutExtension(objFile) + ".i");
                    source.SetMetadata("ObjectFile", preProcFile);
                    ObjectFiles[fileIndex++] = objFile;
                }
            }
            else
            {
                int fileIndex = 0;
                foreach (ITaskItem source in Sources)
                {
                    string objFile = Helpers.GetOutputFileName(source.ItemSpec, 
                        source.GetMetadata("ObjectFileName"), ObjectExt);
                    // The dependency file sits beside the object and shares its base name, for
                    // example obj\a.o gives obj\a.d; ConstructReadTLog reads it back through the
                    // DepFile metadata.
                    string depFile = Path.Combine(Path.GetDirectoryName(objFile), Path.GetFileNameWithoutExtension(objFile) + ".d");
                    source.SetMetadata("ObjectFile", objFile);
                    source.SetMetadata("DepFile", depFile);
                    ObjectFiles[fileIndex++] = objFile;
                }
            }
        }

        public virtual string ObjectExt { get;set;}

        public virtual string IntelliSenseProperty { get; set; }

        public virtual bool RemoveDependencyFiles { get;set;}

        public virtual int MaxIncrediBuildCompiles { get; set; }

        protected override void PostProcessSwitchList()
        {
            // Object and dependency names must be stamped onto the sources before any command is
            // built, since the command template and the tlog writers read the ObjectFile and
            // DepFile metadata.
            ComputeObjectAndDepFiles();

            if (BuildingViaIncrediBuild)
            {
                Log.LogMessageFromText("IncrediBuild context detected", MessageImportance.Low);
                // Under IncrediBuild the parallel width is fixed at MaxIncrediBuildCompiles (30 by
                // default), whatever ProcessorNumber was set to.
                ProcessorNumber = MaxIncrediBuildCompiles;
                MultiProcessorCompilation = true;
            }
            else if (ProcessorNumber == 0)
            {
                // Zero means unset. Only an IDE build picks up the machine's core count;
                // command-line builds fall back to one process.
                if (BuildingInIDE)
                {
                    try
                    {
                        // A missing variable throws ArgumentNullException and is handled; a
                        // non-numeric value throws FormatException, which is not caught here.
                        int num = int.Parse(System.Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS"));
                        // A reported count of zero is raised to 1, so ProcessorNumber is never
                        // left at zero.
                        ProcessorNumber = (num == 0) ? 1 : num;
                    }
                    catch (ArgumentNullException)
                    {
                        ProcessorNumber = 1;
                    }
                }
                else
                {
                    ProcessorNumber = 1;
                }
            }

            if (!string.IsNullOrEmpty(IntelliSenseProperty))
            {
                var switchFoundInAdditionalOptions = IntelliSenseProperty;
                var iIndexSwitch = AdditionalOptions.IndexOf(switchFoundInAdditionalOptions);

                if (iIndexSwitch != -1)
                {
                    // Only the first occurrence of the IntelliSense switch is cut out of
                    // AdditionalOptions; any later copies stay in place.
                    AdditionalOptions = AdditionalOptions.Remove(iIndexSwitch, switchFoundInAdditionalOptions.Length);
                }
            }

            // Trimming here keeps the command line stable between builds, so stray spaces do not
            // make GenerateSourcesOutOfDateDueToCommandLine see a changed command.
            AdditionalOptions = AdditionalOptions.Trim();
        }

        protected virtual void AddTaskSpecificOutputs(ITaskItem[] tsSources, CanonicalTrackedOutputFiles compactOutputs)
        {
        }

        protected virtual void AssignDefaultTLogPaths()
        {
            if (TLogReadFiles == null)
            {
                // Default tlog paths are only filled in when the caller gave none, and they sit
                // under the tracker directory, or the current directory when that is unset.
                TLogReadFiles = new ITaskItem[ReadTLogNames.Length];
                for (int i = 0; i < ReadTLogNames.Length; i++)
                {
                    TLogReadFiles[i] = new TaskItem(Path.Combine(TrackerIntermediateDirectory, ReadTLogNames[i]));
                }
            }
            if (TLogWriteFiles == null)
            {
                TLogWriteFiles = new ITaskItem[WriteTLogNames.Length];
                for (int j = 0; j < WriteTLogNames.Length; j++)
                {
                    TLogWriteFiles[j] = new TaskItem(Path.Combine(TrackerIntermediateDirectory, WriteTLogNames[j]));
                }
            }
            if (TLogCommandFile == null)
            {
                TLogCommandFile = new TaskItem(Path.Combine(TrackerIntermediateDirectory, CommandTLogName));
            }
        }

        protected internal virtual bool ComputeOutOfDateSources()
        {
            bool result = false;

            if (MinimalRebuildFromTracking || TrackFileAccess)
            {
                AssignDefaultTLogPaths();
            }

            // A missing or unreadable command tlog forces the else branch, which compiles every
            // source.
            if (MinimalRebuildFromTracking && !ForcedRebuildRequired())
            {
                CanonicalTrackedOutputFiles outputs = new CanonicalTrackedOutputFiles(this, TLogWriteFiles);
                // Building this table reads the existing read tlog against the full source list,
                // so it has to happen before AssignOutOfDateSources narrows that list.
                SourceDependencies = new CanonicalTrackedInputFiles(this, TLogReadFiles, Sources, ExcludedInputPaths, outputs, true, false);

                // Find all of the sources that need to be rebuilt per the tracking logs.
                ITaskItem[] sourcesNeedingCompilationThroughTracking = SourceDependencies.ComputeSourcesNeedingCompilation();

                // Find all the sources that need to be rebuilt because their command line has changed since the last
                // successful build.
                List<ITaskItem> sourcesOutOfDateDueToCommandLine = GenerateSourcesOutOfDateDueToCommandLine();

                // Find the union of these two sets of sources and consider them all to be out of date so that
                // they will be rebuilt.
                SourcesCompiled = MergeOutOfDateSourceLists(sourcesNeedingCompilationThroughTracking, sourcesOutOfDateDueToCommandLine);

                // The merge helper returns only the sources that are out of date, so a zero length
                // means nothing needs compiling and execution is skipped.
                if (SourcesCompiled.Length == 0)
                {
                    // All sources are up to date with respect to the tracking logs
                    // and their command lines.  So, do not call ExecuteTool().
                    result = true;
                }
                else
                {
                    // Some sources are out of date, so record them as the sources to compile.
                    SourcesCompiled = AssignOutOfDateSources(SourcesCompiled);

                    // Remove entries for all sources that are going to be recompiled
                    // from the source dependency table and save the tlog.
                    SourceDependencies.RemoveEntriesForSource(SourcesCompiled);
                    SourceDependencies.SaveTlog();

                    // Do the same for the table of outputs.
                    outputs.RemoveEntriesForSource(SourcesCompiled);
                    outputs.SaveTlog();
                }
            }
            else
            {
                // Bypass outputs up to date detection.
                SourcesCompiled = TrackedInputFiles;

                // Execute will not get called since SourceCompiled is empty.
                if (SourcesCompiled == null || SourcesCompiled.Length == 0)
                {
                    result = true;
                }
            }

            SkippedExecution = result;

            return result;
        }

        private CanonicalTrackedOutputFiles ConstructWriteTLog(ITaskItem[] upToDateSources)
        {
            // Build up a compact table of outputs based on rooting markers from the first write tlog.
            TaskItem outputFile = new TaskItem(Path.Combine(TrackerIntermediateDirectory, WriteTLogNames[0]));

            CanonicalTrackedOutputFiles compactOutputs 
                = new CanonicalTrackedOutputFiles(new TaskItem[] { outputFile });

            // Start off with all the sources removed.
            compactOutputs.RemoveEntriesForSource(sources);

            string[] additionalOutputsForSource = GetAdditionalWriteTLogOutputsForSource();

            foreach (ITaskItem source in upToDateSources)
            {
                // Rooting markers and outputs are normalized and upper-cased, matching the
                // case-insensitive form the tracker tables use.
                string rootingMarker = HelperUtils.StripTrailingSlash(HelperUtils.NormalizePath(source.ItemSpec)).ToUpperInvariant();
                string outputForSource = HelperUtils.StripTrailingSlash(HelperUtils.NormalizePath(source.GetMetadata("ObjectFile"))).ToUpperInvariant();

                compactOutputs.AddComputedOutputForSourceRoot(rootingMarker, outputForSource);

                // Also add additional outputs to the tlog.
                foreach (string additionalOutput in additionalOutputsForSource)
                {
                    compactOutputs.AddComputedOutputForSourceRoot(rootingMarker, additionalOutput);
                }
            }

            compactOutputs.SaveTlog();

            return compactOutputs;
        }

        private void ConstructReadTLog(ITaskItem[] upToDateSources, CanonicalTrackedOutputFiles outputs)
        {
            TaskItem readTLogLocation = new TaskItem(Path.Combine(TrackerIntermediateDirectory, ReadTLogNames[0]));

            CanonicalTrackedInputFiles compactInputs 
                = new CanonicalTrackedInputFiles(new TaskItem[] { readTLogLocation },
                                                sources,
                                                outputs,
                                                false,
                                                false);

            // Remove all of the entries for the sources now and save the table.
            compactInputs.RemoveEntriesForSource(sources);
            compactInputs.SaveTlog();

            // Collect the dependency files to remove in a set to
            // avoid cases where we try to remove the same dependency file
            // multiple times.
            SortedSet<string> filesToRemove = new SortedSet<string> ();

            // Append to the read TLog.
            StreamWriter writer = new StreamWriter(Path.Combine(TrackerIntermediateDirectory, ReadTLogNames[0]),
                true, System.Text.Encoding.Unicode);
            try
            {
                foreach (ITaskItem source in upToDateSources)
                {
                    string sourceName = source.ItemSpec;
                    try
                    {
                        string rootingMarker = HelperUtils.NormalizePath(source.ItemSpec).ToUpperInvariant();
                        string dependencyFile = HelperUtils.NormalizePath(source.GetMetadata("DepFile"));

                        // An empty .d file is treated as missing, so no rooting marker is written
                        // without dependencies under it.
                        if (File.Exists(dependencyFile) && (new FileInfo(dependencyFile).Length > 0) )
                        {
                            writer.WriteLine("^" + rootingMarker);

                            string[] filesInDependency = GetReadTLogTextFromDependencyFile(dependencyFile);

                            // Write the dependencies of the source.
                            foreach (string fileNameFromDepFile in filesInDependency)
                            {
                                string normalizedFileName = HelperUtils.StripTrailingSlash(HelperUtils.NormalizePath(fileNameFromDepFile)).ToUpperInvariant();

                                // Drop the self dependency.
                                if (normalizedFileName != rootingMarker)
                                {
                                    writer.WriteLine(normalizedFileName);
                                }
                            }
                        }
                        else
                        {   
                            // If there is no dependency file and the object file exists log a message.
                            // .asm files don't produce dependency files so don't log it for them.
                            if (File.Exists(source.GetMetadata("ObjectFile")))
                            {
                                string extension = Path.GetExtension(rootingMarker).ToLowerInvariant();
                                if( extension != ".s" && extension != ".asm") 
                                {                                
                                    Log.LogMessageFromText(string.Format(CultureInfo.CurrentCulture, "Dependency file missing for {0}", sourceName), MessageImportance.Normal);
                                }
                            }
                        }

                        // Dependency files are only queued while the writer is open and are
                        // deleted after it closes. A set keeps a shared .d file from being deleted
                        // twice.
                        if (File.Exists(dependencyFile) && RemoveDependencyFiles) 
                        {
                            filesToRemove.Add(dependencyFile);
                        }
                    }
                    catch (Exception)
                    {
                        Log.LogMessageFromText(string.Format(CultureInfo.CurrentCulture, "Dependency file processing error for {0}", sourceName), MessageImportance.High);
                        // The error is logged so the failing source is named, then rethrown; the
                        // finally block still closes the append writer.
                        throw;
                    }
                }
            }
            finally
            {
                if (writer != null)
                {
                    ((IDisposable)writer).Dispose();
                }
            }
            // Remove the item dependencies
            foreach (string dependencyFile in filesToRemove)
            {
                try
                {
                    System.IO.File.Delete(dependencyFile);
                }
                catch (IOException) // NOP if file isn't there.
                {
                }
            }
        }

        /// <summary>
        /// The default returns no dependencies, so each marker is written with nothing under it.
        /// Derived tasks parse the .d format here.
        /// </summary>
        protected virtual string[] GetReadTLogTextFromDependencyFile(string DepFile)
        {
            return new string[] { };
        }

        protected virtual String[] GetAdditionalWriteTLogOutputsForSource()
        {
            return new string[] { };
        }

        private void ConstructCommandTLog(ITaskItem[] upToDateSources, DependencyFilter inputFilter)
        {   
            // Generate a hashtable of the sources and corresponding command lines.
            IDictionary<string, string> sourcesToCommandLines = MapSourcesToCommandLines();

            // Get the command line that we passed to the tool.
            string commandLineCommands = string.Format("{0} {1}", GenerateCommandLineCommands(), GenerateResponseFileCommands()).Trim();

            // Calculate the command line for the up to date sources.
            if (upToDateSources != null)
            {
                // Add a command line entry to the hashtable for all sources
                // that are up to date and pass the filter.
                foreach (ITaskItem source in upToDateSources)
                {
                    String fileName = source.GetMetadata("FullPath");
                    // Do not add entries for source files that were excluded.
                    if (inputFilter == null || inputFilter(fileName))
                    {
                        // Entries for sources that were not compiled this run are kept as read
                        // from the old table, so a partial build does not lose their records.
                        sourcesToCommandLines[FileTracker.FormatRootingMarker(source)] = commandLineCommands + " " + fileName.ToUpperInvariant();
                    }
                    // Remove them if they were put in by GenerateSourcesOutOfDateDueToCommandLine()
                    else
                    {
                        sourcesToCommandLines.Remove(FileTracker.FormatRootingMarker(source));
                    }
                }
            }

            // Write the table out.
            WriteSourcesToCommandLinesTable(sourcesToCommandLines);
        }

        private string GetTemporaryFile(string extension)
        {
            string tempFileName = null;

            //  Try / Catch clause to make sure that we always get a response file
            try
            {
                tempFileName = Path.Combine(Path.GetTempPath(),
                        Guid.NewGuid().ToString("N") + extension );
                // The empty file is written so the random name is taken on disk before the caller
                // opens it.
                File.WriteAllText(tempFileName, "");
            }
            catch (Exception e)
            {
                // Expected file-system failures are turned into one IOException that keeps the
                // cause; anything else is rethrown unchanged.
                if ((e is ArgumentNullException) ||
                    (e is IOException) ||
                    (e is PathTooLongException) ||
                    (e is DirectoryNotFoundException) ||
                    (e is NotSupportedException) ||
                    (e is ArgumentException) ||
                    (e is SecurityException) ||
                    (e is UnauthorizedAccessException))
                {
                    throw new IOException("error creating temporary file", e);
                }
                else
                {
                    throw;
                }
            }

            return tempFileName;
        }
      
        private string GetTemporaryResponseFile(string responseFileCommands, out string responseFileSwitch)
        {
            string tempFileName = null;

            // For some tools,
            // if a response file doesn't contain any command line options, the tool will report the error:
            // "fatal error C1010: unexpected end of file while looking for precompiled header directive"
            // so, we need to make sure the response file contains valid data
            responseFileSwitch = null;
            // No response file is made for empty commands, so responseFileSwitch stays null and
            // {resp} expands to nothing.
            if (!String.IsNullOrEmpty(responseFileCommands))
            {
                tempFileName = GetTemporaryFile(".rsp");

                // Write the content out to the temporary response file
                using (StreamWriter sw = new StreamWriter(tempFileName, false, ResponseFileEncoding))
                {
                    sw.Write(responseFileCommands);
                }

                responseFileSwitch = GetResponseFileSwitch(tempFileName);
            }

            return tempFileName;
        }

        protected virtual string GetCompilerCommandTemplate(ITaskItem source)
        {
            string sourceFile    = HelperUtils.AutoQuotePath(source.GetMetadata("FullPath"));
            string objectFile    = HelperUtils.AutoQuotePath(source.GetMetadata("ObjectFile"));

            // {args} and {resp} are placeholders that each build path fills in. For example, with
            // args "-O2", object obj\a.o and a response switch @x.rsp, the result is "-O2 -o
            // obj\a.o @x.rsp src\a.c".
            return string.Format("{0} -o {1} {2} {3}", 
                                     "{args}",
                                     objectFile,
                                     "{resp}",
                                     sourceFile);
        }
        
        protected virtual int ToolLocalBuild(string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands)
        {
            int taskExitCode = 0;

            // Parallel compile needs more than one source, because a single file gains nothing
            // from the script launcher.
            if (MultiProcessorCompilation && ProcessorNumber != 1 && SourcesCompiled.Length > 1)
            {
                // Multiple sources on the command line and multiprocessor compile enabled
                taskExitCode = ToolLocalBuildParallel(pathToTool, commandLineCommands, responseFile, responseFileCommands);
            }
            else
            {
                // Multiprocessor compile disabled or a single source
                taskExitCode = ToolLocalBuildSerial(pathToTool, commandLineCommands, responseFile, responseFileCommands);
            }

            return taskExitCode;
        }

        protected virtual int ToolLocalBuildSerial(string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands)
        {
            int taskExitCode = 0;
            bool errorTrappedLocal = false;

            // No multiprocessor compile
            foreach (ITaskItem source in SourcesCompiled)
            {
                try
                {
                    string cl = GetCompilerCommandTemplate(source);
                    cl = cl.Replace("{args}", commandLineCommands).Trim();
                    string macro = cl.Replace("{resp}", responseFile);
                    // The logged form shows the response contents inline in place of the @file
                    // switch, so the log can be read without the temporary file.
                    string macroShow = cl.Replace("{resp}", responseFileCommands.Trim());

                    Log.LogMessageFromText(Path.GetFileName(source.ToString()), MessageImportance.High);
                    BelravelLogToolCommand(this.ToolName + " " + macroShow);
                    
                    // Each source runs as its own compiler process. The first non-zero exit stops
                    // the loop, so later sources are not compiled.
                    taskExitCode = base.ExecuteTool(pathToTool, "", macro);

                    if (taskExitCode != 0)
                    {
                        break;
                    }
                }

                catch (Exception)
                {
                    errorTrappedLocal = true;
                    // A thrown exception is reported through the base task's ExitCode, not through
                    // the local result.
                    taskExitCode = ExitCode;
                }
                if (errorTrappedLocal) { break; }
            }

            return taskExitCode;
        }

        protected virtual int ToolLocalBuildParallel(string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands)
        {
            // The {script} placeholder is filled in by ToolBuildScript once the temporary script
            // file exists.
            string scriptArgs = string.Format("\"{0}\" {1}", "{script}", ProcessorNumber.ToString());

            return ToolBuildScript(pathToTool, commandLineCommands, responseFile, responseFileCommands,
                "cmdparallel.exe", ".txt", scriptArgs, true);
        }

        protected virtual int ToolSnDbsBuild(string id, string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands)
        {
            // A non-distributable build passes -l, which keeps the jobs on the local machine.
            string cmdArgs = Distributable ? "" : " -l";

            string scriptArgs = string.Format("-p \"{0}\" -id {1} -k{2} -s \"{3}\"", ProjectName, id, cmdArgs, "{script}" );

            return ToolBuildScript(pathToTool, commandLineCommands, responseFile, responseFileCommands,
                "dbsbuild.exe", ".dbs", scriptArgs, false);
        }

        protected virtual int ToolIncXgeBuild(string id, string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands)
        {      
            string scriptArgs = string.Format("-p \"{0}\" -id {1} -k -s \"{2}\"", ProjectName, id, "{script}" );

            return ToolBuildScript(pathToTool, commandLineCommands, responseFile, responseFileCommands,
                "ibbuild.exe", ".xge", scriptArgs, false);
        }

        protected virtual int ToolBuildScript(string pathToTool, string commandLineCommands, string responseFile, string responseFileCommands,
            string scriptTool, string scriptExt, string toolCmdLine, bool echoToScript)
        {
            // A missing launcher returns -1 without running any compiler, and the finally block in
            // ExecuteTool still updates the tlogs.
            string tool = HelperUtils.FindOnPath(scriptTool) ;
            if ( string.IsNullOrEmpty(tool) )
            {
                Log.LogMessageFromText(
                    string.Format("error: Failed to locate: \"{0}\". The system cannot find the file specified.", scriptTool), MessageImportance.High);
                return -1;
            }                 
            int taskExitCode = 0;
            string scriptText = "";

            foreach (ITaskItem source in SourcesCompiled)
            {
                string cl = GetCompilerCommandTemplate(source);
                cl = cl.Replace("{args}", commandLineCommands).Trim();
                string macro = cl.Replace("{resp}", responseFile);
                string macroShow = cl.Replace("{resp}", responseFileCommands.Trim());

                string filename = Path.GetFileName(source.ToString());
                if (echoToScript)
                {
                    // Only the parallel launcher echoes file names from inside the script; the
                    // distributed launchers have them logged here, as they are queued.
                    scriptText += "echo ";
                    scriptText += filename;
                    scriptText += "\r\n";
                }
                else
                {
                    Log.LogMessageFromText(filename, MessageImportance.High);
                }
                BelravelLogToolCommand(this.ToolName + " " + macroShow);
                // Each script line runs one compile, with the tool path quoted in case it contains
                // spaces.
                scriptText += string.Format("\"{0}\" {1}\r\n", pathToTool, macro);
            }

            if (!string.IsNullOrEmpty(scriptText))
            {
                string sntScript = GetTemporaryFile(scriptExt);
                using (var sw = new StreamWriter(sntScript, false, Encoding.Default))
                {
                    sw.Write(scriptText);
                }

                try
                {        
                    toolCmdLine = toolCmdLine.Replace("{script}", sntScript);
                    taskExitCode = base.ExecuteTool(scriptTool, "", toolCmdLine);
                }
                catch
                {
                    taskExitCode = ExitCode;
                }

                // The script is deleted whether or not the launcher threw, because the exception
                // is caught above.
                base.DeleteTempFile(sntScript); 
            }

            return taskExitCode;
        }

        protected override int ExecuteTool(string pathToTool, string responseFileCommands, string commandLineCommands)
        {
            // XGE doesn't check for tool existance before starting so check here.
            if (!System.IO.File.Exists(pathToTool))
            {
                Log.LogMessageFromText(
                    string.Format(CultureInfo.CurrentCulture, "error: Failed to locate: \"{0}\". The system cannot find the file specified.", pathToTool), MessageImportance.High);
                return -1;
            }
    
            int taskExitCode = 0;
            try
            {
                // Write the temporary response file
                string responseFileSwitch;
                // The same response file is shared by every source and every build path, and is
                // deleted once all of them have run.
                string responseFile = GetTemporaryResponseFile(responseFileCommands, out responseFileSwitch);

                if (DistributedBuild)
                {
                    if (string.IsNullOrEmpty(DistributedBuildId))
                    {
                        // With no id given, a fixed default id is passed to dbsbuild.
                        taskExitCode = ToolSnDbsBuild("__VSIDbsBuildID_DEFAULT", pathToTool, commandLineCommands, responseFileSwitch, responseFileCommands);
                    }
                    else if (DistributedBuildId.StartsWith("DBS:"))
                    {
                        // The first four characters are the "DBS:" prefix, so the rest is the bare
                        // build id.
                        string id = DistributedBuildId.Substring(4);
                        taskExitCode = ToolSnDbsBuild(id, pathToTool, commandLineCommands, responseFileSwitch, responseFileCommands);
                    }
                    else if (DistributedBuildId.StartsWith("XGE:"))
                    {
                        // ibbuild has to be found on PATH, so the toolchain bin directory is put
                        // in front first.
                        AddVsiBinDirToPathEnv();
                        string id = DistributedBuildId.Substring(4);
                        taskExitCode = ToolIncXgeBuild(id, pathToTool, commandLineCommands, responseFileSwitch, responseFileCommands);
                    }
                    else
                    {
                        // An id with an unknown prefix falls back to a local build, even though
                        // DistributedBuild is set.
                        taskExitCode = ToolLocalBuild(pathToTool, commandLineCommands, responseFileSwitch, responseFileCommands);
                    }
                }
                else
                {
                    // Local build
                    taskExitCode = ToolLocalBuild(pathToTool, commandLineCommands, responseFileSwitch, responseFileCommands);
                }

                // Delete the response file immediately to save disk space and leave no
                // residue in the event of failure/cancellation
                base.DeleteTempFile(responseFile);
            }
            finally
            {
                // The compiler should always produce outputs, even if there are compile errors.
                // since we are now updating the tlog incrementally, we need to update the
                // tlogs irrespective of what the compiler returns
                if ((MinimalRebuildFromTracking || TrackFileAccess) && !PreprocessToFile)
                {
                    // Update the tlogs for only the sources that were compiled
                    CanonicalTrackedOutputFiles outputs = ConstructWriteTLog(SourcesCompiled);

                    ConstructReadTLog(SourcesCompiled, outputs);

                    // Passing no filter records the current command for every compiled source.
                    ConstructCommandTLog(SourcesCompiled, null);
                }
            }

            return taskExitCode;
        }

        protected void AddVsiBinDirToPathEnv()
        {
            string envPath = System.Environment.GetEnvironmentVariable("PATH") ?? "";
            string vsiPath = (System.Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR") ?? "") + @"\Common\BrineRel\bin";

            // The directory is only added once, however many times this runs in the process. The
            // check is a case-insensitive substring match.
            if( envPath.IndexOf(vsiPath, StringComparison.OrdinalIgnoreCase) == -1 )
            {
                envPath = envPath.Insert(0, vsiPath + ";");

                // The real spelling of the PATH key is looked up so the existing variable is
                // overwritten, not shadowed by a second one with different case.
                foreach (DictionaryEntry d in System.Environment.GetEnvironmentVariables())
                {
                    string key = d.Key.ToString();
                    if (key.ToUpper() == "PATH")
                    {
                        System.Environment.SetEnvironmentVariable(key, envPath);
                        break;
                    }
                }
            }   
        }   
      
        /// <summary>
        /// The base command log is silenced because the combined command line it would show is not
        /// what runs; each per-source command is logged through BelravelLogToolCommand.
        /// </summary>
        protected override void LogToolCommand(string message)
        {
        }

        protected void BelravelLogToolCommand(string message)
        {
            base.LogToolCommand(message);
        }
      
        #region SharedHelperMethods

        #region TLogHandlers

        protected virtual bool ForcedRebuildRequired()
        {
            string commandFile;
            try
            {
                commandFile = this.TLogCommandFile.GetMetadata("FullPath");
            }
            catch (Exception e)
            {
                // Only a missing or unresolvable command tlog item forces a rebuild; other
                // exceptions pass through.
                if (!((e is InvalidOperationException) || (e is NullReferenceException)))
                {
                    throw;
                }
                string message = e.Message;
                Log.LogWarningWithCodeFromResources("TrackedVCToolTask.RebuildingDueToInvalidTLog", new object[] { message });
                return true;
            }

            if (!File.Exists(commandFile))
            {
                Log.LogMessageFromResources(MessageImportance.Low, "TrackedVCToolTask.RebuildingNoCommandTLog", new object[] { TLogCommandFile.GetMetadata("FullPath") });
                return true;
            }

            return false;
        }

        protected virtual List<ITaskItem> GenerateSourcesOutOfDateDueToCommandLine()
        {
            // Generate a map of the old sources to old command lines.
            IDictionary<string, string> sourcesToCommandLines = MapSourcesToCommandLines();

            // All sources are out of date in a rebuild so don't bother filtering here.
            if (sourcesToCommandLines.Count == 0)
            {
                // An empty or unreadable table means nothing is known about past commands, so
                // every source counts as changed.
                return new List<ITaskItem>(TrackedInputFiles);
            }

            List<ITaskItem> sourcesOutOfDate = new List<ITaskItem>();

            // The command does not include the sources on the line so append them here.
            string cLCommandLine = base.GenerateCommandLine();
            foreach (ITaskItem source in TrackedInputFiles)
            {
                string rootingMarker = FileTracker.FormatRootingMarker(source);                
                string commandLine = cLCommandLine + " " + source.GetMetadata("FullPath").ToUpperInvariant();

                string lastCommand = null;
                if (sourcesToCommandLines.TryGetValue(rootingMarker, out lastCommand))
                {
                    // If the command line has changed the source needs to be recompiled
                    if (lastCommand == null || !commandLine.Equals(lastCommand, StringComparison.Ordinal))
                    {
                        sourcesOutOfDate.Add(source);
                    }
                }
                else
                {
                    // Missing entries are always recompiled
                    sourcesOutOfDate.Add(source);
                }
            }

            return sourcesOutOfDate;
        }

        protected override void LogPathToTool(string toolName, string pathToTool)
        {
            // pathToLog is set to an empty string in the constructor, so the logged path is always
            // empty rather than the real tool path.
            base.LogPathToTool(toolName, pathToLog);
        }

        private string pathToLog;

        protected IDictionary<string, string> MapSourcesToCommandLines()
        {
            // Keys are compared case-insensitively, so rooting markers that differ only in case
            // count as the same source.
            IDictionary<string, string> mapSourcesToCommandLines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = this.TLogCommandFile.GetMetadata("FullPath");
            if (File.Exists(path))
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    bool invalidFileContents = false;
                    string rootMarker = "";
                    string str3 = sr.ReadLine();
                    while (str3 != null)
                    {
                        // An empty line is the delimiter between commands so this is an invalid file
                        if (str3.Length == 0)
                        {
                            invalidFileContents = true;
                            break;
                        }
                        else if (str3[0] == '^')
                        {
                            // A single caret is used to mark the boundary between entries.  So this is an invalid file.
                            if (str3.Length == 1)
                            {
                                invalidFileContents = true;
                                break;
                            }
                            rootMarker = str3.Substring(1);
                        }
                        else
                        {
                            // A source with several command lines has them joined with CRLF, the
                            // same way WriteSourcesToCommandLinesTable writes them back.
                            mapSourcesToCommandLines[rootMarker] = mapSourcesToCommandLines.ContainsKey(rootMarker) ? mapSourcesToCommandLines[rootMarker] + "\r\n" + str3 : str3;
                        }
                        str3 = sr.ReadLine();
                    }

                    if (invalidFileContents)
                    {
                        Log.LogWarningWithCodeFromResources("TrackedVCToolTask.RebuildingDueToInvalidTLogContents", new object[] { path });
                        // A malformed file is treated as empty, which makes every source look
                        // changed on the command line.
                        mapSourcesToCommandLines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    }
                }
            }
            return mapSourcesToCommandLines;
        }

        protected ITaskItem[] MergeOutOfDateSourceLists(ITaskItem[] sourcesOutOfDateThroughTracking, List<ITaskItem> sourcesWithChangedCommandLines)
        {
            // There are no files with changed command lines so just return the list of out of date files
            // calculated by the task.
            if (sourcesWithChangedCommandLines.Count == 0)
            {
                return sourcesOutOfDateThroughTracking;
            }

            if (sourcesOutOfDateThroughTracking.Length == 0)
            {
                // No files were out of date via tracking, but at least one was out of date due to its command line changing.
                // Only write this message if at least one file will not be compiled.
                if (sourcesWithChangedCommandLines.Count != TrackedInputFiles.Length)
                {
                    foreach (ITaskItem source in sourcesWithChangedCommandLines)
                    {
                        Log.LogMessageFromResources(MessageImportance.Low, "TrackedVCToolTask.RebuildingSourceCommandLineChanged", new object[] { source.GetMetadata("FullPath") });
                    }
                }
                else
                {
                    Log.LogMessageFromResources(MessageImportance.Low, "TrackedVCToolTask.RebuildingAllSourcesCommandLineChanged", new object[0]);
                }
                return sourcesWithChangedCommandLines.ToArray();
            }

            // If all sources appear in only one list or the other then we can avoid this expensive step
            if (sourcesOutOfDateThroughTracking.Length == TrackedInputFiles.Length)
            {
                return TrackedInputFiles;
            }

            if (sourcesWithChangedCommandLines.Count == TrackedInputFiles.Length)
            {
                Log.LogMessageFromResources(MessageImportance.Low, "TrackedVCToolTask.RebuildingAllSourcesCommandLineChanged", new object[0]);
                return TrackedInputFiles;
            }

            // Since sources are essentially immutable and since we only allow one instance of a file to be compiled
            // a given task there should be no conflicts in this list.
            Dictionary<ITaskItem, bool> sources = new Dictionary<ITaskItem, bool>();

            // Add the files out of date through tracking in one pass.
            foreach (ITaskItem source in sourcesOutOfDateThroughTracking)
            {
                // The value records the reason: false means out of date through tracking, which
                // wins over a command-line change for the same source.
                sources[source] = false;
            }

            // Add in all the command line changed sources.
            foreach (ITaskItem source in sourcesWithChangedCommandLines)
            {
                if (!sources.ContainsKey(source))
                {
                    sources.Add(source, true);
                }
            }

            List<ITaskItem> mergedOutOfDateSourceList = new List<ITaskItem>();
            // Now return an array sorted in the same order as the original list.
            // This ensures repeatability of execution of this task with respect to the order in which it invokes
            // the compiler and hence generates output messages.  
            foreach (ITaskItem source in TrackedInputFiles)
            {
                bool commandLineChanged = false;
                if (sources.TryGetValue(source, out commandLineChanged))
                {
                    mergedOutOfDateSourceList.Add(source);
                    if (commandLineChanged)
                    {
                        Log.LogMessageFromResources(MessageImportance.Low, "TrackedVCToolTask.RebuildingSourceCommandLineChanged", new object[] { source.GetMetadata("FullPath") });
                    }
                }
            }

            return mergedOutOfDateSourceList.ToArray();            
        }
       
        protected virtual void RemoveTaskSpecificInputs(CanonicalTrackedInputFiles compactInputs)
        {
        }

        protected virtual void RemoveTaskSpecificOutputs(CanonicalTrackedOutputFiles compactOutputs)
        {
        }

        protected override bool SkipTaskExecution()
        {
            return ComputeOutOfDateSources();
        }
 
        protected void WriteSourcesToCommandLinesTable(IDictionary<string, string> sourcesToCommandLines)
        {
            // Open the file containing the commands executed by the last build.
            // Side effect is to truncate this file.
            using (StreamWriter writer = new StreamWriter(TLogCommandFile.GetMetadata("FullPath"), false, System.Text.Encoding.Unicode))
            {
                foreach (string source in sourcesToCommandLines.Keys)
                {
                    writer.WriteLine("^" + source);
                    writer.WriteLine(sourcesToCommandLines[source]);
                }
            }
        }
        #endregion
        #endregion SharedHelperMethods
    }
}
