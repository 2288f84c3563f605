/*
 * Hosts one tabbed help viewer in which each tab holds either a web browser showing a help page or
 * a search-results view, and turns page, link, key, mouse and context-menu activity into events
 * for the surrounding application. A browser tab's HtmlTabsModel is stored in the browser's Tag,
 * and nearly every method finds the model through the selected tab, so the selected tab is the
 * implicit target of most calls. Local pages are built by BuildHtmlForPage: it loads the file,
 * adds annotations, theme and search highlights, and appends a fixed footer with find-in-page and
 * previous/next controls. PageLeave reports the outgoing page's annotation JSON before content is
 * replaced, a tab is hidden or a tab is closed. One zoom factor is shared and pushed to every tab,
 * and one pending anchor is held until the next load finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.UI.Toolkit.WebBrowser;
using NewGenViewerMVC.Models;
using HelpViewer.Lib;
using HtmlAgilityPack;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;
using WebBrowser = Melmedex.UI.Toolkit.WebBrowser;

namespace NewGenViewerMVC.Controls
{
    public class TabsControl : TabControl2
    {
        public delegate void OnPageLeave(object sender, string current, string annotationJSON);
        public delegate void OnBookmarkRequested(HtmlTabsModel sender);
        public delegate void OnRequestUpdatedAnnotations(WebBrowser.WebBrowser browser);
        public delegate void OnNewTabRequested(object sender, string link = null);
        public delegate void OnFindInPageRequested(string text);
        public delegate void OnLinkSelected(object sender, string path, bool newTab);
        public delegate void OnContextMenuBackClick(object sender);
        public delegate void OnContextMenuForwardClick(object sender);
        public delegate void CopyPageIDClicked(object sender);
        public delegate void CopyPageURLClicked(object sender);
        public delegate void GetUniquePageIDClicked(object sender);
        public delegate void GoToUniquePageIDClicked(object sender);
        public delegate void AllTabsClosed(object sender);
        public delegate void PrintClicked(object sender);
        public delegate void ZoomChanged(float zoom);
        public delegate void ZoomReset();
        public delegate void OnNextHighlightSelected(object sender);
        public delegate void OnPreviousHighlightSelected(object sender);
        public delegate void OnAddPageLevelAnnotation(object sender);
        public delegate void OnManagePageAnnotation(object sender);

        /// <summary>
        /// Most of these events only relay clicks from the browser, its context menu or the tab
        /// menu, and each raise site checks for null first, so leaving an event unsubscribed simply
        /// disables that action.
        /// </summary>
        public event OnPageLeave PageLeave;
        public event OnBookmarkRequested BookmarkRequested;
        public event OnRequestUpdatedAnnotations RequestUpdatedAnnotations;
        public event OnNewTabRequested NewTabRequested;
        public event OnFindInPageRequested FindInPageRequested;
        public event OnLinkSelected LinkSelected;
        public event OnContextMenuBackClick ContextMenuBackClick;
        public event OnContextMenuForwardClick ContextMenuForwardClick;
        public event CopyPageIDClicked OnCopyPageIDClicked;
        public event CopyPageURLClicked OnCopyURLClicked;
        public event GetUniquePageIDClicked OnGetUniquePageIDClicked;
        public event GoToUniquePageIDClicked OnGoToUniquePageIDClicked;
        public event AllTabsClosed OnAllTabsClosed;
        public event PrintClicked OnPrintClicked;
        public event ZoomChanged OnZoomChanged;
        public event ZoomReset OnZoomReset;
        public event OnNextHighlightSelected NextHighlightSelected;
        public event OnPreviousHighlightSelected PreviousHighlightSelected;
        /// <summary>Called when the add page level annotation button is selected.</summary>
        public event OnAddPageLevelAnnotation AddPageLevelAnnotation;
        /// <summary>Event called when the manage page level annotation button is selected.</summary>
        public event OnManagePageAnnotation ManagePageAnnotation;

        /// <summary>
        /// Context menu bound to the browser of the most recently created or selected browser tab;
        /// it is rebuilt whenever that browser changes, so its handlers always target one browser.
        /// </summary>
        private BrowserContextMenu contextMenu;
        private ContextMenu tabContextMenu;
        /// <summary>
        /// Anchor waiting to be scrolled to once the next load finishes; it is a single field
        /// shared by all tabs and is cleared by htmlBrowser_LoadFinished.
        /// </summary>
        private string scrollToAnchor;
        /// <summary>
        /// Folder for footer icons and annotation graphics; BuildHtmlForPage replaces it with the
        /// result of HelpViewerPath.SetFilePath on every page build.
        /// </summary>
        private string graphicsPath;
        /// <summary>
        /// Signatures used with Invoke so that calls arriving from another thread are re-run on the
        /// control's own thread with the same arguments.
        /// </summary>
        delegate void CreateNewTabHandler(HtmlTabsModel htmlTabsModel);
        delegate void SetHtmlHandler(string html, bool callPageLeave, string anchor);
        delegate void NavigateHandler(string path);

        /// <summary>
        /// Snapshot of the selected tab's highlight counts, search terms, neighbouring pages and
        /// current location; a search tab or a browser without a model yields a TabDetails with
        /// default values.
        /// </summary>
        public TabDetails SelectedTabDetails
        {
            get
            {
                TabDetails tabDetails = new TabDetails();
                WebBrowser.WebBrowser webBrowser = this.SelectedTab.Control as WebBrowser.WebBrowser;
                if (webBrowser == null)
                    return tabDetails;

                HtmlTabsModel htmlTabsModel = webBrowser.Tag as HtmlTabsModel;
                if (htmlTabsModel == null)
                    return tabDetails;

                tabDetails.MaxHighlightTerms = htmlTabsModel.MaxHighlightTerms;
                tabDetails.CurrentHighlightTerms = htmlTabsModel.CurrentHighlightTerm;
                tabDetails.SearchTerms = htmlTabsModel.SearchTerms;
                tabDetails.ForwardBinding = htmlTabsModel.ForwardBinding;
                tabDetails.BackwardBinding = htmlTabsModel.BackwardBinding;
                
                tabDetails.PageLocation = htmlTabsModel.Current;
                return tabDetails;
            }
        }

        /// <summary>
        /// Zoom level shared by all tabs; new browser and search tabs start with it, and ResetZoom
        /// and TryZoom push changes to every existing tab.
        /// </summary>
        float zoomFactor = NewGenViewerMVC.Data.ZoomConstants.DEFAULT_ZOOM_FACTOR;

        #region Constructors

        /// <summary>
        /// Builds the right-click menu for tab headers with new tab, close tab, close all, close
        /// others and bookmark, each with its shortcut where one is set, and routes header close
        /// buttons through TabsControl_TabClosed.
        /// </summary>
        public TabsControl(string graphicsPath)
        {
            this.graphicsPath = graphicsPath;
            this.Theme = Themes.Light;
            this.Size = new Size(300, 200);
            tabContextMenu = new ContextMenu();

            var newTabItem = new MenuItem(HelpViewerControlStrings.NewTab);
            newTabItem.Clicked += (sender, args) => { if (NewTabRequested != null) NewTabRequested.Invoke(sender); };
            newTabItem.SetShortcut(Keys.Control | Keys.N);
            tabContextMenu.Items.Add(newTabItem);
            tabContextMenu.Items.Add(new MenuSeparator());

            var clostTabItem = new MenuItem(HelpViewerControlStrings.CloseTab);
            clostTabItem.Clicked += (b, c) => { CloseTab(null); };
            clostTabItem.SetShortcut(Keys.Control | Keys.W);
            tabContextMenu.Items.Add(clostTabItem);

            var closeAllTabsItem = new MenuItem(HelpViewerControlStrings.CloseAllTabs);
            closeAllTabsItem.Clicked += (b, c) => { CloseAllTabs(); };
            closeAllTabsItem.SetShortcut(Keys.Control | Keys.Shift | Keys.W);
            tabContextMenu.Items.Add(closeAllTabsItem);

            var closeOtherTabItem = new MenuItem(HelpViewerControlStrings.CloseOtherTabs);
            closeOtherTabItem.Clicked += (b, c) => { CloseOtherTabs(); };
            tabContextMenu.Items.Add(closeOtherTabItem);
            tabContextMenu.Items.Add(new MenuSeparator());

            var addBookmarkItem = new MenuItem(HelpViewerControlStrings.AddToBookmarks);
            addBookmarkItem.Clicked += (b, c) => { contextMenu_OnAddBookmarkClicked(this); };
            addBookmarkItem.SetShortcut(Keys.Control | Keys.B);
            tabContextMenu.Items.Add(addBookmarkItem);

            TabClosed += TabsControl_TabClosed;
        }

        #endregion

        /// <summary>
        /// Close-button clicks go through CloseTab so the page-leave and all-closed events fire;
        /// Cancel is then set so the event's default handling is cancelled.
        /// </summary>
        void TabsControl_TabClosed(object sender, TabControlTabClosedEventArgs args)
        {
            CloseTab(args.Tab);
            args.Cancel = true;
        }

        /// <summary>
        /// Rebinds the browser context menu whenever a browser tab becomes selected, disposing the
        /// previous menu first; selecting a search-results tab leaves the last menu in place.
        /// </summary>
        protected override void OnSelectedTabChanged(SelectedTabChangedEventArgs args)
        {
            base.OnSelectedTabChanged(args);

            if (SelectedTab == null) 
                return;

            if (SelectedTab.Control is WebBrowser.WebBrowser)
            {
                WebBrowser.WebBrowser browser = SelectedTab.Control as WebBrowser.WebBrowser;
                if (contextMenu != null)
                    contextMenu.Dispose();

                contextMenu = new BrowserContextMenu(browser);
                // Back and forward start disabled; html_ContextMenu sets them from the model's
                // history just before the menu is shown.
                contextMenu.ForwardButtonEnabled = false;
                contextMenu.BackButtonEnabled = false;
            

                contextMenu.OnBackClick += contextMenu_OnBackClick;
                contextMenu.OnForwardClick += contextMenu_OnForwardClick;
                contextMenu.OnCopyPageLocationClicked += contextMenu_OnCopyPageLocationClicked;
                contextMenu.OnCopyPageURLLocationClicked += contextMenu_OnCopyPageURLLocationClicked;
                contextMenu.OnGoToPageClicked += contextMenu_OnGoToPageClicked;
                contextMenu.OnOpenLinkInNewTabClicked += contextMenu_OnOpenLinkInNewTabClicked;
                contextMenu.OnAddBookmarkClicked += contextMenu_OnAddBookmarkClicked;
                contextMenu.OnPrintClicked += contextMenu_OnPrintClicked;
                contextMenu.OnZoomChanged += (zoom) => { if (OnZoomChanged != null) OnZoomChanged(zoom); };
                contextMenu.OnZoomReset += () => { if (OnZoomReset != null) OnZoomReset(); };
            }
        }


        void contextMenu_OnPrintClicked(object sender)
        {
            if (OnPrintClicked != null)
                OnPrintClicked(this);
        }

        #region Public Methods

        /// <summary>
        /// A middle click closes the tab whose header contains the pointer, with all four header
        /// edges counted as inside; a right click on a header opens the tab menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs args)
        {
            base.OnMouseUp(args);
            if (args.Button == MouseButton.Middle)
            {
                Tab2 tabToClose = null;
                foreach (Tab2 tab in Tabs)
                {
                    if (args.Location.X >= tab.HeaderBounds.X &&
                        args.Location.X <= tab.HeaderBounds.X + tab.HeaderBounds.Width && 
                        args.Location.Y >= tab.HeaderBounds.Y &&
                        args.Location.Y <= tab.HeaderBounds.Y + tab.HeaderBounds.Height)

                    {
                        tabToClose = tab;
                        break;
                    }
                }

                if (tabToClose != null)
                {
                    CloseTab(tabToClose);
                }
            }
            else if (args.Button == MouseButton.Right)
            {
                // GetTabAtPoint can return a tab when the point lies in its content area, so the
                // header bounds are checked again before the menu is shown.
                var tab = GetTabAtPoint(args.Location);
                if (tab != null)
                {
                    if (tab.HeaderBounds.Contains(args.Location))
                    {
                        tabContextMenu.Show(args.GlobalLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a browser tab, tags the browser with the given model and selects it; when called
        /// off the UI thread the whole call is re-run through Invoke and the original call returns
        /// at once.
        /// </summary>
        public void CreateNewTab(HtmlTabsModel htmlTabsModel)
        {
            if (InvokeRequired)
            {
                Invoke(new CreateNewTabHandler(CreateNewTab), htmlTabsModel);
                return;
            }
                
            Tab2 tab = new Tab2();
            tab.ShowCloseButton = true;
            
            WebBrowser.WebBrowser htmlBrowser = new WebBrowser.WebBrowser();
            // The new browser takes the shared zoom so every tab shows the same scale.
            htmlBrowser.ZoomFactor = zoomFactor;
            htmlBrowser.MouseUp += htmlBrowser_MouseUp;
            htmlBrowser.ContextMenu += html_ContextMenu;
            htmlBrowser.KeyDown += htmlBrowser_KeyDown;
            htmlBrowser.LoadFinished += htmlBrowser_LoadFinished;

            var font = new Melmedex.UI.Toolkit.Drawing.Font(this.Font.FamilyName, 10, FontStyle.Regular);
            htmlBrowser.Font = font;

            htmlBrowser.LinkClicked += htmlBrowser_LinkClicked;
            htmlBrowser.VisibilityChanged += htmlBrowser_VisibilityChanged;
            // Control plus wheel only asks listeners to change zoom, one ZOOM_INCREMENT up for a
            // positive delta or down for a negative one; a zero delta does nothing, and this tab's
            // zoom is not changed here.
            htmlBrowser.MouseWheel += (object sender, MouseEventArgs args) =>
            {
                if (args.Button == MouseButton.None && args.Modifiers == Modifiers.Control)
                {
                    if (OnZoomChanged != null)
                    {
                        if (args.Delta > 0)
                            OnZoomChanged(NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT);
                        else if (args.Delta < 0)
                            OnZoomChanged(NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT * -1f);
                    }
                }
            };

            tab.Control = htmlBrowser;
            // Every model lookup in this control reads the browser's Tag, so the model has to be
            // attached here before the tab is used.
            tab.Control.Tag = htmlTabsModel;
            Tabs.Add(tab);
            SelectedTab = tab;

            // The context menu is built for the new browser here in addition to
            // OnSelectedTabChanged, with the same handlers, so right-clicks in a fresh tab act on
            // that tab.
            contextMenu = new BrowserContextMenu(htmlBrowser);
            contextMenu.ForwardButtonEnabled = false;
            contextMenu.BackButtonEnabled = false;
            
            contextMenu.OnBackClick += contextMenu_OnBackClick;
            contextMenu.OnForwardClick += contextMenu_OnForwardClick;
            contextMenu.OnCopyPageLocationClicked += contextMenu_OnCopyPageLocationClicked;
            contextMenu.OnCopyPageURLLocationClicked += contextMenu_OnCopyPageURLLocationClicked;
            contextMenu.OnGoToPageClicked += contextMenu_OnGoToPageClicked;
            contextMenu.OnOpenLinkInNewTabClicked += contextMenu_OnOpenLinkInNewTabClicked;
            contextMenu.OnAddBookmarkClicked += contextMenu_OnAddBookmarkClicked;
            contextMenu.OnPrintClicked += contextMenu_OnPrintClicked;
            contextMenu.OnZoomChanged += (zoom) => { if (OnZoomChanged != null) OnZoomChanged(zoom); };
            contextMenu.OnZoomReset += () => { if (OnZoomReset != null) OnZoomReset(); };
        }

        /// <summary>
        /// Hiding a browser, for example when another tab is selected, reports its annotations
        /// through PageLeave; showing it again asks listeners for fresh annotations, but only once
        /// the tab has at least one history entry.
        /// </summary>
        void htmlBrowser_VisibilityChanged(object sender, EventArgs args)
        {
            WebBrowser.WebBrowser browser = sender as WebBrowser.WebBrowser;
            if (browser == null) 
                return;

            if (!browser.Visible)
                CallPageLeave(browser);
            else
            {
                HtmlTabsModel htmlTabsModel = browser.Tag as HtmlTabsModel;
                if (htmlTabsModel == null)
                    return;
                if (htmlTabsModel.Count <= 0)
                    return;
                if (RequestUpdatedAnnotations != null)
                    RequestUpdatedAnnotations(browser);
            }
        }

        /// <summary>
        /// Bookmarks always use the selected tab's model, whichever menu raised the click, and
        /// nothing is raised for a search-results tab because it has no model.
        /// </summary>
        void contextMenu_OnAddBookmarkClicked(object sender)
        {
            if (BookmarkRequested != null)
            {
                var model = GetModelFromTab(SelectedTab);
                if (model != null)
                    BookmarkRequested(model);
            }
        }

        /// <summary>
        /// Returns null for tabs whose control is not a WebBrowser, such as search-results tabs, or
        /// whose browser carries no HtmlTabsModel.
        /// </summary>
        public HtmlTabsModel GetModelFromTab(Tab2 tab)
        {
            WebBrowser.WebBrowser browser = tab.Control as WebBrowser.WebBrowser;
            if (browser == null)
                return null;

            return browser.Tag as HtmlTabsModel;
        }

        void contextMenu_OnCopyPageLocationClicked(object sender)
        {
            if (OnCopyPageIDClicked != null)
                OnCopyPageIDClicked(sender);
        }

        void contextMenu_OnCopyPageURLLocationClicked(object sender)
        {
            if (OnCopyURLClicked != null)
                OnCopyURLClicked(sender);
        }

        void contextMenu_OnGoToPageClicked(object sender)
        {
            if (OnGoToUniquePageIDClicked != null)
                OnGoToUniquePageIDClicked(sender);
        }

        void contextMenu_OnUniquePageIDClicked(object sender)
        {
            if (OnGetUniquePageIDClicked != null)
                OnGetUniquePageIDClicked(sender);
        }
            
        void contextMenu_OnForwardClick(object sender)
        {
            if (ContextMenuForwardClick != null)
                ContextMenuForwardClick(sender);
        }

        void contextMenu_OnBackClick(object sender)
        {
            if (ContextMenuBackClick != null)
                ContextMenuBackClick(sender);

        }
        /// <summary>
        /// Opening a link from the context menu uses the same path normalisation as a clicked link,
        /// with the new-tab flag set.
        /// </summary>
        void contextMenu_OnOpenLinkInNewTabClicked(object sender, string link)
        {
            OpenLink(sender, link, true);
        }
        /// <summary>
        /// Footer and page-level annotation links use pseudo URLs that are turned into events here
        /// instead of being followed; every other link is handed to LinkSelected, and only when
        /// something subscribes to it.
        /// </summary>
        void htmlBrowser_LinkClicked(object sender, WebBrowserLinkClickedEventArgs args)
        {
            if (args.URL == @"findinpage:next")
            {
                if (NextHighlightSelected != null)
                    NextHighlightSelected(sender);
            }
            else if (args.URL == @"findinpage:prev")
            {
                if (PreviousHighlightSelected != null)
                    PreviousHighlightSelected(sender);
            }
            else if (args.URL == "addPageLevelAnno")
            {
                if (AddPageLevelAnnotation != null)
                {
                    // The current annotations are reported before the add or manage request so the
                    // listener works from the page's latest annotation state.
                    CallPageLeave();
                    AddPageLevelAnnotation(sender);
                }
            }
            else if (args.URL == "managePageLevelAnno")
            {
                if (ManagePageAnnotation != null)
                {
                    CallPageLeave();
                    ManagePageAnnotation(sender);
                }
            }
            else if (LinkSelected != null)
            {
                if (args.URL.StartsWith("app://"))
                {
                    return;
                }
                CallPageLeave();
                // Any exception thrown while formatting the link or by LinkSelected subscribers is
                // discarded, so a failing navigation leaves the current page as it is.
                try
                {
                    OpenLink(sender, args.URL);
                }
                catch (Exception) { }
            }
            args.Handled = true;
        }

        void OpenLink(object sender, string url, bool newTab = false)
        {
            string formatedUrl = url;

            //Format various link formats to work properly
            if (url.StartsWith("file:////"))
            {
                formatedUrl = url.Replace("file:////", "////");
            }
            else if (url.StartsWith("file:///"))
            {
                formatedUrl = url.Replace("file:///", "");
            }
            else if (url.StartsWith("file://"))
            {
                formatedUrl = url.Replace("file://", "");
            }

            LinkSelected(sender, formatedUrl, newTab);
        }

        /// <summary>
        /// Enter runs the page's getSearchInput script and then parses the browser's HTML to see
        /// whether the find-in-page box is focused; only then is its text raised as
        /// FindInPageRequested.
        /// </summary>
        void htmlBrowser_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.KeyValue == 13 /* enter key press */)
            {
                var htmlBrowser = sender as WebBrowser.WebBrowser;
                if (sender != null && htmlBrowser.MainFrame != null)
                {
                    htmlBrowser.MainFrame.ExecuteJavaScript("getSearchInput()");

                    // The check needs exactly one viewerFindInPage div whose findFocused attribute
                    // is the string true; zero or several matches, or a missing attribute, raise
                    // nothing.
                    HtmlDocument document = new HtmlDocument();
                    document.LoadHtml(htmlBrowser.Html);
                    var node = document.DocumentNode.SelectNodes("//div[@id='viewerFindInPage']");
                    if (node != null && node.Count == 1 && node[0].Attributes["findFocused"] != null && node[0].Attributes["findFocused"].Value == "true")
                    {
                        if (FindInPageRequested != null)
                        {
                            string text = node[0].InnerText;
                            FindInPageRequested(text);
                        }
                    }			
                }
            }
        }

        /// <summary>
        /// One-shot handler: once a load yields a body, it scrolls the main frame to the pending
        /// anchor and then unsubscribes itself and clears scrollToAnchor.
        /// </summary>
        void htmlBrowser_LoadFinished(object sender, EventArgs args)
        {
            WebBrowser.WebBrowser htmlBrowser = sender as WebBrowser.WebBrowser;

            if (htmlBrowser == null)
            {
                return;
            }

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(htmlBrowser.Html);
            HtmlNode node = document.DocumentNode.SelectSingleNode("/html/body");

            // Returning here keeps both the subscription and scrollToAnchor, so the scroll is
            // retried on the next load.
            if (node == null)
            {
                //Because the browser does things weird, it calls the load finished event even when no anchor is 
                //available, therefore making scroll highlighting not work.
                //We need to skip this event if there is no body node.
                return;
            }
            // Anchors are found by their name attribute, so for scrollToAnchor setup the selector
            // is a[name='setup']; if no such element exists, nothing scrolls, but the anchor is
            // still cleared.
            var anchorNode = htmlBrowser.WebPage.MainFrame.FindFirstElement("a[name='" + scrollToAnchor + "']");
            if (anchorNode != null)
            {
                anchorNode.WebFrame.VerticalScrollBarValue = anchorNode.Bounds.Y;
            }
            scrollToAnchor = string.Empty;
            htmlBrowser.LoadFinished -= htmlBrowser_LoadFinished;
		}
        
        void htmlBrowser_MouseUp(object sender, MouseEventArgs args)
        {
            MouseButton button = args.Button;
        }

        void html_ContextMenu(object sender, ContextMenuEventArgs args)
        {
            args.Cancel = true;

            WebBrowser.WebBrowser browser = sender as WebBrowser.WebBrowser;
            if (browser == null) 
                return;

            WebFrame frame = browser.WebPage.GetFrameAtPoint(args.Location);
            if (frame == null) 
                return;

            HitTestResult hitTestResult = frame.DoHitTest(args.Location);

            WebElement element = hitTestResult.Element != null ? hitTestResult.Element : hitTestResult.LinkElement;

            if (element != null)
            {
                contextMenu.UpdateMenu(ContextMenuSelectType.SelectType.WhiteSpace, element);
            }
            else
            {
                contextMenu.UpdateMenu(ContextMenuSelectType.SelectType.Text, element);
            }

            HtmlTabsModel htmlTabsModel = browser.Tag as HtmlTabsModel;
            if (htmlTabsModel != null)
            {
                contextMenu.BackButtonEnabled = htmlTabsModel.HasPrev;
                contextMenu.ForwardButtonEnabled = htmlTabsModel.HasNext;
            }
            contextMenu.Show(args.GlobalLocation);
        }

        /// <summary>
        /// Loads a page into the selected tab, which must be a browser tab with a model: http paths
        /// are navigated to directly, while anything else is treated as a local help file, rebuilt
        /// by BuildHtmlForPage and set as HTML. The page can optionally be added to the tab's
        /// history, and the tab title is always updated.
        /// </summary>
        public void SetHtmlTab(string fullPath, string title, string hexColor, string annotations = null,
            bool addTabHistory = true, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false,
            string graphicLocation = null, string anchor = null, bool callPageLeave = true, string[] pageAnnotations = null)
        {
            HtmlTabsModel htmlTabsModel = GetModelFromTab(SelectedTab);

            // For web links the title falls back to the full address when none is given.
            if (fullPath.StartsWith("http"))
            {
                //NOTE: Anchors don't really work with web links right now.
                Navigate(fullPath);

                if (string.IsNullOrEmpty(title))
                    title = fullPath;
            }
            else
            {
                string file = fullPath;
		        // A path such as guide/intro.html#setup is split into file guide/intro.html and
		        // anchor setup, replacing any anchor passed in; a path without .html# keeps the
		        // given anchor.
		        Match match =  Regex.Match(fullPath, @"(.+\.html)\#(.+)",
                            RegexOptions.Singleline);
                if (match.Success)
                {
			        file = match.Groups[1].Value;
			        anchor = match.Groups[2].Value;
                }


                // Previous and next links in the footer come from the model's neighbouring
                // bindings, not from the caller.
                string html = BuildHtmlForPage(htmlTabsModel, file, hexColor, graphicLocation, annotations,
                highlightTerms, highlightWholeWordsOnly, anchor, htmlTabsModel.BackwardBinding, htmlTabsModel.ForwardBinding, pageAnnotations);

                SetHtml(html, callPageLeave, anchor);
            }
            // SetHtml runs the page-leave report before this point, so that report sees the
            // model's Current from before this call; the full path, including any #anchor, is what
            // gets stored in history.
            if (addTabHistory)
                htmlTabsModel.AddHistoryPage(fullPath);
                
            SetTitle(title);
        }

        /// <summary>
        /// Produces the complete HTML string for a local page. It records colour and watermark on
        /// the model, loads the file or the help-not-installed page, adds annotations, theme and
        /// search highlights, then appends a fixed footer holding the find box, the hit count with
        /// next/previous arrows, and previous/next page links.
        /// </summary>
        string BuildHtmlForPage(HtmlTabsModel model, string filePath, string backgroundColor, string graphicLocation,
            string annotations, List<string> highlightTerms, bool highlightWholeWordsOnly, string anchor, TreeViewBinding previousBinding, TreeViewBinding nextBinding, string[] pageAnnotations = null)
        {
            DynamicSettings settings = new DynamicSettings();
            
            model.BackgroundColor = backgroundColor;
            model.WatermarkImage = graphicLocation;

            // The result is written back to the field, so later builds and the footer icons use
            // the path it returns.
            graphicsPath = HelpViewer.Lib.HelpViewerPath.SetFilePath(graphicsPath);

            // When help is not installed for this file, the help-not-installed static page is
            // loaded instead, with the page-not-found page passed as the fallback in both
            // branches.
            HtmlDocument document = null;
            //Logic had to be changed because for some reason document.Text was null for the entire application's lifetime,
            //but worked for fullPaths if there was a slash in it.
            if (!HelpViewer.Lib.HtmlGenerator.IsHelpInstalled(TOCModel.BASE_HELP_PATH, filePath))
            {
                document = HelpViewer.Lib.HtmlGenerator.CreateHtmlDocumentFromFile(TOCModel.BASE_HELP_PATH,
                HelpViewer.Lib.StaticPage.HELP_NOT_INSTALLED.RelativePath, HelpViewer.Lib.StaticPage.PAGENOTFOUND.RelativePath,
                settings.JavaScriptRoot);
            }
            else
            {
                //Only way to check for a valid file is somehow find if an empty document is returned.
                document = HelpViewer.Lib.HtmlGenerator.CreateHtmlDocumentFromFile(TOCModel.BASE_HELP_PATH,
                    filePath, HelpViewer.Lib.StaticPage.PAGENOTFOUND.RelativePath, settings.JavaScriptRoot);
            }
            HelpViewer.Lib.HtmlGenerator.SetAnnotationsOnPage(document, annotations, HelpViewerControlStrings.AddPageLevelAnnotation, HelpViewerControlStrings.PageLevelAnnotations, graphicsPath, pageAnnotations);
            HelpViewer.Lib.HtmlGenerator.ApplyThemeToHtml(document, backgroundColor, settings.GraphicsPath + graphicLocation);

            // HighlightText returns the number of marked hits; the current hit index is 1-based,
            // so with 4 hits it starts at 1, and with none it is -1, the value GetNextHighlight
            // and GetPreviousHighlight treat as having no hits.
            model.HighlightTerms = highlightTerms;
            model.HighlightWholeWordsOnly = highlightWholeWordsOnly;
            model.MaxHighlightTerms = NewGenViewerMVC.Data.Highlighter.HighlightText(document, highlightTerms, anchor, highlightWholeWordsOnly);
            model.SearchTerms = highlightTerms;
            if (model.MaxHighlightTerms > 0)
                model.CurrentHighlightTerm = 1; /* 1 because 1 based */
            else
                model.CurrentHighlightTerm = -1;


            // A line break is appended after the last node before the footer is added, also at the
            // end of the document.
            document.DocumentNode.InsertAfter(HtmlNode.CreateNode("<br/>"), document.DocumentNode.LastChild);

            // The find box is pre-filled with the highlight terms joined by spaces and
            // HTML-encoded, so terms pump and valve give pump valve; null terms give an empty
            // value.
            string findInPage = string.Format("<input id=\"viewerFindInPageInput\" placeholder=\"{0}...\" value=\"{1}\"></input>", HelpViewerControlStrings.FindInPage, System.Net.WebUtility.HtmlEncode(string.Join(" ", highlightTerms != null ? highlightTerms.ToArray() : new string[]{})));
            string numberHighlightedMatches = "";
		    // With hits, the footer shows next and previous arrow links followed by the hits-found
		    // text and the count; with terms but no hits it shows the no-matches text; with no
		    // terms it stays empty.
		    if( model.MaxHighlightTerms > 0)
		    {
           		string image = @"<a title=""{0}"" href=""findInPage:{2}""><img src=""{1}"" alt=""{0}"" height=""25"" style=""vertical-align:bottom;"" /></a>";
           		string NextHighlighted  = string.Format(image, HelpViewerControlStrings.NextHit, Path.Combine(graphicsPath, "down.png"), "next");
           		string PrevHighlighted = string.Format(image, HelpViewerControlStrings.PreviousHit, Path.Combine(graphicsPath, "up.png"), "prev");
           		numberHighlightedMatches = string.Format("{0} {1} {2} {3}", NextHighlighted, PrevHighlighted, HelpViewerControlStrings.HitsFound, model.MaxHighlightTerms);
		    }
		    else if (highlightTerms != null && highlightTerms.Count > 0)
			    numberHighlightedMatches = HelpViewerControlStrings.NoMatchesFound;
            

            // A missing neighbouring page is replaced by five non-breaking spaces, so the
            // right-hand block keeps some width; otherwise an arrow image links to the binding's
            // file with its title as the tooltip.
            string toolTipPrev = previousBinding == null ? "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" : string.Format("<a href=\"{1}\" title=\"{0}\"><img src=\"{2}\" alt=\"{3}\" height=\"25\" /></a>", previousBinding.Title, previousBinding.FileLocation, Path.Combine(graphicsPath, "prev.png"), HelpViewerControlStrings.Previous);
            string toolTipFrwd = nextBinding == null ? "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" : string.Format("<a href=\"{1}\" title=\"{0}\"><img src=\"{2}\" alt=\"{3}\" height=\"25\" /></a>", nextBinding.Title, nextBinding.FileLocation, Path.Combine(graphicsPath, "next.png"), HelpViewerControlStrings.Next);


            string navEle_findInPage = string.Format("<p style=\"float:left; padding: 0px; margin: 0px; \">{0} {1}</p>", findInPage, numberHighlightedMatches);
            string navEle_nextAndPrevious = string.Format("<p style=\"float:right; padding: 0px; margin: 0px; \">{0} {1}</p>", toolTipPrev, toolTipFrwd);
            // The footer is fixed to the bottom of the viewport, spans the full width and disables
            // text selection, so it stays visible while the page scrolls.
            var element = HtmlNode.CreateNode(string.Format(@"<div id=""viewerFooter"" style=""-webkit-touch-callout: none; -webkit-user-select: none; -khtml-user-select: none; -moz-ser-select: none; -ms-user-select: none; user-select: none; position: fixed; bottom: 0em; left: 0em; padding: 5px 0px 0px 0px; width:100%; background-color: white; border-top-style: solid; border-top-color: lightgray;""> {0} {1}", navEle_findInPage, navEle_nextAndPrevious));
            document.DocumentNode.InsertAfter(element, document.DocumentNode.LastChild);

            return document.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Replaces the selected browser's HTML, re-running itself on the browser's thread if
        /// needed; annotations are reported before the old HTML is replaced, and the anchor is
        /// registered before the new HTML is set so the following load event can scroll to it.
        /// </summary>
        void SetHtml(string html, bool callPageLeave, string anchor)
        {
            WebBrowser.WebBrowser browser = SelectedTab.Control as WebBrowser.WebBrowser;
            if (browser == null)
                return;

            if (browser.InvokeRequired)
            {
                browser.Invoke(new SetHtmlHandler(SetHtml), html, callPageLeave, anchor);
                return;
            }
            if (callPageLeave)
            {
                CallPageLeave(SelectedTab);
            }
            if (!string.IsNullOrEmpty(anchor))
            {
                ScrollToAnchorAfterLoadFinished(anchor);
            }
            ScrollToAnchorAfterLoadFinished(anchor);
            browser.Html = html;
        }
        
        /// <summary>
        /// Sends the selected browser to a web address, re-running itself on the browser's thread
        /// when called from another thread; search-results tabs are ignored.
        /// </summary>
        void Navigate(string path)
        {
            WebBrowser.WebBrowser browser = SelectedTab.Control as WebBrowser.WebBrowser;
            if (browser == null)
                return;

            if (browser.InvokeRequired)
            {
                browser.Invoke(new NavigateHandler(Navigate), path);
                return;
            }
            browser.Navigate(path);
        }

        /// <summary>
        /// Titles longer than 15 characters are cut for the tab text, so Troubleshooting Guide
        /// shows as Troubleshooting...; the tooltip keeps the full title, and a null or empty title
        /// shows the new-tab text in both.
        /// </summary>
        void SetTitle(string title)
        {
            var tab = SelectedTab;
            var displayTitle = title != null && title.Length > 15 ? title.Substring(0, 15) + "..." : title;
            tab.Text = string.IsNullOrEmpty(displayTitle) ? HelpViewerControlStrings.NewTab : displayTitle;
            tab.ToolTipText = string.IsNullOrEmpty(title) ? HelpViewerControlStrings.NewTab : title; 
        }

        /// <summary>
        /// Stores the anchor in the shared field and subscribes the selected browser's one-shot
        /// load handler; an empty or null anchor still subscribes, and the handler then finds no
        /// match.
        /// </summary>
        public void ScrollToAnchorAfterLoadFinished(string anchor)
        {
            scrollToAnchor = anchor;
            WebBrowser.WebBrowser htmlBrowser = SelectedTab.Control as WebBrowser.WebBrowser;
            if (htmlBrowser == null)
            {
                return;
            }
            htmlBrowser.LoadFinished += htmlBrowser_LoadFinished;

        }
        /// <summary>
        /// Growing the control by one pixel and restoring it, for example 300x200 to 301x201 and
        /// back, makes it go through a resize even though the final size is unchanged.
        /// </summary>
        public void RefreshSize()
        {
            Size size = this.Size;
            this.Size = new Size(size.Width + 1, size.Height + 1);
            this.Size = size;
        }
        
        /// <summary>
        /// Removes every tab from last to first so each index stays valid; only the selected tab
        /// reports its annotations, and OnAllTabsClosed is raised even when there were no tabs.
        /// </summary>
        public void CloseAllTabs()
        {
            if (Tabs.Count > 0)
            {
                for (int i = Tabs.Count - 1; i >= 0; i--)
                {
                    var tab = Tabs[i];
                    if (tab.Selected)
                        CallPageLeave(tab);

                    Tabs.RemoveAt(i);
                }
            }
            if (OnAllTabsClosed != null)
                OnAllTabsClosed(this);
        }

        /// <summary>
        /// Reads annotation JSON from the browser's current HTML; the result is false both for a
        /// null browser, with the out value left empty, and when GetAnnotationsFromHtml returns
        /// null.
        /// </summary>
        bool TryGetAnnotationJSON(WebBrowser.WebBrowser browser, out string annotationJSON)
        {
            annotationJSON = "";
            if (browser == null)
            {
                return false;
            }

            annotationJSON = HelpViewer.Lib.HtmlGenerator.GetAnnotationsFromHtml(browser.Html);
            if (annotationJSON == null)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Closes the given tab, or the selected one when none is given, after reporting its
        /// annotations if it is selected; a tab not in the collection is ignored, and
        /// OnAllTabsClosed is raised when the last tab goes.
        /// </summary>
        public void CloseTab(Tab2 tab = null)
        {
            if (tab == null)
                tab = this.SelectedTab;

            int index = Tabs.IndexOf(tab);
            if (index == -1) return;

            if (tab.Selected)
                CallPageLeave(tab);
            Tabs.Remove(tab);

            if (Tabs.Count == 0 && OnAllTabsClosed != null)
                OnAllTabsClosed(this);
        }
        
        /// <summary>
        /// Keeps only the given or selected tab; walking backwards means removing later tabs never
        /// shifts the kept tab's index, so comparing with the saved index stays correct.
        /// </summary>
        public void CloseOtherTabs(Tab2 tab = null)
        {
            if (tab == null)
                tab = SelectedTab;

            int index = Tabs.IndexOf(tab);
            if (index == -1) return;
            for (int i = Tabs.Count - 1; i >= 0; i--)
            {
                tab = Tabs[i];
                if (i != index)
                    Tabs.Remove(tab);
            }
        }

        /// <summary>
        /// The three overloads narrow selected tab to tab to browser; the last one raises PageLeave
        /// only when there is a subscriber, a browser, a model and annotation JSON, and passes the
        /// current page or null when the model's history is empty.
        /// </summary>
        public void CallPageLeave()
        {
            CallPageLeave(SelectedTab);
        }

        void CallPageLeave(Tab2 tab)
        {
            CallPageLeave(tab.Control as WebBrowser.WebBrowser);
        }

        void CallPageLeave(WebBrowser.WebBrowser browser)
        {
            if (PageLeave != null && browser != null)
            {
                HtmlTabsModel htmlTabsModel = browser.Tag as HtmlTabsModel;
                if (htmlTabsModel != null)
                {
                    string jSON;
                    //We don't need to call anything if the anchors are null, we'll just call a null JSON if we can't get anything.
                    if (TryGetAnnotationJSON(browser, out jSON))
                    {
                        //Potentially dangerous situation. If htmlTabsModel.Count <= 0, we're creating a loop in the annotation saves.
                        PageLeave(browser, htmlTabsModel.Count > 0 ? htmlTabsModel.Current : null, jSON);
                    }
                }
            }
        }

        /// <summary>
        /// Adds and selects a tab for search results, applying the shared zoom; long search terms
        /// are cut to 15 characters plus an ellipsis in the tab text, while the tooltip shows the
        /// full term.
        /// </summary>
        public void AddSearchTab(SearchResultBrowser searchResultBrowser)
        {
            searchResultBrowser.ZoomFactor = zoomFactor;
            string displayTitle = searchResultBrowser.SearchTerm != null && searchResultBrowser.SearchTerm.Length > 15 ? searchResultBrowser.SearchTerm.Substring(0, 15) + "..." : searchResultBrowser.SearchTerm;
            Tab2 tab = new Tab2(HelpViewerControlStrings.SearchTab + displayTitle)
            {
                Control = searchResultBrowser,
                ToolTipText = string.Format(HelpViewerControlStrings.SearchResultsFor, searchResultBrowser.SearchTerm),
                ShowCloseButton = true
            };

            Tabs.Add(tab);
            SelectedTab = tab;
        }

        /// <summary>
        /// True only when the selected tab holds a SearchResultBrowser.
        /// </summary>
        public bool IsCurrentTabASearchResultsTab
        {
            get 
            { 
                if(SelectedTab.Control is SearchResultBrowser)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Steps the selected tab's history back or forward and returns the resulting location for
        /// the caller to load; the selected tab must be a browser tab with a model.
        /// </summary>
        public string MovePrev()
        {
            var model = GetModelFromTab(SelectedTab);
            model.MovePrev();
            return model.Current;
        }

        public string MoveNext()
        {
            var model = GetModelFromTab(SelectedTab);
            model.MoveNext();
            return model.Current;
        }
       
        /// <summary>
        /// Advances the 1-based hit index and wraps around: with 3 hits, 1 goes to 2 and 3 goes
        /// back to 1; with no hits it returns -1 and leaves the index unchanged.
        /// </summary>
        public int GetNextHighlight()
        {
            var model = GetModelFromTab(SelectedTab);
            if(model.MaxHighlightTerms <= 0)
                return -1;

            if (model.CurrentHighlightTerm < model.MaxHighlightTerms)
                model.CurrentHighlightTerm++;
            else
                model.CurrentHighlightTerm = 1;

            return model.CurrentHighlightTerm;
        }

        /// <summary>
        /// Moves the hit index back and wraps around: with 3 hits, 2 goes to 1 and 1 goes to 3;
        /// with no hits it returns -1.
        /// </summary>
        public int GetPreviousHighlight()
        {
            var model = GetModelFromTab(SelectedTab);
            if(model.MaxHighlightTerms <= 0)
                return -1;

            if (model.CurrentHighlightTerm <= 1) /* 1 because 1 based */
                model.CurrentHighlightTerm = model.MaxHighlightTerms;
            else
                model.CurrentHighlightTerm--;

            return model.CurrentHighlightTerm;
        }

        /// <summary>
        /// Rebuilds the selected page with new highlight terms while keeping the annotations
        /// already on it, then sets the HTML directly, without a page-leave report or an anchor
        /// scroll.
        /// </summary>
        public void Highlight(List<string> highlightTerms, bool highlightWholeWordsOnly, TreeViewBinding previousBinding, 
            TreeViewBinding nextBinding, string[] pageAnnotations)
        {
            WebBrowser.WebBrowser htmlBrowser = SelectedTab.Control as WebBrowser.WebBrowser;
            if (htmlBrowser == null)
            {
                return;
            }
            HtmlTabsModel tabInfoModel = htmlBrowser.Tag as HtmlTabsModel;
            if (tabInfoModel == null)
                return;

            string anchor = "";
            string current = tabInfoModel.Current;
            // A location such as guide/intro.html#setup is split into page guide/intro.html and
            // anchor setup; text after a second # is dropped.
            if (tabInfoModel.Current.Contains("#"))
            {
                var values = tabInfoModel.Current.Split('#');
                current = values[0];
                anchor = values[1];
            }
            string annotationJSON;
            // When no annotation JSON can be read, an empty JSON object is used so the rebuilt
            // page still gets valid annotation input.
            if(!TryGetAnnotationJSON(htmlBrowser, out annotationJSON))
                annotationJSON = "{}";

            string html = BuildHtmlForPage(tabInfoModel, current, tabInfoModel.BackgroundColor,
            tabInfoModel.WatermarkImage, annotationJSON, highlightTerms, highlightWholeWordsOnly, anchor, previousBinding, nextBinding, pageAnnotations);
            htmlBrowser.Html = html;
        }
 
        /// <summary>
        /// Restores the default zoom and applies it to every browser and search-results tab; other
        /// tab contents are left as they are.
        /// </summary>
        public void ResetZoom()
        {
            this.zoomFactor = NewGenViewerMVC.Data.ZoomConstants.DEFAULT_ZOOM_FACTOR;
            foreach (Tab2 tab in Tabs)
            {
                if (tab.Control is WebBrowser.WebBrowser)
                {
                    (tab.Control as WebBrowser.WebBrowser).ZoomFactor = this.zoomFactor;
                }
                else if(tab.Control is SearchResultBrowser)
                {
                    (tab.Control as SearchResultBrowser).ZoomFactor = this.zoomFactor;
                }
            }
        }

        /// <summary>
        /// Applies a zoom step to all tabs only if the result stays above one ZOOM_INCREMENT. From
        /// 2×ZOOM_INCREMENT, a step of -ZOOM_INCREMENT would land exactly on the limit, so it is
        /// refused, the zoom is unchanged and false is returned. Either way the out value holds the
        /// zoom now in effect.
        /// </summary>
        public bool TryZoom(float factor, out float currentZoomFactor)
        {
            if (this.zoomFactor + factor > NewGenViewerMVC.Data.ZoomConstants.ZOOM_INCREMENT)
            {
                this.zoomFactor += factor;
                foreach (Tab2 tab in Tabs)
                {
                    if (tab.Control is WebBrowser.WebBrowser)
                        (tab.Control as WebBrowser.WebBrowser).ZoomFactor = this.zoomFactor;
                    else if (tab.Control is SearchResultBrowser)
                        (tab.Control as SearchResultBrowser).ZoomFactor = this.zoomFactor;
                }

                currentZoomFactor = this.zoomFactor;
                return true;
            }

            currentZoomFactor = this.zoomFactor;
            return false;
        }
       
        #endregion
    }
}
