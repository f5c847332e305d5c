/*
 * Writes indented XML with each attribute on its own line, one tab deeper than its element. A
 * depth counter goes up in WriteStartElement and down in both end-element overrides. That counter
 * sets how many tabs are written straight to the underlying writer before each attribute and
 * before each element close.
 */
using System.Xml;

namespace AddSNCConfig
    {
    public class AttributeIndentingXmlTextWriter : XmlTextWriter
        {
        public AttributeIndentingXmlTextWriter (System.IO.TextWriter w) : base (w)
            {
            this.w = w;
            this.Formatting = Formatting.Indented;
            this.Indentation = 1;
            this.IndentChar = '\t';
            }

        System.IO.TextWriter w;
        int depth;

        public override void WriteStartElement(string prefix, string localName, string ns)
            {
            ++depth;
            base.WriteStartElement(prefix, localName, ns);
            }

        public override void WriteFullEndElement()
            {
            --depth;
            base.WriteFullEndElement();
            }

        public override void WriteEndElement()
            {
            --depth;
            w.WriteLine();
            if (depth > 0)
                for (int i = 1; i < Indentation * (depth + 1); i++)
                    w.Write(IndentChar);
            base.WriteEndElement();
            }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
            {
            w.WriteLine();
            // This writes Indentation*(depth+1)-1 tabs; with Indentation 1, an attribute of the
            // root (depth 1) gets one tab and one of its child gets two.
            for (int i = 1; i < Indentation * (depth + 1); i++)
                w.Write(IndentChar);
            base.WriteStartAttribute(prefix, localName, ns);
            }
        }
    }
