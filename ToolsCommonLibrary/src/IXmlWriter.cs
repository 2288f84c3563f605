namespace ToolsCommonLibrary
{
    using System;
    using System.Xml;

    /// <summary>
    /// An XmlWriter behind an interface (XmlWriterImpl).
    /// </summary>
    public interface IXmlWriter : IDisposable
    {
        XmlWriter GetWriter { get; }

        WriteState WriteState { get; }

        XmlWriterSettings Settings { get; }
    }
}
