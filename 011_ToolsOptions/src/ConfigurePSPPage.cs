using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ToolsOptions
{
	/// <summary>
	/// Summary description for ConfigurePSPPage.
	/// </summary>
	public class ConfigurePSPPage : ConfigurePage
	{
		/// <summary>
		/// Debugger options for this page live under "Target Info\PSP".
		/// </summary>
		public ConfigurePSPPage()
		: base("PSP")
		{
		}
	}
}
