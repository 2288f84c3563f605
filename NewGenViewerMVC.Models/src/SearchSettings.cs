/*
 * Holds the user's search options and filters and serializes them through ISerializable.
 * GetObjectData and the serialization constructor use the same key names, store both string lists
 * as arrays, and carry FilteredBooks as an XML string. A new property must therefore be added to
 * both methods under a matching key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NewGenViewerMVC.Models
{
    [System.Serializable()]
    public class SearchSettings : ISerializable
    {
        /// <summary>
        /// New settings start with an empty term and empty filters; the flags keep their false
        /// defaults.
        /// </summary>
        public SearchSettings() : base()
        {
            SearchTerm = string.Empty;
            FilteredPhysics = new List<string>();
            FilteredTopics = new List<string>();
            FilteredBooks = new SerializableDictionary<string, List<string>>();
        }

        public SearchSettings(SerializationInfo info, StreamingContext ctxt)
        {
            SearchTerm = info.GetString("SearchTerm");
            CaseSensitive = info.GetBoolean("CaseSensitive");
            SearchInTitles = info.GetBoolean("SearchInTitles");
            AutoCompleteOn = info.GetBoolean("AutoCompleteOn");
            MatchWholeWordsOnly = info.GetBoolean("MatchWholeWordsOnly");
            FilteredPhysics = ((string[])info.GetValue("FilteredPhysics", typeof(string[]))).ToList();
            FilteredTopics = ((string[])info.GetValue("FilteredTopics", typeof(string[]))).ToList();
            // A null or empty string yields an empty FilteredBooks dictionary without parsing any
            // XML.
            string settings = info.GetValue("FilteredBooks", typeof(string)) as string;
            if(string.IsNullOrEmpty(settings))
            {
                FilteredBooks = new SerializableDictionary<string, List<string>>();
            }
            else
            {
                FilteredBooks = new SerializableDictionary<string, List<string>>();
                System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(settings));
                // Moves onto the FilteredBooks wrapper element that GetObjectData wrote, which is
                // where ReadXml expects the reader to be positioned.
                xmlReader.MoveToContent();
                FilteredBooks.ReadXml(xmlReader);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("SearchTerm", SearchTerm);
            info.AddValue("CaseSensitive", CaseSensitive);
            info.AddValue("SearchInTitles", SearchInTitles);
            info.AddValue("AutoCompleteOn", AutoCompleteOn);
            info.AddValue("MatchWholeWordsOnly", MatchWholeWordsOnly);
            info.AddValue("FilteredPhysics", FilteredPhysics.ToArray());
            info.AddValue("FilteredTopics", FilteredTopics.ToArray());
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb);
            // SerializableDictionary.WriteXml writes only item elements, so the wrapper element is
            // added here; the deserializing constructor's MoveToContent relies on it.
            xmlWriter.WriteStartElement("FilteredBooks");
            FilteredBooks.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
            // Flush pushes the buffered XML into the StringBuilder before the builder is read.
            xmlWriter.Flush();
            info.AddValue("FilteredBooks", sb.ToString());
        }

        public string SearchTerm { get; set; }

        public bool CaseSensitive { get; set; }

        public bool SearchInTitles { get; set; }

        public bool AutoCompleteOn { get; set; }

        public bool MatchWholeWordsOnly { get; set; }

        public List<string> FilteredPhysics { get; set; }

        public List<string> FilteredTopics { get; set; }

        public SerializableDictionary<string, List<string>> FilteredBooks { get; set; }
    }
}
