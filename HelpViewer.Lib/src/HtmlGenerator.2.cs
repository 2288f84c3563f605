/*
 * Turns a help page on disk into an HtmlAgilityPack document for the viewer and moves annotation
 * JSON between that document and the host. CreateHtmlDocumentFromFile loads the page or a
 * fallback, makes its links absolute, injects the annotation scripts, and adds hidden divs with
 * the ids "annotations", "viewerFindInPage" and "pageLevelAnnotations". SetAnnotationsOnPage looks
 * those divs up by id, so it expects a document built by CreateHtmlDocumentFromFile.
 * ApplyThemeToHtml styles the body. After the page script has written edits into the "annotations"
 * div, GetAnnotationsFromHtml reads that JSON back out of the rendered HTML.
 */
using System.Web;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Resources;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace HelpViewer.Lib
{
    /// <summary>
    ///  This class takes the toc and the help files to generate the html documents shown in the application
    /// </summary>
    public class HtmlGenerator
    {
        /// <summary>
        /// Decodes the HTML entities in the given string
        /// </summary>
        /// <param name="input">The HTML encoded string.</param>
        /// <returns>The decoded string.</returns>
        public static string DecodeHtml(string input)
        {
            // Turns entities back into characters, e.g. "a &lt; b" becomes "a < b".
            return HttpUtility.HtmlDecode(input);
        }

        /// <summary>
        /// Encodes the given string into HTML entities
        /// </summary>
        /// <param name="input">The plain string.</param>
        /// <returns>The HTML encoded string.</returns>
        public static string EncodeHtml(string input)
        {
            // The reverse of DecodeHtml, e.g. "a < b" becomes "a &lt; b".
            return HttpUtility.HtmlEncode(input);
        }

        /// <summary>
        ///  Determines if help is installed based on the basepath and the relative path in the toc
        /// </summary>
        /// <param name="tocBasePath"></param>
        /// <param name="relativeFilePath"></param>
        /// <returns>returns true if help is installed</returns>
        public static bool IsHelpInstalled(string tocBasePath, string relativeFilePath)
        {
            // Removes every occurrence of the base path and keeps what lies under it, e.g. base
            // "C:\help" and "C:\help\book\ch1\p.html" give "\book\ch1\p.html". A path that is
            // already relative passes through unchanged.
            string path = relativeFilePath.Replace(tocBasePath, "");

            // Both slash styles are split on, and empty entries are dropped, so a leading
            // separator does not produce an empty first segment.
            string[] split = path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

            string test = tocBasePath;

            // Only the first two segments are appended, so the test is on the first two levels
            // under the base and not on the page itself: "\book\ch1\p.html" tests
            // "C:\help\book\ch1".
            for (int i = 0; i < 2; i++)
            {
                // With fewer than two segments the loop stops early. With none, test stays the
                // base path itself.
                if (split.Length <= i)
                    break;

                test = Path.Combine(test, split[i]);
            }

            // A file also counts, because the second segment may be a file name, e.g.
            // "book\p.html" tests "C:\help\book\p.html".
            return Directory.Exists(test) || File.Exists(test);
        }

        /// <summary>
        ///  This method creates the html document for the given relative file path and toc base path
        /// </summary>
        /// <param name="tocBasePath"></param>
        /// <param name="relativeFilePath"></param>
        /// <returns></returns>
        public static HtmlDocument CreateHtmlDocumentFromFile(string tocBasePath, string relativeFilePath, string fileNotFoundRelativePath, string javaScriptRoot)
        {
            // indicates whether to add the extra scripts to javascript
            bool addAnnotations = true;

            javaScriptRoot = HelpViewerPath.SetFilePath(javaScriptRoot);

            // 1. Get the html doc for the actual Url
            string fullFileName = Path.Combine(tocBasePath, relativeFilePath);
            // Built by concatenation, so the result always starts with tocBasePath. Path.Combine
            // would return the second part alone if that part were rooted.
            string fileNotFound = tocBasePath + Path.DirectorySeparatorChar + fileNotFoundRelativePath;

            // A missing page falls back to the not-found page, and the annotation scripts are not
            // added to that fallback.
            if (!File.Exists(fullFileName))
            {
                addAnnotations = false;

                fullFileName = fileNotFound;
            }
                
            HtmlDocument retDoc = new HtmlDocument();

            // If the fallback is missing too, a bare html/body skeleton is used, so the later
            // /html/body lookups still find a body.
            if (!File.Exists(fullFileName))
            {
                retDoc.LoadHtml("<html><body></body></html>");
                addAnnotations = false;
            }
            else
            {
                retDoc.Load(fullFileName);
            }

            // 2. Relative image path handling
            string baseDir = HelpViewerPath.SetFilePath(Path.GetDirectoryName(fullFileName));

            foreach (HtmlNode link in retDoc.DocumentNode.SelectNodesOrEmpty("//*[@background or @lowsrc or @src or @href]"))
            {
                // Any value not starting with "http" is treated as relative; this test also lets
                // "https" through unchanged. Relative values are joined to baseDir with
                // Path.Combine, so "img/a.png" ends up under the loaded page's directory.
                if (link.Attributes["background"] != null && !link.Attributes["background"].Value.Trim().StartsWith("http"))
                    link.Attributes["background"].Value = Path.Combine(baseDir, link.Attributes["background"].Value.Trim());

                if (link.Attributes["href"] != null && !link.Attributes["href"].Value.Trim().StartsWith("http"))
                {
                    if (link.Attributes["href"].Value.Trim().StartsWith("#"))
                        link.Attributes["href"].Value = "file:///" + fullFileName + link.Attributes["href"].Value.Trim();
                    else
                        link.Attributes["href"].Value = Path.Combine(baseDir, link.Attributes["href"].Value.Trim());
                }

                if (link.Attributes["src"] != null && !link.Attributes["src"].Value.Trim().StartsWith("http"))
                    link.Attributes["src"].Value = Path.Combine(baseDir, link.Attributes["src"].Value.Trim());
            }
            
            if (addAnnotations)
            {
                // 3. Add HeadNode with the scripts for jquery, annotator package and annotations
                HtmlNode jqueryNode = retDoc.CreateElement("script");
                jqueryNode.SetAttributeValue("src", javaScriptRoot + "/jquery/jquery.min.js");
                jqueryNode.SetAttributeValue("type", "text/javascript");

                HtmlNode annotatorNode = retDoc.CreateElement("script");
                annotatorNode.SetAttributeValue("src", javaScriptRoot + "/annotator-full.1.2.5/annotator-full.min.js");
                annotatorNode.SetAttributeValue("type", "text/javascript");

                HtmlNode jqueryjsonNode = retDoc.CreateElement("script");
                jqueryjsonNode.SetAttributeValue("src", javaScriptRoot + "/jquery/plugins/jquery.json-2.3.min.js");
                jqueryjsonNode.SetAttributeValue("type", "text/javascript");

                // add css to head
                HtmlNode cssNode = retDoc.CreateElement("link");
                cssNode.SetAttributeValue("rel", "stylesheet");
                cssNode.SetAttributeValue("href", javaScriptRoot + "/annotator-full.1.2.5/annotator.min.css");

                // now the content
                HtmlNode contentNode = retDoc.CreateElement("script");
                contentNode.SetAttributeValue("type", "text/javascript");
                StringBuilder content = new StringBuilder();
                // Copies the find box's value into the hidden #viewerFindInPage div with
                // findFocused "true" only while the box has focus. Otherwise only the flag is set
                // to "false".
                content.AppendLine(@"function getSearchInput(){ 
                                            if($('#viewerFindInPageInput').is(':focus'))
                                            {
                                                $('#viewerFindInPage').attr('findFocused', 'true');
                                                $('#viewerFindInPage').html($('#viewerFindInPageInput').val());
                                            }
                                            else 
                                            {
                                                $('#viewerFindInPage').attr('findFocused', 'false');
                                                $('#viewerFindInPage').html();
                                            }   
                                       }");
                // annotations maps each id to its encoded annotation and is the object serialized
                // into #annotations. id is the next id to hand out.
                content.Append(@"
                        var annotations = {};
        
                        var id = 0;

                        ");
                // The LocalStore plugin gives each created annotation the current id and then
                // increments it. Updates replace the entry and deletes remove it. After each
                // change, updateAnnotations writes the whole map as JSON into #annotations and
                // clicks #saveClickAnchor. encode HTML-escapes text and quote through jQuery, so
                // "<b>" is stored as "&lt;b&gt;", and decode reverses this before the data reaches
                // Annotator.
                content.Append(@"Annotator.Plugin.LocalStore = function(element) {
                            return {
                                pluginInit: function() {
                                    this.annotator
                                        .subscribe('annotationCreated', function(annotation) {
                                            annotation.id = id;
                                            annotations[id] = encode(annotation);
                                            id++;
                                            updateAnnotations();
                                        })
                                        .subscribe('annotationUpdated', function(annotation) {
                                            annotations[annotation.id] = encode(annotation);
                                            updateAnnotations();
                                        })
                                        .subscribe('annotationDeleted', function(annotation) {
                                            delete annotations[annotation.id];
                                            updateAnnotations();
                                        })
                                        ;
                                }
                            }
                        }

                        function encode(annotation) 
                        {
                            var newAnnotation = {};
            
                            newAnnotation.id = annotation.id;
                            newAnnotation.text = $('<div/>').text(annotation.text).html();
                            newAnnotation.ranges = annotation.ranges;
                            newAnnotation.quote = $('<div/>').text(annotation.quote).html();
            
                            return newAnnotation;
                        }

                        function decode(annotation) 
                        {
                            var newAnnotation = {};
            
                            newAnnotation.id = annotation.id;
                            newAnnotation.text = $('<div/>').html(annotation.text).text();
                            newAnnotation.ranges = annotation.ranges;
                            newAnnotation.quote = $('<div/>').html(annotation.quote).text();
            
                            return newAnnotation;
                        }
        
                        function updateAnnotations()
                        {
                            $('#annotations').html($.toJSON(annotations));
                            $('#saveClickAnchor').click();
                        }
        

                        $(document).mouseup(function(e) {
                            var text = getSelectedText();
                            
                            if(text != '' && text.trim() == '')
                            {
                                e.stopImmediatePropagation() // if there are  others listeners which that shouldn't call
                            }
                        });

                        $(document).ready(function() {
                            var content = $('body').annotator();
                            content.annotator('addPlugin', 'LocalStore');

                            var annotationJSON = $('#annotations').html();
                            
                            if(annotationJSON != '')
                            {
                                var curAnnotations = $.evalJSON(annotationJSON);
                                    
                                var annotationArr = [];

                                for(var index in curAnnotations)
                                {
                                    annotationArr.push(decode(curAnnotations[index]));
                                    annotations[curAnnotations[index].id] = curAnnotations[index];
                                    if(curAnnotations[index].id >= id)
                                        id = curAnnotations[index].id + 1;    
                                }
                                        

                                updateAnnotations();
                                content.annotator('loadAnnotations', annotationArr);
                            }
                        });

                        function getSelectedText() {
                            return window.getSelection().toString();
                        }
            ");
                // On ready, the script reads #annotations and keeps each stored entry in its
                // encoded form. It passes decoded copies to Annotator and moves id one past the
                // largest stored id: ids 0 and 3 give a next id of 4, so new notes never reuse a
                // stored key. The mouseup handler stops later document mouseup handlers when the
                // selection is only whitespace.
                contentNode.InnerHtml = content.ToString();

                // A page without a head gets one, prepended to html so that it comes before body.
                HtmlNode headNode = retDoc.DocumentNode.SelectSingleNode("/html/head");

                if (headNode == null)
                {
                    headNode = retDoc.CreateElement("head");
                    HtmlNode htmlNode = retDoc.DocumentNode.SelectSingleNode("/html");
                    htmlNode.PrependChild(headNode);                    
                }

                // Order matters: jQuery comes first, then the json plugin and Annotator. The
                // inline script goes last because it uses $, $.toJSON, $.evalJSON and Annotator,
                // which the earlier files must already have defined.
                headNode.AppendChild(jqueryNode);
                headNode.AppendChild(jqueryjsonNode);
                headNode.AppendChild(annotatorNode);
                headNode.AppendChild(cssNode);
                headNode.AppendChild(contentNode);
            }

            // 4. Add a div to the body with the annotations on the page
            HtmlNode body = retDoc.DocumentNode.SelectSingleNode("/html/body");

            // Without a body, none of these divs are added, so the page script finds no
            // #annotations content to load.
            if (body != null)
            {
                // add a div to store the find in string
                HtmlNode findInPage = retDoc.CreateElement("div");
                findInPage.SetAttributeValue("id", "viewerFindInPage");
                findInPage.SetAttributeValue("style", "display:none");
                // The find-in-page div goes at the end of the body, while the annotations div
                // below is prepended and becomes the body's first child.
                body.AppendChild(findInPage);

                // add a div to store the annotation JSON
                HtmlNode annoDiv = retDoc.CreateElement("div");
                annoDiv.SetAttributeValue("id", "annotations");
                annoDiv.SetAttributeValue("style", "display:none");
                // SetAnnotationsOnPage fills this div before display. The page script reads it on
                // ready and rewrites it on every change.
                body.PrependChild(annoDiv);

                // for all the div get the title attribute and remove it
                foreach (HtmlNode link in retDoc.DocumentNode.SelectNodesOrEmpty("//div"))                
                {                    
                    if (link.Attributes["title"] != null)
                    {
                        link.Attributes.Remove("title");
                    }
                }
                // Returning false from ondragstart cancels dragging of text and images in the
                // body.
                body.SetAttributeValue("ondragstart", "return false;");
            }

            // add the div for page level annotations
            HtmlNode pageLevelAnnContainer = HtmlNode.CreateNode("<div id=\"pageLevelAnnotations\" style=\"position: fixed; top: 0em; right: 0em; background-color:white;\"></div>");
            // Appended at the document root after the html element, not inside body, and added
            // even when no body was found. It is fixed to the top-right corner, and
            // SetAnnotationsOnPage finds it by id.
            retDoc.DocumentNode.AppendChild(pageLevelAnnContainer);

            return retDoc;
        }

        /// <summary>
        ///  appends the theme to the current html page
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="backgroundColor"></param>
        /// <param name="watermarkImage"></param>
        public static void ApplyThemeToHtml(HtmlDocument doc, string backgroundColor, string watermarkImage)
        {
            HtmlNode body = doc.DocumentNode.SelectSingleNode("/html/body");

            if (body != null)
            {
                // The watermark is used only when the path is non-null and the file exists. For
                // example, "#fff" with no watermark gives "background: #fff no-repeat fixed top
                // right;".
                if (watermarkImage == null || (! File.Exists(watermarkImage)))
                    body.Attributes.Add("style", "background: "+ backgroundColor + " no-repeat fixed top right;");
                else
                    body.Attributes.Add("style", "background: " + backgroundColor + " url('" + watermarkImage + "') no-repeat fixed top right;");
            }
        }

        /// <summary>
        ///  Writes the annotation JSON and the page level annotation link into the page
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="annotationJSON"></param>
        public static void SetAnnotationsOnPage(HtmlDocument doc, string annotationJSON, string addPageLevelAnnotationMessage, string pageLevelAnnotationsMessage, string imgRoot, string[] pageAnnotations)
        {
            HtmlNode annot = doc.DocumentNode.SelectSingleNode("//div[@id='annotations']");
            if (annotationJSON != null)
                annotationJSON = annotationJSON.Replace("&quot;", "\\\"");
            if (annot != null)
            {
                // Null JSON is written as "{}". The page script loads annotations whenever the div
                // is non-empty, and "{}" parses to no entries.
                annot.InnerHtml = annotationJSON ?? "{}";                
            }


            imgRoot = HelpViewerPath.SetFilePath(imgRoot);
            HtmlNode pageLevelAnnotations = doc.DocumentNode.SelectSingleNode("//div[@id='pageLevelAnnotations']");
            // A non-empty pageAnnotations array shows the manage link with annotation.png. A null
            // or empty array shows the add link with addAnnotation.png.
            if (pageAnnotations != null && pageAnnotations.Length > 0)
            {
                // {0} is the icon path and {1} the message, which is used as the title on both the
                // link and the image.
                pageLevelAnnotations.InnerHtml = String.Format("<a href=\"managePageLevelAnno\" title=\"{1}\"><img src=\"{0}\" title=\"{1}\" /></a>", Path.Combine(imgRoot, "annotation.png"), pageLevelAnnotationsMessage);
            }
            else
            {
                pageLevelAnnotations.InnerHtml = String.Format("<a href=\"addPageLevelAnno\" title=\"{1}\"><img src=\"{0}\" title=\"{1}\" /></a>", Path.Combine(imgRoot, "addAnnotation.png"), addPageLevelAnnotationMessage);
            }
        }

        /// <summary>
        /// Used to get annotations from the html file
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string GetAnnotationsFromHtml(string html)
        {
            // Parses a serialized page, such as one taken after the script rewrote #annotations,
            // and returns that div's inner HTML. It returns null when the div is absent.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            HtmlNode annot = doc.DocumentNode.SelectSingleNode("//div[@id='annotations']");
            if (annot == null)
            {
                return null;
            }
            return annot.InnerHtml;
        }
    }
}
