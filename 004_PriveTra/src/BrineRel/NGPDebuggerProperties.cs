/*
 * Reads debugger settings for a project configuration from its "PSVitaDebugger" rule, returning ""
 * or false when a value cannot be read. Every getter fetches the rule through GetDebuggerRule; a
 * null rule makes the following call throw, which the getter's own catch turns into its default.
 * GetDebugExecutable and GetDebugExePath use the rule's LocalDebuggerCommand first and, if it is
 * empty or unreadable, fall back to the NMake tool's output or the $(TargetPath) macro.
 */
using System;
using System.Runtime.CompilerServices;
using EnvDTE;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualStudio.VCProjectEngine;

namespace BrineRel
{
    class NGPDebuggerProperties
    {
        public static IVCRulePropertyStorage GetDebuggerRule(Configuration config)
        {
            try
            {
                // A configuration that is not a VC configuration, or has no such rule, ends in the
                // catch and yields null.
                VCConfiguration configuration = DTEHelper.GetVCConfigurationForProject(config) as VCConfiguration;
                return (IVCRulePropertyStorage)configuration.Rules.Item("PSVitaDebugger");
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public static string GetDebugExecutable(Configuration config)
        {
            try
            {
                // Surrounding double quotes are stripped, so "\"C:\\out\\app\"" becomes
                // "C:\\out\\app".
                string command = GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim('\"');

                // An empty command falls through to the build-output fallback below.
                if (!string.IsNullOrEmpty(command))
                {
                    return command;
                }
            }
            catch (System.Exception)
            {
            }

            try
            {
                VCConfiguration configuration = DTEHelper.GetVCConfigurationForProject(config) as VCConfiguration;
                VCNMakeTool nmakeTool = DTEHelper.GetNMakeTool(configuration) as VCNMakeTool;

                // NMake projects report their output through the tool; all others use the
                // evaluated $(TargetPath).
                if (nmakeTool != null)
                {
                    return nmakeTool.Output;
                }
                else
                {
                    return configuration.Evaluate("$(TargetPath)");
                }
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string GetDebugExePath(Configuration config)
        {
            try
            {
                string command = GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim('\"');

                if (!string.IsNullOrEmpty(command))
                {
                    // A relative command is resolved against the project directory: "out\\app" in
                    // project folder "C:\\proj" becomes "C:\\proj\\out\\app".
                    if (!System.IO.Path.IsPathRooted(command))
                    {
                        command = System.IO.Path.Combine(DTEHelper.GetProjectDirectory(DTEHelper.GetProjectFromConfig(config)), command);
                    }
                    return command;
                }
            }
            catch (System.Exception)
            {
            }

            try
            {
                VCConfiguration configuration = DTEHelper.GetVCConfigurationForProject(config) as VCConfiguration;
                VCNMakeTool nmakeTool = DTEHelper.GetNMakeTool(configuration) as VCNMakeTool;

                if (nmakeTool != null)
                {
                    // The NMake output is joined to $(ProjectDir); if the output is already
                    // rooted, Path.Combine returns it unchanged.
                    return System.IO.Path.Combine(configuration.Evaluate("$(ProjectDir)"), nmakeTool.Output);
                }
                else
                {
                    return configuration.Evaluate("$(TargetPath)");
                }
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static bool GetDebugReboot(Configuration config)
        {
            try
            {
                // The string compare is exact and case-sensitive, so only "true" counts; "True" or
                // an empty value gives false.
                return (GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerReboot") == "true");
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static string GetDebugArguments(Configuration config)
        {
            try
            {
                // Only whitespace is trimmed, so quotes inside the arguments are kept.
                return GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerCommandArguments").Trim();
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string GetDebugTarget(Configuration config)
        {
            try
            {
                return GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerTarget").Trim('\"');
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string GetWorkingDirectory(Configuration config)
        {
            try
            {
                // Trailing backslashes are removed after the quotes, so "\"C:\\work\\\"" becomes
                // "C:\\work".
                return GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerWorkingDirectory").Trim('\"').TrimEnd('\\');
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string GetMappingFile(Configuration config)
        {
            try
            {
                return GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalMappingFile").Trim('\"');
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string GetRunSwitches(Configuration config)
        {
            try
            {
                // Whitespace is trimmed but quotes are kept, as with the debug arguments.
                return GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalRunCommandLine").Trim();
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static bool GetIsCoreDump(Configuration config)
        {
            try
            {
                // Like GetDebugReboot, only the exact string "true" counts as true.
                return (GetDebuggerRule(config).GetEvaluatedPropertyValue("LocalDebuggerCoreDump") == "true");
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
