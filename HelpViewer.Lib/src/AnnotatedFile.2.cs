/*
 * Holds the annotations saved for one help page, keyed by string id, together with the page's
 * book, chapter, title and id. The constructor parses a JSON object into the annotation map. The
 * SetFileInformation overloads then fill in the page details from a TOC binding or a static page.
 * SerializeAnnotations writes the map back to JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace HelpViewer.Lib
{
    public class AnnotatedFile
    {
        public string PageID { get; private set; }
        public string Book { get; private set; }
        public string Chapter { get; private set; }
        public string PageTitle { get; private set; }
        public string RelativePath { get; private set; }
        /// <summary>
        /// Set to null when the JSON text is the literal null, since that parses without an
        /// exception; SerializeAnnotations then returns null.
        /// </summary>
        public Dictionary<string, Annotation> Annotations { get; set; }

        public AnnotatedFile(string annotationJson, string relativeFilePath)
        {
            this.RelativePath = relativeFilePath;

            try
            {
                this.Annotations = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(annotationJson);
            }
            catch (Exception)
            {
                this.Annotations = new Dictionary<string, Annotation>();
            }
        }

        public void SetFileInformation(TreeViewBinding binding)
        {
            // A null binding blanks only Book and PageTitle; PageID and Chapter keep whatever they
            // held.
            if (binding == null)
            {
                this.Book = "";
                this.PageTitle = "";
                return;
            }

            this.PageID = binding.BindingID;
            this.Book = binding.BookName;
            this.Chapter = binding.Chapter;
            this.PageTitle = binding.Title;
        }
        public void SetFileInformation(StaticPage page)
        {
            if (page == null)
            {
                this.Book = "";
                this.PageTitle = "";
                return;
            }

            // A static page supplies only its title; Book, Chapter and PageID stay unchanged.
            this.PageTitle = page.Title;
        }

        public string SerializeAnnotations()
        {
            if (this.Annotations == null) return null;

            return JsonConvert.SerializeObject(this.Annotations);
        }
    }

    public class Annotation
    {
        public int id { get; set; }
        public string text { get; set; }
        public Range[] ranges { get; set; }
        public string quote { get; set; }
    }

    public class Range
    {
        public string start { get; set; }
        public string end { get; set; }
        public int startOffset { get; set; }
        public int endOffset { get; set; }
    }
}
