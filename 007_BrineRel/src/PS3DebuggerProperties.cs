/*
 * Reads the PS3Debugger rule of a VC project configuration and exposes its evaluated properties as
 * strings and flags for starting the debugger, the run command and the tuner. Each getter asks
 * GetDebuggerRule for the rule; a missing rule comes back as null, the next call throws, and the
 * catch returns an empty string or false instead. The two executable getters fall back to the
 * NMake output or $(TargetPath) when the rule gives no command, and GetResetType maps a named
 * reset choice to a fixed hex string.
 */
using System;
using Microsoft.VisualStudio.VCProjectEngine;
using EnvDTE;
using EnvDTE80;
using System.IO;

namespace BrineRel
{
	//-------------------------------------------------------------------------
	// Helper class to access project properties and map them to PS3 specific terms.

	class PS3DebuggerProperties
	{
		public static IVCRulePropertyStorage GetDebuggerRule (Configuration config)
		{
			// ask for the specific PS3Debugger rule
			// - Make sure to adjust this if you rename the custom rules file
			try {
				VCConfiguration vcConfig = DTEHelper.GetVCConfigurationForProject(config);
				// Looked up by rule name; an exception anywhere in the lookup is returned to the
				// caller as null.
				return vcConfig.Rules.Item("PS3Debugger");
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Sources are tried in order: the rule command with quotes stripped, then the NMake Output
		/// as written, then the evaluated $(TargetPath); the empty string comes back when the
		/// fallback itself throws.
		/// </summary>
		public static string GetDebugExecutable (Configuration config)
		{
			string localDebuggerValue;
			try {
				localDebuggerValue = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim(new char[]{'\"'});
				if (!String.IsNullOrEmpty(localDebuggerValue))
					return localDebuggerValue;
			} catch (Exception) { }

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
		/// Like GetDebugExecutable, but a relative rule command is joined to the project directory
		/// and the NMake output is joined to $(ProjectDir).
		/// </summary>
		public static string GetDebugExePath (Configuration config)
		{
			string localDebuggerValue;
			try {
				localDebuggerValue = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerCommand").Trim(new char[]{'\"'});
				if (!String.IsNullOrEmpty(localDebuggerValue))
				{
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
		/// <summary>
		/// Only whitespace is trimmed, so quoting inside the argument text is passed on unchanged;
		/// the three switch getters below read the same way.
		/// </summary>
		public static string GetDebugArguments (Configuration config)
		{
			try {
				return GetDebuggerRule(config).
					GetEvaluatedPropertyValue("LocalDebuggerCommandArguments").Trim();
			} catch (Exception) {
				return "";
			}
		}
		public static string GetDebuggerSwitches (Configuration config)
		{
			try {
				return GetDebuggerRule(config).
					GetEvaluatedPropertyValue("LocalDebuggerCommandLine").Trim();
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
		public static string GetTunerSwitches (Configuration config)
		{
			try {
				return GetDebuggerRule(config).
					GetEvaluatedPropertyValue("LocalTunerCommandLine").Trim();
			} catch (Exception) {
				return "";
			}
		}
		/// <summary>
		/// True only for an exact lowercase true; any other text, or a failure while reading, gives
		/// false.
		/// </summary>
		public static bool GetClearTty (Configuration config)
		{
			try {
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerClearTty") == "true";
			} catch (Exception) {
				return false;
			}
		}
		public static string GetFileServingDirectory (Configuration config)
		{
			try {
				string retv = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerFileServingDirectory").Trim(new char[]{'\"'});
				// Quotes go first, then trailing backslashes, e.g. "D:\files\" with quotes becomes
				// D:\files.
				return retv.TrimEnd(new char[]{'\\'});
			} catch (Exception) {
				return "";
			}
		}
		public static string GetHomeDirectory (Configuration config)
		{
			try {
				string retv = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerHomeDirectory").Trim(new char[]{'\"'});
				return retv.TrimEnd(new char[]{'\\'});
			} catch (Exception) {
				return "";
			}
		}
		public static string GetDebuggerProjectFile (Configuration config)
		{
			try {
				return GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerProjectFile").Trim(new char[]{'\"'});
			} catch (Exception) {
				return "";
			}
		}
		public static string GetResetType (Configuration config)
		{
			try {
				string s = GetDebuggerRule(config)
					.GetEvaluatedPropertyValue("LocalDebuggerResetType");
				// Unknown text falls into the default label, which shares the Soft case, so any
				// value other than Hard, Quick or Exit, null included, maps to the all-zero
				// string; an empty string is returned only when reading the rule throws.
				switch (s)
				{
				default:
				case "Soft":	return "0x0000000000000000"; // BELRAVEL_SNDBG_RDBG_HARD_RESET_SOFT
				case "Hard":	return "0x0000000000000001"; // BELRAVEL_SNDBG_RDBG_HARD_RESET
				case "Quick":	return "0x0000000000000002"; // BELRAVEL_SNDBG_RDBG_HARD_RESET_QUICKBOOT
				case "Exit":	return "0x4000000000000000"; // BELRAVEL_SNDBG_RDBG_HARD_RESET_SYS_EXIT
				}
			} catch (Exception) {
				return "";
			}
		}
	}

}
