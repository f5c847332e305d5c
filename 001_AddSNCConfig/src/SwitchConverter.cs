/*
 * Looks up the SNC equivalent of a GCC switch in the conversion data file, searching only the
 * SwitchConversions section whose Tool attribute matches the requested tool type.
 */
using System.Xml;

namespace AddSNCConfig
{
	public class SwitchConverter : XmlFile
	{
        public SwitchConverter(string fileName) : base(fileName)
		{

		}

		public string GetConversion(VisStudProject.ToolType tool, string switchGCC)
		{
			string substTool = null;
			switch (tool)
			{
				case VisStudProject.ToolType.NONE:
					substTool = "";
					break;
                case VisStudProject.ToolType.PREPROCESSOR:
                    substTool = "CompilerPreprocessor";
					break;
				case VisStudProject.ToolType.COMPILER:
					substTool = "Compiler";
					break;
				case VisStudProject.ToolType.LINKER:
					substTool = "Linker";
					break;
			}

			// NONE selects the section whose Tool attribute is empty.
			string xpath = string.Format("/AddSNCConfig/SwitchConversions[@Tool='{0}']/Switch", substTool);
			XmlNodeList switches = this.GetNodes(xpath);

			foreach (XmlNode node in switches)
			{
				if (node.Name != "Switch")
					Error.FatalError(Localisation.FromRes("InvalidSwitchConversionDataFile"));

				// Each Switch must hold exactly two children, each with exactly one attribute; the
				// Name attributes of its GCC and SNC children give the pair.
				if (node.ChildNodes.Count != 2)
					Error.FatalError(Localisation.FromRes("InvalidSwitchConversionDataFile"));
	
				if (node.ChildNodes[0].Attributes.Count != 1)
					Error.FatalError(Localisation.FromRes("InvalidSwitchConversionDataFile"));

				if (node.ChildNodes[1].Attributes.Count != 1)
					Error.FatalError(Localisation.FromRes("InvalidSwitchConversionDataFile"));
	

				string opt1 = GetAttribute(GetNamedChild(node, "GCC"), "Name");
				string opt2 = GetAttribute(GetNamedChild(node, "SNC"), "Name");
                if (opt1 == null || opt2 == null)
                    Error.FatalError(Localisation.FromRes("InvalidSwitchConversionDataFile"));
				// The first matching GCC name wins; the SNC name may be empty, which
				// ConvertCommandLine treats as dropping the switch.
				if (switchGCC == opt1)
				{
					string substitution = opt2;
					return substitution;
				}
			}

			// null means the conversion file knows no replacement for this switch.
			return null;
		}
	}
}
