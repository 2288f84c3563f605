using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;


namespace HelpViewer.Lib
{
    /// <summary>
    /// Converts users' notes between the stored formats and the per-page lists the UI shows. A pair
    /// with a null Annotation is a page-level note whose key is its text. A pair with a non-null
    /// Annotation is an inline note anchored in the page.
    /// </summary>
    public class AnnotationManipulator
    {
        /// <summary>
        /// Generates JSON for inline annotation pages from binding and annotation data
        /// </summary>
        /// <param name="annotations"></param>
        /// <returns>A dictionary of pageLocation keys mapped to serialized JSON string values with annotation content</returns>
        public static Dictionary<string, string> GetInLineAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations)
        {
            // Groups by PageLocation, so different bindings that share a location end up in one
            // list. Page-level entries (null Value) are skipped here.
            Dictionary<string, List<Annotation>> intermediate = new Dictionary<string, List<Annotation>>();
            foreach (var page in annotations)
            {
                foreach (var annotation in page.Value)
                {
                    if (annotation.Value != null)
                    {
                        if (!intermediate.ContainsKey(page.Key.PageLocation))
                        {
                            intermediate.Add(page.Key.PageLocation, new List<Annotation>() { annotation.Value });
                        }
                        else
                        {
                            intermediate[page.Key.PageLocation].Add(annotation.Value);
                        }
                    }
                }
            }

            Dictionary<string, string> results = new Dictionary<string, string>();
            foreach (var page in intermediate)
            {
                Dictionary<string, Annotation> newAnnotations = new Dictionary<string, Annotation>();
                foreach (var annotation in page.Value)
                {
                    // Renumbers ids per page from zero and writes them back into the shared
                    // Annotation objects. Three notes get keys "0", "1" and "2" in list order.
                    annotation.id = newAnnotations.Count;
                    newAnnotations.Add(annotation.id.ToString(), annotation);
                }
                string value = JsonConvert.SerializeObject(newAnnotations);
                results.Add(page.Key, value);
            }

            return results;
        }

