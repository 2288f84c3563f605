/*
 * Holds one page's stored annotations, parsed from a JSON object keyed by annotation id, together
 * with page details copied in afterwards. The constructor parses the JSON. One of the
 * SetFileInformation overloads then fills the details from a TOC binding or a static page.
 * SerializeAnnotations turns the dictionary back into JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace HelpViewer.Lib
{
    public class AnnotatedFile
    {
        #region variables
        public string PageID { get; private set; }
        public string Book { get; private set; }
        public string Chapter { get; private set; }
        public string PageTitle { get; private set; }
        public string RelativePath { get; private set; }
        public Dictionary<string, Annotation> Annotations { get; set; }

        #endregion variables

        public AnnotatedFile(string annotationJson, string relativeFilePath)
        {
            RelativePath = relativeFilePath;
            try
            {
                Annotations = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(annotationJson);
            }
            catch (Exception ex)
            {
                // Input that fails to parse leaves an empty dictionary, so a bad string never
                // makes construction throw.
                Annotations = new Dictionary<string, Annotation>();
            }
        }

        public void SetFileInformation(TreeViewBinding binding)
        {
            // A null binding blanks only Book and PageTitle. PageID and Chapter keep any earlier
            // values.
            if (binding == null)
            {
                Book = "";
                PageTitle = "";
            }
            else
            {
                PageID = binding.BindingID;
                Book = binding.BookName;
                Chapter = binding.Chapter;
                PageTitle = binding.Title;
            }
        }

        public void SetFileInformation(StaticPage page)
        {
            if (page == null)
            {
                Book = "";
                PageTitle = "";
            }
            else
            {
                PageTitle = page.Title;
            }
        }

        public string SerializeAnnotations()
        {
            // Annotations can still be null, for example when the JSON text is the literal null or
            // the public setter was given null.
            if (Annotations == null)
            {
                return null;
            }
            return JsonConvert.SerializeObject(Annotations);
        }

    }
}
