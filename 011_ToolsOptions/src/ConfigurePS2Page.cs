using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ToolsOptions
{
	/// <summary>
	/// Summary description for ConfigurePS2Page.
	/// </summary>
	public class ConfigurePS2Page : ConfigurePage
	{
		/// <summary>
		/// Debugger options for this page live under "Target Info\PlayStation2".
		/// </summary>
		public ConfigurePS2Page()
		: base("PlayStation2")
		{
		}
	}
}
