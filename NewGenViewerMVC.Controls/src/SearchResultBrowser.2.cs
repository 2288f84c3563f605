/*
 * Renders a list of search results as paged HTML inside an embedded web browser control, and turns
 * clicks on that HTML back into actions. GenerateResultsHtml builds the whole page and assigns it
 * to Html: a filter bar of three jQuery multiselect lists, the current page of results and a
 * pager. MyLinkClicked routes each clicked URL to paging, filtering or result selection. Paging
 * state is the CurrentId offset plus PageSize, and every page change rebuilds the full page.
 * Filter choices travel as integer ids: GenerateFilterHTML numbers each option in
 * filterToTextMapper, the page scripts write checked ids into hidden divs, and UpdateFilters reads
 * them back into searchSettings before asking subscribers for filtered results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.WebBrowser;
using System.Text.RegularExpressions;
using System.IO;
using NewGenViewerMVC.Models;
using NewGenViewer.Search;
using InternetConnector;
using HtmlAgilityPack;
using HelpViewer.Lib;
using NewGenViewerMVC.Data;


namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// A web browser control whose page is generated from searchResults. The constructor only
    /// stores state and wires handlers, so no page exists until GenerateResultsHtml is called.
    /// </summary>
    public class SearchResultBrowser : Melmedex.UI.Toolkit.WebBrowser.WebBrowser
    {
        /// <summary>
        /// Raised with a signed zoom step from Ctrl+wheel or from the context menu; the owner
        /// applies it.
        /// </summary>
        public delegate void ZoomChanged(float zoom);
        public event ZoomChanged OnZoomChanged;

        public delegate void ZoomReset();
        public event ZoomReset OnZoomReset;

        /// <summary>
        /// Base path for script and stylesheet references; the constructor passes it through
        /// HelpViewerPath.SetFilePath before any page is built.
        /// </summary>
        private string jsRoot;
        private string imgRoot;
        private SearchSettings searchSettings;
        /// <summary>
        /// Passed to LaunchBrowser.GetURL and HelpViewerMode.GetInternetDocRoot when copying a
        /// result's web address.
        /// </summary>
        private const string Version = "261";

       


        /// <summary>
        /// Full, unpaged result list. Pages are slices taken with Skip(CurrentId).Take(PageSize),
        /// and the number in each result link is an index into this list. UpdateFilters replaces
        /// it.
        /// </summary>
        private List<SearchInfo> searchResults = new List<SearchInfo>();

        

        public string SearchTerm { get; private set; }
        public string SearchTermEscaped { get; private set; }
        /// <summary>
        /// Shortened form for the filter bar: a 30-character term becomes its first 25 characters
        /// plus "...", while terms of 25 or fewer characters are kept whole.
        /// </summary>
        public string SearchTermTrimmed { get { if (SearchTerm.Length > 25) return SearchTerm.Substring(0, 25) + "..."; else return SearchTerm; } }


        public delegate void OnSearchResultSelected(object sender, SearchInfo e);
        public event OnSearchResultSelected SearchResultsSelected;

        public delegate void OnContextChanged(object sender, string contextMessage);
        public event OnContextChanged ContextChanged;

        /// <summary>
        /// Subscribers return HTML for a result's snippet. It is inserted without encoding, once
        /// for each result on the shown page.
        /// </summary>
        public delegate string OnSnippetRequested(object sender, SearchInfo e);
        public event OnSnippetRequested SnippetRequested;

        /// <summary>
        /// Subscribers return the new result list for the term and updated settings. Without a
        /// subscriber, UpdateFilters changes the settings but keeps the old results.
        /// </summary>
        public delegate IEnumerable<SearchInfo> OnRequestFilter(object sender, string searchTerm, SearchSettings settings);
        public event OnRequestFilter RequsetFilter;

        /// <summary>
        /// Copies the results into a private list and starts at offset 0 with 20 results per page.
        /// SearchTermEscaped is computed once here, and SearchTerm has a private setter assigned
        /// only here.
        /// </summary>
        public SearchResultBrowser(IEnumerable<SearchInfo> searchResults, SearchSettings searchSettings, string jsRoot, string imgRoot, string _language)
        {
            language = _language;
            this.jsRoot = jsRoot;
            this.imgRoot = imgRoot;
            this.searchSettings = searchSettings;
            CurrentId = 0;
            PageSize = 20;
            this.searchResults = searchResults.ToList();
            SearchTerm = searchSettings.SearchTerm;
            SearchTermEscaped = HtmlGenerator.EncodeHtml(SearchTerm);
            this.jsRoot = HelpViewerPath.SetFilePath(this.jsRoot);

            // Ctrl plus the wheel, with no mouse button pressed, asks the owner to zoom. A
            // positive delta sends +ZOOM_INCREMENT, a negative delta sends its negation, and a
            // zero delta sends nothing.
            MouseWheel += (sender, args) =>
            {
                if (args.Button == MouseButton.None && args.Modifiers == Keys.Control)
                {
                    if (OnZoomChanged != null)
                    {
                        if (args.Delta > 0)
                            OnZoomChanged(ZoomConstants.ZOOM_INCREMENT);
                        else if (args.Delta < 0)
                            OnZoomChanged(ZoomConstants.ZOOM_INCREMENT * -1);
                    }
                }
            };

            base.LinkClicked += SearchResultBrowser_LinkClicked;

            base.ContextMenu += SearchResultBrowser_ContextMenu;
        }

        /// <summary>
        /// Marks the click handled so the browser does not follow the link itself, and shows a wait
        /// cursor while the page may be rebuilt.
        /// </summary>
        void SearchResultBrowser_LinkClicked(object sender, Melmedex.UI.Toolkit.WebBrowser.WebBrowserLinkClickedEventArgs args)
        {
            Cursor.Current = Cursors.Wait;
            args.Handled = true;
            MyLinkClicked(args.URL);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The pager anchors written by GenerateShowingHtml are compared in their about:blank#...
        /// form, and the filter link as the bare "filterUpdate". The goto pattern must be tried
        /// before resultClickedRegex, which takes the first run of digits anywhere, so "#goto_3"
        /// would otherwise be read as a click on result 3.
        /// </summary>
        private void MyLinkClicked(string url)
        {
            if (url == "about:blank#prev")
            {
                PreviousPage();
            }
            else if (url == "about:blank#next")
            {
                NextPage();
            }
            else if (url == "about:blank#start")
            {
                GoToPage(1);
            }
            else if (url == "about:blank#end")
            {
                GoToPage(MaxPageGroup);
            }
            else if (url == "filterUpdate")
            {
                UpdateFilters();
            }
            else if (gotoPageRegex.IsMatch(url))
            {
                int id = int.Parse(gotoPageRegex.Match(url).Groups[1].Value);

                GoToPage(id);
            }
            else if (resultClickedRegex.IsMatch(url))
            {
                // The number is the absolute index that GenerateResultsHtml wrote as the result
                // link's href; an index past the end yields null through FirstOrDefault.
                int id = int.Parse(resultClickedRegex.Match(url).Groups[1].Value);
                if(SearchResultsSelected != null)
                    SearchResultsSelected(this, searchResults.Skip(id).Take(1).FirstOrDefault());
            }
        }

        /// <summary>
        /// Cancels the browser's own menu and builds a fresh menu for each right-click, configured
        /// for the element (or enclosing link) under the pointer. Nothing is shown when no frame
        /// lies at that point.
        /// </summary>
        private void SearchResultBrowser_ContextMenu(object sender, Melmedex.UI.Toolkit.WebBrowser.ContextMenuEventArgs args)
        {
            args.Cancel = true;
            WebFrame frame = this.WebPage.GetFrameAtPoint(args.Location);
            if (frame == null)
                return;

            HitTestResult hit = frame.DoHitTest(args.Location);
            WebElement element = hit.Element ?? hit.LinkElement;
            SearchResultBrowserContextMenu browserContexMenu = new SearchResultBrowserContextMenu();
            browserContexMenu.OnCopyPageLocationClicked += new SearchResultBrowserContextMenu.CopyPageIDClicked(contextMenu_OnCopyPageLocationClicked);
            browserContexMenu.OnCopyPageURLLocationClicked += new SearchResultBrowserContextMenu.CopyPageURLClicked(contextMenu_OnCopyPageURLLocationClicked);
            browserContexMenu.OnOpenLinkInNewTabClicked += new SearchResultBrowserContextMenu.OpenLinkInNewTabClicked(contextMenu_OnOpenLinkInNewTabClicked);
            browserContexMenu.OnZoomChanged += new SearchResultBrowserContextMenu.ZoomChanged(contextMenu_OnZoomChanged);
            browserContexMenu.OnZoomReset += new SearchResultBrowserContextMenu.ZoomReset(contextMenu_OnZoomReset);
            browserContexMenu.UpdateMenu(element);
            browserContexMenu.Show(args.GlobalLocation);
        }

        void contextMenu_OnZoomReset()
        {
            if (OnZoomReset != null)
                OnZoomReset();
        }

        void contextMenu_OnZoomChanged(float zoom)
        {
            if (OnZoomChanged != null)
                OnZoomChanged(zoom);
        }

        /// <summary>
        /// Opening in a new tab is handled exactly like a plain click on the link.
        /// </summary>
        void contextMenu_OnOpenLinkInNewTabClicked(object sender, string link)
        {
            MyLinkClicked(link);
        }

        /// <summary>
        /// pageLocation is a result index in text form, the same number a result link carries; the
        /// result's Path goes to the clipboard as text.
        /// </summary>
        void contextMenu_OnCopyPageLocationClicked(object sender, string pageLocation)
        {
            int id = int.Parse(pageLocation);
            SearchInfo searchResult = searchResults.Skip(id).Take(1).FirstOrDefault();
            Melmedex.UI.Toolkit.DataObject data = new Melmedex.UI.Toolkit.DataObject();
            data.SetText(searchResult.Path);
            Clipboard.SetDataObject(data);
        }

        /// <summary>
        /// A Path starting with "help/" loses those five characters before LaunchBrowser.GetURL
        /// builds the address, so "help/a/b.html" becomes "a/b.html". Any other path copies the
        /// documentation root address instead.
        /// </summary>
        void contextMenu_OnCopyPageURLLocationClicked(object sender, string pageLocation)
        {
            int id = int.Parse(pageLocation);
            SearchInfo searchResult = searchResults.Skip(id).Take(1).FirstOrDefault();
            Melmedex.UI.Toolkit.DataObject data = new Melmedex.UI.Toolkit.DataObject();
            if (searchResult.Path.StartsWith("help/"))
                data.SetText(LaunchBrowser.GetURL(SearchResultBrowser.Version, searchResult.Path.Substring(5), false, language));
            else
                data.SetText(HelpViewerMode.GetInternetDocRoot(SearchResultBrowser.Version));
            Clipboard.SetDataObject(data);
                
        }

        /// <summary>
        /// Rebuilds the entire page from current state and assigns it to Html. Every paging and
        /// filtering action calls this, so the old page is replaced as a whole.
        /// </summary>
        public void GenerateResultsHtml()
        {
            string jsString = "<script type=\"text/javascript\" src=\"{0}\"></script>";
            string cssString = "<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />";
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<html><head>");
            builder.AppendLine(string.Format(jsString, jsRoot + "/jquery/jquery.min.js"));
            builder.AppendLine(string.Format(jsString, jsRoot + "/jquery/plugins/jquery-ui/jquery-ui-1.10.4.min.js"));
            builder.AppendLine(string.Format(cssString, jsRoot + "/jquery/plugins/jquery-ui/jquery-ui-1.10.4.custom.min.css"));
            builder.AppendLine(string.Format(jsString, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/jquery.multiselect.min.js"));
            builder.AppendLine(string.Format(cssString, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/style.css"));
            builder.AppendLine(string.Format(cssString, jsRoot + "/jquery/plugins/jquery-ui-multiselect-widget/jquery.multiselect.css"));
            builder.AppendLine("<script type=\"text/javascript\">");
            // Turns a localized format into a JavaScript function body. The two arguments close
            // and reopen a quoted string, so placeholder 0 becomes numChecked and placeholder 1
            // becomes numTotal. For "{0} of {1}" the result is: return numChecked + ' of ' +
            // numTotal + ''.
            string physicsLabelFunc = String.Format(HelpViewerControlStrings.FilterSelectedPhysicsFormat, "return numChecked + '", "' + numTotal + '") + "'";
            string booksLabelFunc = String.Format(HelpViewerControlStrings.FilterSelectedBooksFormat, "return numChecked + '", "' + numTotal + '") + "'";
            string topicsLabelFunc = String.Format(HelpViewerControlStrings.FilterSelectedTopicsFormat, "return numChecked + '", "' + numTotal + '") + "'";

            // Multiselect options for the physics list. The checkAll, optgrouptoggle, uncheckAll
            // and click callbacks each collect the values of all checked options. They write them,
            // comma separated, into the element whose id is "filter" plus the select's id, such as
            // filterPhysicsList, which UpdateFilters later reads.
            string phycisHandlers = @"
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
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + physicsLabelFunc + " }";

            // Same callbacks as for physics; only the selectedText label differs.
            string topicsHandlers = @"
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
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + topicsLabelFunc + " }";

            // Same callbacks again, with the books label; the checked values include options
            // inside optgroups.
            string booksHandlers = @"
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
                                    selectedText: function(numChecked, numTotal, checkedItems){ " + booksLabelFunc + " }";

            // Runs on document ready and turns the three plain select elements into multiselect
            // widgets with localized button texts.
            builder.AppendLine("$(function(){");
            builder.AppendLine("$('#PhysicsList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByPhysics + "', " + phycisHandlers + " });");
            builder.AppendLine("$('#TopicsList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByTopic + "', " + topicsHandlers + " });");
            builder.AppendLine("$('#BooksList').multiselect({ checkAllText: '" + HelpViewerControlStrings.CheckAll + "', uncheckAllText: '" + HelpViewerControlStrings.UnselectAll + "', noneSelectedText: '" + HelpViewerControlStrings.FilterByBook + "', " + booksHandlers + " });");
            builder.AppendLine("});");
            builder.AppendLine("</script>");
            builder.AppendLine("</head><body style=\"font-family:Arial\">");

            // Must run before the hidden filter data is written on the next line, because it
            // refills selectedPhysics, selectedTopics and selectedBooks from searchSettings.
            string filterHtml = GenerateFilterHTML();
            // Hidden divs start with the ids selected when the page was built; the page scripts
            // overwrite them as the user changes the selection.
            builder.AppendLine(string.Format("<div style=\"display:none\" id=\"filterData\"><div id=\"filterPhysicsList\">{0}</div><div id=\"filterTopicsList\">{1}</div><div id=\"filterBooksList\">{2}</div></div>", string.Join(",", selectedPhysics.ToArray()), string.Join(",", selectedTopics.ToArray()), string.Join(",", selectedBooks.ToArray())));
            builder.Append(filterHtml);
            builder.AppendFormat("<div style=\"overflow:auto\">");
            // With no results, the message names either the search term or, when a search within
            // results was made, the inner term and LastSearchTerm, all HTML-encoded.
            if (searchResults.Count() == 0)
            {
                string noresults = string.IsNullOrEmpty(SearchInResultsTerm) ? string.Format(HelpViewerControlStrings.YourSearchDidNotMatchAnyDocuments, SearchTermEscaped) : string.Format(HelpViewerControlStrings.YourSearchInDidNotMatchAnyDocuments, HtmlGenerator.EncodeHtml(SearchInResultsTerm), HtmlGenerator.EncodeHtml(LastSearchTerm));
                builder.Append(noresults);
            }
            else
            {
                // Counting starts at the page offset, so with CurrentId 40 the first result shown
                // links to 40, its index in the full list.
                int paginIndex = CurrentId;
                foreach (SearchInfo resultInfo in searchResults.Skip(CurrentId).Take(PageSize))
                {
                    // Strips a leading section number and the whitespace after it, so "2.1.3
                    // Meshing" becomes "Meshing", then encodes the text for HTML.
                    string plainTitle = Regex.Replace(resultInfo.LongTitle, "^(\\d|\\.)+\\s+", "");
                    plainTitle = HtmlGenerator.EncodeHtml(plainTitle);
                    string longTitle = plainTitle;
                    // Paths ending in .mp4, in any letter case, get a video icon from imgRoot in
                    // front of the title.
                    if (resultInfo.Path.ToLower().EndsWith(".mp4"))
                    {
                        longTitle = string.Format("<img src='{0}' style='vertical-align:text-bottom' title='{1}' alt='video'/> ", Path.Combine(imgRoot, "video.png"), plainTitle) + plainTitle;
                    }
                        
                    builder.AppendFormat("<div><a href=\"{0}\" title=\"{1}\">{2}</a></div>", paginIndex, plainTitle, longTitle);

                    // Subtitle line: the breadcrumb if present; otherwise Title when there is no
                    // topic name, the topic name alone when there is no book, or "Topic > Book".
                    // These values are inserted without HTML encoding.
                    if (!String.IsNullOrEmpty(resultInfo.Breadcrumb))
                    {
                        builder.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", resultInfo.Breadcrumb);
                    }
                    else if (String.IsNullOrEmpty(resultInfo.TopicName))
                    {
                        builder.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", resultInfo.Title);
                    }
                    else if (String.IsNullOrEmpty(resultInfo.BookName))
                    {
                        builder.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0}</div>", resultInfo.TopicName);
                    }
                    else
                    {
                        builder.AppendFormat("<div style=\"color:green;font-size:x-small;\">{0} > {1}</div>", resultInfo.TopicName, resultInfo.BookName);
                    }

                    if(SnippetRequested != null)
                    {
                        string snippet = SnippetRequested(this, resultInfo);
                        builder.AppendFormat("<div css=\"snippet\">{0}</div>", snippet);
                    }
                    

                    builder.Append("<br/>");
                    paginIndex++;
                }
            }
            builder.AppendFormat("</div>");
            // The bottom pager appears only when there are results; the filter bar always carries
            // one at the top.
            if (searchResults.Count() != 0)
            {
                builder.AppendLine(GenerateShowingHtml());
            }
            builder.Append("</body></html>");
            Html = builder.ToString();
        }

        /// <summary>
        /// Every option across the three lists gets a unique id equal to filterToTextMapper.Count
        /// when it is added, so with three physics entries they take 0 to 2 and topics start at 3.
        /// Physics and topic ids map to strings and book ids to a topic/book KeyValuePair, which
        /// the casts in UpdateFilters rely on.
        /// </summary>
        private string GenerateFilterHTML()
        {
            // The mapper and selection lists are rebuilt on every call, so ids from an earlier
            // page no longer apply.
            filterToTextMapper = new Dictionary<int, object>();
            selectedBooks = new List<int>();
            selectedPhysics = new List<int>();
            selectedTopics = new List<int>();
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<div id='filter' style='text-align:left; vertical-align:top; top: 0em; left: 0em; padding: 5px 0px 10px 0px; width:100%; background-color:white'><div style=\"\">");
            builder.AppendLine(String.Format("<p style=\"padding: 0px; margin: 0px; font-weight:bold; color:red;\" tooltip=\"{0}\">\"{1}\"</p>", SearchTermEscaped, HtmlGenerator.EncodeHtml(SearchTermTrimmed)));
            builder.AppendLine("<select name=\"PhysicsList\" id=\"PhysicsList\" multiple=\"multiple\">");
            foreach (string physics in TOCModel.PHYSICS.Distinct())
            {
                string selectedStr = "";
                if (searchSettings.FilteredPhysics.Contains(physics))
                {
                    selectedStr = "selected=\"selected\"";
                    // Recorded before the mapper grows, so this id equals the option value written
                    // on the next line.
                    selectedPhysics.Add(filterToTextMapper.Count);
                }
                builder.AppendLine(String.Format("<option value=\"{2}\" {1}>{0}</option>", physics, selectedStr, filterToTextMapper.Count));
                filterToTextMapper.Add(filterToTextMapper.Count, physics);
            }
            builder.AppendLine("</select>");
            builder.AppendLine("<select name=\"TopicsList\" id=\"TopicsList\" multiple=\"multiple\">");
            foreach (string topic in TOCModel.TOPICS.Distinct())
            {
                string selectedStr = "";
                if (searchSettings.FilteredTopics.Contains(topic))
                {
                    selectedStr = "selected=\"selected\"";
                    selectedTopics.Add(filterToTextMapper.Count);
                }
                builder.AppendLine(String.Format("<option value=\"{2}\" {1}>{0}</option>", topic, selectedStr, filterToTextMapper.Count));
                filterToTextMapper.Add(filterToTextMapper.Count, topic);
            }
            builder.AppendLine("</select>");
            builder.AppendLine("<select name=\"BooksList\" id=\"BooksList\" multiple=\"multiple\">");
            // Books are grouped under topics sorted by key. A book counts as selected only if it
            // is listed under that same topic in FilteredBooks.
            foreach (KeyValuePair<string, List<string>> topic in TOCModel.TOPICS_AND_BOOKS.OrderBy(x => x.Key))
            {
                builder.AppendLine(String.Format("<optgroup label=\"{0}\">", topic.Key));
                foreach (string book in topic.Value)
                {
                    string selectedStr = "";
                    if (searchSettings.FilteredBooks.ContainsKey(topic.Key) && searchSettings.FilteredBooks[topic.Key].Contains(book))
                    {
                        selectedStr = "selected=\"selected\"";
                        selectedBooks.Add(filterToTextMapper.Count);
                    }
                    builder.AppendLine(String.Format("<option value=\"{2}\" {1}>{0}</option>", book, selectedStr, filterToTextMapper.Count));
                    filterToTextMapper.Add(filterToTextMapper.Count, new KeyValuePair<string, string>(topic.Key, book));
                }
                builder.AppendLine("</optgroup>");
            }
            builder.AppendLine("</select>");
            builder.AppendLine(string.Format("<a href=\"filterUpdate\">{0}</a>", HelpViewerControlStrings.UpdateResults));
            builder.AppendLine("</p>");
            builder.AppendLine("</div>");
            builder.AppendLine(GenerateShowingHtml());
            builder.AppendLine("</div>");
            return builder.ToString();
        }

        /// <summary>
        /// With exactly one page, only the showing text appears. Otherwise up to ten page numbers
        /// are listed, starting two before the current page: with 45 results at CurrentId 40, the
        /// current page is 3 and the window is 1 to 3. With no results MaxPageGroup is 0, so the
        /// window is empty.
        /// </summary>
        public string GenerateShowingHtml()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<div style=\"width: 100%; background-color: lightgray; padding:2px;\">");
            if (MaxPageGroup == 1)
            {
                builder.AppendFormat("<span style='font-weight:bold;'>{0}</span>", CurrentResultSet);
            }
            else
            {
                string space = "&nbsp;&nbsp;&nbsp;";
                int currentPage = CurrentId / PageSize + 1;
                int startPage = currentPage - 2;
                if (startPage <= 0)
                    startPage = 1;
                int endPage = startPage + 9;
                if (endPage > MaxPageGroup)
                    endPage = MaxPageGroup;

                builder.AppendFormat("<span style='font-weight:bold;'>{0}</span>", CurrentResultSet);

                builder.Append(space);

                builder.AppendLine(space);

                // "<<" appears only when the window no longer starts at page 1, which with the
                // two-page lead means the current page is 4 or later.
                if (HasPrevious)
                {
                    if (startPage > 1)
                    {
                        builder.AppendFormat("<a href=\"#start\" title=\"{0}\">&lt;&lt;</a>", HelpViewerControlStrings.FirstResultsPage);
                        builder.AppendFormat(space);
                    }

                    builder.AppendFormat("<a href=\"#prev\" title=\"{0}\">&lt;</a>", HelpViewerControlStrings.PreviousResultsPage);

                    builder.AppendFormat(space);
                }

                for (int i = startPage; i <= endPage; i++)
                {
                    if (i == currentPage)
                        builder.AppendFormat("<span style='font-weight:bold;'>{0}</span>", i);
                    else
                        builder.AppendFormat("<a href=\"#goto_{0}\" title=\"{0}\">{0}</a>", i);

                    builder.AppendFormat(space);
                }

                if (HasNext)
                {
                    builder.AppendFormat("  <a href=\"#next\" title=\"{0}\">&gt;</a>", HelpViewerControlStrings.NextResultsPage);

                    // ">>" appears only when pages exist beyond the ten-page window.
                    if (endPage < MaxPageGroup)
                    {
                        builder.AppendFormat(space);
                        builder.AppendFormat("  <a href=\"#end\" title=\"{0}\">&gt;&gt;</a>", HelpViewerControlStrings.LastResultsPage);
                    }
                }
            }
            builder.AppendLine("</div>");
            return builder.ToString();
        }

        /// <summary>
        /// Moves forward only when results lie past the current page. Unlike GoToPage, neither this
        /// nor PreviousPage raises ContextChanged.
        /// </summary>
        private void NextPage()
        {
            if (HasNext)
            {
                CurrentId += PageSize;
                GenerateResultsHtml();
            }
        }

        private void PreviousPage()
        {
            if (HasPrevious)
            {
                CurrentId -= PageSize;
                GenerateResultsHtml();
            }
        }

        /// <summary>
        /// Page numbers are one-based: page 3 at 20 per page gives offset 40. The number comes from
        /// a pager link or MaxPageGroup, and ContextChanged reports the new showing text after the
        /// rebuild.
        /// </summary>
        private void GoToPage(int id)
        {
            CurrentId = (id - 1) * PageSize;
            GenerateResultsHtml();
            if (ContextChanged != null)
                ContextChanged(this, CurrentResultSet);
        }

        /// <summary>
        /// Parses Html with HtmlAgilityPack and takes the comma-separated ids from the three hidden
        /// divs. Each id is mapped through filterToTextMapper into searchSettings, replacing the
        /// previous filter collections. Ids only match the mapper built by the latest
        /// GenerateFilterHTML call.
        /// </summary>
        private void UpdateFilters()
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(Html);

            HtmlNode physicsNode = doc.DocumentNode.SelectSingleNode("//div[@id='filterPhysicsList']");
            HtmlNode TopicsNode = doc.DocumentNode.SelectSingleNode("//div[@id='filterTopicsList']");
            HtmlNode booksNode = doc.DocumentNode.SelectSingleNode("//div[@id='filterBooksList']");

            searchSettings.FilteredPhysics = new List<string>();
            foreach (string id in physicsNode.InnerHtml.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int fid = int.Parse(id);

                searchSettings.FilteredPhysics.Add(filterToTextMapper[fid] as string);
            }

            searchSettings.FilteredTopics = new List<string>();
            foreach (string id in TopicsNode.InnerHtml.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int fid = int.Parse(id);

                searchSettings.FilteredTopics.Add(filterToTextMapper[fid] as string);
            }

            searchSettings.FilteredBooks = new SerializableDictionary<string, List<string>>();
            foreach (string id in booksNode.InnerHtml.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int fid = int.Parse(id);

                // Book ids map to topic/book pairs, which are regrouped by topic, creating a
                // topic's list the first time it appears.
                KeyValuePair<string, string> kv = (KeyValuePair<string, string>)filterToTextMapper[fid];
                if (!searchSettings.FilteredBooks.ContainsKey(kv.Key))
                {
                    searchSettings.FilteredBooks.Add(kv.Key, new List<string>());
                }
                searchSettings.FilteredBooks[kv.Key].Add(kv.Value);
            }

            // New results restart at the first page before the page is rebuilt.
            if (RequsetFilter != null)
            {
                searchResults = RequsetFilter(this, SearchTerm, searchSettings).ToList();
                CurrentId = 0;
                GenerateResultsHtml();
            }
        }

        /// <summary>
        /// Filled by GenerateFilterHTML: option id to a physics or topic string, or to a topic/book
        /// pair.
        /// </summary>
        private Dictionary<int, object> filterToTextMapper = new Dictionary<int, object>();
        private List<int> selectedPhysics = new List<int>();
        private List<int> selectedTopics = new List<int>();
        private List<int> selectedBooks = new List<int>();

        /// <summary>
        /// Matches pager links such as #goto_12, capturing the page number.
        /// </summary>
        private Regex gotoPageRegex = new Regex("#goto_(\\d+)");
        /// <summary>
        /// Matches the first run of digits in any URL; used for result links, whose href is just
        /// the result index.
        /// </summary>
        private Regex resultClickedRegex = new Regex("(\\d+)");


        private int CurrentId { get; set; }
        private int PageSize { get; set; }
        /// <summary>
        /// True when a full page fits before the current offset, e.g. CurrentId 20 with PageSize
        /// 20.
        /// </summary>
        private bool HasPrevious { get { return CurrentId - PageSize >= 0; } }
        /// <summary>
        /// True when a result lies beyond the current page: 45 results at offset 40 gives 45 &gt;
        /// 60, which is false.
        /// </summary>
        private bool HasNext { get { return searchResults.Count > CurrentId + PageSize; } }
        private int EndPage { get { if (CurrentId + PageSize > searchResults.Count()) return searchResults.Count(); else return CurrentId + PageSize; } }
        /// <summary>
        /// Page count rounded up: 45 results at 20 per page give 3, and 0 results give 0.
        /// </summary>
        public int MaxPageGroup { get { return (int)Math.Ceiling((double)PagesFound / (double)PageSize); } }
        public int PagesFound { get { return searchResults.Count; } }

        /// <summary>
        /// Fills the localized showing text with first, last and total. At offset 40 of 45 results
        /// these are 41, 45 and 45; with no results all three are 0.
        /// </summary>
        public string CurrentResultSet
        {
            get
            {
                return String.Format(HelpViewerControlStrings.ShowingResultsGroup, (PagesFound == 0 ? PagesFound : CurrentId + 1), (CurrentId + PageSize < PagesFound ? CurrentId + PageSize : PagesFound), PagesFound);
            }
        }

        /// <summary>
        /// The constructor overwrites this; it is passed to LaunchBrowser.GetURL when copying a web
        /// address.
        /// </summary>
        string language = "en-us";

        public SearchSettings SearchSettings { get; set; }
        /// <summary>
        /// When set, the empty-results message reports a search within results using this term
        /// together with LastSearchTerm.
        /// </summary>
        public string SearchInResultsTerm { get; set; }
        public string LastSearchTerm { get; set; }
    }
}
