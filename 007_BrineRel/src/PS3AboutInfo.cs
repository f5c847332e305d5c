/*
 * Supplies about-box data for two tool categories served by one provider. GetAboutToolList builds
 * entries from two environment variables: compiler-side tools and version files come from the
 * first root, while the debugger, target manager and tuner come from the second path's bin folder.
 * Version texts are read from the first line of plain-text files when those files exist. The
 * chosen category decides whether compiler and assembler entries or a toolchain version entry come
 * before the shared tools; the help file name follows the current thread culture.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BrineRel
{

	//-------------------------------------------------------------------------
	// Create an info parser for PS3 related tools.

	class PS3AboutInfo : IAboutInfo
	{
		private const string SNC_CAT = "PS3 SNC";
		private const string GCC_CAT = "PS3 GCC/SPU";

		public string[] AboutToolCategories
		{
			get
			{
				List<string> cats = new List<string>(new string[] { SNC_CAT, GCC_CAT });
				return (cats.ToArray());
			}
		}

		public IAboutToolInfo[] GetAboutToolList(string category)
		{
			// Names other than the two constants, including null, give null, and so does an unset
			// or empty environment variable.
			if (category != SNC_CAT && category != GCC_CAT)   return null;

			string belravelPs3Root = System.Environment.GetEnvironmentVariable("BELRAVEL_PS3_ROOT");
			string spsPs3Path = System.Environment.GetEnvironmentVariable("SN_PS3_PATH");
			if (	String.IsNullOrEmpty(belravelPs3Root)
				||	String.IsNullOrEmpty(spsPs3Path) )
				return null;

			List<IAboutToolInfo> toolList = new List<IAboutToolInfo>();
			// Forward slashes in the root become the platform separator, so later Path.Combine
			// results use one separator style, e.g. C:/sdk becomes C:\sdk.
			belravelPs3Root = belravelPs3Root.Replace('/', Path.DirectorySeparatorChar);
			string toolPath	= Path.Combine(spsPs3Path, "bin");
			string sdkInfo	= Path.Combine(belravelPs3Root, "version-SDK");
			string snBinPath= Path.Combine(belravelPs3Root, "host-win32\\sn\\bin");

			// The version entry is added only when the file exists; its first line, read as ASCII
			// and trimmed, becomes the version text for both categories.
			if (File.Exists(sdkInfo))
			{
				using (StreamReader sr = new StreamReader(sdkInfo, System.Text.Encoding.ASCII))
				{
					string buildVersion = sr.ReadLine().Trim();
					toolList.Add(new AboutToolInfo("PS3 SDK",	sdkInfo, buildVersion));
				}
			}
			
			// Only the two categories reach this point, so the else branch means the second one,
			// which lists a toolchain version entry instead of compiler and assembler.
			if (category == SNC_CAT)
			{
				toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Compiler_Tool"),    Path.Combine(snBinPath, "ps3ppusnc.exe")));
				toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Assembler_Tool"),   Path.Combine(snBinPath, "ps3ppuas.exe")));
			}
			else
			{
				string toolchain = Path.Combine(belravelPs3Root, "version-Toolchain-Win");
				if (File.Exists(toolchain))
				{
					using (StreamReader sr = new StreamReader(toolchain, System.Text.Encoding.ASCII))
					{
						string buildVersion = sr.ReadLine().Trim();
						toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Toolchain_Tool"),    toolchain, buildVersion));
					}
				}
			}

			// These five entries are listed for both categories, after the category-specific ones.
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Librarian_Tool"),		Path.Combine(snBinPath,	"ps3snarl.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Linker_Tool"),			Path.Combine(snBinPath,	"ps3ppuld.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Debugger_Tool"),		Path.Combine(toolPath,	"ps3debugger.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_TargetManager_Tool"),	Path.Combine(toolPath,	"ps3tm.exe")));
			toolList.Add(new AboutToolInfo(ResourceUtil.GetString("About_Tuner_Tool"),			Path.Combine(toolPath,	"ps3tuner.exe"),	true));

			return (toolList.ToArray());
		}

		public string HelpFileName
		{
			get
			{
				CultureInfo cInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
				int lcid = cInfo.LCID;

				// LCID 1041 picks the -J file; every other culture gets the -E file.
				if (lcid == 1041)
				{
					return "ProDG_PS3_VSI_2010-J.pdf";
				}
				else
				{
					return "ProDG_PS3_VSI_2010-E.pdf";
				}
			}
		}
	}	// end of class
}
