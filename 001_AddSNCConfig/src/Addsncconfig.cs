/*
 * Looks up localized strings, describes one build configuration, and raises fatal errors. The
 * static constructor of Localisation sets the thread's UI culture from SN_LANG once, before the
 * first FromRes call. FatalError builds its text through FromRes, so its prefix follows that
 * culture. VisStudConfigurations classifies a configuration as PS3 SNC or PS3 GCC from its
 * preprocessor define string.
 */
using System;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Xml.Schema;

namespace AddSNCConfig
{
	#region Localisation
	public class Localisation
	{
		/// <summary>
		/// localisation hook from environment variable SN_LANG to the localisation
		/// resource manager
		/// </summary>
		static Localisation()
		{
			// hook in to the string table
			resMgr = new ResourceManager("AddSNCConfig.Source.StringTable", Assembly.GetExecutingAssembly());

			// set the locale
			String lang = System.Environment.GetEnvironmentVariable("SN_LANG");
			// An unset SN_LANG, or any value other than the two matched ones, leaves the current
			// UI culture unchanged; uppercasing with a fixed en-US culture lets "japanese" match
			// on any machine.
			if (lang != null)
			{
				if (lang.ToUpper(new CultureInfo("en-US")) == "JAPANESE")
				{
					// setup the Japanese Locale
					System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja");
				}
				else if (lang.ToUpper(new CultureInfo("en-US")) == "ENGLISH")
				{
					System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
				}
			}
		}


		/// <summary>
		/// returns a translated string
		/// </summary>
		public static String FromRes(string name)
		{
			string s = resMgr.GetString(name);
			// A missing or empty resource falls back to the key itself, so FatalError would show
			// "FatalError" literally.
			if ((s == null) || (s.Length <= 0))
				return name;
			else
				return s;
		}

		#region members
		private static ResourceManager resMgr;
		#endregion
	}
	#endregion

	#region VisStudConfigurations
	public class VisStudConfigurations
	{
		public VisStudConfigurations( string name, string origName )
		{
			this.name = name;
			this.origName = origName;
			// Only a non-null origName marks the configuration as generated; ("Release", null)
			// gives IsGenerated false.
			this.isGenerated = !( origName == null );
		}
		
		public bool IsPS3SNCConfig()
		{
			if( compilerPreprocessorDefines == null )
				return false;

			// The SNC test matches SN_TARGET_PS3 with its semicolon, which one is appended for,
			// so a define list ending in SN_TARGET_PS3 with no semicolon counts too.
			if( ( compilerPreprocessorDefines + ";" ).IndexOf( "SN_TARGET_PS3;" ) == -1 )
				return false;

			if( compilerPreprocessorDefines.IndexOf( "__SNC__" ) == -1 )
				return false;
			
			return true;
		}

		public bool IsPS3GCCConfig()
		{
			if( compilerPreprocessorDefines == null )
				return false;

			// Plain substring match here, with no trailing-semicolon check as in the SNC test.
			if( compilerPreprocessorDefines.IndexOf( "SN_TARGET_PS3" ) == -1 )
				return false;

			if( compilerPreprocessorDefines.IndexOf( "__GCC__" ) == -1 )
				return false;

			// A define string holding both __GCC__ and __SNC__ counts as SNC only, so the two
			// tests never both return true.
			if( CompilerPreprocessorDefines.IndexOf( "__SNC__" ) != -1 )
				return false;

			return true;
		}
		
		public string Name { get { return this.name; } }
		public string OrigName { get { return this.origName; } }
		public string CompilerPreprocessorDefines { get { return this.compilerPreprocessorDefines; } set { compilerPreprocessorDefines = value; } }
		public bool IsGenerated { get { return this.isGenerated; } }
		public bool GenPrx { get { return this.genPrx; } set { this.genPrx = value; } }
		public bool doConversion = true;
		
		string name;
		string origName;
		string compilerPreprocessorDefines;
		bool isGenerated;
		bool genPrx;
	}
	#endregion

	#region Error
	public class Error {
		public static void FatalError(string message)
		{
			// The message follows the localized prefix directly and gains a final period: message
			// "x" yields prefix + "x.".
			throw new Exception( Localisation.FromRes("FatalError") + message + "." );
		}
	}
	#endregion
}
