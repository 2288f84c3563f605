/*
 * Turns a help topic file into the page the viewer displays and supplies helpers that change that
 * page afterwards. CreateHtmlDocumentFromFile loads the topic, falling back to the not-found page
 * and then to an empty skeleton, and rewrites relative URL attributes against the file's
 * directory. For a found topic it also injects jQuery, the annotator library, the Qt web channel
 * script and an inline script that reports events to the host through triggerViewerMethod. It adds
 * hidden divs shared with that script: #annotations carries the annotation JSON both ways, and
 * #viewerFindInPage mirrors the find box. AddFooter and SetAnnotationsOnPage look up the body and
 * the divs created there, so they run after it, while GetAnnotationsFromHtml reads the
 * #annotations contents back out of serialized page HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Annotator.Lib;
using HtmlAgilityPack;

namespace HelpViewer.Lib
{
    public class HtmlGenerator
    {
        #region ================  Functions  ================
        /// <summary>
        /// Thin wrapper over HttpUtility.HtmlDecode; entities such as &amp;lt; turn back into the
        /// characters they stand for.
        /// </summary>
        public static string DecodeHtml(string input)
        {
            return HttpUtility.HtmlDecode(input);
        }

        /// <summary>
        /// Used by AddFooter on the highlight terms it places in an attribute value: HtmlEncode
        /// turns quotes, ampersands and angle brackets into entities, so a quote in a term does not
        /// end the value early.
        /// </summary>
        public static string EncodeHtml(string input)
        {
            return HttpUtility.HtmlEncode(input);
        }
        
        /// <summary>
        /// Decides whether the help set holding relativeFilePath exists on disk by testing at most
        /// the first two path segments below tocBasePath. Example: tocBasePath C:\help and
        /// relativeFilePath C:\help\book\ch1\page.html give the segments book, ch1 and page.html,
        /// so C:\help\book\ch1 is tested. With one segment only that segment is appended, and with
        /// none tocBasePath itself is tested.
        /// </summary>
        public static bool IsHelpInstalled(string tocBasePath, string relativeFilePath)
        {
            // Replace removes every occurrence of tocBasePath, so paths that are absolute under
            // the base and paths that are already relative both work. RemoveEmptyEntries discards
            // the empty piece left by a leading separator, and both separator kinds are accepted.
            var pathParts = relativeFilePath.Replace(tocBasePath, "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var installPath = tocBasePath;
            for (var i = 0; i < 2 && i < pathParts.Length; i++)
            {
                installPath = Path.Combine(installPath, pathParts[i]);
            }
            // A directory and a file both count, so a two-segment path that names a file directly
            // is also accepted.
            return Directory.Exists(installPath) || File.Exists(installPath);
        }
       

        /// <summary>Creates an HTML document from the file passed in</summary>
        /// <returns>The HTML document for the passed in topic</returns>
        public static HtmlDocument CreateHtmlDocumentFromFile(string tocBasePath, string relativeFilePath, string fileNotFoundRelativePath, string javaScriptRoot, string styleSheetRoot)
        {
            //To Prevent the 404 pages having the improper references we need to check if file exists before making the script references
            var foundFile = true;

            // Both roots go through HelpViewerPath.SetFilePath before the script and stylesheet
            // URLs below are built by appending slash-separated paths to them.
            javaScriptRoot = HelpViewerPath.SetFilePath(javaScriptRoot); 
            styleSheetRoot = HelpViewerPath.SetFilePath(styleSheetRoot);
            // Path.Combine returns relativeFilePath on its own when it is rooted, so an absolute
            // topic path is also accepted here.
            var fullPathToFile = Path.Combine(tocBasePath, relativeFilePath);

            // Built by plain concatenation with the platform separator; this is the fallback path
            // used when the requested topic is missing.
            var fullPathToNoFoundFile = tocBasePath + Path.DirectorySeparatorChar + fileNotFoundRelativePath;
            
            //If the doc wasn't found use the default 404.html
            if (!File.Exists(fullPathToFile))
            {
                // Marks the page as a fallback, which later skips the head injection. From here on
                // the method works with the not-found page's path, including for baseDir and for
                // in-page anchors.
                foundFile = false;
                fullPathToFile = fullPathToNoFoundFile;
            }

            /***************Load the document***************/
            var doc = new HtmlDocument();
            
            // Checked a second time because the not-found page may itself be absent. A minimal
            // html/body skeleton is loaded instead, so the body lookups further down still find a
            // node, and foundFile stays false.
            if (!File.Exists(fullPathToFile))
            {
                doc.LoadHtml("<html><body></body></html>");             
                foundFile = false;
            }
            else
            {
                doc.Load(fullPathToFile, Encoding.UTF8);
            }

            /**************/
            var baseDir = HelpViewerPath.SetFilePath(Path.GetDirectoryName(fullPathToFile));
            // Rewrites URL-valued attributes on every element that has one. Values starting with
            // http (which also matches https) are left as they are. The rest are trimmed and
            // joined onto baseDir, the loaded file's directory, with Path.Combine, which leaves a
            // value unchanged when it is itself rooted. SelectNodesOrEmpty keeps the loop valid
            // when no element matches.
            foreach (var node in doc.DocumentNode.SelectNodesOrEmpty("//*[@background or @lowsrc or @src or @href]"))
            {
                if (node.Attributes["background"] != null && !node.Attributes["background"].Value.Trim().StartsWith("http"))
                {
                    node.Attributes["background"].Value = Path.Combine(baseDir,
                        node.Attributes["background"].Value.Trim());
                }

                if (node.Attributes["href"] != null && !node.Attributes["href"].Value.Trim().StartsWith("http"))
                {
                    // In case that we are referencing the same document but with an anchor, then always must include the prefix

                    if (node.Attributes["href"].Value.Trim().StartsWith("#"))
                    {
                        node.Attributes["href"].Value = "file:///" + fullPathToFile + node.Attributes["href"].Value.Trim();
                    }
                    else
                    {
                        // Relative links, for example ../other/page.html, become paths under the
                        // current file's directory.
                        node.Attributes["href"].Value = Path.Combine(baseDir, node.Attributes["href"].Value.Trim());
                    }
                }

                if (node.Attributes["src"] != null && !node.Attributes["src"].Value.Trim().StartsWith("http"))
                {
                    // Image and script sources follow the same rule as background and href.
                    node.Attributes["src"].Value = Path.Combine(baseDir, node.Attributes["src"].Value.Trim());
                }
            }

            // The head injection happens only for a found topic. The body additions further down
            // also run for the fallback pages, whenever a body exists.
            if (foundFile)
            {
                // Each library gets its own script element. They are created here but appended to
                // the head in the order set further down, and that is the order in which the
                // browser runs them.
                var jsScriptJQ = doc.CreateElement("script");
                jsScriptJQ.SetAttributeValue("src", javaScriptRoot + "/jquery/jquery.min.js");
                jsScriptJQ.SetAttributeValue("type", "text/javascript");

                var jsScriptJQAnnotate = doc.CreateElement("script");
                jsScriptJQAnnotate.SetAttributeValue("src", javaScriptRoot + "/annotator-full.1.2.5/annotator-full.min.js");
                jsScriptJQAnnotate.SetAttributeValue("type", "text/javascript");

                var jsScriptJQJson = doc.CreateElement("script");
                jsScriptJQJson.SetAttributeValue("src", javaScriptRoot + "/jquery/plugins/jquery.json-2.3.min.js");
                jsScriptJQJson.SetAttributeValue("type", "text/javascript");

                var jsQtChannel = doc.CreateElement("script");
                jsQtChannel.SetAttributeValue("src", javaScriptRoot + "/qt/qwebchannel.js");
                jsQtChannel.SetAttributeValue("type", "text/javascript");

                // The annotator stylesheet is taken from javaScriptRoot, next to the annotator
                // script, while the context menu stylesheet comes from styleSheetRoot.
                var cssSheetAnnotate = doc.CreateElement("link");
                cssSheetAnnotate.SetAttributeValue("rel", "stylesheet");
                cssSheetAnnotate.SetAttributeValue("href", javaScriptRoot + "/annotator-full.1.2.5/annotator.min.css");

                var cssSheetContext = doc.CreateElement("link");
                cssSheetContext.SetAttributeValue("rel", "stylesheet");
                cssSheetContext.SetAttributeValue("href", styleSheetRoot + "/context-menu.css");

                //Adding the <script> tag into the head that has documentp page and annotation script
                var jsScript = doc.CreateElement("script");
                // The inline script is the bridge to the host: triggerViewerMethod opens a
                // QWebChannel, writes a Details value to the HelpViewerConnector object and calls
                // invoke with the method name. Copy, Find In Page, Open In New Tab and Annotation
                // Update fill Details from the saved selection, the find box, the right-clicked
                // link or the annotation map. Select All stays inside the page. Any other name,
                // such as the footer's Find In Page - next, is passed through with Details null.
                jsScript.SetAttributeValue("type", "text/javascript");

                // The script text comes from C# verbatim strings, where a doubled quote becomes
                // one double quote in the JavaScript. Besides annotations, the script replaces the
                // browser context menu with the #contextMenu element. A right-click records the
                // elements under the pointer and shows Open In New Tab only for a link. The menu
                // is moved left when it would pass the right edge and opens upwards when it would
                // pass the bottom.
                var jsBody = new StringBuilder();
                // getSearchInput copies the find box's text into the hidden #viewerFindInPage div
                // and sets its findFocused attribute to true, or to false when the box is not
                // focused. The mouseup handler saves the selection for Copy but ignores clicks on
                // the context menu, so choosing Copy keeps the text that was selected before that
                // click.
                jsBody.AppendLine(@"
                                    function getSearchInput(){ 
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
                // ---------------------------------
                // This code block is the javascript that gets injected to each help page.
                jsBody.Append(@"
                    var annotations = {};
        
                    var id = 0;

                    ");

                // Annotations live in a map keyed by a numeric id. Each create, update or delete
                // stores an HTML-escaped copy made by encode, writes the whole map as JSON into
                // #annotations, clicks #saveClickAnchor and reports Annotation Update to the host.
                // On document ready, the JSON already in #annotations is parsed and decoded for
                // display, and the id counter moves past the largest stored id: stored ids 0 and 3
                // give the next new annotation id 4. An empty div skips this loading.
                jsBody.Append(@"Annotator.Plugin.LocalStore = function(element) {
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
                        triggerViewerMethod('Annotation Update');
                    }
        
                    // Save selected text to be copied using the javascript copy from context menu
                    var lastSelectedText = null;
                    $(document).mouseup(function(e) {
                        if(!$(""#contextMenu"").is(e.target) && !$(""#contextMenu"").is(e.target.offsetParent)){
                            lastSelectedText = getSelectedText();
                        }
                            
                        if(lastSelectedText != '' && lastSelectedText.trim() == '')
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

                        // Context Override                            
                        document.onclick = hideMenu;
                        document.oncontextmenu = rightClick;

                        // Find In Page Link to Viewer Code
                        $(""#viewerFindInPageInput"").keyup(function (e) {
                            if (e.keyCode === 13) {
                                triggerViewerMethod('Find In Page');
                            }
                        });
                    });

                    function hideMenu() {
                        document.getElementById(""contextMenu"").style.display = ""none"";
                    }

                    // Save last selected object for link operations from context menu
                    var rightClickFocusedItem = null;
                    function rightClick(clickEvent) {
                        clickEvent.preventDefault();

                        var menu = document.getElementById(""contextMenu"");

                        if (menu.style.display == ""block"") {
                            hideMenu();
                        } else {
                            rightClickFocusedItem = document.elementsFromPoint(clickEvent.x, clickEvent.y);
        
                            document.getElementById(""contextOpenInNewTab"").style.display = 
                                (rightClickFocusedItem != null && rightClickFocusedItem[0].tagName == ""A"") ? ""block"" : ""none"";

                            // Get window dimensions
                            var windowWidth = document.documentElement.clientWidth; // Excludes scrollbar width
                            var windowHeight = window.innerHeight;

                            // Get menu dimensions
                            menu.style.display = ""block""; // Temporarily display to get accurate dimensions
                            var menuWidth = menu.offsetWidth;
                            var menuHeight = menu.offsetHeight;

                            // Calculate default position
                            var posX = clickEvent.pageX - window.scrollX; // right click location on page minus scroll bar location
                            var posY = clickEvent.pageY - window.scrollY;

                            // Prevent overflow on the right
                            if (posX + menuWidth > windowWidth) {
                                posX = windowWidth - menuWidth; 
                            }

                            // Prevent bottom overflow by opening the menu upwards
                            if (posY + menuHeight > windowHeight) {
                                posY = posY - menuHeight; // Shift the menu upwards
                            }

                            // Apply adjusted position
                            menu.style.left = posX + ""px"";
                            menu.style.top = posY + ""px"";
                        }
                    }

                    function getSelectedText() {
                        return window.getSelection().toString();
                    }

                    function getFirstElementByName(element_name) {
                        var elements = document.getElementsByName(element_name);
                        if (elements.length) {
                            return elements[0];
                        } else {
                            return undefined;
                        }
                    }

                    function scrollToName(anchor) {
                        var element_to_scroll_to = getFirstElementByName(anchor);

                        if(element_to_scroll_to != undefined) {
                            element_to_scroll_to.scrollIntoView();
                        }
                    }

                    // invokeIt()
                    function triggerViewerMethod(methodName, arg) {  
                        var myDetails = null;

                        switch(methodName) {
                            case 'Copy':
                                myDetails = lastSelectedText;
                                break;
                            case 'Select All':
                                selectAll();
                                return; // note that this bails out completely since selectAll is strictly handled in the javascript.
                            case 'Find In Page':
                                myDetails = $(""#viewerFindInPageInput"").val();
                                break;
                            case 'Open In New Tab':
                                myDetails = rightClickFocusedItem[0].href;
                                break;
                            case 'Annotation Update':
                                myDetails = $.toJSON(annotations);
                                break;
                            default:
                                break;
                        }

                        new QWebChannel(qt.webChannelTransport, function(channel){
                            var webobj = channel.objects.HelpViewerConnector; 
                            webobj.setPropertyValue(""Details"", myDetails); 
                            webobj.invoke(methodName); 
                        });
                    }

                    function selectAll() {
                        document.execCommand(""selectall"",null,false);
                    }

                    function scrollToId(elemId) {
                        var element_to_scroll_to = document.getElementById(elemId);

                        if(element_to_scroll_to != undefined) {
                            element_to_scroll_to.scrollIntoView();
                        }
                    }
        ");

                // End Inject Script
                // ---------------------------------

                jsScript.InnerHtml = jsBody.ToString();

                // The injected nodes go into the existing head. When the document has none, one is
                // created as the first child of the html element, which this lookup expects to
                // exist.
                var head = doc.DocumentNode.SelectSingleNode("/html/head");

                if (head == null)
                {
                    head = doc.CreateElement("head");

                    doc.DocumentNode.SelectSingleNode("/html")
                        .PrependChild(head);
                }

                // Order matters: jQuery comes before the JSON plugin and the annotator, which
                // extend it, and the inline script follows them because it uses jQuery and
                // Annotator as soon as it runs. qwebchannel.js comes last; the inline script only
                // uses QWebChannel inside functions run from document ready or later events, and
                // by then that later script has already run.
                head.AppendChild(cssSheetContext);
                head.AppendChild(jsScriptJQ);
                head.AppendChild(jsScriptJQJson);
                head.AppendChild(jsScriptJQAnnotate);
                head.AppendChild(cssSheetAnnotate);
                head.AppendChild(jsScript);
                head.AppendChild(jsQtChannel);

            }

            // The context menu, the hidden divs and the page-level annotation div all need a body
            // element and are skipped without one.
            var mainBody = doc.DocumentNode.SelectSingleNode("/html/body");
            if (mainBody != null)
            {
                // Add javascript and required elements to the document
                var contextMenuNode = ContextMenuHelper.getContextMenuForHelpPage(doc);
                // The menu markup comes from ContextMenuHelper and is appended at the end of the
                // body; the injected script looks up #contextMenu and #contextOpenInNewTab by id.
                mainBody.AppendChild(contextMenuNode);

                // Adding the hidden findInPage Div
                var findInPage = doc.CreateElement("div");
                // Hidden div that getSearchInput writes the find text and the focus flag into.
                findInPage.SetAttributeValue("id", "viewerFindInPage");
                findInPage.SetAttributeValue("style", "display:none");
                mainBody.AppendChild(findInPage);

                // Adding the hidden annotation Div with pre-saved annotations
                var annotations = doc.CreateElement("div");
                annotations.SetAttributeValue("id", "annotations");
                annotations.SetAttributeValue("style", "display:none");
                // Prepended so it sits at the start of the body. It starts empty:
                // SetAnnotationsOnPage fills it with the stored JSON, the injected script reads it
                // on document ready and rewrites it on every change, and GetAnnotationsFromHtml
                // extracts it from saved page HTML.
                mainBody.PrependChild(annotations);

                // Remove all tooltips (since in QT it interferes with the context menu)
                foreach (var node in doc.DocumentNode.SelectNodesOrEmpty("//div"))
                {
                    // Only div elements lose their title; titles on other elements stay.
                    if (node.Attributes["title"] != null)
                        node.Attributes.Remove("title");
                }

                // Remove Dragging and Dropping
                mainBody.SetAttributeValue("ondragstart", "return false;");
            }

            // Attach the Page Annotation Div
            var pageLevelAnnotationDiv = HtmlNode.CreateNode("<div id=\"pageLevelAnnotations\" style=\"position: fixed; top: 0em;" +
                                    " right: 0em; background-color:white;\"></div>");
            // Fixed to the top right corner and attached only when a body exists;
            // SetAnnotationsOnPage later fills it with the page-level annotation icon.
            mainBody?.AppendChild(pageLevelAnnotationDiv);


            // The document is returned unserialized, so the theme, the footer and the annotations
            // can still be applied to it.
            return doc;
        }



        /// <summary>Finish applying the passages of applying the theme to the book</summary>
        /// <param name="doc">The HTML document having the theme applied to it</param>
        /// <param name="backgroundColor">The string of the book color to be applied</param>
        /// <param name="watermarkImage">The file path on the local computer to the watermark image</param>
        /// <example>doc, "000000", "./Book/Watermark.png"</example>
        public static void ApplyThemeToHtml(HtmlDocument doc, string backgroundColor, string watermarkImage)
        {
            // Nothing is changed when the document has no body.
            var body = doc.DocumentNode.SelectSingleNode("/html/body");
            if (body != null)
            {
                // A watermark is used only when the path is non-null and the file exists;
                // otherwise only the colour is set.
                if (watermarkImage == null || !File.Exists(watermarkImage))
                {
                    // backgroundColor is inserted verbatim, so it must be a valid CSS colour. For
                    // example, white gives the style background: white no-repeat fixed top right;.
                    body.Attributes.Add("style", "background: " + backgroundColor + " no-repeat fixed top right;");
                }
                else
                {
                    // http://stackoverflow.com/questions/10812229/css-background-position-bottom-right-image-doesnt-show-up-on-mobile-devices-ip
                    // ios does not support "background: x y z {position} no-repeat", instead use "background: x y z no-repeat {position}"
                    body.Attributes.Add("style", "background: " + backgroundColor + " url('" + watermarkImage +
                                                 "') no-repeat fixed top right;");
                }
            }
        }

        /// <summary>
        /// Appends a fixed footer to the body. On the left are the find box, prefilled with the
        /// highlight terms, and a hit-count section; on the right are the previous and next topic
        /// links. The body element must exist, because it is used directly. The string arguments
        /// are display texts, and graphicsPath is the folder holding the arrow images.
        /// </summary>
        public static void AddFooter(HtmlDocument doc, int maxHighlightTerms, List<String> highlightTerms, TreeViewBinding previousBinding, 
                                TreeViewBinding nextBinding, string previousHitString, string nextHitString, string noMatchesFoundString, string hitsFoundString, 
                                string findInPageString, string previousString, string nextString, string graphicsPath)
        {

            // Terms are joined with single spaces and HTML-encoded into the value attribute, so
            // [foo, bar] gives value="foo bar", and a null list gives an empty value. The
            // placeholder is findInPageString followed by three dots.
            var findInPageInput = String.Format("<input id=\"viewerFindInPageInput\" placeholder=\"{0}...\" value=\"{1}\"></input>",
                
                findInPageString,
                EncodeHtml(string.Join(" ", highlightTerms?.ToArray() ?? Array.Empty<string>())));

            var findInPageHitCount = "";
            // When there are hits, two arrow buttons are added that call triggerViewerMethod with
            // Find In Page - next or Find In Page - prev. The injected script forwards these to
            // the host with Details null. The hit label and count follow, so 3 hits give the two
            // buttons, hitsFoundString and 3.
            if (maxHighlightTerms > 0)
            {
                var buttonString = "<a title=\"{0}\" onclick=\"triggerViewerMethod('Find In Page - {2}')\"><img src=\"{1}\" alt=\"{0}\" height=\"25\" style=\"vertical-align:bottom;\" /></a>";
                var downArrow = string.Format(buttonString, previousHitString, Path.Combine(graphicsPath, "down.png"), "next");
                var upArrow = string.Format(buttonString, nextHitString, Path.Combine(graphicsPath, "up.png"), "prev");

                findInPageHitCount = String.Format("{0} {1} {2} {3}", downArrow, upArrow, hitsFoundString, maxHighlightTerms);
            }
            else if (highlightTerms != null && highlightTerms.Count > 0)
            {
                // The no-matches text appears only when terms were given but the count is zero or
                // less; without terms this section stays empty.
                findInPageHitCount = noMatchesFoundString;
            }

            // Placeholders: {0} is the tooltip from the binding title, {1} the link target from
            // FileLocation as given, {2} the image path and {3} the alt text.
            var navLinkButtonHTMLTemplate = "<a href=\"{1}\" title=\"{0}\"><img src=\"{2}\" alt=\"{3}\" height=\"25\" /></a>";
            // A missing neighbour renders as five non-breaking spaces instead of a link.
            var previousPageHTML = previousBinding == null ? 
                                    "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" :
                                    string.Format(navLinkButtonHTMLTemplate, previousBinding.Title, previousBinding.FileLocation, Path.Combine(graphicsPath, "prev.png"), previousString);

            var nextPageHTML = nextBinding == null ? 
                                    "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" : 
                                    string.Format(navLinkButtonHTMLTemplate, nextBinding.Title, nextBinding.FileLocation, Path.Combine(graphicsPath, "next.png"), nextString);
  
            // Attaching buttons and text to the viewerFooter at the botttom left
            var viewerFooterLeft = "<p style=\"float:left; padding: 0px; margin: 0px; \">{0} {1}</p>";
            viewerFooterLeft = string.Format(viewerFooterLeft, findInPageInput, findInPageHitCount);

            // Attaching buttons and text to the viewerFooter at the botttom right
            var viewerFooterRight = "<p style=\"float:right; padding: 0px; margin: 0px; \">{0} {1}</p>";
            viewerFooterRight = string.Format(viewerFooterRight, previousPageHTML, nextPageHTML);

            // Create the actual viewerFooter to be applied to the document
            var viewerFooter = "<div id=\"viewerFooter\" style=\"" +
                                "-webkit-touch-callout: none; " +
                                "-webkit-user-select: none; " +
                                "-khtml-user-select: none; " +
                                "-moz-ser-select: none; " +
                                "-ms-user-select: none; " +
                                "user-select: none; " +

                                "position: fixed; " +
                                "bottom: 0em; " +
                                "left: 0em; " +
                                "padding: 5px 0px 0px 0px; " +
                                "width:100%; " +
                                "background-color: white; border-top-style: solid; " +
                                "border-top-color: lightgray;\"> {0} {1}";

            // The two paragraphs float left and right inside a full-width div fixed to the bottom
            // of the window. Text selection there is disabled through the vendor-prefixed
            // user-select properties.
            viewerFooter = string.Format(viewerFooter, viewerFooterLeft, viewerFooterRight);

            // HtmlNode.CreateNode parses the assembled markup into a single node.
            var viewerFooterNode = HtmlNode.CreateNode(viewerFooter);

            // Both the line break and the footer go at the end of the body, so the document must
            // have a body at this point.
            var mainBody = doc.DocumentNode.SelectSingleNode("/html/body");
            mainBody.AppendChild(HtmlNode.CreateNode("<br/>"));
            mainBody.AppendChild(viewerFooterNode);

        }

        /// <summary>
        /// Fills the nodes that CreateHtmlDocumentFromFile left for annotations. The hidden
        /// #annotations div gets the stored JSON, and the #pageLevelAnnotations div gets an icon
        /// chosen by whether the page has page-level annotations.
        /// </summary>
        public static void SetAnnotationsOnPage(HtmlDocument doc, string annotationJSON, string addPageLevelAnnotationMessage, 
                                                string pageLevelAnnotationsMessage, string imgRoot, string[] pageAnnotations)
        {
            var annotationsDiv = doc.DocumentNode.SelectSingleNode("//div[@id='annotations']");
            // Turns &quot; entities into backslash-escaped quotes, so they read as JSON string
            // escapes when the script parses the text: &quot;hi&quot; becomes \"hi\". A null value
            // becomes {}, an empty map, so the script loads an empty set.
            annotationJSON = annotationJSON?.Replace("&quot;", "\\\"");
            if (annotationsDiv != null)
                annotationsDiv.InnerHtml = (annotationJSON == null) ? "{}" : annotationJSON;

            // Making sure we have that correct file path
            imgRoot = HelpViewerPath.SetFilePath(imgRoot);

            // Set the annotations on the page on the page at the correct location
            var annotationsPath = Path.Combine(imgRoot, "annotation.png");
            // Both icons are expected in imgRoot under fixed file names.
            var addAnnotationsPath = Path.Combine(imgRoot, "addAnnotation.png");

            // This lookup expects the div added by CreateHtmlDocumentFromFile, which exists only
            // when the page had a body; the InnerHtml assignments below use it directly.
            var pageLevelAnnotationsImageDiv = doc.DocumentNode.SelectSingleNode("//div[@id='pageLevelAnnotations']");

            // Set the appropriate link click event for annotating and the appropriate icon based on the annotations of this current page
            if (pageAnnotations != null && pageAnnotations.Length > 0)
            {
                // Pages with existing page-level annotations get the annotation icon wired to
                // managePageLevelAnno; otherwise the add icon is wired to addPageLevelAnno. Both
                // names reach the host through the script's default branch, with Details null.
                pageLevelAnnotationsImageDiv.InnerHtml = String.Format(
                    "<div onclick=\"triggerViewerMethod('managePageLevelAnno')\" href=\"#\" title=\"{1}\"><img src=\"{0}\" title=\"{1}\" /></div>",
                    annotationsPath,
                    pageLevelAnnotationsMessage);
            }
            else
            {
                pageLevelAnnotationsImageDiv.InnerHtml = String.Format(
                    "<div onclick=\"triggerViewerMethod('addPageLevelAnno')\" href=\"#\" title=\"{1}\"><img src=\"{0}\" title=\"{1}\" /></div>",
                    addAnnotationsPath,
                    addPageLevelAnnotationMessage);
            }

        }

        /// <summary>
        /// Counterpart to the injected script's updateAnnotations: parses serialized page HTML and
        /// returns the inner HTML of the first div with id annotations, which holds the annotation
        /// JSON, or null when the page has no such div.
        /// </summary>
        public static string GetAnnotationsFromHtml(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            // There is only one Annotations div so find it and take out the html
            var htmlNode = doc.DocumentNode.SelectSingleNode("//div[@id='annotations']");

            if (htmlNode == null)
                return null;

            return htmlNode.InnerHtml;
        }
        #endregion
    }
}
