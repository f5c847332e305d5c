using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace AddSNCConfig
{
	/// <summary>
	/// Summary description for XmlFile.
	/// </summary>
	public class XmlFile
	{
		private XmlDocument document;

		private XmlElement root;

		private string fileName;

		public string FileName { get { return fileName; } }

		/// <summary>
		/// Loads the specified file..
		/// </summary>
		/// <param name="fileName">XML file to load</param>
		public XmlFile(string fileName)
		{
			this.fileName = fileName;

			try
			{
				document = new XmlDocument();
				document.Load(fileName);
			}
			catch(Exception)
			{
				// Any load or parse failure is replaced by this message, and the original
				// exception is lost.
				throw new ApplicationException("Error: Failed to load XML file");
			}

			root = document.DocumentElement;
		}

		/// <summary>
		/// Saves file with same indenting as we found it..
		/// </summary>
		public void Save()
		{
			// Writes Windows-1252 through the attribute-indenting writer.
			StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.GetEncoding("Windows-1252"));
		
			//Used to set the old School XML format with attributes space-indented and on separate lines,
			//The IDE wont open the .vcproj if it's in XML (standard vs format)
			AttributeIndentingXmlTextWriter attXMl = new AttributeIndentingXmlTextWriter(sw);

			document.Save(attXMl);
			attXMl.Close();
		}

		/// <summary>
		/// returns the node with the name supplied..
		/// </summary>
		/// <param name="node"></param>
		/// <param name="childName"></param>
		/// <returns></returns>
		public XmlNode GetNamedChild(XmlNode node, string childName)
		{
			foreach(XmlNode child in node.ChildNodes)
				if(child.Name == childName)
					return child;

			return null;
		}

		/// <summary>
		/// returns the node at the end of the supplied path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public XmlNode GetNode(string path)
		{
			return root.SelectSingleNode(path);
		}

		/// <summary>
		/// returns the node list given by this path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public XmlNodeList GetNodes(string path)
		{
			return root.SelectNodes(path);
		}


		/// <summary>
		/// removes a specific string from the attribute of a node
		/// can be used to remove an option from the command line ..
		/// removing --no-opt for example
		/// </summary>
		/// <param name="path"></param>
		/// <param name="name"></param>
		/// <param name="removalString"></param>
		public void RemoveStringFromAttribute(string path, string name, string removalString)
		{
			string command = GetAttribute(path, name);

			if(command != null)
			{
				int position = command.IndexOf(removalString);
				if(position >= 0)
				{
					// Every occurrence is removed, not only the first one found by IndexOf.
					command = command.Replace(removalString, "");
					SetAttribute(path, name, command);
				}
			}
		}


		/// <summary>
		/// returns the value of the attribute named for the node given..
		/// if it doesn't exist, return empty..
		/// doesn't want us to know it didn't exist - facts of life
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public string GetAttribute(XmlNode node, string attributeName)
		{
			// Throws if node is null or has no attribute collection, such as a text node.
			XmlAttribute attr = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);

			if(attr == null)
				return "";

			return attr.Value;
		}


		/// <summary>
		/// Returns the value of the attribute named for the node given..
		/// if it doesn't exist, return empty..
		/// doesn't want us to know it didn't exist - facts of life
		/// </summary>
		/// <param name="path"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public string GetAttribute(string path, string attributeName)
		{
			XmlNode node = GetNode(path);

			// The path overload returns null for a missing node and "" for a missing attribute.
			// Callers use null to skip the edit.
			if(node == null)
				return null;

			XmlAttribute attr = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);

			if(attr == null)
				return "";

			return attr.Value;
		}

		/// <summary>
		/// appends the given value to the new value - it gets a tad complicated
		/// </summary>
		/// <param name="path"></param>
		/// <param name="attributeName"></param>
		/// <param name="value"></param>
		public void AppendAttribute(string path, string attributeName, string value)
		{
			string newValue = GetAttribute(path, attributeName);

			if(newValue != null)
			{
				// A missing attribute comes back as "", so appending "-O2" creates the value "
				// -O2" with a leading space.
				newValue += " " + value;

				SetAttribute(path, attributeName, newValue);
			}
		}

		/// <summary>
		/// replaces a string in an attribute with another.. eg replacing
		/// </summary>
		/// <param name="path"></param>
		/// <param name="attributeName"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public void ReplaceAttribute(string path, string attributeName, string from, string to)
		{
			string string1 = GetAttribute(path, attributeName);

			if(string1 != null)
			{
				string string2 = string1.Replace(from, to);

				SetAttribute(path, attributeName, string2);
			}
		}

		/// <summary>
		/// Removes the attribute given from the node given..
		/// </summary>
		/// <param name="path"></param>
		/// <param name="attributeName"></param>
		public void RemoveAttribute(string path, string attributeName)
		{
			XmlNode node = GetNode(path);

			if(node == null)
				return;

			XmlAttribute attr = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);

			if(attr != null)
				node.Attributes.Remove(attr);
		}

		/// <summary>
		/// appends the given value to the node given and attribute..
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <param name="value"></param>
		public void AppendAttribute(XmlNode node, string attributeName, string value)
		{
			string newValue = GetAttribute(node, attributeName);

			if(newValue != null)
			{
				newValue +=  " " + value;
				SetAttribute(node, attributeName, newValue);
			}
		}

		/// <summary>
		/// sets the given attribute to the value supplied in the node given..
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <param name="value"></param>
		public void SetAttribute(XmlNode node, string attributeName, string value)
		{
			if(node != null)
			{
				// SetNamedItem replaces an attribute of the same name, and the new attribute is
				// placed where the old one was.
				XmlAttribute attr = document.CreateAttribute(attributeName);
				attr.Value = value;
				node.Attributes.SetNamedItem(attr);
			}
		}

		/// <summary>
		/// sets the attribute of the node at the end of this path
		/// </summary>
		/// <param name="path"></param>
		/// <param name="attributeName"></param>
		/// <param name="value"></param>
		public void SetAttribute(string path, string attributeName, string value)
		{
			XmlNode node = GetNode(path);

			if(node != null)
			{
				XmlAttribute attr = document.CreateAttribute(attributeName);
				attr.Value = value;
				node.Attributes.SetNamedItem(attr);
			}
		}

		/// <summary>
		/// retreives the specified attribute from all of the tags with the given filter at the end of the given path
		/// </summary>
		/// <param name="path"></param>
		/// <param name="filter"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public ArrayList GetAttributes(string path, string filter, string attributeName)
		{
			// Only nodes whose name equals filter are used, and values come back in document
			// order.
			ArrayList attributes = new ArrayList();

			XmlNodeList list = GetNodes(path);

			foreach(XmlNode node in list)
			{
				if(node.Name == filter)
				{
					XmlAttributeCollection attrs = node.Attributes;

					for(int j = 0; j < attrs.Count; j++)
						if(attrs[j].Name == attributeName)
							attributes.Add(attrs[j].Value);
				}
			}

			return attributes;
		}

		/// <summary>
		/// Copies a source node into a destination node and renames it..
		/// </summary>
		/// <param name="destination"></param>
		/// <param name="source"></param>
		/// <param name="newName"></param>
		public void CopyNode(XmlNode destination, XmlNode source, string newName)
		{
			XmlNode imported = document.ImportNode(source, true);

		    // The source node must have a Name attribute; otherwise attr is null and this throws.
		    XmlAttribute attr = (XmlAttribute)imported.Attributes.GetNamedItem("Name");
			attr.Value = newName;

			imported.Attributes.SetNamedItem(attr);

			destination.AppendChild(imported);
		}

		/// <summary>
		/// Removes the Specified node...
		/// </summary>
		/// <param name="node"></param>
		public void RemoveNode(XmlNode node)
		{
			// Throws when the node has no parent, for example the document element's owner or a
			// node that is already detached.
			node.ParentNode.RemoveChild(node);
		}
	}
}
