/*
 * Adapts a GCC-style compiler to the shared compiler task by handling three jobs: dependency
 * tracking, diagnostics and command-line building. After a compile, the dependency file written
 * because of the -MD flag in AlwaysAppend is parsed into the list of files the source read. Each
 * line of compiler output is matched against a GCC diagnostic pattern and reported to MSBuild as
 * an error, a warning or a plain message. The CompileAs setter stores a switch whose mapped "-x"
 * flag becomes the whole result of GenerateCommandLineCommands, with AlwaysAppend choosing between
 * preprocess-only and compile mode.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.Security;
using System.Resources;
using Microsoft.Build.CPPTasks;
using System.Collections;
using System.Collections.Generic;

namespace BELRAVEL.Build.CPPTasks.Common
{
    public abstract class SCEGCCTask : BELRAVELCompilerTask
    {
        protected SCEGCCTask(ResourceManager taskResources)
            : base(taskResources)
        {
        }

        /// <summary>
        /// Returns the dependency paths as an array, or an empty one on failure. Any exception is
        /// swallowed, so a partly read file yields whatever paths were collected before the
        /// failure.
        /// </summary>
        protected override string[] GetReadTLogTextFromDependencyFile(string DepFile)
        {
            List<string> dependencies = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(DepFile, Encoding.Default))
                {
                    string s = sr.ReadToEnd();
                    // Drops the target name and its ": " separator. If no ": " occurs, IndexOf
                    // gives -1, so only the first character is dropped.
                    s = s.Substring(s.IndexOf(": ") + 2);

                    // Only CRLF line breaks split entries. LF-only text stays one entry and is
                    // handled by the space-splitting branch below.
                    string[] allFileNames = s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    int fileNameIndex = 0;
                    while (fileNameIndex < allFileNames.Length)
                    {
                        // An empty char array makes TrimEnd remove trailing whitespace. The next
                        // line then strips the trailing backslash that marks a continued line.
                        string f = allFileNames[fileNameIndex++].TrimEnd(new char[] { });
                        f = f.TrimEnd(new char[] { '\\' });
                        f = f.Trim();
                        if (!string.IsNullOrEmpty(f))
                        {
                            // A line without spaces is one path, which is added with any
                            // surrounding quotes removed.
                            if (f.IndexOf(' ') == -1)
                            {
                                dependencies.Add(f.Trim('"'));
                            }
                            else
                            {
                                // Rebuilds quoted paths that contain spaces. For example, the
                                // tokens "C:/My, Dir/a.h" and b.h give C:/My Dir/a.h and b.h. A
                                // quoted path still open at the end of the line is never added.
                                string[] splitFileNames = f.Split(' ');
                                bool inContinuationStream = false;
                                string inContinuationStreamText = "";

                                int splitFileNameIndex = 0;
                                while (splitFileNameIndex < splitFileNames.Length)
                                {
                                    string splitFileName = splitFileNames[splitFileNameIndex++];
                                    if (inContinuationStream)
                                    {
                                        // An empty token comes from consecutive spaces. Adding one
                                        // space here plus the space added before the next token
                                        // keeps a double space inside the path.
                                        if (string.IsNullOrEmpty(splitFileName))
                                        {
                                            inContinuationStreamText += " ";
                                        }
                                        else
                                        {
                                            if (splitFileName.EndsWith("\""))
                                            {
                                                inContinuationStreamText += " "+ splitFileName.TrimEnd('"');
                                                dependencies.Add(inContinuationStreamText);
                                                inContinuationStream = false;
                                            }
                                            else
                                            {
                                                inContinuationStreamText += " " + splitFileName;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside a quoted path, empty tokens from repeated spaces
                                        // are skipped.
                                        if (!string.IsNullOrEmpty(splitFileName))
                                        {
                                            if (splitFileName.StartsWith("\"") && !splitFileName.EndsWith("\""))
                                            {
                                                inContinuationStreamText = splitFileName.TrimStart('"');
                                                inContinuationStream = true;
                                            }
                                            else
                                            {
                                                dependencies.Add(splitFileName.Trim('"'));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return dependencies.ToArray();
        }

        /// <summary>
        /// FILE may carry an optional "N&gt;" node prefix and a drive letter. COLUMN is optional.
        /// Some words may sit between the location and CATEGORY, and TEXT is everything after the
        /// colon that follows the category and its optional code.
        /// </summary>
        private static Regex gccExpression = new Regex(@"^\s*(((?<FILE>(((\d+>)?[a-zA-Z]?:[^:]*)|([^:]*))):(?<LINE>([0-9]+))((:(?<COLUMN>([0-9]+)))|):))(([^:]*? ))(?<CATEGORY>(error|warning|警告))( \s*([^: ]*))?\s*:(?<TEXT>.*)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Logs errors and warnings using MSBuild's message format.
        /// </summary>
        protected override void LogEventsFromTextOutput(
            string singleLine,
            MessageImportance messageImportance)
        {
            // Track errors and warnings.
            bool isError = false;
            bool isWarning = false;
            // "error" is checked first, so a line containing both keywords is flagged as an error
            // here. The regex category still decides how it is logged.
            if (singleLine.IndexOf("error", StringComparison.OrdinalIgnoreCase) != -1)
            {
                isError = true;
            }
            else if (singleLine.IndexOf("warning", StringComparison.OrdinalIgnoreCase) != -1 || singleLine.IndexOf("警告") != -1)
            {
                isWarning = true;
            }
            // Lines containing neither keyword skip the regex entirely and are logged as ordinary
            // messages.
            if (isError | isWarning)
            {
                var gccRegex = gccExpression.Match(singleLine);

                if (gccRegex.Success)
                {
                    string category = gccRegex.Groups["CATEGORY"].Value.Trim();
                    string Subcategory = "";
                    string code = "";
                    // Collapses the mixed "\/" separator into a single backslash.
                    string file = gccRegex.Groups["FILE"].Value.Trim().Replace("\\/", "\\");
                    string LINE = gccRegex.Groups["LINE"].Value.Trim();
                    string COLUMN = gccRegex.Groups["COLUMN"].Value.Trim();
                    string TEXT = gccRegex.Groups["TEXT"].Value.Trim();
                    // The LINE group only matches digits, so Parse sees a digit string. A missing
                    // column becomes 0.
                    int lineNumber = string.IsNullOrEmpty(LINE) ? 0 : int.Parse(LINE);
                    int columnNumber = string.IsNullOrEmpty(COLUMN) ? 0 : int.Parse(COLUMN);
                    int endLine = 0;
                    int endColumn = 0;

                    // Anything that is not an error category is logged as a warning, including the
                    // non-ASCII warning keyword.
                    if (category.IndexOf("error", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        Log.LogError(Subcategory, code, "", file, lineNumber, columnNumber, endLine, endColumn, TEXT);
                    }
                    else
                    {
                        Log.LogWarning(Subcategory, code, "", file, lineNumber, columnNumber, endLine, endColumn, TEXT);
                    }
                }
                else
                {
                    // Lines with a keyword but no GCC shape are passed to MSBuild's
                    // canonical-format parser. It can still report them as errors or warnings if
                    // they fit its format.
                    Log.LogMessageFromText(singleLine, messageImportance);
                }
            }
            else
            {
                Log.LogMessage(messageImportance, singleLine);
            }
        }

        /// <summary>
        /// Returns only the mapped CompileAs flag, such as "-x c++" for CompileAsCpp. An unset
        /// switch or "Default" gives an empty string.
        /// </summary>
        protected override string GenerateCommandLineCommands()
        {
            if (IsPropertySet("CompileAs") && CompileAs != "Default")
            {
                return this.ActiveToolSwitches["CompileAs"].SwitchValue;
            }
            else
            {
                return "";
            }
        }

        protected override string AlwaysAppend
        {
            get
            {
                // "-E" only preprocesses. Otherwise "-c" compiles without linking, and "-MD"
                // writes the dependency file read by GetReadTLogTextFromDependencyFile.
                if (PreprocessToFile)
                    return "-E -fpch-deps";
                else
                    return "-c -fpch-deps -MD -MV";
            }
        }

        public virtual string CompileAs
        {
            get
            {
                // Stays null when the switch was never set.
                string result = null;
                if (IsPropertySet("CompileAs"))
                {
                    result = this.ActiveToolSwitches["CompileAs"].Value;
                }
                return result;
            }

            set
            {
                // Removing the switch first lets a repeated assignment replace the earlier one
                // instead of adding a duplicate key.
                ActiveToolSwitches.Remove("CompileAs");
                ToolSwitch switch1 = new ToolSwitch(ToolSwitchType.String);
                switch1.DisplayName = "Compile As";
                switch1.Description = "";
                switch1.ArgumentRelationList = new ArrayList();
                // Pairs each CompileAs value with the GCC language flag passed on the command
                // line. "Default" maps to no flag.
                string[][] strArray1 = new string[6][] { new string[] { "Default", "" }, new string[] { "CompileAsC", "-x c" }, new string[] { "CompileAsCpp", "-x c++" }, new string[] { "CompileAsCHeader", "-x c-header" }, new string[] { "CompileAsCppHeader", "-x c++-header" }, new string[] { "CompileAsAssembler", "-x assembler-with-cpp" } };
                switch1.SwitchValue = base.ReadSwitchMap("CompileAs", strArray1, value);
                switch1.Name = "CompileAs";
                switch1.Value = value;
                switch1.MultiValues = true;
                ActiveToolSwitches.Add("CompileAs", switch1);
                this.AddActiveSwitchToolValue(switch1);
            }
        }

		/// <summary>
		/// A constant toolset name that is not read anywhere in this class.
		/// </summary>
		public string PlatformToolset
		{
			get
			{
				return "GCC";
			}
		}
    }
}
