/*
 * Reads the PSVitaDebugger rule of a VC project configuration and turns its evaluated properties
 * into strings and flags used to launch a debug session. Every getter goes through
 * GetDebuggerRule; when the rule cannot be obtained it returns null, the following call throws,
 * and the catch turns that into an empty string or false, so no getter lets an exception escape.
 * The two executable getters add a second stage that falls back to the NMake output or
 * $(TargetPath) when the rule gives no command.
 */
using System;
using Microsoft.VisualStudio.VCProjectEngine;
using EnvDTE;
using System.IO;

namespace BrineRel
{

	//-------------------------------------------------------------------------
	// Helper class to access project properties and map them to NGP specific terms.

	class NGPDebuggerProperties
	{
		public static IVCRulePropertyStorage GetDebuggerRule (Configuration config)
		{
			// ask for the specific PSVitaDebugger rule
			// - Make sure to adjust this if you rename the custom rules file
			try {
				// Any failure while looking up the configuration or the rule, including a rule
				// name that does not exist, is reported as null.
				VCConfiguration vcConfig = DTEHelper.GetVCConfigurationForProject(config);
				return vcConfig.Rules.Item("PSVitaDebugger");
			} catch (Exception) {
				return null;
			}
		}

		public static string GetDebugExecutable (Configuration config)
		{
			string localDebuggerValue;
			try {
				// Only leading and trailing double quotes are stripped, e.g. "C:\out\app.elf" with
				// quotes becomes C:\out\app.elf; inner quotes stay.
				localDebuggerValue = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim(new char[]{'\"'});
				if (!String.IsNullOrEmpty(localDebuggerValue))
					return localDebuggerValue;
			} catch (Exception) { }

			// Reached when the rule is missing, throws, or gives an empty command: an NMake
			// project returns its Output setting as written, otherwise the evaluated $(TargetPath)
			// is used.
			try {
				VCConfiguration vcConfig = DTEHelper.GetVCConfigurationForProject(config);
				VCNMakeTool nMakeTool = DTEHelper.GetNMakeTool(vcConfig);
				if (nMakeTool != null)
					return nMakeTool.Output;
				return vcConfig.Evaluate("$(TargetPath)");
			} catch (Exception) {
				return "";
			}
		}
		/// <summary>
		/// Same order of sources as GetDebugExecutable, but relative results are made absolute
		/// against the project directory.
		/// </summary>
		public static string GetDebugExePath (Configuration config)
		{
			string localDebuggerValue;
			try {
				localDebuggerValue = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim(new char[]{'\"'});
				if (!String.IsNullOrEmpty(localDebuggerValue))
				{
					// Example: a command of bin\app.elf in a project at C:\proj becomes
					// C:\proj\bin\app.elf; a rooted value is returned unchanged.
					if (!Path.IsPathRooted(localDebuggerValue))
						localDebuggerValue = Path.Combine(DTEHelper.GetProjectDirectory(DTEHelper.GetProjectFromConfig(config)), localDebuggerValue);
					return localDebuggerValue;
				}
			} catch (Exception) { }

			try {
				VCConfiguration vcConfig = DTEHelper.GetVCConfigurationForProject(config);
				VCNMakeTool nMakeTool = DTEHelper.GetNMakeTool(vcConfig);
				if (nMakeTool != null)
					return Path.Combine(vcConfig.Evaluate("$(ProjectDir)"), nMakeTool.Output);
				return vcConfig.Evaluate("$(TargetPath)");
			} catch (Exception) {
				return "";
			}
		}
		public static bool GetDebugReboot (Configuration config)
		{
			try {
				// Set only when the evaluated value is exactly the lowercase text true; True, 1 or
				// an empty value all read as false.
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerReboot") == "true";
			} catch (Exception) {
				return false;
			}
		}
		public static string GetDebugArguments (Configuration config)
		{
			try {
				// Only whitespace is trimmed here, so quotes around individual arguments are kept.
				return GetDebuggerRule(config).
					GetEvaluatedPropertyValue("LocalDebuggerCommandArguments").Trim();
			} catch (Exception) {
				return "";
			}
		}
		public static string GetDebugTarget (Configuration config)
		{
			try {
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerTarget").Trim(new char[]{'\"'});
			} catch (Exception) {
				return "";
			}
		}
		public static string GetWorkingDirectory (Configuration config)
		{
			try {
				string retv = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerWorkingDirectory").Trim(new char[]{'\"'});
				// Quotes are removed first, then trailing backslashes, e.g. "C:\work\" with quotes
				// gives C:\work.
				return retv.TrimEnd(new char[]{'\\'});
			} catch (Exception) {
				return "";
			}
		}
		public static string GetMappingFile (Configuration config)
		{
			try {
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalMappingFile").Trim(new char[]{'\"'});
			} catch (Exception) {
				return "";
			}
		}

		public static string GetRunSwitches (Configuration config)
		{
			try {
				return GetDebuggerRule(config).
					GetEvaluatedPropertyValue("LocalRunCommandLine").Trim();
			} catch (Exception) {
				return "";
			}
		}
		public static bool GetIsCoreDump (Configuration config)
		{
			try {
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerCoreDump") == "true";
			} catch (Exception) {
				return false;
			}
		}

		// Settings of the PSVitaDebugger rule that the debug launch validates and passes on;
		// read like the getters above, empty or false when the rule or the value is missing.
		static string GetRuleString (Configuration config, string name)
		{
			try {
				// Trims whitespace only; GetHeaderFilesPath strips quotes afterwards, and the two
				// bool getters below compare the trimmed text with true.
				return GetDebuggerRule(config).GetEvaluatedPropertyValue(name).Trim();
			} catch (Exception) {
				return "";
			}
		}
		public static string GetSourceFileExtension (Configuration config) { return GetRuleString(config, "LocalDebuggerSourceFileExtension"); }
		public static string GetHeaderFileExtensions (Configuration config) { return GetRuleString(config, "LocalDebuggerHeaderFileExtensions"); }
		public static string GetHeaderFilesPath (Configuration config) { return GetRuleString(config, "LocalDebuggerHeaderFilesPath").Trim(new char[]{'\"'}); }
		public static string GetDebuggerType (Configuration config) { return GetRuleString(config, "LocalDebuggerType"); }
		public static string GetNGPIncludes (Configuration config) { return GetRuleString(config, "LocalDebuggerIncludes"); }
		public static string GetNGPEditAndContinueList (Configuration config) { return GetRuleString(config, "LocalDebuggerEditAndContinueList"); }
		public static string GetDebuggerSwitches (Configuration config) { return GetRuleString(config, "LocalDebuggerCommandLine"); }
		public static bool GetRemouseConnectionMode (Configuration config) { return GetRuleString(config, "LocalDebuggerRemouseConnectionMode") == "true"; }
		public static bool GetRemouseConnectionSendAll (Configuration config) { return GetRuleString(config, "LocalDebuggerRemouseConnectionSendAll") == "true"; }
	}

}
