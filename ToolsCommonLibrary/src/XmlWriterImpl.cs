/*
 * Wraps an XmlWriter behind IXmlWriter. Create must be called first, because it builds the writer
 * from a stream and settings; until then most members throw NullReferenceException, while
 * WriteState reports Closed and Dispose does nothing. Most methods pass straight through to the
 * writer. Attribute values are the exception: they are escaped here and written raw.
 * WriteShallowNode copies one node from a reader per call, so a loop over a reader can rewrite a
 * document node by node.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;

    [Obsolete("Please use ToolsMocks.Lib instead.")]
    public class XmlWriterImpl : IXmlWriter
    {
        private XmlWriter _writer;

       #region IXmlWriter Members

        public XmlWriter GetWriter
        {
            get
            {
                return _writer;
            }
        }

        public WriteState WriteState
        {
            get
            {
                // A writer that was never created counts as closed, so callers can check the state
                // before Create.
                return _writer == null ? WriteState.Closed : _writer.WriteState;
            }
        }

        public XmlWriterSettings Settings
        {
            get
            {
                return _writer.Settings;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closing also flushes the writer. Whether the stream given to Create is closed as well
        /// depends on the settings' CloseOutput.
        /// </summary>
        public void Dispose()
        {
            if (_writer != null)
                _writer.Close();
        }

        #endregion
        /// <summary>
        /// Used only for attribute values, which are written raw. Characters above 127 become
        /// "&amp;#N;" character references, for example 233 becomes "&amp;#233;"; a character
        /// outside the Basic Multilingual Plane is left to the writer's encoding. NUL characters
        /// are dropped. Null or empty gives an empty string.
        /// </summary>
        private string EscapeFormatString(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue)) return string.Empty;
            StringBuilder sb = new StringBuilder();

            foreach (char c in stringValue)
            {
                // Characters are UTF-16 code units: a surrogate has no reference of its own.
                if (((int)c) > 127 && !char.IsSurrogate(c))
                {
                    // Convert non-ascii characters into an html entity
                    sb.Append(String.Format("&#{0};", ((int)c)));
                }
                else if (c > 0)
                {
                    sb.Append(c);
                }

            }

            return sb.ToString();
        }

        public void Create(Stream fileStream, XmlWriterSettings settings)
        {
            // Each call replaces the writer held here.
            _writer = XmlWriter.Create(fileStream, settings);
        }

        public void WriteStartDocument([Optional] bool standalone)
        {
            // An omitted argument arrives as false, so the declaration then says standalone="no"
            // instead of leaving the attribute out.
            _writer.WriteStartDocument(standalone);
        }

        /// <summary>
        /// The markup characters are escaped before the character references are made, and the
        /// result is written raw, so the writer does not escape the references again.
        /// </summary>
        public void WriteAttributeString(string localName, string value)
        {
            WriteAttributeString(localName, null, value);
        }

        public void WriteAttributeString(string localName, string ns, string value)
        {
            _writer.WriteStartAttribute(localName, ns);
            // SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities, then
            // EscapeFormatString turns characters above 127 into references. Example: "café & co"
            // becomes "caf&#233; &amp; co". A null value gives an empty attribute.
            _writer.WriteRaw(EscapeFormatString(SecurityElement.Escape(value)));
            _writer.WriteEndAttribute();
        }

        public void WriteStartElement(string name)
        {
            _writer.WriteStartElement(name);
        }

        public void WriteStartElement(string name, string ns)
        {
            _writer.WriteStartElement(name, ns);
        }

        public void WriteElementString(string name, string value)
        {
            // Element text, unlike attribute values, is escaped by the XmlWriter itself.
            _writer.WriteElementString(name, value);
        }

        public void WriteElementString(string name, string ns, string value)
        {
            _writer.WriteElementString(name, ns, value);
        }

        public void WriteString(string text)
        {
            _writer.WriteString(text);
        }

        public void WriteEndElement()
        {
            _writer.WriteEndElement();
        }

        public void WriteEndDocument()
        {
            _writer.WriteEndDocument();
        }

        public void WriteRaw(string data)
        {
            // Written unchecked, so the caller must supply well-formed markup.
            _writer.WriteRaw(data);
        }

        public void WriteNode(XmlReader reader, bool CopyAll)
        {
            // Copies the current node and all its descendants; with CopyAll true, default
            // attributes are copied as well.
            _writer.WriteNode(reader, CopyAll);
        }

        public void WriteComment(string comment)
        {
           _writer.WriteComment(comment);
        }

        public void Flush()
        {
            _writer.Flush();
        }

        public void Close()
        {
            _writer.Close();
        }

        // Mimics XmlTextWriter WriteShallowNode : http://msdn2.microsoft.com/en-us/library/system.xml.xmltextwriter.writeshallownode(VS.80).aspx
        // Writes only the current node of the reader, unlike WriteNode which also copies all nested child nodes.
        public void WriteShallowNode(XmlReader reader)
        {
            if (reader == null)
            {
                throw new System.ArgumentNullException("reader");
            }
            // Before Create there is no writer to copy into.
            if (this._writer == null)
            {
                throw new System.ArgumentNullException("_writer");
            }
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    this._writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                    // The true flag also copies attributes that come from DTD or schema defaults.
                    this._writer.WriteAttributes(reader, true);
                    // An empty element such as <x/> has no EndElement node in the reader, so it is
                    // closed here; an element that is not empty is closed later by the EndElement
                    // case.
                    if (reader.IsEmptyElement)
                    {
                        this._writer.WriteEndElement();
                    }
                    break;
                case XmlNodeType.Text:
                    this._writer.WriteString(reader.Value);
                    break;
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    this._writer.WriteWhitespace(reader.Value);
                    break;
                case XmlNodeType.CDATA:
                    this._writer.WriteCData(reader.Value);
                    break;
                case XmlNodeType.EntityReference:
                    this._writer.WriteEntityRef(reader.Name);
                    break;

                case XmlNodeType.ProcessingInstruction:
                case XmlNodeType.XmlDeclaration:
                    // The XML declaration goes through the processing-instruction call, using the
                    // reader's name and value.
                    this._writer.WriteProcessingInstruction(reader.Name, reader.Value);
                    break;
                case XmlNodeType.DocumentType:
                    // The public and system identifiers are read as attributes of the doctype
                    // node, and Value holds the internal subset.
                    this._writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
                    break;
                case XmlNodeType.Comment:
                    this._writer.WriteComment(reader.Value);
                    break;
                case XmlNodeType.EndElement:
                    // WriteFullEndElement always writes a separate end tag, so an element read as
                    // <x></x> stays in that form.
                    this._writer.WriteFullEndElement();
                    // Node types with no case here, such as Attribute, Document or EndEntity,
                    // write nothing.
                    break;
            }
        }
    }
}
