/*
 * Supplies the about-box data for one tool category: the category name list, tool entries whose
 * paths are built from two environment variables, and a help file name picked from the current
 * thread culture. GetAboutToolList answers only for the name that AboutToolCategories reports, and
 * a caller passing any other name gets null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace BrineRel
{

	//-------------------------------------------------------------------------
	// Create an info parser for NGP related tools.

	class NGPAboutInfo : IAboutInfo
	{
		/// <summary>
		/// Single category this provider answers for; AboutToolCategories reports it and
		/// GetAboutToolList compares the argument against it with ordinal, case-sensitive string
		/// equality.
		/// </summary>
		private const string NGP_CAT = "PS Vita";

		public string[] AboutToolCategories
		{
			get
			{
				// A new array is built on each read, so a caller that changes the returned array
				// does not affect later reads.
				List<string> cats = new List<string>(new string[] { NGP_CAT });
				return (cats.ToArray());
			}
		}

		public IAboutToolInfo[] GetAboutToolList(string category)
		{
			// Any other category, including null, yields null rather than an empty array, so
			// callers must check for null.
			if (category != NGP_CAT) return null;

			string belravelNPsdkRootDir = System.Environment.GetEnvironmentVariable("BELRAVEL_PSP2_SDK_DIR");
			string belravelRootDir	   = System.Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR");
			// The compiler tools are found under the first root and the remaining tools under the
			// second, so both are required; if either variable is unset or empty, no entries are
			// returned.
			if (	String.IsNullOrEmpty(belravelNPsdkRootDir)
				||	String.IsNullOrEmpty(belravelRootDir) )
				return null;

			List<IAboutToolInfo> toolList = new List<IAboutToolInfo>();
			// Path.Combine inserts the separator, e.g. a root of C:\sdk gives
			// C:\sdk\host_tools\build\bin.
			string toolPath    = Path.Combine(belravelNPsdkRootDir, "host_tools\\build\\bin");
			string tmPath      = Path.Combine(belravelRootDir,      "PSP2\\Tools");
			string debuggerPath= Path.Combine(tmPath,          "Debugger\\bin");
			string razorPath   = Path.Combine(tmPath,          "Razor\\bin");
			string tmServerPath= Path.Combine(tmPath,          "Target Manager Server\\bin");

			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Compiler_Tool"),     Path.Combine(toolPath, "psp2snc.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Librarian_Tool"),    Path.Combine(toolPath, "psp2snarl.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Linker_Tool"),       Path.Combine(toolPath, "psp2ld.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Debugger_Tool"),     Path.Combine(debuggerPath, "PSP2DebuggerServer.exe")));
			// This entry's label is a literal rather than a resource string, so it is not
			// localized.
			toolList.Add(new AboutToolInfo(                    "Razor",                         Path.Combine(razorPath, "PSP2RazorVSP2010.dll"), true));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_TargetManager_Tool"),Path.Combine(tmServerPath, "psp2tm.exe")));

			return toolList.ToArray();
		}

		public string HelpFileName
		{
			get
			{
				CultureInfo cInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
				int lcid = cInfo.LCID;

				// LCID 1041 selects the -J file; every other culture, the invariant culture
				// included, gets the -E file.
				if (lcid == 1041)
				{
					return "ProDG_VITA_VSI_2010-J.pdf";
				}
				else
				{
					return "ProDG_VITA_VSI_2010-E.pdf";
				}
			}
		}
	}	// end of class
}
