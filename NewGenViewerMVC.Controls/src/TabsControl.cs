using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.UI.Toolkit.WebBrowser;
using HelpViewer.Lib;
using HelpViewer.ToolkitExtensions;
using NewGenViewer.Search;
using NewGenViewerMVC.Data;
using NewGenViewerMVC.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Tabs Control which contain one or more HTML tabs
    /// </summary>
    public class TabsControl : Melmedex.UI.Toolkit.TabControl2
    {
        /// <summary>
        /// Create New Tab method handler definition
        /// </summary>
        /// <param name="htmlTabsModel"></param>
        private delegate void CreateNewTabHandler(HtmlTabsModel htmlTabsModel);
        /// <summary>
        /// Set Html method handler definition
        /// </summary>
        /// <param name="html"></param>
        /// <param name="baseUrl"></param>
        /// <param name="callPageLeave"></param>
        /// <param name="anchor"></param>
        private delegate void SetHtmlHandler(string html, string baseUrl, bool callPageLeave, string anchor);
        /// <summary>
        /// Navigate method handler definition
        /// </summary>
        /// <param name="path"></param>
        private delegate void NavigateHandler(string path);
        /// <summary>
        /// OnPageLeave delegate for page leave event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="current"></param>
        /// <param name="annotationJSON"></param>
        public delegate void OnPageLeave(object sender, string current, string annotationJSON);
        /// <summary>
        /// OnBookmarkRequested delegate for adding page as a bookmark
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OnBookmarkRequested(HtmlTabsModel sender);
        /// <summary>
        /// OnRequestUpdatedAnnotations delegate for requesting updated annotations
        /// </summary>
        /// <param name="browser"></param>
        public delegate void OnRequestUpdatedAnnotations(WebBrowser browser);
        /// <summary>
        /// OnNewTabRequested delegate for launching a new tab
        /// </summary>
        /// <param name="link"></param>
        public delegate void OnNewTabRequested(object sender, string link = null);
        /// <summary>
        /// OnFindInPageRequested delegate for Find in a given page
        /// </summary>
        /// <param name="text"></param>
        public delegate void OnFindInPageRequested(string text);
        /// <summary>
        /// OnLinkSelected delegate for link navigation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="path"></param>
        /// <param name="newTab"></param>
        public delegate void OnLinkSelected(object sender, string path, bool newTab);
        /// <summary>
        /// OnContextMenuBackClick delegate for back navigation
        /// </summary>
        public delegate void OnContextMenuBackClick(object sender);
        /// <summary>
        /// OnContextMenuForwardClick delegate for forward navigation
        /// </summary>
        public delegate void OnContextMenuForwardClick(object sender);
        /// <summary>
        /// CopyPageIDClicked delegate for copying page id
        /// </summary>
        public delegate void CopyPageIDClicked(object sender);
        /// <summary>
        /// CopyPageURLClicked delegate for copying page url
        /// </summary>
        public delegate void CopyPageURLClicked(object sender);
        /// <summary>
        /// GetUniquePageIDClicked delegate for getting unique page id
        /// </summary>
        public delegate void GetUniquePageIDClicked(object sender);
        /// <summary>
        /// GoToUniquePageIDClicked delegate for Navigating to a given unique page id
        /// </summary>
        public delegate void GoToUniquePageIDClicked(object sender);
        /// <summary>
        /// AllTabsClosedd delegate for Notifying that all the tabs are closed
        /// </summary>
        public delegate void AllTabsClosed(object sender);
        /// <summary>
        /// PrintClicked delegate for printing the given page
        /// </summary>
        public delegate void PrintClicked(object sender);
        /// <summary>
        /// ReloadClicked delegate for reloading the given page
        /// </summary>
        public delegate void ReloadClicked(object sender);
        /// <summary>
        /// ZoomClicked delegate for Zooming the given page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="zoomOption"></param>
        public delegate void ZoomClicked(object sender, int zoomOption);
        /// <summary>
        /// Zoom delegate of given page
        /// </summary>
        /// <param name="zoom"></param>
        public delegate void ZoomChanged(float zoom);
        /// <summary>
        /// ZoomReset delegate for reset the zoom
        /// </summary>
        public delegate void ZoomReset();
        /// <summary>
        /// OnNextHighlightSelected delegate to set the hilight on next result
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OnNextHighlightSelected(object sender);
        /// <summary>
        /// OnPreviousHighlightSelected to set the highlight on previos result
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OnPreviousHighlightSelected(object sender);
        /// <summary>
        /// OnAddPageLevelAnnotation delegate to add new page annotation
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OnAddPageLevelAnnotation(object sender);
        /// <summary>
        /// OnManagePageAnnotation delegate to manage/modify page annotation
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OnManagePageAnnotation(object sender);

        /// <summary>
        /// Triggers When page is not visible or a new tab is opened
        /// </summary>
        public event OnPageLeave PageLeave;

        /// <summary>
        /// Triggers When A bookmark Event is fired
        /// </summary>
        public event OnBookmarkRequested BookmarkRequested;

        /// <summary>
        /// Trigers when annotation are updated and needs to be saved
        /// </summary>
        public event OnRequestUpdatedAnnotations RequestUpdatedAnnotations;
        /// <summary>
        /// Triggers When a new tab event is fired
        /// </summary>
        public event OnNewTabRequested NewTabRequested;
        /// <summary>
        /// Triggers When Find in page event is fired
        /// </summary>
        public event OnFindInPageRequested FindInPageRequested;
        /// <summary>
        /// Triggers when a link is selected
        /// </summary>
        public event OnLinkSelected LinkSelected;
        /// <summary>
        /// Triggers When Previous event is requested
        /// </summary>
        public event OnContextMenuBackClick OnNavigateBackRequested;
        /// <summary>
        /// Triggers when next page event is triggered
        /// </summary>
        public event OnContextMenuForwardClick OnNavigateForwardRequested;
        /// <summary>
        /// Triggers When Copy Page ID Event is Raised
        /// </summary>
        public event CopyPageIDClicked OnCopyPageIdRequested;
        /// <summary>
        /// Triggers When Copy Page URL Event is Raised
        /// </summary>
        public event CopyPageURLClicked OnCopyURLRequested;
        /// <summary>
        /// Triggers When Get Unique page id event is raised
        /// </summary>
        public event GetUniquePageIDClicked OnGetUniquePageIDClicked;
        /// <summary>
        /// Triggers When Go to Unique ID event is triggered
        /// </summary>
        public event GoToUniquePageIDClicked OnGoToUniquePageIDRequested;
        /// <summary>
        /// Triggers when all tabs are closed
        /// </summary>
        public event AllTabsClosed OnAllTabsClosed;
        /// <summary>
        /// Triggers when print event is triggered
        /// </summary>
        public event PrintClicked OnPrintRequested;
        /// <summary>
        /// Triggers when Reload menu item is clicked
        /// </summary>
        public event ReloadClicked OnReloadClicked;
        /// <summary>
        /// Triggers when zoom is clicked with zoom direction
        /// </summary>
        public event ZoomClicked OnZoomClicked;
        /// <summary>
        /// Triggers when Zoom State Changes
        /// </summary>
        public event ZoomChanged OnZoomChanged;
        /// <summary>
        /// Triggers When Zoom is reset
        /// </summary>
        public event ZoomReset OnZoomReset;
        /// <summary>
        /// Triggers when Highlight next event is raised
        /// </summary>
        public event OnNextHighlightSelected NextHighlightRequested;
        /// <summary>
        /// Triggers when the Highlight previous event is raised
        /// </summary>
        public event OnPreviousHighlightSelected PreviousHighlightRequested;

        /// <summary>
        /// Triggers when the Add Page Level Annotation Event is triggered
        /// </summary>
        public event OnAddPageLevelAnnotation AddPageLevelAnnotation;

        /// <summary>
        /// Triggers when the Page Level Annotation Event is triggered
        /// </summary>
        public event OnManagePageAnnotation ManagePageAnnotation;

        /// <summary>
        /// SelectedTabDetails denotes the details of selected tab
        /// </summary>
        public TabDetails SelectedTabDetails
        {
            get
            {
                TabDetails tabDetails = new TabDetails();
                WebBrowser webBrowser = this.SelectedTab.Control as WebBrowser;

                // An empty TabDetails is returned for tabs without a help browser or model, such
                // as search result tabs.
                if (webBrowser == null)
                {
                    return tabDetails;
                }

                HtmlTabsModel model = webBrowser.Tag as HtmlTabsModel;

                if (model == null)
                {
                    return tabDetails;
                }

                tabDetails.MaxHighlightTerms = model.MaxHighlightTerms;
                tabDetails.CurrentHighlightTerms = model.CurrentHighlightTerm;
                tabDetails.SearchTerms = model.SearchTerms;
                tabDetails.ForwardBinding = model.ForwardBinding;
                tabDetails.BackwardBinding = model.BackwardBinding;
                tabDetails.PageLocation = model.Current;
                return tabDetails;
            }
        }

        /// <summary>
        /// Context Menu for the Tab to be used for the Right Click Operation on Tab.
        /// </summary>
        private ContextMenu tabContextMenu;
        /// <summary>
        /// scroll to anchor path text
        /// </summary>
        private string scrollToAnchor;
        /// <summary>
        /// Zoom default value of the page
        /// </summary>
        private float zoomFactor = 1.0f;
        /// <summary>
        /// Path to graphics
        /// </summary>
        private string graphicsPath;

        /// <summary>
        /// Constructor for the Tabs Control
        /// </summary>
        public TabsControl(string graphicsPath)
        {
            this.graphicsPath = graphicsPath;
            this.Theme = Themes.Light;
            this.Size = new Size(300, 200);

            tabContextMenu = new ContextMenu();

            MenuItem newTabMenu = new MenuItem(HelpViewerControlStrings.NewTab);
            newTabMenu.Clicked += (sender, args) =>
            {
                if(NewTabRequested != null)
                    NewTabRequested(sender);
            };
            newTabMenu.SetShortcut(Keys.Control | Keys.N);
            tabContextMenu.Items.Add(newTabMenu);
            tabContextMenu.Items.Add(new MenuSeparator());

            MenuItem closeTabMenu = new MenuItem(HelpViewerControlStrings.CloseTab);
            closeTabMenu.Clicked += (b, c) =>
            {
                CloseTab();
            };
            closeTabMenu.SetShortcut(Keys.Control | Keys.W);
            tabContextMenu.Items.Add(closeTabMenu);

            MenuItem closeAllTabMenu = new MenuItem(HelpViewerControlStrings.CloseAllTabs);
            closeAllTabMenu.Clicked += (b, c) =>
            {
                CloseAllTabs();
            };
            closeAllTabMenu.SetShortcut(Keys.Control | Keys.Shift | Keys.W);
            tabContextMenu.Items.Add(closeAllTabMenu);

            MenuItem closeAllTabsExceptThisMenu = new MenuItem(HelpViewerControlStrings.CloseOtherTabs);
            closeAllTabsExceptThisMenu.Clicked += (b, c) =>
            {
                CloseOtherTabs();
            };
            tabContextMenu.Items.Add(closeAllTabsExceptThisMenu);

            tabContextMenu.Items.Add(new MenuSeparator());

            MenuItem bookmarkMenu = new MenuItem(HelpViewerControlStrings.AddToBookmarks);
            bookmarkMenu.Clicked += (b, c) =>
            {
                AddBookmarkRequest(this);
            };
            bookmarkMenu.SetShortcut(Keys.Control | Keys.D);
            tabContextMenu.Items.Add(bookmarkMenu);

            this.TabClosed += TabsControl_TabClosed;
        }

        /// <summary>
        /// Notifies when a Tab is Closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void TabsControl_TabClosed(object sender, TabControlTabClosedEventArgs args)
        {
            // Closing from the tab header is routed through CloseTab so the page's annotations are
            // reported and OnAllTabsClosed fires on the last tab.
            this.CloseTab(args.Tab);
            // CloseTab has already removed the tab. Cancel stops the base control from acting on
            // the close a second time.
            args.Cancel = true;
        }

        /// <summary>
        /// Notifies when a Selected Tab is Changed
        /// </summary>
        /// <param name="args"></param>
        protected override void OnSelectedTabChanged(SelectedTabChangedEventArgs args)
        {
            base.OnSelectedTabChanged(args);
            var tab = this.SelectedTab;
        }
        /// <summary>
        /// Method to notify that a zoom event is triggered.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="zoomOption"></param>
        private void ZoomChange(object sender, int zoomOption)
        {
            if(this.OnZoomClicked != null)
                this.OnZoomClicked(this, zoomOption);
        }
        /// <summary>
        /// Method to notify that a Mouse release event is triggered.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnMouseUp(MouseEventArgs args)
        {
            base.OnMouseUp(args);

            // Close tab when middle mouse button was pressed while mouse was over a tab header
            if (args.Button == MouseButton.Middle)
            {
                Tab2 tabToClose = null;
                foreach (Tab2 tab in this.Tabs)
                {
                    // The hit test includes all four edges of the header, and the first matching
                    // tab is closed.
                    if (args.Location.X >= tab.HeaderBounds.X)
                        if (args.Location.X <= tab.HeaderBounds.X + tab.HeaderBounds.Width)
                            if (args.Location.Y >= tab.HeaderBounds.Y)
                                if (args.Location.Y <= tab.HeaderBounds.Y + tab.HeaderBounds.Height)
                                {
                                    tabToClose = tab;
                                    break;
                                }
                }

                if (tabToClose != null)
                {
                    CloseTab(tabToClose);
                    return;
                }
            }
            // Show context menu when right mouse button was clicked onto a tab
            else if (args.Button == MouseButton.Right)
            {
                // The HeaderBounds check limits the menu to right-clicks on a tab header.
                var tabAtPoint = GetTabAtPoint(args.Location);
                if (tabAtPoint != null && tabAtPoint.HeaderBounds.Contains(args.Location))
                    tabContextMenu.Show(args.GlobalLocation);
            }
        }
        /// <summary>
        /// Method to notify that an action is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void webBrowser_ActionSelected(object sender, DataObjectInvokeEventArgs args)
        {
            Melmedex.UI.Toolkit.WebBrowser.DataObject dataObject = sender as Melmedex.UI.Toolkit.WebBrowser.DataObject;

            if (dataObject == null)
                return;

            // Read once for all cases. The cases that index "Details" expect the page to have sent
            // it.
            Dictionary<string, object> ArgumentsDictionary = QtWebChannelHelper.GetDataObjectProperties(dataObject);

            // These names are the strings the page sends over the web channel, and they must match
            // exactly, including spaces and case.
            switch (args.MethodName)
            {
                case "Back":
                    if (this.OnNavigateBackRequested != null)
                        this.OnNavigateBackRequested(sender);
                    break;
                case "Forward":

                    if (this.OnNavigateForwardRequested != null)
                        this.OnNavigateForwardRequested(sender);
                    break;
                case "Copy Page Location":

                    if (this.OnCopyPageIdRequested != null)
                        this.OnCopyPageIdRequested(sender);
                    break;
                case "Copy Web Location":
                    if (this.OnCopyURLRequested != null)
                        this.OnCopyURLRequested(sender);
                    break;
                case "Go to Page...":
                    if (this.OnGoToUniquePageIDRequested != null)
                        this.OnGoToUniquePageIDRequested(sender);
                    break;
                case "OpenLinkInNewTabClicked":
                    // The link comes from the first argument, not from "Details", and is not
                    // URL-decoded.
                    this.OpenLink(sender, ((object[])args.Arguments)[0].ToString(), true);
                    break;
                case "Add to Bookmarks":
                    AddBookmarkRequest(sender);
                    break;
                case "Print":
                    // Print and Reload pass this control as sender, while the other actions pass
                    // the page's data object.
                    if (this.OnPrintRequested != null)
                        this.OnPrintRequested(this);
                    break;
                case "Zoom In":
                    // Zoom options: 1 is in, -1 is out, 0 is reset.
                    this.ZoomChange(sender, 1);
                    break;
                case "Zoom Out":
                    this.ZoomChange(sender, -1);
                    break;
                case "Reset Zoom":
                    this.ZoomChange(sender, 0);
                    break;
                case "Reload":
                    if (OnReloadClicked != null)
                        OnReloadClicked(this);
                    break;
                case "Select All":
                    break;
                case "Copy":
                    Melmedex.UI.Toolkit.DataObject copyObject = new Melmedex.UI.Toolkit.DataObject();
                    copyObject.SetText(ArgumentsDictionary["Details"].ToString());
                    Melmedex.UI.Toolkit.Clipboard.SetDataObject(copyObject);
                    break;
                case "Find In Page":
                    this.FindInPageRequested(ArgumentsDictionary["Details"].ToString());
                    break;
                case "Find In Page - prev":
                    if (this.PreviousHighlightRequested != null)
                        this.PreviousHighlightRequested(sender);
                    break;
                case "Find In Page - next":
                    if (this.NextHighlightRequested != null)
                        this.NextHighlightRequested(sender);
                    break;
                case "Open In New Tab":
                    // This path URL-decodes "Details" before opening, unlike
                    // OpenLinkInNewTabClicked.
                    this.OpenLink(sender, HttpUtility.UrlDecode(ArgumentsDictionary["Details"].ToString()), true);
                    break;
                case "addPageLevelAnno":
                    if (this.AddPageLevelAnnotation != null)
                    {
                        // The page's annotations are reported before listeners open the annotation
                        // editor.
                        this.CallPageLeave();
                        this.AddPageLevelAnnotation(sender);
                    }
                    break;
                case "managePageLevelAnno":
                    if (this.ManagePageAnnotation != null)
                    {
                        this.CallPageLeave();
                        this.ManagePageAnnotation(sender);
                    }
                    break;
                case "Annotation Update":
                    // Annotation JSON sent by the page is reported directly, without reading the
                    // browser Html. Empty JSON is ignored. The location is null when the tab has
                    // no history.
                    string annotationJSON = ArgumentsDictionary["Details"].ToString();
                    if (!String.IsNullOrEmpty(annotationJSON))
                    {
                        WebBrowser selectedBrowser = this.SelectedTab.Control as WebBrowser;
                        HtmlTabsModel model = selectedBrowser.Tag as HtmlTabsModel;
                        PageLeave(selectedBrowser, (model.Count > 0) ? model.Current : null, annotationJSON);
                    }
                    break;
            }
        }

        /// <summary>
        /// Method to add New Tab
        /// </summary>
        /// <param name="htmlTabsModel"></param>
        public void CreateNewTab(HtmlTabsModel htmlTabsModel)
        {
            // Marshals to the UI thread. The return keeps the tab from being created twice.
            if (this.InvokeRequired)
            {
                this.Invoke(new CreateNewTabHandler(CreateNewTab), new object[] { htmlTabsModel });
                return;
            }

            Tab2 tab = new Tab2();
            tab.ShowCloseButton = true;
            WebBrowser htmlBrowser = new WebBrowser();
            htmlBrowser.DataObjects.Add(QtWebChannelHelper.CreateHelpPageDataObject(this.webBrowser_ActionSelected));
            // New tabs start at the shared zoomFactor, so all tabs show the same zoom.
            htmlBrowser.ZoomFactor = zoomFactor;
            htmlBrowser.MouseUp += htmlBrowser_MouseUp;
            htmlBrowser.KeyDown += htmlBrowser_KeyDown;
            // This handler unsubscribes itself after it runs, so it serves only the first load
            // unless ScrollToAnchorAfterLoadFinished attaches it again.
            htmlBrowser.LoadFinished += htmlBrowser_LoadFinished;
            Font font = new Font(this.Font.FamilyName, 10, FontStyle.Regular);
            htmlBrowser.Font = font;
            htmlBrowser.LinkClicked += htmlBrowser_LinkClicked;
            htmlBrowser.VisibilityChanged += htmlBrowser_VisibilityChanged;
            // Only Ctrl with no other modifier and no mouse button zooms, and a zero delta does
            // nothing. This handler only raises OnZoomChanged with plus or minus one increment.
            // The factor itself changes only when a listener applies it.
            htmlBrowser.MouseWheel += (sender, args) =>
            {
                if (args.Button == MouseButton.None && args.Modifiers == Keys.Control)
                    if (this.OnZoomChanged != null)
                        if (args.Delta > 0)
                            this.OnZoomChanged((float)ZoomConstants.ZOOM_INCREMENT);
                        else if (args.Delta < 0)
                            this.OnZoomChanged(-1.0f * (float)ZoomConstants.ZOOM_INCREMENT);
            };

            tab.Control = htmlBrowser;
            // The model lives in the browser's Tag. GetModelFromTab, SelectedTabDetails and
            // CallPageLeave all find it there.
            tab.Control.Tag = htmlTabsModel;
            this.Tabs.Add(tab);
            // The new tab is selected because SetHtmlTab and the other page methods act on
            // SelectedTab.
            this.SelectedTab = tab;

        }

        /// <summary>
        /// Method to notify that a html visibility is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_VisibilityChanged(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            WebBrowser browser = sender as WebBrowser;

            if (browser == null)
                return;

            // Switching tabs hides the outgoing browser, which pushes its annotations through
            // PageLeave. The incoming browser is asked for fresh annotations only once it has at
            // least one page in its history.
            if (!browser.Visible)
            {
                // Copies annotations from current page to the model
                CallPageLeave(browser);
            }
            else
            {
                HtmlTabsModel htmlTabsModel = browser.Tag as HtmlTabsModel;

                if (htmlTabsModel != null && htmlTabsModel.Count > 0)
                {
                    // Ask the active page to get any annotations updates.
                    if (this.RequestUpdatedAnnotations != null)
                        this.RequestUpdatedAnnotations(browser);
                }
            }
        }

        /// <summary>
        /// Method to request the bookmarks
        /// </summary>
        /// <param name="sender"></param>
        private void AddBookmarkRequest(object sender)
        {
            if (this.BookmarkRequested != null)
            {
                // Bookmarks always use the selected tab's model, whatever the sender. A tab
                // without a model raises nothing.
                HtmlTabsModel htmlTabsModel = this.GetModelFromTab(this.SelectedTab);
                if (htmlTabsModel != null)
                {
                    this.BookmarkRequested(htmlTabsModel);
                }
            }
        }
        /// <summary>
        /// Method to get the model of the given tab
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public HtmlTabsModel GetModelFromTab(Tab2 tab)
        {
            // Returns null for tabs whose control is not a WebBrowser, such as search result tabs.
            WebBrowser htmlBrowser = tab.Control as WebBrowser;
            if (htmlBrowser == null)
            {
                return null;
            }
            return htmlBrowser.Tag as HtmlTabsModel;
        }

        /// <summary>
        /// Method to notify that a Unique page id is clicked
        /// </summary>
        /// <param name="sender"></param>
        private void contextMenu_OnUniquePageIDClicked(object sender)
        {
            if (this.OnGetUniquePageIDClicked != null)
                this.OnGetUniquePageIDClicked(sender);
        }
        /// <summary>
        /// Method to notify that a link is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_LinkClicked(object sender, WebBrowserLinkClickedEventArgs args)
        {
            // Links into generated data: pages are swallowed: they are neither navigated to nor
            // reported.
            if (args.URL.Contains("data:text/html"))
            {
                args.Handled = true;
                return;
            }
            // In a help tab, a link whose URL ends with the current page's path is swallowed, so
            // clicking the current page adds no history entry and does not reload it.
            if (!this.IsCurrentTabASearchResultsTab)
            {
                WebBrowser htmlBrowser = this.SelectedTab.Control as WebBrowser;
                if (htmlBrowser != null)
                {
                    HtmlTabsModel model = htmlBrowser.Tag as HtmlTabsModel;
                    if (args.URL.EndsWith(model.Current))
                    {
                        args.Handled = true;
                        return;
                    }
                }
            }


            // Marked handled before anything is raised so the browser does not follow the link
            // itself. The flag is cleared again below when nobody listens to LinkSelected, so the
            // browser then navigates on its own.
            args.Handled = true;

            if (LinkSelected != null)
            {
                if (args.URL.StartsWith("app://"))
                {
                    return;
                }
                // Annotations of the page being left are reported before the new link is opened.
                CallPageLeave();
                try
                {
                    OpenLink(sender, args.URL);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                args.Handled = false;
            }
        }

        /// <summary>
        /// Method to notify that a link is opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="url"></param>
        /// <param name="newTab"></param>
        private void OpenLink(object sender, string url, bool newTab = false)
        {
            string path = url;

            if (url.StartsWith("file:////"))
            {
                path = url.Replace("file:////", "////");
            }
            else if (url.StartsWith("file:///"))
            {
                path = url.Replace("file:///", "");
            }
            else if (url.StartsWith("file://"))
            {
                path = url.Replace("file://", "////");
            }

            this.LinkSelected(sender, path, newTab);

        }

        /// <summary>
        /// Method to Notify that a keydown event is triggered.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_KeyDown(object sender, KeyEventArgs args)
        {
            // Key value 13 is Enter. Find-in-page starts only when the page's viewerFindInPage box
            // is unique and carries findFocused="true".
            if (args.KeyValue == 13)
            {
                WebBrowser browser = sender as WebBrowser;

                if (sender != null && browser.WebPage != null)
                {
                    browser.WebPage.RunJavaScript("getSearchInput()");

                    var doc = new HtmlAgilityPack.HtmlDocument();

                    doc.LoadHtml(browser.Html);

                    var doc1 = doc.DocumentNode.SelectNodes("//div[@id='viewerFindInPage']");

                    if( doc1 != null && doc1.Count() == 1 )
                    {
                        if ((doc1[0].Attributes["findFocused"] != null) && (doc1[0].Attributes["findFocused"].Value == "true"))
                        {
                            if(FindInPageRequested != null)
                            {
                                // The box's inner text from the parsed Html is used as the search
                                // text.
                                string inputValue = doc1[0].InnerText;
                                FindInPageRequested(inputValue);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Method to notify that the HTML load is reached its end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_LoadFinished(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            WebBrowser htmlBrowser = sender as WebBrowser;

            if (htmlBrowser == null)
                return;

            // scrollToAnchor is one field shared by all tabs. It is used by the next load that
            // finishes on a browser carrying this handler.
            if (!String.IsNullOrEmpty(scrollToAnchor))
                htmlBrowser.WebPage.RunJavaScript("scrollToName('" + scrollToAnchor + "');");

            // Cleared and unsubscribed so only one load scrolls to the anchor.
            scrollToAnchor = String.Empty;
            htmlBrowser.LoadFinished -= htmlBrowser_LoadFinished;
        }
        /// <summary>
        /// Method to notify that a mouse is released on the HTML Context.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_MouseUp(object sender, MouseEventArgs args)
        {
        }

        /// <summary>
        /// Method to notify that a context menu is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void html_ContextMenu(object sender, ContextMenuEventArgs args)
        {
            args.Cancel = true;
        }

        /// <summary>
        /// Sets the selected tab to the requested help tab, with the given annotations and highlight terms.  If null
        /// is passed in for the annotations, then it will reuse whatever annotations are on the page currently -- 
        /// which will be the case when the search hits table of contents is being used to navigate around.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="title"></param>
        /// <param name="hexColor"></param>
        /// <param name="annotations"></param>
        /// <param name="addTabHistory"></param>
        /// <param name="highlightTerms"></param>
        /// <param name="highlightWholeWordsOnly"></param>
        /// <param name="graphicLocation"></param>
        /// <param name="anchor"></param>
        /// <param name="callPageLeave"></param>
        public void SetHtmlTab(string fullPath, string title, string hexColor, string annotations = null, bool addTabHistory = true, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false, string graphicLocation = null, string anchor = null, bool callPageLeave = true, string[] pageAnnotations = null)
        {
            HtmlTabsModel model = GetModelFromTab(this.SelectedTab);

            // Web addresses are navigated directly, with no annotations, highlighting or footer.
            // An empty title falls back to the URL.
            if (fullPath.StartsWith("http"))
            {
                Navigate(fullPath);
                if (String.IsNullOrEmpty(title))
                {
                    title = fullPath;
                }
            }
            else
            {
                string path = fullPath;

                // A path like "guide/intro.html#setup" splits into path "guide/intro.html" and
                // anchor "setup". An anchor found in the path replaces the anchor argument. Paths
                // without ".html" before the '#' are used unchanged.
                Match match = Regex.Match(fullPath, @"(.+\.html)\#(.+)", RegexOptions.Singleline);
                if (match.Success)
                {
                    path = match.Groups[1].Value;
                    anchor = match.Groups[2].Value;
                }
                
                string html = BuildHtmlForPage(model, path, hexColor, graphicLocation, annotations, highlightTerms,
                    highlightWholeWordsOnly, anchor, model.BackwardBinding, model.ForwardBinding, pageAnnotations);

                // The help root is the base URL, so relative links and resources in the generated
                // page resolve against it.
                SetHtml(html, TOCModel.BASE_HELP_PATH, callPageLeave, anchor);
            }

            // History stores fullPath with any anchor, which Highlight later splits on '#'.
            if (addTabHistory)
            {
                model.AddHistoryPage(fullPath);
            }

            SetTitle(title);
        }

        private string BuildHtmlForPage(HtmlTabsModel model, string filePath, string backgroundColor,
            string graphicLocation, string annotations, List<string> highlightTerms, bool highlightWholeWordsOnly,
            string anchor, TreeViewBinding previousBinding, TreeViewBinding nextBinding, string[] pageAnnotations = null)
        {
            DynamicSettings settings = new DynamicSettings();

            // The colour and watermark are stored on the model so Highlight can rebuild the same
            // page later without the caller passing them again.
            model.BackgroundColor = backgroundColor;
            model.WatermarkImage = graphicLocation;
            // The field is replaced by its SetFilePath form, so later uses read the converted
            // path.
            this.graphicsPath = HelpViewerPath.SetFilePath(graphicsPath);

            HtmlAgilityPack.HtmlDocument document = null;

            // When help is not installed for this path, the help-not-installed page is loaded
            // instead of the requested one. PAGENOTFOUND is the fallback for either case.
            if (!HtmlGenerator.IsHelpInstalled(TOCModel.BASE_HELP_PATH, filePath))
            {
                document = HtmlGenerator.CreateHtmlDocumentFromFile(
                        TOCModel.BASE_HELP_PATH,
                        StaticPage.HELP_NOT_INSTALLED.RelativePath,
                        StaticPage.PAGENOTFOUND.RelativePath,
                        settings.JavaScriptRoot, settings.CSSRoot);
            }
            else
            {
                document = HtmlGenerator.CreateHtmlDocumentFromFile(
                        TOCModel.BASE_HELP_PATH,
                        filePath,
                        StaticPage.PAGENOTFOUND.RelativePath,
                        settings.JavaScriptRoot, settings.CSSRoot);
            }

            // Annotations and theme are applied before highlighting. The footer comes last because
            // it needs the hit count that HighlightText returns.
            HtmlGenerator.SetAnnotationsOnPage(document, annotations, HelpViewerControlStrings.AddPageLevelAnnotation, HelpViewerControlStrings.PageLevelAnnotations, this.graphicsPath, pageAnnotations);
            HtmlGenerator.ApplyThemeToHtml(document, backgroundColor, settings.GraphicsPath + graphicLocation);
            model.HighlightTerms = highlightTerms;
            model.HighlightWholeWordsOnly = highlightWholeWordsOnly;
            model.MaxHighlightTerms = Highlighter.HighlightText(document, highlightTerms, anchor, highlightWholeWordsOnly);
            model.SearchTerms = highlightTerms;

            // CurrentHighlightTerm is 1-based, and -1 means the page has no hits. For example, 3
            // hits give a current term of 1 within the range 1..3.
            if (model.MaxHighlightTerms > 0)
            {
                model.CurrentHighlightTerm = 1;
            }
            else
            {
                model.CurrentHighlightTerm = -1;
            }

            HtmlGenerator.AddFooter(document, model.MaxHighlightTerms, highlightTerms,
                previousBinding, nextBinding,
                HelpViewerControlStrings.PreviousHit, HelpViewerControlStrings.NextHit,
                HelpViewerControlStrings.NoMatchesFound, HelpViewerControlStrings.HitsFound,
                HelpViewerControlStrings.FindInPage, HelpViewerControlStrings.Previous, HelpViewerControlStrings.Next, this.graphicsPath);

            return document.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Method to set the html for the given page
        /// </summary>
        /// <param name="html"></param>
        /// <param name="baseUrl"></param>
        /// <param name="callPageLeave"></param>
        /// <param name="anchor"></param>
        private void SetHtml(string html, string baseUrl, bool callPageLeave, string anchor)
        {
            WebBrowser htmlBrowser = this.SelectedTab.Control as WebBrowser;

            if (htmlBrowser == null)
                return;

            // Marshals to the browser's thread. The return keeps the HTML from being set twice.
            if (htmlBrowser.InvokeRequired)
            {
                htmlBrowser.Invoke(new SetHtmlHandler(SetHtml), new object[] { html, baseUrl, callPageLeave, anchor });
                return;
            }

            // The outgoing page's annotations must be read from the browser's current Html before
            // SetHtml replaces it.
            if (callPageLeave)
            {
                CallPageLeave(this.SelectedTab);
            }

            if (!String.IsNullOrEmpty(anchor))
            {
                this.ScrollToAnchorAfterLoadFinished(anchor);
            }

            this.ScrollToAnchorAfterLoadFinished(anchor);

            htmlBrowser.DataObjects.Add(QtWebChannelHelper.CreateHelpPageDataObject(this.webBrowser_ActionSelected));
            htmlBrowser.SetHtml(html, HelpViewerPath.SetFilePath(baseUrl));
        }
        /// <summary>
        /// Method to navigate to the given path
        /// </summary>
        /// <param name="path"></param>
        private void Navigate(string path)
        {
            WebBrowser htmlBrowser = this.SelectedTab.Control as WebBrowser;

            if (htmlBrowser == null)
                return;

            if (htmlBrowser.InvokeRequired)
            {
                htmlBrowser.Invoke(new NavigateHandler(Navigate), new object[] { path });
                return;
            }

            htmlBrowser.Navigate(path);
        }
        /// <summary>
        /// Method to set the title of the Tab
        /// </summary>
        /// <param name="title"></param>
        private void SetTitle(string title)
        {
            Tab2 selectedTab = this.SelectedTab;
            // Titles over 15 characters are cut to 15 plus "...". For example, "Installation
            // Overview" shows as "Installation Ov...". The tooltip keeps the full title. A null or
            // empty title shows the NewTab string.
            string subTitle = title != null && title.Length > 15 ? title.Substring(0, 15) + "..." : title;
            selectedTab.Text = String.IsNullOrEmpty(subTitle) ? HelpViewerControlStrings.NewTab : subTitle;
            selectedTab.ToolTipText = String.IsNullOrEmpty(title) ? HelpViewerControlStrings.NewTab : title;
        }

        /// <summary>
        /// Method to scroll to anchor after load is finished
        /// </summary>
        /// <param name="anchor"></param>
        public void ScrollToAnchorAfterLoadFinished(string anchor)
        {
            // Stores the anchor for the next finished load of the selected browser. Nothing is
            // scrolled if the selected tab holds no WebBrowser.
            scrollToAnchor = anchor;

            WebBrowser htmlBrowser = this.SelectedTab.Control as WebBrowser;

            if (htmlBrowser == null)
                return;

            htmlBrowser.LoadFinished += htmlBrowser_LoadFinished;
        }
        /// <summary>
        /// Method to refresh the style of the component
        /// </summary>
        public void RefreshSize()
        {
            Size current = this.Size;
            // A one-pixel change and restore forces a relayout. The final size equals the starting
            // size.
            this.Size = new Size(current.Width + 1, current.Height + 1);
            this.Size = current;
        }
        /// <summary>
        /// Method to Close all tabs of HTML Tab
        /// </summary>
        public void CloseAllTabs()
        {
            if (this.Tabs.Count > 0)
            {
                // Tabs are removed from the end so the indexes still to be visited stay valid.
                // Only the selected tab gets PageLeave, because every hidden tab already reported
                // its annotations when its browser became invisible.
                for (int i = this.Tabs.Count - 1; i >= 0; i--)
                {
                    Tab2 item = this.Tabs[i];
                    if (item.Selected)
                        CallPageLeave(item);
                    this.Tabs.RemoveAt(i);
                }
            }

            // Raised even when no tabs were removed.
            if (this.OnAllTabsClosed != null)
                this.OnAllTabsClosed(this);
        }

        /// <summary>
        /// Method to get the annotations from HTML
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="annotationJSON"></param>
        /// <returns></returns>
        private bool TryGetAnnotationJSON(WebBrowser browser, out string annotationJSON)
        {
            // Returns false with "" for a null browser, and false when the page Html yields no
            // annotations.
            annotationJSON = "";
            if (browser == null)
                return false;
            annotationJSON = HtmlGenerator.GetAnnotationsFromHtml(browser.Html);
            if (annotationJSON == null)
                return false;
            return true;

        }

        /// <summary>
        /// Method to close the given tab
        /// </summary>
        /// <param name="tab"></param>
        public void CloseTab(Tab2 tab = null)
        {
            // A null tab means the selected tab. A tab not in this control is ignored.
            if (tab == null)
            {
                tab = this.SelectedTab;
            }
            if (this.Tabs.IndexOf(tab) == -1)
                return;
            // A hidden tab already sent its annotations when it lost visibility, so only the
            // visible one is read here.
            if (tab.Selected)
                CallPageLeave(tab);
            this.Tabs.Remove(tab);

            // OnAllTabsClosed fires only when the last tab goes, not on every close.
            if (this.Tabs.Count == 0 && this.OnAllTabsClosed != null)
                this.OnAllTabsClosed(this);
        }

        /// <summary>
        /// Method to close other tabs except the given tab
        /// </summary>
        /// <param name="tab"></param>
        public void CloseOtherTabs(Tab2 tab = null)
        {
            // A null tab means the selected tab. A tab not in this control leaves every tab open.
            if (tab == null)
            {
                tab = this.SelectedTab;
            }
            int indOfThisTabd = this.Tabs.IndexOf(tab);

            if (indOfThisTabd == -1)
                return;

            // Walking backwards keeps indOfThisTabd valid, because every tab removed before the
            // loop reaches it sits at a higher index. For example, with four tabs and index 1
            // kept, the loop removes 3 and 2, skips 1, then removes 0. No PageLeave is raised
            // here, and OnAllTabsClosed is not raised because one tab always remains.
            for (int i = this.Tabs.Count - 1; i >= 0; i--)
            {
                tab = this.Tabs[i];
                if (i != indOfThisTabd)
                    this.Tabs.Remove(tab);
            }
        }

        /// <summary>
        /// Method to notify when page is leaving 
        /// </summary>
        public void CallPageLeave()
        {
            CallPageLeave(this.SelectedTab);
        }

        /// <summary>
        /// Method to notify when page is leaving
        /// </summary>
        /// <param name="tab"></param>
        private void CallPageLeave(Tab2 tab)
        {
            WebBrowser webBrowser = tab.Control as WebBrowser;

            CallPageLeave(webBrowser);
        }

        /// <summary>
        /// Method to notify when page is leaving
        /// </summary>
        /// <param name="browser"></param>
        private void CallPageLeave(WebBrowser browser)
        {

            // Nothing is raised without a listener, a browser, a model and annotations readable
            // from the page. The location is null when history is empty.
            if (PageLeave != null && browser != null)
            {
                string annotationJSON;

                HtmlTabsModel model = browser.Tag as HtmlTabsModel;

                if ((model != null) && TryGetAnnotationJSON(browser, out annotationJSON))
                {
                    PageLeave(browser, (model.Count > 0) ? model.Current : null, annotationJSON);
                }
            }
        }

        /// <summary>
        /// Method to add search tab
        /// </summary>
        /// <param name="searchResultBrowser"></param>
        public void AddSearchTab(SearchResultBrowser searchResultBrowser)
        {
            // Search tabs start at the shared zoom, like help tabs.
            searchResultBrowser.ZoomFactor = zoomFactor;
            // The search term is cut with the same 15-character rule as page titles and prefixed
            // with the SearchTab string.
            string subTitle = searchResultBrowser.SearchTerm != null && searchResultBrowser.SearchTerm.Length > 15 ? searchResultBrowser.SearchTerm.Substring(0, 15) + "..."
                   : searchResultBrowser.SearchTerm;

            Tab2 tab = new Tab2(HelpViewerControlStrings.SearchTab + subTitle)
            {
                Control = searchResultBrowser,
                ToolTipText = String.Format(HelpViewerControlStrings.SearchResultsFor, searchResultBrowser.SearchTerm),
                ShowCloseButton = true
            };
            this.Tabs.Add(tab);
            this.SelectedTab = tab;
        }

        /// <summary>
        /// Method to check for Search results
        /// </summary>
        public bool IsCurrentTabASearchResultsTab
        {
            get
            {
                if (this.SelectedTab.Control is SearchResultBrowser)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Method to move to previous page
        /// </summary>
        /// <returns></returns>
        public string MovePrev()
        {
            // Only moves the history position and returns the new location. The caller loads the
            // page.
            HtmlTabsModel model = GetModelFromTab(this.SelectedTab);
            model.MovePrev();
            return model.Current;

        }

        /// <summary>
        /// Method to move to next page
        /// </summary>
        /// <returns></returns>
        public string MoveNext()
        {
            HtmlTabsModel model = GetModelFromTab(this.SelectedTab);
            model.MoveNext();
            return model.Current;

        }

        /// <summary>
        /// Method to Get the Next highlight 
        /// </summary>
        /// <returns></returns>
        public int GetNextHighlight()
        {
            HtmlTabsModel model = GetModelFromTab(this.SelectedTab);
            if (model.MaxHighlightTerms <= 0)
            {
                return -1;
            }
            // Wraps around: with 3 hits the sequence is 1, 2, 3, 1. Returns -1 when the page has
            // no hits.
            if (model.CurrentHighlightTerm < model.MaxHighlightTerms)
            {
                model.CurrentHighlightTerm++;
            }
            else
            {
                model.CurrentHighlightTerm = 1;
            }
            return model.CurrentHighlightTerm;
        }

        /// <summary>
        /// Method to Get the Previous highlight
        /// </summary>
        /// <returns></returns>
        public int GetPreviousHighlight()
        {
            HtmlTabsModel model = GetModelFromTab(this.SelectedTab);
            if (model.MaxHighlightTerms <= 0)
            {
                return -1;
            }
            // Wraps around: with 3 hits the sequence is 1, 3, 2, 1. Returns -1 when the page has
            // no hits.
            if (model.CurrentHighlightTerm <= 1)
            {
                model.CurrentHighlightTerm = model.MaxHighlightTerms;
            }
            else
            {
                model.CurrentHighlightTerm--;
            }
            return model.CurrentHighlightTerm;
        }

        /// <summary>
        /// Method to Highlight results
        /// </summary>
        /// <param name="highlightTerms"></param>
        /// <param name="highlightWholeWordsOnly"></param>
        /// <param name="previousBinding"></param>
        /// <param name="nextBinding"></param>
        /// <param name="pageAnnotations"></param>
        public void Highlight(List<string> highlightTerms, bool highlightWholeWordsOnly, TreeViewBinding previousBinding, TreeViewBinding nextBinding, string [] pageAnnotations)
        {
            // Rebuilds the current page with new highlight terms. It keeps the annotations now on
            // the page and uses "{}" when none can be read. History and PageLeave are left
            // untouched.
            WebBrowser htmlBrowser = this.SelectedTab.Control as WebBrowser;

            if (htmlBrowser == null)
                return;

            HtmlTabsModel model = htmlBrowser.Tag as HtmlTabsModel;

            if (model == null)
                return;

            string anchor = String.Empty;
            string filePath = model.Current;

            // "a.html#sec" gives file "a.html" and anchor "sec". Anything after a second '#' is
            // ignored.
            if (model.Current.Contains("#"))
            {
                string[] paths = model.Current.Split('#');

                filePath = paths[0];
                anchor = paths[1];
            }

            string annotationJSON;
            if (!TryGetAnnotationJSON(htmlBrowser, out annotationJSON))
            {
                annotationJSON = "{}";
            }

            string html = this.BuildHtmlForPage(model, filePath, model.BackgroundColor, model.WatermarkImage,
                annotationJSON, highlightTerms, highlightWholeWordsOnly, anchor, previousBinding, nextBinding, pageAnnotations);

            // Subscribed before SetHtml so the load cannot finish unobserved. The handler scrolls
            // to the first hit once and then unsubscribes.
            htmlBrowser.LoadFinished += htmlBrowser_LoadFinished_ScrollToHighlight1;
            htmlBrowser.SetHtml(html, HelpViewerPath.SetFilePath(TOCModel.BASE_HELP_PATH));
        }

        /// <summary>
        /// Method to notify that the HTML load is reached its end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void htmlBrowser_LoadFinished_ScrollToHighlight1(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            WebBrowser htmlBrowser = sender as WebBrowser;

            if (htmlBrowser == null)
                return;

            // Highlight1 is the element id the scroll targets, so the view jumps to the first hit
            // after a rebuild.
            htmlBrowser.WebPage.RunJavaScript("scrollToId('Highlight1');");

            htmlBrowser.LoadFinished -= htmlBrowser_LoadFinished_ScrollToHighlight1;
        }

        /// <summary>
        /// Method to Reset the Zoom to default factor
        /// </summary>
        public void ResetZoom()
        {
            // Resets every tab to 1.0, including search result tabs, without raising any zoom
            // event.
            zoomFactor = 1.0f;

            foreach(Tab2 item in this.Tabs)
            {
                if (item.Control is WebBrowser)
                    (item.Control as WebBrowser).ZoomFactor = zoomFactor;
                else if (item.Control is SearchResultBrowser)
                    (item.Control as SearchResultBrowser).ZoomFactor = zoomFactor;
            }
        }
        /// <summary>
        /// Method to try to change the zoom factor
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="currentZoomFactor"></param>
        /// <returns></returns>
        public bool TryZoom(float factor, out float currentZoomFactor)
        {
            // A change is accepted only if the result stays above ZOOM_INCREMENT. Stepping down by
            // one increment from 2 × ZOOM_INCREMENT is refused, so zoom never reaches one
            // increment or less. currentZoomFactor always carries the factor in force afterwards.
            if (zoomFactor + factor > ZoomConstants.ZOOM_INCREMENT)
            {
                zoomFactor += factor;

                foreach (Tab2 item in this.Tabs)
                {
                    if (item.Control is WebBrowser)
                        (item.Control as WebBrowser).ZoomFactor = zoomFactor;
                    else if (item.Control is SearchResultBrowser)
                        (item.Control as SearchResultBrowser).ZoomFactor = zoomFactor;
                }

                currentZoomFactor = zoomFactor;

                return true;
            }
            currentZoomFactor = zoomFactor;
            return false;
        }
    }
}
