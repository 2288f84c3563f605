/*
 * Loads saved annotations from disk and converts them between storage shapes. GetAnnotations reads
 * a file that is either XML (inline and page-level sections) or, when XML parsing fails, a JSON
 * map of AnnotatedFile objects. It groups the entries by the PageBinding that GetBinding resolves,
 * and entries whose page cannot be resolved go into a map keyed by location. Across all methods,
 * each entry is a pair of annotation text and Annotation, and a null Annotation marks a page-level
 * note. GetInLineAnnotations and GetPageLevelAnnotations split such a grouping into per-location
 * JSON strings and note arrays. GetManageAnnotationList rebuilds the grouping from those two maps.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace HelpViewer.Lib
{
    public class AnnotationManipulator
    {
        /// <summary>
        /// Collects every non-null annotation per page location, so different bindings that share a
        /// PageLocation are merged. It then returns, for each location, a JSON object of those
        /// annotations keyed by their new index.
        /// </summary>
        public static Dictionary<string, string> GetInLineAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations)
        {
            var pageToHighlights = new Dictionary<string, List<Annotation>>();

            foreach (var binding in annotations)
            {
                foreach (var annotation in binding.Value)
                {
                    // Null values are page-level notes, which GetPageLevelAnnotations handles
                    // instead.
                    if (annotation.Value != null)
                    {
                        if (!pageToHighlights.ContainsKey(binding.Key.PageLocation))
                        {
                            pageToHighlights.Add(binding.Key.PageLocation, new List<Annotation>() { annotation.Value });
                        }
                        else
                        {
                            pageToHighlights[binding.Key.PageLocation].Add(annotation.Value);
                        }
                    }
                }
            }

            var pageToAnnotationList = new Dictionary<string, string>();

            foreach (var highlightList in pageToHighlights)
            {
                var highlightDictionary = new Dictionary<string, Annotation>();
                foreach (var highlight in highlightList.Value)
                {
                    // Renumbers ids per page in list order, starting at zero, and writes them back
                    // onto the shared Annotation objects. For example, three highlights on one
                    // page get ids 0, 1 and 2 and keys "0", "1" and "2", whatever ids they had
                    // before.
                    highlight.id = highlightDictionary.Count;
                    highlightDictionary.Add(highlight.id.ToString(), highlight);
                }

                var highlightDictionaryJson = JsonConvert.SerializeObject(highlightDictionary);
                pageToAnnotationList.Add(highlightList.Key, highlightDictionaryJson);
            }

            return pageToAnnotationList;
        }

        /// <summary>
        /// The counterpart of GetInLineAnnotations: it keeps only the entries whose Annotation is
        /// null and returns their texts as an array per page location, in the order in which they
        /// were met.
        /// </summary>
        public static Dictionary<string, string[]> GetPageLevelAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations)
        {
            var pageToNotes = new Dictionary<string, List<string>>();

            foreach (var binding in annotations)
            {
                foreach (var annotation in binding.Value)
                {
                    if (annotation.Value == null)
                    {
                        if (!pageToNotes.ContainsKey(binding.Key.PageLocation))
                        {
                            pageToNotes.Add(binding.Key.PageLocation, new List<string>() { annotation.Key });
                        }
                        else
                        {
                            pageToNotes[binding.Key.PageLocation].Add(annotation.Key);
                        }
                    }
                }
            }

            var pageToAnnotationList = new Dictionary<string, string[]>();

            foreach (var noteList in pageToNotes)
            {
                pageToAnnotationList.Add(noteList.Key, noteList.Value.ToArray());
            }

            return pageToAnnotationList;
        }


        /// <summary>
        /// All three outputs are assigned before anything else, so a missing file gives empty maps
        /// and false. foundInvalidContext becomes true when CreateAnnotationList reports that some
        /// annotation on a resolved page failed the context check and was demoted to a note.
        /// </summary>
        public static void GetAnnotations(string filePath, ITOCLookupObject tocLookup, out Dictionary<string, List<KeyValuePair<string, Annotation>>> missingPageBindings, out Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> results, out bool foundInvalidContext)
        {
            foundInvalidContext = false;

            missingPageBindings = new Dictionary<string, List<KeyValuePair<string, Annotation>>>();
            results = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();

            if (!File.Exists(filePath)) return;

            var jsonContentForFile = string.Empty;
            using (var streamReader = new StreamReader(filePath))
            {
                jsonContentForFile = streamReader.ReadToEnd();
            }

            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver set, the document loads without fetching any external DTD or
                // entity.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(jsonContentForFile);

                // Each inline page element carries a pageLocation attribute, and each of its child
                // nodes holds JSON text for a map of id to Annotation. A missing attribute gives
                // an empty location.
                foreach (XmlNode page in xmlDoc.SelectNodes("annotations/inline/page"))
                {
                    var pageLocation = string.Empty;
                    if (page.Attributes["pageLocation"] != null)
                    {
                        pageLocation = page.Attributes["pageLocation"].Value;
                    }

                    var CurrentPageBinding = GetBinding(pageLocation, tocLookup);
                    var pageLocationAnnotations = new List<KeyValuePair<string, Annotation>>();

                    foreach (XmlNode serializedAnnotations in page.ChildNodes)
                    {
                        var allAnnotations = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(serializedAnnotations.InnerText);

                        bool foundInvalidContextForBinding;
                        // Each child's map is checked against the page binding separately, and the
                        // flags are ORed, so one failing child is enough to set the output.
                        var annotationsForPageLocation = CreateAnnotationList(CurrentPageBinding, allAnnotations, tocLookup, out foundInvalidContextForBinding);
                        foundInvalidContext = foundInvalidContext || foundInvalidContextForBinding;

                        pageLocationAnnotations.AddRange(annotationsForPageLocation);
                    }

                    // Entries for unresolved locations are merged by location string, so repeated
                    // page elements for the same location add to one list.
                    if (CurrentPageBinding == null)
                    {
                        if (missingPageBindings.ContainsKey(pageLocation))
                        {
                            missingPageBindings[pageLocation].AddRange(pageLocationAnnotations);
                        }
                        else
                        {
                            missingPageBindings.Add(pageLocation, pageLocationAnnotations);
                        }
                    }
                    else
                    {
                        if (results.ContainsKey(CurrentPageBinding))
                        {
                            results[CurrentPageBinding].AddRange(pageLocationAnnotations);
                        }
                        else
                        {
                            results.Add(CurrentPageBinding, pageLocationAnnotations);
                        }
                    }
                }

                // Each child's text under a page-level page element becomes a note: a pair of its
                // text and a null Annotation.
                foreach (XmlNode page in xmlDoc.SelectNodes("annotations/pageLevel/page"))
                {
                    var pageLocation = string.Empty;
                    if (page.Attributes["pageLocation"] != null)
                    {
                        pageLocation = page.Attributes["pageLocation"].Value;
                    }

                    var CurrentPageBinding = GetBinding(pageLocation, tocLookup);
                    var pageLocationAnnotations = new List<KeyValuePair<string, Annotation>>();

                    foreach (XmlNode serializedNotes in page.ChildNodes)
                    {
                        pageLocationAnnotations.Add(new KeyValuePair<string, Annotation>(serializedNotes.InnerText, null));
                    }

                    if (CurrentPageBinding == null)
                    {
                        if (missingPageBindings.ContainsKey(pageLocation))
                        {
                            missingPageBindings[pageLocation].AddRange(pageLocationAnnotations);
                        }
                        else
                        {
                            missingPageBindings.Add(pageLocation, pageLocationAnnotations);
                        }
                    }
                    else
                    {
                        if (results.ContainsKey(CurrentPageBinding))
                        {
                            results[CurrentPageBinding].AddRange(pageLocationAnnotations);
                        }
                        else
                        {
                            results.Add(CurrentPageBinding, pageLocationAnnotations);
                        }
                    }
                }
                // Reaching this point means the file was valid XML, so the JSON fallback below is
                // skipped.
                return;
            }
            catch (XmlException)
            {
                //we've got bad xml, so see if we can deserialize it
            }

            // Only an XmlException from LoadXml leads here. That throws before any page is read,
            // so results and missingPageBindings are still empty when the JSON parse starts.
            results = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();
            // The JSON form maps each page location to an AnnotatedFile whose Annotations map is
            // checked the same way as the XML inline entries.
            var allAnnotationsForFile = JsonConvert.DeserializeObject<Dictionary<string, AnnotatedFile>>(jsonContentForFile);
            foreach (var item in allAnnotationsForFile)
            {
                var CurrentPageBinding = GetBinding(item.Key, tocLookup);

                bool foundInvalidContextForBinding;
                var annotationsForPageLocation = CreateAnnotationList(CurrentPageBinding, item.Value.Annotations, tocLookup, out foundInvalidContextForBinding);

                if (CurrentPageBinding == null)
                {
                    if (missingPageBindings.ContainsKey(item.Key))
                    {
                        missingPageBindings[item.Key].AddRange(annotationsForPageLocation);
                    }
                    else
                    {
                        missingPageBindings.Add(item.Key, annotationsForPageLocation);
                    }
                }
                else
                {
                    // Unlike the XML path, the flag is taken only for resolved pages, though
                    // CreateAnnotationList already clears it when the binding is null.
                    foundInvalidContext = foundInvalidContext || foundInvalidContextForBinding;

                    if (results.ContainsKey(CurrentPageBinding))
                    {
                        results[CurrentPageBinding].AddRange(annotationsForPageLocation);
                    }
                    else
                    {
                        results.Add(CurrentPageBinding, annotationsForPageLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a map of annotations into text-keyed pairs. When tocLookup.IsContextValid returns
        /// true the annotation is kept as inline; otherwise it becomes a note with a null value,
        /// and the output flag is set.
        /// </summary>
        private static List<KeyValuePair<string, Annotation>> CreateAnnotationList(PageBinding binding, Dictionary<string, Annotation> annotations, ITOCLookupObject tocLookup, out bool foundInvalidContextForBinding)
        {
            foundInvalidContextForBinding = false;

            var annotationList = new List<KeyValuePair<string, Annotation>>();

            foreach (var annotation in annotations)
            {
                // The local name aside, true from IsContextValid is the case that keeps the
                // annotation inline.
                var invalidContext = tocLookup.IsContextValid(binding, annotation.Value);

                if (invalidContext)
                {
                    annotationList.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, annotation.Value));
                }
                else
                {
                    foundInvalidContextForBinding = true;
                    annotationList.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, null)); //add it as a Note
                }
            }

            // With no binding, demoted entries are not reported, so pages that will land in the
            // missing map never raise the flag.
            if (binding == null)
            {
                foundInvalidContextForBinding = false;
            }

            return annotationList;
        }

        /// <summary>
        /// Looks up the first TOC binding for the location and falls back to
        /// StaticPage.GetStaticPage; null means neither knows the page. The breadcrumb is written
        /// onto the returned object, so a binding shared with the lookup is changed in place.
        /// </summary>
        private static PageBinding GetBinding(string pageLocation, ITOCLookupObject tocLookup)
        {
            var CurrentPageBinding = tocLookup.FindBindingByFileName(pageLocation).FirstOrDefault();

            if (CurrentPageBinding == null)
            {
                CurrentPageBinding = StaticPage.GetStaticPage(pageLocation);
            }

            if (CurrentPageBinding != null)
            {
                CurrentPageBinding.Breadcrumb = tocLookup.GenerateBreadcrumb(pageLocation);
            }

            return CurrentPageBinding;
        }

        /// <summary>
        /// Rebuilds the grouping from the per-location JSON strings and note arrays that
        /// GetInLineAnnotations and GetPageLevelAnnotations produce. Inline pairs are added first;
        /// notes are then appended to an existing or new list for the same page.
        /// </summary>
        public static Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> GetManageAnnotationList(Dictionary<string, string> inlineAnnotations, Dictionary<string, string[]> pageAnnotations, ITOCLookupObject tocLookup, out Dictionary<string, List<KeyValuePair<string, Annotation>>> missingPageBindings)
        {
            missingPageBindings = new Dictionary<string, List<KeyValuePair<string, Annotation>>>();
            var managedFileList = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();

            foreach (var serializedAnnotations in inlineAnnotations)
            {
                var currentPageBinding = GetBinding(serializedAnnotations.Key, tocLookup);

                var pageLocationAnnotations = new List<KeyValuePair<string, Annotation>>();

                try
                {
                    var allAnnotations = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(serializedAnnotations.Value);
                    foreach (var annotation in allAnnotations)
                    {
                        // Pairs are keyed by annotation text, as in CreateAnnotationList, so the
                        // JSON ids are dropped here.
                        pageLocationAnnotations.Add(new KeyValuePair<string, Annotation>(annotation.Value.text, annotation.Value));
                    }
                }
                catch (Exception)
                {
                    // A value that is not a valid annotation map is kept whole as a single note,
                    // not discarded.
                    pageLocationAnnotations.Add(new KeyValuePair<string, Annotation>(serializedAnnotations.Value, null));
                }

                if (currentPageBinding == null)
                {
                    // Uses Add, so this relies on each location resolving to a page at most once
                    // among the inline keys.
                    missingPageBindings.Add(serializedAnnotations.Key, pageLocationAnnotations);
                }
                else
                {
                    managedFileList.Add(currentPageBinding, pageLocationAnnotations);
                }
            }

            foreach (var serializedNotes in pageAnnotations)
            {
                var currentPageBinding = GetBinding(serializedNotes.Key, tocLookup);

                if (currentPageBinding == null)
                {
                    // Notes for a location may arrive after its inline entries, so the list is
                    // created only when absent.
                    if (!missingPageBindings.ContainsKey(serializedNotes.Key))
                    {
                        missingPageBindings.Add(serializedNotes.Key, new List<KeyValuePair<string, Annotation>>());
                    }

                    foreach (var note in serializedNotes.Value)
                    {
                        missingPageBindings[serializedNotes.Key].Add(new KeyValuePair<string, Annotation>(note, null));
                    }
                }
                else
                {
                    if (!managedFileList.ContainsKey(currentPageBinding))
                    {
                        managedFileList.Add(currentPageBinding, new List<KeyValuePair<string, Annotation>>());
                    }

                    foreach (var note in serializedNotes.Value)
                    {
                        managedFileList[currentPageBinding].Add(new KeyValuePair<string, Annotation>(note, null));
                    }
                }
            }

            return managedFileList;
        }
    }
}