        /// <summary>
        /// Gets all annotations that have no content (ie belong to static out of the book html pages)
        /// </summary>
        /// <param name="annotations"></param>
        /// <returns>A dictionary of pageLocation keys mapped to string arrays containing the new text for the annotation</returns>
        public static Dictionary<string, string[]> GetPageLevelAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations)
        {
            Dictionary<string, List<string>> intermediate = new Dictionary<string, List<string>>();
            foreach (var page in annotations)
            {
                foreach (var annotation in page.Value)
                {
                    // Takes only page-level notes, whose text is the pair's key; this is the
                    // complement of GetInLineAnnotations.
                    if (annotation.Value == null)
                    {
                        if (!intermediate.ContainsKey(page.Key.PageLocation))
                        {
                            intermediate.Add(page.Key.PageLocation, new List<string>() { annotation.Key });
                        }
                        else
                        {
                            intermediate[page.Key.PageLocation].Add(annotation.Key);
                        }
                    }
                }
            }

            Dictionary<string, string[]> results = new Dictionary<string, string[]>();
            foreach (var page in intermediate)
            {
                results.Add(page.Key, page.Value.ToArray());
            }

            return results;
        }

        /// <summary>
        /// Gets the user's annotations for each page. Missing pages must be filled in later in the process by the UI. 
        /// foundInvalidContext would mean adding a new hide/shown filter to the dropdown based on the context of it being valid or not.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="tocLookup"></param>
        /// <param name="missingPageBindings"></param>
        /// <param name="results"></param>
        /// <param name="foundInvalidContext"></param>
        public static void GetAnnotations(string filePath, ITOCLookupObject tocLookup, out Dictionary<string, List<KeyValuePair<string, Annotation>>> missingPageBindings, out Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> results, out bool foundInvalidContext)
        {
            // All outputs are set before any return, so a missing file yields empty dictionaries
            // and false.
            foundInvalidContext = false;
            missingPageBindings = new Dictionary<string, List<KeyValuePair<string, Annotation>>>();
            results = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();

            if (!File.Exists(filePath))
            {
                return;
            }

            string customAnnotationsJson = string.Empty;

            using (var reader = new StreamReader(filePath))
            {
                customAnnotationsJson = reader.ReadToEnd();
            }
            // The XML format is tried first, and an XmlException from LoadXml falls through to the
            // older JSON format. Other exceptions, such as bad JSON inside a page node, propagate
            // to the caller.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(customAnnotationsJson);

                //load inline annotations 
                XmlNodeList inlinePageNodes = doc.SelectNodes("annotations/inline/page");

                foreach (XmlNode page in inlinePageNodes)
                {
                    // A page without a pageLocation attribute is grouped under the empty string.
                    string pageLocation = String.Empty;
                    if (page.Attributes["pageLocation"] != null)
                    {
                        pageLocation = page.Attributes["pageLocation"].Value;
                    }

                    PageBinding binding = GetBinding(pageLocation, tocLookup);
                    var userAnnotations = new List<KeyValuePair<string, Annotation>>();
                    // Each child's inner text is a JSON dictionary of inline notes. Notes that
                    // fail the context check come back as page-level pairs.
                    foreach (var userAnnotation in page.ChildNodes)
                    {
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(((XmlNode)userAnnotation).InnerText);
                        bool foundInvalidContextForBinding;
                        var list = CreateAnnotationList(binding, temp, tocLookup, out foundInvalidContextForBinding);
                        foundInvalidContext |= foundInvalidContextForBinding;
                        userAnnotations.AddRange(list);
                    }

                    // Unresolved locations go to missingPageBindings, keyed by the raw location,
                    // for the UI to fill in.
                    if (binding == null) //stick it in the missing pages / pageless
                    {
                        if (missingPageBindings.ContainsKey(pageLocation))
                        {
                            missingPageBindings[pageLocation].AddRange(userAnnotations);
                        }
                        else
                        {
                            missingPageBindings.Add(pageLocation, userAnnotations);
                        }
                    }
                    else
                    {

                        if (results.ContainsKey(binding))
                        {
                            results[binding].AddRange(userAnnotations);
                        }
                        else
                        {
                            results.Add(binding, userAnnotations);
                        }
                    }
                }

                //load page level annotations and merge them with inline annotations (or create new lists)
                XmlNodeList pageLevelPageNodes = doc.SelectNodes("annotations/pageLevel/page");


                // Runs after the inline pass, so page-level notes append to lists that pass
                // already created for the same page.
                foreach (XmlNode page in pageLevelPageNodes)
                {
                    string pageLocation = String.Empty;
                    if (page.Attributes["pageLocation"] != null)
                    {
                        pageLocation = page.Attributes["pageLocation"].Value;
                    }

                    PageBinding binding = GetBinding(pageLocation, tocLookup);

                    //get the list of comments from the page to add to the lists we have/will create. 
                    var userAnnotations = new List<KeyValuePair<string, Annotation>>();
                    foreach (XmlNode userAnnotation in page.ChildNodes)
                    {
                        // Page-level children carry only text, stored as the key with a null
                        // Annotation.
                        userAnnotations.Add(new KeyValuePair<string, Annotation>(userAnnotation.InnerText, null));
                    }

                    if (binding == null) //stick it in the missing pages / pageless
                    {
                        if (missingPageBindings.ContainsKey(pageLocation))
                        {
                            missingPageBindings[pageLocation].AddRange(userAnnotations);
                        }
                        else
                        {
                            missingPageBindings.Add(pageLocation, userAnnotations);
                        }
                    }
                    else
                    {
                        if (results.ContainsKey(binding))
                        {
                            results[binding].AddRange(userAnnotations);
                        }
                        else
                        {
                            results.Add(binding, userAnnotations);
                        }
                    }
                }

                // A successful XML parse must return here, or the JSON pass below would run on the
                // XML text.
                return;
            }
            catch (XmlException ex)
            {
                //just ignore and carry on with Json for older old format annotations
            }

            //JSON conversion (for older extention)

            //it might say we need to convert from a string to dictionary but it's fine. it's just that dotnet's Expectation is to also serialize it.
            results = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();
            // In the older format, a JSON object maps each page location to an AnnotatedFile whose
            // Annotations hold the inline notes.
            foreach (var page in JsonConvert.DeserializeObject<Dictionary<string, AnnotatedFile>>(customAnnotationsJson))
            {
                var binding = GetBinding(page.Key, tocLookup);
                bool foundInvalidContextForBinding;
                var userAnnotations = CreateAnnotationList(binding, page.Value.Annotations, tocLookup, out foundInvalidContextForBinding);

                if (binding == null) //stick it in the missing pages / pageless
                {
                    if (missingPageBindings.ContainsKey(page.Key))
                    {
                        missingPageBindings[page.Key].AddRange(userAnnotations);
                    }
                    else
                    {
                        missingPageBindings.Add(page.Key, userAnnotations);
                    }
                }
                else
                {
                    // Only resolved pages raise the flag here; CreateAnnotationList already clears
                    // it for a null binding.
                    foundInvalidContext |= foundInvalidContextForBinding;
                    if (results.ContainsKey(binding))
                    {
                        results[binding].AddRange(userAnnotations);
                    }
                    else
                    {
                        results.Add(binding, userAnnotations);
                    }
                }
            }


        }

        /// <summary>
        /// This efficiently converts <code>List<Annotation></code> to the format required for passing to the app. Also checks the context.
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="annotations"></param>
        /// <param name="tocLookup"></param>
        /// <param name="foundInvalidContextForBinding"></param>
        /// <returns></returns>
        private static List<KeyValuePair<string, Annotation>> CreateAnnotationList(PageBinding binding, Dictionary<string, Annotation> annotations, ITOCLookupObject tocLookup,  out bool foundInvalidContextForBinding)
        {
            // Keys every pair by the note's text. A note whose context is not valid for the
            // binding is kept but demoted to a page-level pair with a null Annotation, and it
            // raises the flag.
            foundInvalidContextForBinding = false;
            var userAnnotations = new List<KeyValuePair<string, Annotation>>();
            foreach (var annotation in annotations)
            {
                if (tocLookup.IsContextValid(binding, annotation.Value))
                {
                    userAnnotations.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, annotation.Value));
                }
                else
                {
                    foundInvalidContextForBinding = true;
                    userAnnotations.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, null));
                }
            }
            if (binding == null)
            {
                foundInvalidContextForBinding = false; //they weren't really invalid because they were in the missingStaticPages array. So don't report it.
            }

            return userAnnotations;
        }

        private static PageBinding GetBinding(string pageLocation, ITOCLookupObject tocLookup)
        {
            // TOC pages are tried first; the StaticPage lookup is only the fallback.
            PageBinding binding = tocLookup.FindBindingByFileName(pageLocation).FirstOrDefault(); //these should be normal pages from the TOC
            if (binding == null)
            {
                binding = StaticPage.GetStaticPage(pageLocation);
            }

            // The breadcrumb is rewritten onto the returned binding on every lookup.
            if (binding != null)
            {
                binding.Breadcrumb = tocLookup.GenerateBreadcrumb(pageLocation);
            }
            return binding;
        }

        /// <summary>
        /// Returns a dictionary of inline and pageless annotations as they should appear in the UI Manage Anotation Dropdown.
        /// </summary>
        /// <param name="inlineAnnotations"></param>
        /// <param name="pageAnnotations"></param>
        /// <returns></returns>
        public static Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> GetManageAnnotationList(Dictionary<string, string> inlineAnnotations, Dictionary<string, string[]> pageAnnotations, ITOCLookupObject tocLookup, out Dictionary<string, List<KeyValuePair<string, Annotation>>> missingPageBindings)
        {
            // Does the reverse of GetInLineAnnotations and GetPageLevelAnnotations, rebuilding
            // per-binding lists from their string outputs.
            missingPageBindings = new Dictionary<string, List<KeyValuePair<string, Annotation>>>();
            //needs missing pages removed manually if this is the case so this would appear in JSON "missingStaticPages"
            Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> results = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();

            foreach (var page in inlineAnnotations)
            {
                PageBinding binding = GetBinding(page.Key, tocLookup);
                var annotations = new List<KeyValuePair<string, Annotation>>();

                try //this is smart enough to discern which format it's in. 
                {
                    // Anything here that throws, including a value that parses to null, keeps the
                    // whole raw string as one page-level note.
                    var fileAnnotations = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(page.Value);
                    foreach (var annotation in fileAnnotations)
                    {
                        annotations.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, annotation.Value));
                    }

                }
                catch (Exception ex)
                {
                    annotations.Add(new KeyValuePair<string, Annotation>(page.Value, null));
                }



                // Uses plain Add, so a second location that resolves to a binding already in
                // results throws ArgumentException.
                if (binding == null)
                {
                    missingPageBindings.Add(page.Key, annotations);
                }
                else
                {
                    results.Add(binding, annotations);
                }
            }

            foreach (var page in pageAnnotations)
            {
                var binding = GetBinding(page.Key, tocLookup);
                if (binding == null)
                {
                    if (!missingPageBindings.ContainsKey(page.Key))
                    {
                        missingPageBindings.Add(page.Key, new List<KeyValuePair<string, Annotation>>());
                    }

                    foreach (string pageLevelAnnotation in page.Value)
                    {
                        missingPageBindings[page.Key].Add(new KeyValuePair<string, Annotation>(pageLevelAnnotation, null));
                    }
                }
                else
                {
                    // Merges page-level notes into the list the inline loop may already have made
                    // for this binding.
                    if (!results.ContainsKey(binding))
                    {
                        results.Add(binding, new List<KeyValuePair<string, Annotation>>());
                    }

                    foreach (string pageLevelAnnotation in page.Value)
                    {
                        results[binding].Add(new KeyValuePair<string, Annotation>(pageLevelAnnotation, null));
                    }
                }
            }


            return results;
        }
    }
}
