/*
 * Wraps an XmlDocument loaded from a path, together with a namespace manager for prefixed XPath
 * queries. It provides helpers to read, set, append, replace and remove attributes, to select,
 * copy, remove and create nodes, and to save back to the same path. Path-based helpers resolve
 * their XPath through GetNode relative to the document element, so prefixes used in paths must
 * first be registered with AddNamespace. The read helpers return null for a missing node and an
 * empty string for a missing attribute, and the modifying helpers only act when the node exists.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace VS10Convert
{
    public partial class XmlFile
    {
        protected XmlDocument document;
        protected XmlElement root;
        /// <summary>
        /// The constructor always creates this, so the non-namespace branches in GetNode, GetNodes
        /// and CreateElement are only reached if a derived class clears it.
        /// </summary>
        protected XmlNamespaceManager nsmgr;
        protected string fileName;

        public string FileName { get { return fileName; } }

        public XmlFile(string fileName)
        {
            this.fileName = fileName;

            try
            {
                // load file
                document = new XmlDocument();
                // With no resolver, external resources such as DTDs are not fetched while loading.
                document.XmlResolver = null;
                document.Load(fileName);
            }
            catch (System.Exception)
            {
                // Any load failure, such as a missing file or malformed XML, becomes an
                // ApplicationException, and the original exception is not attached.
                throw new ApplicationException("Failed to load XML file");
            }

            // keep track of the document root
            root = document.DocumentElement;

            // create default namespace manager
            nsmgr = new XmlNamespaceManager(document.NameTable);
        }

        public void AddNamespace(string prefix, string uri)
        {
            nsmgr.AddNamespace(prefix, uri);
        }

        public void Save(Encoding encode = null)
        {
            // default to utf-8 with a byte order mark
            if (encode == null)
            {
                // Passing true makes the encoder write a UTF-8 byte order mark at the start of the
                // file.
                encode = new System.Text.UTF8Encoding(true);
            }
            // The append flag is false, so the loaded file is truncated and fully rewritten
            // through the attribute-indenting writer.
            using (StreamWriter sw = new StreamWriter(fileName, false, encode))
            {
                AttributeIndentingXmlTextWriter awr = new AttributeIndentingXmlTextWriter(sw);
                document.Save(awr);
            }
        }

        /// <summary>
        /// Compares the qualified Name, prefix included, of direct children only, and returns the
        /// first match or null.
        /// </summary>
        public XmlNode GetNamedChild(XmlNode node, string childName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        public XmlNode GetNode(string path)
        {
            if (nsmgr == null)
            {
                return root.SelectSingleNode(path);
            }
            else
            {
                return root.SelectSingleNode(path, nsmgr);
            }
        }

        public XmlNodeList GetNodes(string path)
        {
            if (nsmgr == null)
            {
                return root.SelectNodes(path);
            }
            else
            {
                return root.SelectNodes(path, nsmgr);
            }
        }

        // remove every occurrence of a substring from an attribute
        public void RemoveStringFromAttribute(string path, string name, string removalString)
        {
            // GetAttribute yields null for a missing node and "" for a missing attribute. With a
            // non-empty removalString, "" gives IndexOf -1, so no attribute gets created.
            string text = GetAttribute(path, name);

            if (text != null)
            {
                int index = text.IndexOf(removalString);

                if (index >= 0)
                {
                    text = text.Replace(removalString, "");
                    SetAttribute(path, name, text);
                }
            }
        }

        // get an attribute from a node
        public string GetAttribute(XmlNode node, string attributeName)
        {
            // This node has no extra attributes
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);
            if (att == null)
            {
                // An empty string rather than null means the node overload of AppendAttribute
                // always proceeds, even when the attribute is absent.
                return "";
            }
            return att.Value;
        }

        // get an attribute from a node with an xpath
        public string GetAttribute(string path, string attributeName)
        {
            XmlNode node = GetNode(path);

            if (node == null)
            {
                return null;
            }
            // This node has no extra attributes
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);
            if (att == null)
            {
                return "";
            }
            return att.Value;
        }

        // append to an attribute from a node with an xpath
        public void AppendAttribute(string path, string attributeName, string value)
        {
            string text = GetAttribute(path, attributeName);

            if (text != null)
            {
                // For example, "a" appended with "b" becomes "a b". On an existing node without
                // the attribute, the new value is " b", with a leading space.
                string newText = text + " " + value;
                SetAttribute(path, attributeName, newText);
            }
        }

        public void ReplaceAttribute(string path, string attributeName, string from, string to)
        {
            string text = GetAttribute(path, attributeName);

            if (text != null)
            {
                // Replaces every occurrence. If the node exists but the attribute does not, the
                // attribute is created with an empty value.
                string newText = text.Replace(from, to);
                SetAttribute(path, attributeName, newText);
            }
        }

        // remove an attribute from a node with an xpath
        public void RemoveAttribute(string path, string attributeName)
        {
            XmlNode node = GetNode(path);

            if (node == null)
            {
                return;
            }
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attributeName);
            if (att != null)
            {
                node.Attributes.Remove(att);
            }
        }

        // append to an attribute from a node
        public void AppendAttribute(XmlNode node, string attributeName, string value)
        {
            string text = GetAttribute(node, attributeName);

            if (text != null)
            {
                string newText = text + " " + value;
                SetAttribute(node, attributeName, newText);
            }
        }

        // Set an attribute on a node
        public void SetAttribute(XmlNode node, string attributeName, string value)
        {
            if (node != null)
            {
                // SetNamedItem replaces an attribute of the same name or adds a new one, and the
                // attribute is created without a namespace.
                XmlAttribute att = document.CreateAttribute(attributeName);
                att.Value = value;
                node.Attributes.SetNamedItem(att);
            }
        }

        // Set an attribute by xpath
        public void SetAttribute(string path, string attributeName, string value)
        {
            XmlNode node = GetNode(path);

            if (node != null)
            {
                XmlAttribute att = document.CreateAttribute(attributeName);
                att.Value = value;
                node.Attributes.SetNamedItem(att);
            }
        }

        /// <summary>
        /// The path picks the candidate nodes, filter must equal a node's Name, and every attribute
        /// named attributeName contributes its value. If nothing matches, the list is empty.
        /// </summary>
        public ArrayList GetAttributes(string path, string filter, string attributeName)
        {
            ArrayList ret = new ArrayList();

            XmlNodeList nodes = GetNodes(path);

            foreach (XmlNode node in nodes)
            {
                if (node.Name == filter)
                {
                    XmlAttributeCollection atts = node.Attributes;

                    for (int i = 0; i < atts.Count; i++)
                    {
                        if (atts[i].Name == attributeName)
                        {
                            ret.Add(atts[i].Value);
                        }
                    }
                }
            }
            return ret;
        }

        public void CopyNode(XmlNode destination, XmlNode source, string newName)
        {
            // import the source into this document
            XmlNode n = document.ImportNode(source, true);

            // get its name
            XmlAttribute n1 = (XmlAttribute)n.Attributes.GetNamedItem("Name");
            // set its new name
            n1.Value = newName;

            // update its name
            n.Attributes.SetNamedItem(n1);

            // add the node to the destination node
            destination.AppendChild(n);
        }

        public void RemoveNode(XmlNode node)
        {
            node.ParentNode.RemoveChild(node);
        }

        // create a new element with an optional namespace
        public XmlElement CreateElement(string name, string innertext, string ns)
        {
            XmlElement node = null;

            // create node in default namespace
            if (nsmgr == null)
            {
                node = document.CreateElement(name);
            }
            else
            {
                // look up fully qualified namespace string
                string fNs = nsmgr.LookupNamespace(ns);

                node = document.CreateElement(name, fNs);
            }
            // An empty innertext leaves the element with no content, as it is used for the
            // ProjectConfiguration and Import elements.
            node.InnerText = innertext;

            return node;
        }
    }
}
