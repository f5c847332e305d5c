using System;
using System.IO;
using System.Text;
using System.Xml;

namespace VS10Convert
{
    /// <summary>
    /// Writes each attribute on its own tab-indented line under its element; depth counts open
    /// elements for that indent.
    /// </summary>
    public class AttributeIndentingXmlTextWriter : XmlTextWriter
    {
        TextWriter w;
        int depth;
        public AttributeIndentingXmlTextWriter(TextWriter w)
            : base(w)
        {
            this.w = w;
            Formatting = Formatting.Indented;
            Indentation = 1;
            IndentChar = '\t';
        }
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            depth++;
            base.WriteStartElement(prefix, localName, ns);
        }
        public override void WriteFullEndElement()
        {
            depth--;
            base.WriteFullEndElement();
        }
        public override void WriteEndElement()
        {
            depth--;
            w.WriteLine();
            if (depth > 0)
            {
                // The loop starting at 1 gives depth tabs, for example three tabs at depth 3.
                for (int i = 1; i < Indentation * (depth + 1); i++)
                {
                    w.Write(IndentChar);
                }
            }
            base.WriteEndElement();
        }
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            w.WriteLine();
            for (int i = 1; i < Indentation * (depth + 1); i++)
            {
                w.Write(IndentChar);
            }
            base.WriteStartAttribute(prefix, localName, ns);
        }
    }

    /// <summary>
    /// Loads an XML file while keeping its text encoding so saving writes the same encoding back.
    /// </summary>
    public partial class XmlFile
    {
        XmlDocument xmlDoc = null;
        string _filepath;
        string _xmlcontents;
        EncodingAndBOM bomEncoding;

        /// <summary>
        /// Keep track of the encoding type and their preference order for detection. BOM is not included here because it gets stripped.
        /// </summary>
        enum EncodingAndBOM
        {
            // The detection logic in the XmlTextReader seems to default to assuming any
            // characters above ASCII are UTF8 if there's no BOM. Make this preference explicit.
            UTF16LE,        // BOM is 0xFF 0xFE
            UTF16BE,        // BOM is 0xFE 0xFF
            UTF16WithLE,    // No BOM, but 0 is far more common in the 2nd byte position
            UTF16WithBE,    // No BOM, but 0 is far more common in the 1st byte position
            UTF8,           // BOM is 0xEF 0xBB 0xBF
            ASCII           // no BOM, no other encoding detected, nothing over char 127
        }


        #region XmlFile utility functions

        /// <summary>
        /// Reads the entire XML doc into a string blob.
        /// </summary>
        /// <param name="filePath"></param>
        private void Open(string filePath)
        {
            // Very important to use the "header-ized" string (with BOM) so any custom encoding type can be determined when saving
            _xmlcontents = GetXmlFileAsTextWithHeader(filePath);

            // The document is loaded from the decoded string, so the encoding in the header does
            // not change how bytes are read here.
            XmlReader reader = XmlReader.Create(new StringReader(_xmlcontents));
            try
            {
                xmlDoc.Load(reader);
            }
            catch (XmlException e)
            {
                throw new FileLoadException(string.Format("XML error: {0} in {1}", e.Message, _filepath));
            }

            if (xmlDoc.NameTable != null)
                nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
        }

        /// <summary>
        /// StreamReader reports UTF8 both with and without a BOM, so the bytes are checked to tell
        /// them apart; a file without a BOM is written back with the system default encoding.
        /// </summary>
        private Encoding GetCustomEncodingTypeForBOM(string filePath)
        {
            // Very important to be able to write the file with the same encoding
            {
                Encoding details;
                using (System.IO.StreamReader sr = new StreamReader(filePath, true))
                {
                    // The encoding is detected on the first read.
                    sr.Peek();
                    details = sr.CurrentEncoding;
                }

                // This is a reference comparison against the Encoding.UTF8 instance that
                // StreamReader returns.
                if (details != Encoding.UTF8)
                    return details;
            }

            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                // Test first three bytes for the BOM
                byte[] bom = new byte[3];
                fs.Read(bom, 0, 3);
                if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
                    return Encoding.UTF8;
                else
                    return Encoding.Default; // compatible with ASCII
            }
        }

        /// <summary>
        /// This is necessary to guarantee the Visual Studio project and other files 
        /// are correctly interpreted when saved. Since VSX API only works with UTF8, and
        /// this is what the Microsoft assumes when no encoding is given, they tend
        /// to write out the files in the UTF8 encoding no matter what they were before.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetXmlFileAsTextWithHeader(string filePath)
        {
            string contents;
            Encoding encoding;
            using (StreamReader sr = new StreamReader(filePath, true))
            {
                contents = sr.ReadToEnd();
                encoding = sr.CurrentEncoding;
            }

            // If the file is UTF8 then there's no custom encoding to worry about.
            if (encoding == Encoding.UTF8)
                return contents;

            // Will search for <?xml...?> header and if not found, will create one with the specified encoding
            string encstring;
            // bomEncoding is never set in the shown code, so it keeps its default UTF16LE and
            // "UTF-16" is chosen.
            if (bomEncoding == EncodingAndBOM.UTF16BE || bomEncoding == EncodingAndBOM.UTF16WithBE)
                encstring = "UTF-16BE";
            else
                encstring = "UTF-16";


            // Add the header if needed.
            int qfirst = contents.IndexOf("?");
            // The header ends at the first "?>", so a later "?" or processing instruction is kept.
            int qsecond = contents.IndexOf("?>");
            // Only a text that starts with "<?" has a header; a "?" in the body does not count.
            if (!contents.StartsWith("<?", StringComparison.Ordinal))
                contents = string.Format("<?xml version=\"1.0\" encoding=\"{0}\" ?>\r\n\r\n{1}", encstring, contents);
            else if (qfirst >= 0 && qsecond > 0)
            {
                int firstxml = contents.IndexOf("<?", 0, qfirst + 1);
                int lastxml = contents.IndexOf("?>", qsecond, (contents.Length - qsecond));
                // Both hold for a text that starts with a closed "<?...?>" header.
                if (firstxml != 0 || lastxml < 0)
                    throw new FileLoadException(string.Format("XML tag mismatch: 1st {0} vs last {1} in {2}", firstxml, lastxml, _filepath));

                // Remove existing xml header unless it's ours. (for some reason adding an attribute value doesn't work)
                string headerstring = contents.Substring(0, lastxml + 2);
                // An existing header is replaced unless the encoding name already appears in it
                // after the first character.
                if (headerstring.IndexOf(encstring) <= 0)
                {
                    contents = contents.Remove(0, lastxml + 2);
                    contents = string.Format("<?xml version=\"1.0\" encoding=\"{0}\" ?>\r\n\r\n{1}", encstring, contents);
                }
            }

            return contents;
        }

        /// <summary>
        /// Create a new element.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="txt"></param>
        /// <returns></returns>
        public XmlElement CreateElement(string name, string txt)
        {
            XmlElement elem = xmlDoc.CreateElement(name);
            XmlText xmltx = xmlDoc.CreateTextNode(txt);
            elem.AppendChild(xmltx);
            return elem;
        }

        /// <summary>
        /// Lookup the URI for a given namespace prefix.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetNamespace(string name)
        {
            if (!string.IsNullOrEmpty(name))
                return nsmgr.LookupNamespace(name);

            // Return the default namespace
            string def = nsmgr.LookupNamespace("");

            // if the Default URI is not specified, fall back on the first namespace.
            if (string.IsNullOrEmpty(def))
            {
                // Enumeration order of the manager decides which prefix is used as the fallback.
                foreach (string prefix in nsmgr)
                {
                    if (prefix.Length == 0 || prefix == "xml" || prefix == "xmlns")
                        continue;
                    def = nsmgr.LookupNamespace(prefix);
                    break;
                }
            }

            return def;
        }

        #endregion
    }
}
