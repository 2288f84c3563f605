/*
 * Renders a paged list of search results as a generated HTML page inside an embedded web browser
 * control, and handles the commands that the page's script sends back. The constructor stores the
 * results and settings and wires up the mouse-wheel zoom, link suppression and a web-channel data
 * object; the caller then calls GenerateResultsHtml to draw the first page. Script in the page
 * calls triggerViewerMethod, which sets the Details, PhysicsList, TopicsList and BooksList
 * properties and invokes a method name that searchResultBrowser_ActionSelected dispatches to
 * paging, filtering, zoom, selection or clipboard work. Paging state lives in CurrentId, the
 * zero-based index of the first shown result, with 20 results per page. Filter option ids are
 * numbered afresh on every render in filterToTextMapper, so a "Filter Update" can only be decoded
 * against the page that was last drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melmedex.UI.Toolkit.WebBrowser;
using Melmedex.UI.Toolkit;
using HelpViewer.Lib;
using NewGenViewer.Search;
using System.Text.RegularExpressions;
using NewGenViewerMVC.Models;
using NewGenViewerMVC.Data;
using System.Collections;
using HtmlAgilityPack;
using Clipboard = Melmedex.UI.Toolkit.Clipboard;

namespace NewGenViewerMVC.Controls
{
    public class SearchResultBrowser : WebBrowser
    {
        /// <summary>
        /// Prefix for every script and stylesheet URL in the page head; the constructor replaces it
        /// with the result of HelpViewerPath.SetFilePath, which is not applied to imgRoot or
        /// cssRoot.
        /// </summary>
        private string jsRoot;
        private string imgRoot;
        private string cssRoot;
        private string language = "en-us";


        /// <summary>
        /// Current result set; UpdateFilters replaces the whole list with the filtered results, and
        /// every paging calculation counts against it.
        /// </summary>
        private List<SearchInfo> searchResults = new List<SearchInfo>();
        /// <summary>
        /// Settings whose FilteredPhysics, FilteredTopics and FilteredBooks collections are rebuilt
        /// by a "Filter Update" and read back by GenerateFilterHTML to mark options as selected.
        /// </summary>
        private SearchSettings searchSettings;

        public string SearchTerm { get; private set; }

        public string SearchTermEscaped { get; private set; }

        /// <summary>
        /// Shortened form shown in the filter header: a term longer than 25 characters keeps its
        /// first 25 characters plus "...", so a 30-character term becomes 28 characters.
        /// </summary>
        public string SearchTermTrimmed
        {
            get
            {
                if (SearchTerm.Length > 25)
                {
                    return SearchTerm.Substring(0, 25) + "...";
                }

                return SearchTerm;
            }
        }

        const string Version = "261";

        public delegate void ZoomChanged(float zoom);

        /// <summary>
        /// Raised with a positive or negative ZoomConstants.ZOOM_INCREMENT, from Ctrl + mouse wheel
        /// or from the page's "Zoom In" and "Zoom Out" commands; this class never stores a zoom
        /// level itself.
        /// </summary>
        public event ZoomChanged OnZoomChanged;

        public delegate void ZoomReset();

        public event ZoomReset OnZoomReset;

        public delegate void OnSearchResultSelected(object sender, SearchInfo e);

        /// <summary>
        /// Raised with the chosen result when a result link is clicked or "Open In New Tab" is
        /// chosen; the result passed can be null when the index received from the page is beyond
        /// the list.
        /// </summary>
        public event OnSearchResultSelected SearchResultsSelected;

        public delegate void OnContextChanged(object sender, string contextMessage);

        /// <summary>
        /// Raised only from GoToPage, with the CurrentResultSet text for the newly shown page.
        /// </summary>
        public event OnContextChanged ContextChanged;

        public delegate string OnSnippetRequested(object sender, SearchInfo e);

        /// <summary>
        /// When handled, each rendered result gets the returned string inserted under its
        /// breadcrumb as it is returned, without HTML encoding.
        /// </summary>
        public event OnSnippetRequested SnippetRequested;

        public delegate IEnumerable<SearchInfo> OnRequestFilter(object sender, string searchTerm, SearchSettings settings);

        /// <summary>
        /// Supplies the new result list after a filter change; without a handler, UpdateFilters
        /// leaves the results and the page untouched.
        /// </summary>
        public event OnRequestFilter RequsetFilter;

        /// <summary>
        /// Zero-based index into searchResults of the first result on the current page; always a
        /// multiple of PageSize after paging, e.g. 40 on page 3.
        /// </summary>
        int CurrentId { get; set; }

        int PageSize { get; set; }

        /// <summary>
        /// Maps the numeric option values used in the page's filter drop-downs back to filter
        /// values: physics and topic ids hold strings, book ids hold a KeyValuePair of topic name
        /// and book name. All three lists share one counter, so physics take the first ids, topics
        /// the next ones, and books the rest.
        /// </summary>
        private Dictionary<int, Object> filterToTextMapper = new Dictionary<int, object>();
        /// <summary>
        /// Ids, in filterToTextMapper numbering, of the options rendered as selected; written into
        /// the hidden filterData block of the page.
        /// </summary>
        private List<int> selectedPhysics = new List<int>();
        private List<int> selectedTopics = new List<int>();
        private List<int> selectedBooks = new List<int>();

        /// <summary>
        /// Anchored, so only a method name that is exactly "Go To: " followed by digits matches.
        /// </summary>
        Regex gotoPageMethodNameRegex = new Regex(@"^Go To: (\d+)$");
        /// <summary>
        /// Not anchored, so the digits after "Open Result: " are found anywhere in the method name.
        /// </summary>
        Regex resultClickedMethodNameRegex = new Regex(@"Open Result: (\d+)");

        /// <summary>
        /// Fills all state from the arguments and wires up events, but draws nothing;
        /// GenerateResultsHtml must be called afterwards to show the first page.
        /// </summary>
        public SearchResultBrowser(IEnumerable<SearchInfo> searchResults, SearchSettings searchSettings, string jsRoot, string cssRoot, string imgRoot, string _language)
        {
            this.language = _language;

            this.jsRoot = jsRoot;
            this.imgRoot = imgRoot;
            this.cssRoot = cssRoot;
            CurrentId = 0;
            PageSize = 20;

            this.searchSettings = searchSettings;

            // Copied into a List so that Count and index-based Skip work on a fixed snapshot of
            // the incoming sequence.
            this.searchResults = searchResults.ToList();
            SearchTerm = searchSettings.SearchTerm;
            // Encoded once here so every later use in tooltips and messages goes into the HTML
            // already escaped.
            SearchTermEscaped = HtmlGenerator.EncodeHtml(SearchTerm);

            this.jsRoot = HelpViewerPath.SetFilePath(this.jsRoot);

            // Ctrl + wheel with no mouse button held zooms by one increment; the sign of Delta
            // gives the direction, and a zero Delta raises nothing.
            MouseWheel += delegate (object sender, MouseEventArgs args)
            {
                if (args.Button == MouseButton.None && args.Modifiers == KeyboardModifiers.ControlModifier)
                {
                    if (OnZoomChanged != null)
                    {
                        if (args.Delta > 0)
                        {
                            OnZoomChanged((float)NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT);
                        }
                        else if (args.Delta < 0)
                        {
                            OnZoomChanged((float)NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT * -1);
                        }
                    }
                }
            };

            // Marking every link click as handled keeps the browser from following the href="#..."
            // anchors itself; navigation goes through triggerViewerMethod instead.
            LinkClicked += new WebBrowserLinkClickedEventDelegate(SearchResultBrowser_LinkClicked);

            // Registers the object that page script talks to over the web channel; each invoke
            // from the page arrives in searchResultBrowser_ActionSelected.
            DataObjects.Add(QtWebChannelHelper.CreateSearchDataObject(new DataObjectInvokeEventDelegate(searchResultBrowser_ActionSelected)));
        }

        void SearchResultBrowser_LinkClicked(object sender, WebBrowserLinkClickedEventArgs args)
        {
            args.Handled = true;
        }

        /// <summary>
        /// Dispatches one command from the page script by its method name. The property dictionary
        /// read from the data object carries the values that triggerViewerMethod set just before
        /// the invoke: Details for context-menu link commands, and comma-separated option ids in
        /// PhysicsList, TopicsList and BooksList for a filter update.
        /// </summary>
        private void searchResultBrowser_ActionSelected(object sender, DataObjectInvokeEventArgs args)
        {
            Melmedex.UI.Toolkit.WebBrowser.DataObject dataObject = sender as Melmedex.UI.Toolkit.WebBrowser.DataObject;

            if (dataObject == null)
            {
                return;
            }

            Dictionary<string, Object> objectProperties = QtWebChannelHelper.GetDataObjectProperties(dataObject);

            switch (args.MethodName)
            {
                case "Start":
                    GoToPage(1);
                    break;
                case "End":
                    // MaxPageGroup is the one-based number of the last page, e.g. 3 for 45
                    // results.
                    GoToPage(MaxPageGroup);
                    break;
                case "Prev":
                    PreviousPage();
                    break;
                case "Next":
                    NextPage();
                    break;
                // Rebuilds all three filter collections from scratch, so an option left unchecked
                // in the page is dropped from the settings. The ids, e.g. "0,3,5", must come from
                // the page drawn by the last GenerateResultsHtml, because filterToTextMapper is
                // renumbered on every render.
                case "Filter Update":
                    searchSettings.FilteredPhysics = new List<string>();
                    if (objectProperties["PhysicsList"] != null)
                    {
                        string[] physicsNumbers = objectProperties["PhysicsList"].ToString().Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < physicsNumbers.Length; i++)
                        {
                            int id = Int32.Parse(physicsNumbers[i]);
                            searchSettings.FilteredPhysics.Add(this.filterToTextMapper[id].ToString());
                        }
                    }

                    searchSettings.FilteredTopics = new List<string>();
                    if (objectProperties["TopicsList"] != null)
                    {
                        string[] topicsNumbers = objectProperties["TopicsList"].ToString().Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < topicsNumbers.Length; i++)
                        {
                            int id = Int32.Parse(topicsNumbers[i]);
                            searchSettings.FilteredTopics.Add(this.filterToTextMapper[id].ToString());
                        }
                    }

                    // Books are grouped by topic: each id's KeyValuePair adds the book name to its
                    // topic's list, creating the list on that topic's first book so several books
                    // under one topic share one entry.
                    searchSettings.FilteredBooks = new SerializableDictionary<string, List<string>>();
                    if (objectProperties["BooksList"] != null)
                    {
                        string[] booksNumbers = objectProperties["BooksList"].ToString().Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < booksNumbers.Length; i++)
                        {
                            int id = Int32.Parse(booksNumbers[i]);
                            KeyValuePair<string, string> tmp = (KeyValuePair<string, string>)this.filterToTextMapper[id];

                            if (!searchSettings.FilteredBooks.ContainsKey(tmp.Key))
                            {
                                searchSettings.FilteredBooks.Add(tmp.Key, new List<string>());
                            }

                            searchSettings.FilteredBooks[tmp.Key].Add(tmp.Value);
                        }
                    }

                    // Runs only after all three lists are rebuilt, so the filter request sees the
                    // complete new selection.
                    UpdateFilters();
                    break;
                case "Zoom In":
                    if (OnZoomChanged != null)
                    {
                        OnZoomChanged((float)NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT);
                    }
                    break;
                case "Zoom Out":
                    if (OnZoomChanged != null)
                    {
                        OnZoomChanged((float)NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT * -1);
                    }
                    break;
                case "Reset Zoom":
                    if (OnZoomReset != null)
                    {
                        OnZoomReset();
                    }
                    break;
                case "Open In New Tab":
                    {
                        // Details holds the href of the right-clicked link, ending in "#" and the
                        // result index written by GenerateResultsHtml; e.g. "...#12" gives 12. A
                        // missing "#" gives "0", and text that does not parse leaves clickedItem
                        // at 0.
                        string clickId = (objectProperties["Details"] != null && objectProperties["Details"].ToString().Contains("#")) ? objectProperties["Details"].ToString().Split(new char[] {'#'}, StringSplitOptions.RemoveEmptyEntries).Last() : "0";
                        int clickedItem = 0; Int32.TryParse(clickId, out clickedItem);

                        // Skip/Take/FirstOrDefault returns null rather than throwing when the
                        // index is past the end of the list.
                        SearchInfo selected = searchResults.Skip(clickedItem).Take(1).FirstOrDefault();
                        if (SearchResultsSelected != null)
                        {
                            SearchResultsSelected(this, selected);
                        }
                        break;
                    }
                case "Copy Page Location":
                    {
                        string clickId = (objectProperties["Details"] != null && objectProperties["Details"].ToString().Contains("#")) ? objectProperties["Details"].ToString().Split(new char[] {'#'}, StringSplitOptions.RemoveEmptyEntries).Last() : "0";
                        int clickedItem = 0; Int32.TryParse(clickId, out clickedItem);

                        SearchInfo selected = searchResults.Skip(clickedItem).Take(1).FirstOrDefault();
                        // Nothing is copied when the index is past the end of the result list.
                        if (selected == null)
                        {
                            break;
                        }
                        Melmedex.UI.Toolkit.DataObject data = new Melmedex.UI.Toolkit.DataObject();
                        data.SetText(selected.Path);
                        Clipboard.SetDataObject(data);
                        break;
                    }
                default:
                    // Both patterns are tested independently, so a method name matching both would
                    // page and then select a result.
                    if (gotoPageMethodNameRegex.IsMatch(args.MethodName))
                    {
                        int newId = int.Parse(gotoPageMethodNameRegex.Match(args.MethodName).Groups[1].Value);
                        GoToPage(newId);
                    }
                    if (resultClickedMethodNameRegex.IsMatch(args.MethodName))
                    {
                        // The number is an absolute index into searchResults, because result links
                        // are numbered from CurrentId rather than from the start of the page.
                        int clickedItem = int.Parse(resultClickedMethodNameRegex.Match(args.MethodName).Groups[1].Value);
                        SearchInfo selected = searchResults.Skip(clickedItem).Take(1).FirstOrDefault();

                        if (SearchResultsSelected != null)
                        {
                            SearchResultsSelected(this, selected);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the whole page as one string and hands it to SetHtml, replacing what is shown.
        /// The head loads jQuery, jQuery UI, the multiselect widget and qwebchannel.js, then inline
        /// script that turns the three select lists into multiselect widgets and defines the
        /// context-menu and command functions. The body holds the filter bar, the current page of
        /// results, a second paging bar and the context menu. Called again after every paging or
        /// filter change, so each call also renumbers the filter options.
        /// </summary>
        public void GenerateResultsHtml()
        {
            string jsTemplate = "<script type=\"text/javascript\" src=\"{0}\"></script>";
            string cssTemplate = "<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />";

            StringBuilder htmlString = new StringBuilder();
            htmlString.AppendLine("<html><head>");

            htmlString.AppendLine(string.Format(jsTemplate, jsRoot + "/jquery/jquery.min.js"));
            htmlString.AppendLine(string.Format(jsTemplate, jsRoot + "/jquery/plugins/jquery-ui/jquery-ui-1.10.4.min.js"));
            htmlString.AppendLine(string.Format(cssTemplate, jsRoot + "/jquery/plugins/jquery-ui/jquery-ui-1.10.4.custom.min.css"));
            htmlString.AppendLine(string.Format(jsTemplate, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/jquery.multiselect.min.js"));
            htmlString.AppendLine(string.Format(cssTemplate, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/style.css"));
            htmlString.AppendLine(string.Format(cssTemplate, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/jquery.multiselect.css"));
            htmlString.AppendLine(string.Format(jsTemplate, jsRoot + "/qt/qwebchannel.js"));
            htmlString.AppendLine(string.Format(cssTemplate, cssRoot + "/context-menu.css"));

            htmlString.AppendLine("<script type=\"text/javascript\">");

            // The localized format gets JavaScript fragments as its two arguments, so the
            // formatted text becomes a return statement that joins numChecked and numTotal into
            // the widget caption; the appended quote closes the final string literal.
            string filterSelectedPhysics = string.Format(HelpViewerControlStrings.FilterSelectedPhysicsFormat, "return numChecked + '", "' + numTotal + '") + "'";
            string filterSelectedTopics = string.Format(HelpViewerControlStrings.FilterSelectedTopicsFormat, "return numChecked + '", "' + numTotal + '") + "'";
            string filterSelectedBooks = string.Format(HelpViewerControlStrings.FilterSelectedBooksFormat, "return numChecked + '", "' + numTotal + '") + "'";

            // Every handler collects the values of the checked options and writes them,
            // comma-joined, into the hidden element whose id is "filter" plus the select's id,
            // e.g. filterPhysicsList, keeping the hidden filterData block in step with the widget.
            string physicsDropDownEvents = @"
                                    selectedList: 1,
                                    checkAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    optgrouptoggle: function() {
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    uncheckAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    click: function(event, ui){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + filterSelectedPhysics + " }";



            string topicsDropDownEvents = @"
                                    selectedList: 1,
                                    checkAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    optgrouptoggle: function() {
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    uncheckAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    click: function(event, ui){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + filterSelectedTopics + " }";


            string booksDropDownEvents = @"
                                    selectedList: 1,
                                    checkAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    optgrouptoggle: function() {
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    uncheckAll: function(){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    click: function(event, ui){
                                        var array_of_checked_values = $(""#"" + this.id).multiselect(""getChecked"").map(function(){
                                           return this.value;    
                                        }).get();

                                        $(""#filter"" + this.id).html(array_of_checked_values.toString());
                                    },
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + filterSelectedBooks + " }";

            // Runs on document ready, after the select elements written into the body exist.
            htmlString.AppendLine("$(function(){");
            htmlString.AppendLine("$('#PhysicsList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByPhysics + "', " + physicsDropDownEvents + " });");
            htmlString.AppendLine("$('#TopicsList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByTopic + "', " + topicsDropDownEvents + " });");
            htmlString.AppendLine("$('#BooksList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByBook + "', " + booksDropDownEvents + " });");

            htmlString.AppendLine("});");


            // Script for the custom context menu and for sending commands to the host.
            // triggerViewerMethod opens a new QWebChannel on each call, sets the four properties
            // (null unless the method needs them) and then invokes the method by name, which is
            // what searchResultBrowser_ActionSelected receives. The right-click handler records
            // the elements under the cursor so link commands can read the href of the topmost one,
            // and offers "Open In New Tab" only when that element is an anchor.
            htmlString.AppendLine(@"
                    // Save last selected object for link operations from context menu
                    var rightClickFocusedItem = null;
                    function rightClick(clickEvent) {
                        clickEvent.preventDefault();                                
  
                        if (document.getElementById(""contextMenu"").style.display == ""block"") {
                            hideMenu();
                        } else {
                            var menu = document.getElementById(""contextMenu"");

                            rightClickFocusedItem = document.elementsFromPoint(clickEvent.x, clickEvent.y);
                            
                            document.getElementById(""contextOpenInNewTab"").style.display = (rightClickFocusedItem != null && rightClickFocusedItem[0].tagName == ""A"")  ? ""block"" : ""none"";

                            menu.style.display = 'block';
                            menu.style.left = (clickEvent.pageX - window.scrollX) + ""px""; // right click location on page minus scroll bar location
                            menu.style.top = (clickEvent.pageY - window.scrollY) + ""px"";
                        }
                    }

                    // invokeIt()
                    function triggerViewerMethod(methodName, arg) {  
                        var myDetails = null;
                        var myPhysicsList = null;
                        var myBooksList = null;
                        var myTopicsList = null;

                        switch(methodName) {
                            case 'Copy':
                                myDetails = ""test"";
                                break;
                            case 'Filter Update':
                                myPhysicsList = $(""#PhysicsList"").val() == null ? null : $(""#PhysicsList"").val().toString();
                                myBooksList = $(""#TopicsList"").val() == null ? null : $(""#TopicsList"").val().toString(); // Note, For some reason these are named backwards
                                myTopicsList = $(""#BooksList"").val() == null ? null : $(""#BooksList"").val().toString(); // Note, For some reason these are named backwards
                                break;
                            case 'Open In New Tab':
                            case 'Copy Page Location':
                                myDetails = rightClickFocusedItem[0].href;
                                break;
                            default:
                                break;
                        }

                        new QWebChannel(qt.webChannelTransport, function(channel){
                            var webobj = channel.objects.HelpViewerConnector; 
                            webobj.setPropertyValue(""Details"", myDetails); 
                            webobj.setPropertyValue(""PhysicsList"", myPhysicsList); 
                            webobj.setPropertyValue(""TopicsList"", myBooksList); 
                            webobj.setPropertyValue(""BooksList"", myTopicsList); 
                            webobj.invoke(methodName); 
                        });
                    }

                    function hideMenu() {
                        document.getElementById(""contextMenu"").style.display = ""none"";
                    }

                    $(document).ready(function() {
                        // Context Override                            
                        document.onclick = hideMenu;
                        document.oncontextmenu = rightClick;
                    });
               ");

            htmlString.AppendLine(" </script>");
            htmlString.AppendLine("</head><body style=\"font-family:Arial\">");

            // Must run before the filterData block below is written, because it refills
            // selectedPhysics, selectedTopics and selectedBooks that the block reads.
            string filterHtml = GenerateFilterHTML();

            htmlString.AppendLine(string.Format(@"<div style=""display:none"" id=""filterData""><div id=""filterPhysicsList"">{0}</div><div id=""filterTopicsList"">{1}</div><div id=""filterBooksList"">{2}</div></div>",
                                                string.Join<int>(",", selectedPhysics.ToArray()),
                                                string.Join<int>(",", selectedTopics.ToArray()),
                                                string.Join<int>(",", selectedBooks.ToArray())
                                               ));

            htmlString.Append(filterHtml);


            htmlString.AppendFormat("<div style=\"overflow:auto\">");

            // With no results, a message replaces the list: it names the term searched within
            // (SearchInResultsTerm) and LastSearchTerm when a search within results is set,
            // otherwise the escaped search term.
            if (searchResults.Count() == 0)
            {
                string noResults = string.IsNullOrEmpty(SearchInResultsTerm)
                                       ? string.Format(HelpViewerControlStrings.YourSearchDidNotMatchAnyDocuments,
                                                       SearchTermEscaped)
                                       : string.Format(
                                           HelpViewerControlStrings.YourSearchInDidNotMatchAnyDocuments,
                                           HtmlGenerator.EncodeHtml(SearchInResultsTerm),
                                           HtmlGenerator.EncodeHtml(LastSearchTerm));

                htmlString.Append(noResults);
            }
            else
            {
                // Starts numbering at CurrentId so each link carries the result's absolute index,
                // e.g. the first link on page 2 is "Open Result: 20".
                int ind = CurrentId;

                foreach (SearchInfo info in searchResults.Skip(CurrentId).Take(PageSize))
                {
                    // Strips leading section numbering, e.g. "3.2.1 Overview" becomes "Overview";
                    // only digits and dots followed by whitespace at the start are removed.
                    string wholeTitle = Regex.Replace(info.LongTitle, @"^(\d|\.)+\s+", "");

                    wholeTitle = HtmlGenerator.EncodeHtml(wholeTitle);

                    var shownTitle = wholeTitle;
                    // Results whose path ends in ".mp4", in any letter case, get a video icon from
                    // imgRoot in front of the title; the plain title stays in the link's tooltip.
                    if (info.Path.ToLower().EndsWith(".mp4"))
                    {
                        var contentPath = Path.Combine(imgRoot, "video.png");
                        shownTitle = string.Format("<img src='{0}' style='vertical-align:text-bottom' title='{1}' alt='video'/> ", contentPath, wholeTitle) + wholeTitle;
                    }

                    htmlString.AppendFormat("<div><a onclick=\"triggerViewerMethod('Open Result: {0}')\" href=\"#{0}\" title=\"{1}\">{2}</a></div>", ind, wholeTitle, shownTitle);

                    // Picks the green location line: Breadcrumb if present, otherwise Title when
                    // there is no TopicName, otherwise TopicName alone when there is no BookName,
                    // otherwise "TopicName > BookName".
                    if (!string.IsNullOrEmpty(info.Breadcrumb))
                    {
                        htmlString.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", info.Breadcrumb);
                    }
                    else if (string.IsNullOrEmpty(info.TopicName))
                    {
                        htmlString.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", info.Title);
                    }
                    else if (string.IsNullOrEmpty(info.BookName))
                    {
                        htmlString.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", info.TopicName);
                    }
                    else
                    {
                        htmlString.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0} > {1}</div>",
                                                info.TopicName, info.BookName);
                    }

                    if (this.SnippetRequested != null)
                    {
                        string snippet = this.SnippetRequested(this, info);

                        htmlString.AppendFormat("<div css=\"snippet\">{0}</div>", snippet);
                    }

                    htmlString.Append("<br/>");
                    ind++;
                }
            }
            htmlString.AppendFormat("</div>");

            // The filter bar already carries a paging bar at the top; this second one is added at
            // the bottom only when there are results.
            if (searchResults.Count() != 0)
            {
                htmlString.AppendLine(GenerateShowingHtml());
            }

            var contextMenu = ContextMenuHelper.getContextMenuForSearchResultPage();
            htmlString.AppendLine(contextMenu.OuterHtml);

            htmlString.Append("</body></html>");

            // The base path is produced by the same HelpViewerPath.SetFilePath call applied to
            // jsRoot, here for TOCModel.BASE_HELP_PATH.
            SetHtml(htmlString.ToString(), HelpViewerPath.SetFilePath(TOCModel.BASE_HELP_PATH));
        }

        /// <summary>
        /// Builds the filter bar: the search term header, three multi-select lists and the update
        /// link, followed by the top paging bar. It clears and refills filterToTextMapper and the
        /// three selected-id lists, using the mapper's current Count as each option's value, so ids
        /// run 0, 1, 2... across all three lists in render order. An option is marked selected when
        /// the current searchSettings already contains its value.
        /// </summary>
        private string GenerateFilterHTML()
        {
            filterToTextMapper = new Dictionary<int, object>();
            selectedBooks = new List<int>();
            selectedPhysics = new List<int>();
            selectedTopics = new List<int>();

            StringBuilder html = new StringBuilder();
            html.AppendLine("<div id='filter' style='text-align:left; vertical-align:top; top: 0em; left: 0em; padding: 5px 0px 10px 0px; width:100%; background-color:white'><div style=\"\">");

            html.AppendLine(string.Format("<p style=\"padding: 0px; margin: 0px; font-weight:bold; color:red;\" tooltip=\"{0}\">\"{1}\"</p>", this.SearchTermEscaped, HtmlGenerator.EncodeHtml(this.SearchTermTrimmed)));

            html.AppendLine("<select name=\"PhysicsList\" id=\"PhysicsList\" multiple=\"multiple\">");
            // Distinct drops repeated physics names so each gets a single option and a single id.
            foreach (string phys in TOCModel.PHYSICS.Distinct())
            {
                string selected = "";

                if (this.searchSettings.FilteredPhysics.Contains(phys))
                {
                    selected = "selected=\"selected\"";
                    // Taken before the Add below, so the selected id matches the value written
                    // into the option.
                    this.selectedPhysics.Add(filterToTextMapper.Count);
                }

                html.AppendLine(string.Format("<option value=\"{2}\" {1}>{0}</option>", phys, selected, filterToTextMapper.Count));
                this.filterToTextMapper.Add(filterToTextMapper.Count, phys);
            }

            html.AppendLine("</select>");
            html.AppendLine("<select name=\"TopicsList\" id=\"TopicsList\" multiple=\"multiple\">");
            foreach (string topic in TOCModel.TOPICS.Distinct())
            {
                string selected = "";

                if (this.searchSettings.FilteredTopics.Contains(topic))
                {
                    selected = "selected=\"selected\"";
                    this.selectedTopics.Add(filterToTextMapper.Count);
                }

                html.AppendLine(string.Format("<option value=\"{2}\" {1}>{0}</option>", topic, selected, filterToTextMapper.Count));
                this.filterToTextMapper.Add(filterToTextMapper.Count, topic);
            }

            html.AppendLine("</select>");
            html.AppendLine("<select name=\"BooksList\" id=\"BooksList\" multiple=\"multiple\">");
            // Books are listed under one optgroup per topic, with topics in key order; a book is
            // selected only when it appears under that same topic in FilteredBooks.
            foreach (KeyValuePair<string, List<string>> topicBooks in TOCModel.TOPICS_AND_BOOKS.OrderBy(x => x.Key))
            {
                html.AppendLine(string.Format("<optgroup label=\"{0}\">", topicBooks.Key));

                foreach (string book in topicBooks.Value)
                {
                    string selected = "";

                    if (this.searchSettings.FilteredBooks.ContainsKey(topicBooks.Key) && this.searchSettings.FilteredBooks[topicBooks.Key].Contains(book))
                    {
                        selected = "selected=\"selected\"";
                        this.selectedBooks.Add(filterToTextMapper.Count);
                    }

                    html.AppendLine(string.Format("<option value=\"{2}\" {1}>{0}</option>", book, selected, filterToTextMapper.Count));
                    this.filterToTextMapper.Add(filterToTextMapper.Count, new KeyValuePair<string, string>(topicBooks.Key, book));
                }

                html.AppendLine("</optgroup>");
            }

            html.AppendLine("</select>");
            html.AppendLine(string.Format("<a onclick=\"triggerViewerMethod('Filter Update')\" href=\"#\" >{0}</a>", HelpViewerControlStrings.UpdateResults));
            html.AppendLine("</p>");

            html.AppendLine("</div>");
            html.AppendLine(GenerateShowingHtml());
            html.AppendLine("</div>");
            return html.ToString();
        }

        /// <summary>
        /// Builds the grey paging bar. A single page shows only the CurrentResultSet summary;
        /// otherwise a window of page links starts two pages before the current one and spans up to
        /// ten pages, clamped to 1..MaxPageGroup. For example, current page 7 of 20 shows pages 5
        /// to 14, and current page 2 of 4 shows pages 1 to 4.
        /// </summary>
        public string GenerateShowingHtml()
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<div style=\"width: 100%; background-color: lightgray; padding:2px;\">");

            // With no results MaxPageGroup is 0, so the else branch runs, but firstPage 1 is past
            // lastPage 0 and HasPrevious and HasNext are false, so only the summary and spacing
            // are written.
            if (MaxPageGroup == 1)
            {
                html.AppendFormat("<span style='font-weight:bold;'>{0}</span>", CurrentResultSet);
            }
            else
            {
                string space = "&nbsp;&nbsp;&nbsp;";
                int currentPage = this.CurrentId / this.PageSize + 1;


                int firstPage = currentPage - 2;

                if (firstPage <= 0)
                {
                    firstPage = 1;
                }

                int lastPage = firstPage + 9;

                if (lastPage > this.MaxPageGroup)
                {
                    lastPage = this.MaxPageGroup;
                }

                html.AppendFormat("<span style='font-weight:bold;'>{0}</span>", CurrentResultSet);
                html.Append(space);
                html.AppendLine(space);

                if (HasPrevious)
                {
                    // The "<<" link appears only when page 1 is outside the window, since
                    // otherwise page 1's own link is already shown.
                    if (currentPage > 1 && firstPage > 1)
                    {
                        html.AppendFormat("<a onclick=\"triggerViewerMethod('Start')\" href=\"#\" title=\"{0}\">&lt;&lt;</a>", HelpViewerControlStrings.FirstResultsPage);
                        html.AppendFormat(space);
                    }

                    html.AppendFormat("<a onclick=\"triggerViewerMethod('Prev')\" href=\"#\" title=\"{0}\">&lt;</a>", HelpViewerControlStrings.PreviousResultsPage);
                    html.AppendFormat(space);
                }

                for (int pageGroupIndex = firstPage; pageGroupIndex <= lastPage; pageGroupIndex++)
                {
                    if (pageGroupIndex == currentPage)
                    {
                        html.AppendFormat("<span style='font-weight:bold;'>{0}</span>", pageGroupIndex);
                    }
                    else
                    {
                        html.AppendFormat("<a onclick=\"triggerViewerMethod('Go To: {0}')\" href=\"#\" title=\"{0}\">{0}</a>", pageGroupIndex);
                    }

                    html.AppendFormat(space);
                }

                if (HasNext)
                {
                    html.AppendFormat("  <a onclick=\"triggerViewerMethod('Next')\" href=\"#\" title=\"{0}\">&gt;</a>", HelpViewerControlStrings.NextResultsPage);

                    // The ">>" link likewise appears only when the last page is outside the
                    // window.
                    if (lastPage < this.MaxPageGroup)
                    {
                        html.AppendFormat(space);
                        html.AppendFormat("  <a onclick=\"triggerViewerMethod('End')\" href=\"#\" title=\"{0}\">&gt;&gt;</a>", HelpViewerControlStrings.LastResultsPage);
                    }
                }
            }

            html.AppendLine("</div>");

            return html.ToString();
        }

        /// <summary>
        /// Advances one page only while results remain past the current page; e.g. with 45 results
        /// and CurrentId 40 nothing happens.
        /// </summary>
        void NextPage()
        {
            if (HasNext)
            {
                CurrentId += PageSize;
                GenerateResultsHtml();
            }
        }

        /// <summary>
        /// Steps back one page only when CurrentId is at least PageSize, so it never goes below 0.
        /// </summary>
        void PreviousPage()
        {
            if (HasPrevious)
            {
                CurrentId -= PageSize;
                GenerateResultsHtml();
            }
        }

        /// <summary>
        /// Converts a one-based page number to the first result index, e.g. page 3 gives (3 - 1) *
        /// 20 = 40. Unlike NextPage and PreviousPage, it also raises ContextChanged after
        /// redrawing.
        /// </summary>
        void GoToPage(int id)
        {
            CurrentId = (id - 1) * PageSize;
            GenerateResultsHtml();

            if (ContextChanged != null)
            {
                ContextChanged(this, this.CurrentResultSet);
            }
        }

        /// <summary>
        /// Replaces the result list with what the RequsetFilter handler returns and restarts at the
        /// first page, since the old offset may point past the new list.
        /// </summary>
        void UpdateFilters()
        {
            if (this.RequsetFilter != null)
            {
                this.searchResults = this.RequsetFilter(this, this.SearchTerm, this.searchSettings).ToList();
                this.CurrentId = 0;
                this.GenerateResultsHtml();
            }
        }

        /// <summary>
        /// One past the index of the last result on the current page: CurrentId + PageSize, capped
        /// at the result count, e.g. 45 for CurrentId 40 and 45 results.
        /// </summary>
        int EndPage
        {
            get
            {
                if (CurrentId + PageSize > searchResults.Count())
                {
                    return searchResults.Count();
                }
                else
                {
                    return CurrentId + PageSize;
                }
            }
        }

        /// <summary>
        /// Number of pages, rounded up: 45 results at 20 per page gives 3, and no results gives 0.
        /// </summary>
        public int MaxPageGroup
        {
            get
            {
                return (int)Math.Ceiling((double)this.PagesFound / (double)PageSize);
            }
        }

        /// <summary>
        /// Returns the number of search results, not a page count.
        /// </summary>
        public int PagesFound
        {
            get
            {
                return this.searchResults.Count;
            }
        }

        /// <summary>
        /// Fills the localized summary with the first shown position, the last shown position and
        /// the total; e.g. CurrentId 20 with 45 results gives 21, 40 and 45, and no results gives
        /// 0, 0 and 0.
        /// </summary>
        public string CurrentResultSet
        {
            get
            {
                return String.Format(HelpViewerControlStrings.ShowingResultsGroup, PagesFound == 0 ? PagesFound : CurrentId + 1, CurrentId + PageSize < PagesFound ? CurrentId + PageSize : PagesFound, PagesFound);
            }
        }

        bool HasPrevious
        {
            get
            {
                return (CurrentId - PageSize) >= 0;
            }
        }

        bool HasNext
        {
            get
            {
                return searchResults.Count > CurrentId + PageSize;
            }
        }

        /// <summary>
        /// Separate from the searchSettings field filled by the constructor and rebuilt by "Filter
        /// Update"; setting this property does not change that field.
        /// </summary>
        public SearchSettings SearchSettings { get; set; }

        /// <summary>
        /// When not empty, switches the no-results message to the form that names both this term
        /// and LastSearchTerm.
        /// </summary>
        public string SearchInResultsTerm { get; set; }

        public string LastSearchTerm { get; set; }

    }
}
