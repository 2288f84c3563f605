/*
 * Builds and drives the help viewer's main window: a left pane with table-of-contents and
 * advanced-search tabs, a right pane of page and search-result tabs, menus, toolbars and a
 * breadcrumb bar. The constructor lays out the panes and wires the tab and search events, but the
 * menus, toolbars and breadcrumb control only come into being in AddListener, which also stores
 * the WindowController, so AddListener must run before any page is set. Navigation funnels through
 * the SetCurrentPage overloads, which resolve a path to a TOC binding, a static page, a bare
 * internal path or an external link, load it into the selected tab and resync buttons, menus, TOC
 * highlight and breadcrumb. Search, history, favorites and annotations are handed to the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.UI.Toolkit;
using NewGenViewerMVC.Views.Controllers;
using System.Diagnostics;
using NewGenViewerMVC.Models;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.UI.Toolkit.WebBrowser;
using Melmedex.UI.Toolkit.WindowManager;
using System.IO;
using NewGenViewerMVC.Data;
using System.Text;
using NewGenViewerMVC.Controls;
using InternetConnector;
using HelpViewer.ToolkitExtensions;
using HelpViewer.Lib;
using Melmedex.Utilities;

namespace NewGenViewerMVC.Views.Views
{
    /// <summary>
    /// The window view shell
    /// </summary>
    public class WindowView : IView
    {
        /// <summary>
        /// default path to icons
        /// </summary>
        private string GraphicsPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + @"Graphics" + Path.DirectorySeparatorChar;

        /// <summary>
        /// back toolbar button
        /// </summary>
        private ToolBarButton btnBack;
        /// <summary>
        /// forward button
        /// </summary>
        private ToolBarButton btnForward;
        /// <summary>
        /// home button
        /// </summary>
        private ToolBarButton btnHome;
        /// <summary>
        /// print button
        /// </summary>
        private ToolBarButton btnPrint;
        /// <summary>
        /// search button
        /// </summary>
        private ToolBarButton btnSearch;
        /// <summary>
        /// toolbar search list
        /// </summary>
        private HelpViewerToolBarComboBox btnSearchList;
        /// <summary>
        /// breadcrumb control, used to display breadcrumb menus
        /// </summary>
        private BreadCrumbControl bcControl;
        /// <summary>
        /// table of contents control
        /// </summary>
        private TableOfContentsControl tocControl;
        /// <summary>
        /// advanced search control
        /// </summary>
        private AdvancedSearchControl advancedSearchControl;
        /// <summary>
        /// contents tab control
        /// </summary>
        private TabsControl contentTabsControl;
        /// <summary>
        /// menu tab control
        /// </summary>
        private TabControl2 menuTabsControl;
        /// <summary>
        /// application's main window
        /// </summary>
        public Melmedex.UI.Toolkit.Window Window { get; private set; }
        /// <summary>
        /// window controller
        /// </summary>
        private Controllers.WindowController controller;

        /// <summary>
        /// toolkit window managet for organizing panes
        /// </summary>
        private WindowManager windowManager;
        /// <summary>
        /// left pane
        /// </summary>
        private Pane leftPane;
        /// <summary>
        /// content pane
        /// </summary>
        private Pane tabsPane;
        /// <summary>
        /// view layout
        /// </summary>
        private Layout layout;


        /// <summary>
        /// configuration menu
        /// </summary>
        private ConfigurationMenu configurationMenu;
        /// <summary>
        /// file menu
        /// </summary>
        private FileMenu fileMenu;
        /// <summary>
        /// history menu
        /// </summary>
        private HistoryMenu histMenu;
        /// <summary>
        /// favorites menu
        /// </summary>
        private FavoritesMenu favMenu;
        /// <summary>
        /// search menu
        /// </summary>
        private SearchMenu searchMenu;
        /// <summary>
        /// help menu
        /// </summary>
        private HelpMenu helpMenu;

        /// <summary>
        /// stores all child windows currently open
        /// </summary>
        private List<Melmedex.UI.Toolkit.Window> children = new List<Melmedex.UI.Toolkit.Window>();

        /// <summary>
        /// Passed as the version argument to LaunchBrowser.GetURL and
        /// HelpViewerMode.GetInternetDocRoot when a page URL is copied.
        /// </summary>
        private const string Version = "261";

        /// <summary>
        /// Starts as "en-us" and is replaced by the constructor argument; used only when building a
        /// copied page URL.
        /// </summary>
        private string language = "en-us";

        /// <summary>
        /// Position for dialogs opened from the main window, offset 20 pixels right and down: a
        /// window at (100, 50) gives (120, 70). Used by ShowRemoveFavoritesDialogue.
        /// </summary>
        public Melmedex.UI.Toolkit.Drawing.Point ChildLocation
        {
            get
            {
                return new Melmedex.UI.Toolkit.Drawing.Point(Window.Location.X + 20, Window.Location.Y + 20);
            }
        }
        /// <summary>
        /// gets the location of the application
        /// </summary>
        public Melmedex.UI.Toolkit.Drawing.Point Location
        {
            get
            {
                return Window.Location;
            }
        }
        /// <summary>
        /// gets or sets whether or not the back button is enabled
        /// </summary>
        public bool BackButtonEnabled
        {
            set
            {
                btnBack.Enabled = value;
            }
        }
        /// <summary>
        /// gets or sets whether or not the forward button is enabled
        /// </summary>
        public bool ForwardButtonEnabled
        {
            set
            {
                btnForward.Enabled = value;
            }
        }
        /// <summary>
        /// gets or sets whether or not the home button is enabled
        /// </summary>
        public bool HomeButtonEnabled
        {
            set
            {
                btnHome.Enabled = value;
            }
        }
        /// <summary>
        /// gets or sets whether or not the favorites menu is enabled
        /// </summary>
        public bool FavoritesMenuEnabled
        {
            set
            {
                favMenu.Enabled = value;
            }
        }
        /// <summary>
        /// gets or sets whether or not the toc is in a filtered state
        /// </summary>
        public bool IsTOCFiltered
        {
            get { return configurationMenu.IsTOCFiltered; }
            set
            {
                configurationMenu.IsTOCFiltered = value;
            }
        }

        /// <summary>
        /// gets or sets the current page path
        /// </summary>
        public string CurrentPage
        {
            get
            {
                // Each page tab keeps its HtmlTabsModel in its control's Tag. A tab whose Tag
                // holds something else, such as a search-results tab, yields null here instead of
                // a path.
                HtmlTabsModel model = contentTabsControl.SelectedTab.Control.Tag as HtmlTabsModel;
                if (model == null)
                {
                    return null;
                }
                return model.Current;
            }
        }
        /// <summary>
        /// gets or sets whether the show table of contents button is enabled
        /// </summary>
        public bool ShowTableOfContentsEnabled
        {
            get { return configurationMenu.ShowTableOfContentsEnabled; }
            set
            {
                configurationMenu.ShowTableOfContentsEnabled = value;
            }
        }
        /// <summary>
        /// gets or sets whether the hide filtered topics button is enabled
        /// </summary>
        public bool HideFilteredTopicsEnabled
        {
            get { return configurationMenu.HideFilteredTopicsEnabled; }
            set
            {
                configurationMenu.HideFilteredTopicsEnabled = value;
            }
        }

        /// <summary>
        /// constructs the window view
        /// </summary>
        public WindowView(Size minimumSize, Size defaultSize, string _language)
        {
            // Stored before any control is built; it is read later only by
            // control_OnCopyPageURLClicked.
            language = _language;
            Window = new Melmedex.UI.Toolkit.Window()
            {
                Text = "Melmedex Help Viewer",
                Location = new Melmedex.UI.Toolkit.Drawing.Point(20, 20),
                Size = defaultSize
            };
            // The icon is loaded from the Graphics folder beside the executable, the same folder
            // GraphicsPath points to for toolbar images.
            Window.Icon = new Melmedex.UI.Toolkit.Drawing.Icon(GraphicsPath + "MELMEDEX_HELP.png");
            windowManager = new WindowManager()
            {
                MinimumSize = minimumSize,
                Size = defaultSize
            };

            //create menu controls
            menuTabsControl = new TabControl2()
            {
                MinimumSize = new Melmedex.UI.Toolkit.Drawing.Size(250, Window.MinimumSize.Height)
            };

            tocControl = new TableOfContentsControl();
            tocControl.SelectedItemChanged += new TableOfContentsControl.OnSelectedItemChanged(tocControl_SelectedItemChanged);
            // Zooming from the TOC goes through the same Zoom method as the page tabs, so the TOC
            // font and the pages stay at one scale.
            tocControl.OnZoomChanged += (float zoom) => Zoom(zoom);

            Tab2 tocTab = new Tab2(HelpViewerViewStrings.TableOfContents);
            tocTab.Control = tocControl;

            // Starts with no saved settings and a default SearchSettings; real settings arrive
            // later through SetSearchSettings or when a search tab is selected.
            advancedSearchControl = new AdvancedSearchControl(new List<SearchSettings>(), new SearchSettings());
            advancedSearchControl.AssistedSearchClicked += new AdvancedSearchControl.OnAssistedSearchClicked(advancedSearchControl_AssistedSearchClicked);
            advancedSearchControl.SearchClicked += new AdvancedSearchControl.OnSearchClicked(advancedSearchControl_SearchClicked);
            advancedSearchControl.SaveSearchSettingsClicked += new AdvancedSearchControl.OnSaveSearchSettingsClicked(advancedSearchControl_SaveSearchSettingsClicked);
            advancedSearchControl.SuggestionsRequested += new AdvancedSearchControl.OnSuggestionsRequested(advancedSearchControl_SuggestionsRequested);

            Tab2 advancedSearchTab = new Tab2(HelpViewerViewStrings.AdvancedSearch);
            advancedSearchTab.Control = advancedSearchControl;


            // The order of these two Adds matters: SetDisplayType, FocusAdvancedSearch and
            // ShowSearchTab treat index 0 as the TOC tab and index 1 as the advanced-search tab.
            menuTabsControl.Tabs.Add(tocTab);
            menuTabsControl.Tabs.Add(advancedSearchTab);
            menuTabsControl.SelectedIndex = 0;

            // HorizontalScaleOnResize is false so that resizing the window widens the content pane
            // and leaves the left pane's width alone.
            leftPane = new Pane("LEFT", windowManager)
            {
                HorizontalScaleOnResize = false,
                ShowHeader = false
            };
            leftPane.AddControl(menuTabsControl, null);




            //create content controls
            contentTabsControl = new TabsControl(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + @"Graphics" + Path.DirectorySeparatorChar)
            {
                AllowTabReorder = true
            };
            // These handlers read the controller field when they fire. It is null until
            // AddListener runs, so the events must not fire before then.
            contentTabsControl.BookmarkRequested += (HtmlTabsModel b) =>
            {
                controller.AddCurrentPageToFavorites();
            };
            contentTabsControl.NewTabRequested += (object sender, string link) =>
            {
                CreateNewTab(link);
            };
            // Find-in-page passes the selected tab's previous and next TOC bindings and page
            // location along with the text, so the controller can highlight the terms and the tab
            // keeps its neighbours.
            contentTabsControl.FindInPageRequested += (string text) =>
            {
                controller.Highlight(text, contentTabsControl.SelectedTabDetails.BackwardBinding, contentTabsControl.SelectedTabDetails.ForwardBinding, contentTabsControl.SelectedTabDetails.PageLocation);
            };
            contentTabsControl.ContextMenuBackClick += tabsControl_ContextMenuBackClick;
            contentTabsControl.ContextMenuForwardClick += tabsControl_ContextMenuForwardClick;
            contentTabsControl.LinkSelected += tabsControl_LinkSelected;
            contentTabsControl.SelectedTabChanged += tabsControl_SelectedTabChanged;
            contentTabsControl.PageLeave += tabsControl_PageLeave;
            contentTabsControl.RequestUpdatedAnnotations += tabsControl_RequestUpdatedAnnotations;
            contentTabsControl.OnCopyPageIDClicked += control_OnCopyPageIDClicked;
            contentTabsControl.OnCopyURLClicked += control_OnCopyPageURLClicked;
            contentTabsControl.OnGoToUniquePageIDClicked += control_OnGoToUniquePageIDClicked;
            // When the last tab closes a fresh tab showing the introduction page is opened, so the
            // content pane always has a page tab.
            contentTabsControl.OnAllTabsClosed += (object sender) =>
            {
                CreateNewTab();
            };
            contentTabsControl.OnPrintClicked += (object sender) =>
            {
                PrintPage();
            };
            contentTabsControl.PreviousHighlightSelected += (object sender) =>
            {
               ScrollToPrevHighlight();
            };
            contentTabsControl.NextHighlightSelected += (object sender) =>
            {
                ScrollToNextHighlight();
            };
            contentTabsControl.OnZoomChanged += (float zoom) =>
            {
                Zoom(zoom);
            };
            contentTabsControl.OnZoomReset += () =>
            {
                ResetZoom();
            };
            // The annotation is saved only when the dialog returns OK. ReloadAnnotations then
            // reloads the page so the new note appears and the scroll position is kept.
            contentTabsControl.AddPageLevelAnnotation += (object sender) =>
            {
                AddPageAnnotationDialog addDlg = new AddPageAnnotationDialog();
                if(addDlg.ShowDialog(Window) == DialogResult.OK)
                {
                    controller.SavePageAnnotations(contentTabsControl.SelectedTabDetails.PageLocation, new string[] { addDlg.Annotation });
                    ReloadAnnotations();
                }
            };
            // Only one manage dialog per page location: if a child window already manages this
            // page it is brought forward and no second one opens.
            contentTabsControl.ManagePageAnnotation += (object sender) =>
            {
                TabDetails details = contentTabsControl.SelectedTabDetails;
                Melmedex.UI.Toolkit.TreeNode node = tocControl.SelectedNode;
                string breadCrumb = GenerateBreadcrumb(node);

                foreach(Melmedex.UI.Toolkit.Window item in children)
                {
                    if(item is ManagePageAnnotations)
                    {
                        ManagePageAnnotations existingManage = item as ManagePageAnnotations;
                        if(existingManage.PageLocation == details.PageLocation)
                        {
                            existingManage.BringToFront();
                            return;
                        }
                    }
                }
                // The dialog is centred on the main window. For a window at X 100 and 800 wide,
                // with a dialog 400 wide, X is 100 + 400 - 200 = 300; Y is worked out the same
                // way.
                ManagePageAnnotations manageDlg = new ManagePageAnnotations(breadCrumb, details.PageLocation, controller.GetPageAnnotations(details.PageLocation));
                manageDlg.UpdatedAnnotationRequested += manage_UpdatedAnnotationRequested;
                manageDlg.Location = new Point(Window.Location.X + Window.Size.Width / 2 - manageDlg.Width / 2, Window.Location.Y + Window.Size.Height / 2 - manageDlg.Height / 2);
                manageDlg.Show();

                // Registering the dialog as a child lets the duplicate check above find it and
                // lets Hide hide it along with the main window.
                AddChildWindow(manageDlg);
            };

            tabsPane = new Pane("Display", windowManager)
            {
                ShowHeader = false
            };
            tabsPane.AddControl(contentTabsControl, null);


            // add controls to window
            layout = windowManager.CreateNewLayout("Viewer");
            layout.Add(leftPane, null, WindowDockLocation.Left);
            layout.Add(tabsPane, leftPane, WindowDockLocation.Right);

            Window.Add(windowManager);

            Window.StatusBar.ShowGrip = false;
            // The layout is activated only after both panes are docked and the manager is in the
            // window, so the first layout pass sees the full arrangement.
            windowManager.ActivateLayout("Viewer");
            UpdateAll();


           
        }



        /// <summary>
        /// The manage dialog sends the whole edited list for one page; it is saved as an array and
        /// the open page is reloaded to show the change.
        /// </summary>
        private void manage_UpdatedAnnotationRequested(object sender, string pageLocation, List<string> annotationList)
        {
            controller.SavePageAnnotations(pageLocation, annotationList.ToArray());
            ReloadAnnotations();
        }

        /// <summary>
        /// Returns whatever list the controller gives for the typed text; the advanced search
        /// control shows it as suggestions.
        /// </summary>
        private List<string> advancedSearchControl_SuggestionsRequested(string text)
        {
            return controller.GetSearchSuggestions(text);
        }

        private void advancedSearchControl_SaveSearchSettingsClicked(object sender, SaveSettingsEventArgs args)
        {
            // The settings are stored as the default first, and the confirmation box is shown
            // after that.
            controller.SetDefaultSearchSettings(args.SearchSettings);
            controller.ShowMessageBox(HelpViewerViewStrings.DefaultSearchSettingsSaved, HelpViewerViewStrings.Success, MessageBoxType.Informational, MessageBoxButtons.OK);
        }

        /// <summary>
        /// A command search replaces the physics, topic and book filters with one book filter for
        /// the command-reference book, whatever filters the user had set.
        /// </summary>
        private void advancedSearchControl_SearchClicked(object sender, SearchEventArgs args)
        {
           if(args.MAPDLCommandSearch)
            {
                args.SearchSettings.FilteredPhysics = new List<string>();
                args.SearchSettings.FilteredTopics = new List<string>();
                args.SearchSettings.FilteredBooks = new SerializableDictionary<string, List<string>>();
                args.SearchSettings.FilteredBooks.Add(TOCModel.MAPDL_COMMAND_REFERENCE_BOOK.Key, new List<string>() { TOCModel.MAPDL_COMMAND_REFERENCE_BOOK.Value });

                // FilteredBooks was just rebuilt with the command-reference key alone, so
                // ContainsKey is true only when the problems book shares that key; its value is
                // then added to the existing list instead of adding a duplicate key, which Add
                // would reject.
                if(args.IncludeVMProblems)
                {
                    if(!args.SearchSettings.FilteredBooks.ContainsKey(TOCModel.MAPDL_VM_PROBLEMS_BOOK.Key))
                    {
                        args.SearchSettings.FilteredBooks.Add(TOCModel.MAPDL_VM_PROBLEMS_BOOK.Key, new List<string>() { TOCModel.MAPDL_VM_PROBLEMS_BOOK.Value });
                    }
                    else
                    {
                        args.SearchSettings.FilteredBooks[TOCModel.MAPDL_VM_PROBLEMS_BOOK.Key].Add(TOCModel.MAPDL_VM_PROBLEMS_BOOK.Value);
                    }
                }
            }
            controller.Search(args.SearchTerm, args.SearchSettings);
        }

        /// <summary>
        /// The dialog's must, might and can't terms are turned by the controller into one boolean
        /// query, which is placed in the search box without running a search.
        /// </summary>
        private void advancedSearchControl_AssistedSearchClicked(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            AssistedSearchDialog dlg = new AssistedSearchDialog();
            if (dlg.ShowDialog(Window) == DialogResult.OK)
            {
                advancedSearchControl.SearchTerm = controller.GenerateBooleanQueryFromSimpleText(dlg.MustHaveTerms, dlg.MightHaveTerms, dlg.CantHaveTerms);
                dlg.Hide();
            }
        }
        delegate string ShowSpecifyHelpFilesLocationDialogHandler(string defaultHelpLocation, string currentHelpLocation, string[] languages);


        private void tabsControl_RequestUpdatedAnnotations(WebBrowser browser)
        {
            ReloadAnnotations();
        }

        /// <summary>
        /// The formatted message is used as both the text and the title of the warning box.
        /// </summary>
        public void ShowInvalidHelpCallMessage(string input)
        {
            string message = string.Format(HelpViewerViewStrings.InvalidHelpCallMessage, input);
            ShowMessageBox(message, message, MessageBoxType.Warning, MessageBoxButtons.OK);
        }

        /// <summary>
        /// The page ID is checked against the controller's file-name lookup. An unknown ID shows an
        /// error and returns focus to the dialog, which stays open; a known one opens in a new tab
        /// and closes the dialog.
        /// </summary>
        private void control_OnGoToUniquePageIDClicked(object sender)
        {
            GoToPageIDControl goToPage = new GoToPageIDControl() { Text = HelpViewerViewStrings.GoToPage };
            goToPage.OnClick += (object otherSender, GoToPageIDEventArgs args) =>
            {
                if (controller.FindBindingByFileName(args.PageID).FirstOrDefault() == null)
                {
                    ShowMessageBox(HelpViewerViewStrings.InvalidDocumentationIDMessage, HelpViewerViewStrings.InvalidDocumentationID, MessageBoxType.Error, MessageBoxButtons.OK);
                    goToPage.Focus();
                    return;
                }
                CreateNewTab(args.PageID);
                goToPage.Close();
            };
            goToPage.ShowDialog(Window);
        }

        /// <summary>
        /// The ID comes from the TOC binding behind the breadcrumb's current node. With no node, or
        /// a node whose Tag is not a binding, an information box is shown and the clipboard is left
        /// alone.
        /// </summary>
        private void control_OnCopyPageIDClicked(object sender)
        {
            TreeViewBinding binding;
            if (bcControl.CurrentNode == null || (binding = bcControl.CurrentNode.Tag as TreeViewBinding) == null)
            {
                ShowMessageBox(HelpViewerViewStrings.NoPageLocationMessage, HelpViewerViewStrings.NoPageLocation, MessageBoxType.Informational, MessageBoxButtons.OK);
                return;
            }

            Melmedex.UI.Toolkit.DataObject data = new Melmedex.UI.Toolkit.DataObject();
            data.SetText(binding.BindingID);


            Melmedex.UI.Toolkit.Clipboard.SetDataObject(data);
        }

        /// <summary>
        /// opens an e-mail for documentation feedback
        /// </summary>
        private void control_OnFeedbackClicked(object sender)
        {
            OpenExternally(@"mailto:docfeedback@docs.example?Subject='Doc Feedback'");
        }

        /// <summary>
        /// Opens a link or file outside the viewer: on Unix with xdg-open, with LD_LIBRARY_PATH
        /// cleared for that process; other platforms start it through the shell.
        /// </summary>
        private void OpenExternally(string url)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process p = new Process();
                // .NET applies StartInfo.EnvironmentVariables only when UseShellExecute is false,
                // so this line must stay for the library-path override below to reach xdg-open.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = "";
                p.StartInfo.FileName = "xdg-open";
                // The URL is wrapped in double quotes so that a path containing spaces reaches
                // xdg-open as one argument.
                p.StartInfo.Arguments = "\"" + url + "\"";
                p.Start();
            }
            else
            {
                Process.Start(url);
            }
            
        }

        /// <summary>
        /// Bindings whose ID starts with "help/" get a page URL built from the rest of the ID:
        /// "help/book/page.html" passes "book/page.html" with Version and language. Any other
        /// binding copies only the documentation root URL.
        /// </summary>
        private void control_OnCopyPageURLClicked(object sender)
        {
            TreeViewBinding binding;
            if (bcControl.CurrentNode == null || (binding = bcControl.CurrentNode.Tag as TreeViewBinding) == null)
            {
                ShowMessageBox(HelpViewerViewStrings.NoPageLocationMessage, HelpViewerViewStrings.NoPageLocation, MessageBoxType.Informational, MessageBoxButtons.OK);
                return;
            }

            Melmedex.UI.Toolkit.DataObject data = new Melmedex.UI.Toolkit.DataObject();
           
            if(binding.BindingID.StartsWith("help/"))
            {
                data.SetText(LaunchBrowser.GetURL(Version, binding.BindingID.Substring(5), false, language));
            }
            else
            {
                 data.SetText(HelpViewerMode.GetInternetDocRoot(Version));
            }
           Melmedex.UI.Toolkit.Clipboard.SetDataObject(data);
        }

        /// <summary>
        /// The window removes itself from children when it is about to close, so the list holds
        /// only open windows for Hide and the duplicate check in ManagePageAnnotation.
        /// </summary>
        internal void AddChildWindow(Melmedex.UI.Toolkit.Window window)
        {
            window.BeforeClose += (object o, WindowCloseEventArgs args) =>
             {
                 children.Remove(window);
             };
            children.Add(window);
        }

        /// <summary>
        /// Menus are re-enabled before the null check, so even a null page undoes the disabled
        /// state left by an empty path. A page marked to open in the viewer with a non-http path
        /// goes through the path-and-title overload; anything else opens outside the viewer.
        /// </summary>
        public void SetCurrentPage(StaticPage page, bool addTabHistory = true, bool loadPage = true, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false)
        {
            helpMenu.OptionsEnabled = true;
            configurationMenu.OptionsEnabled = true;
            fileMenu.OptionsEnabled = true;
            searchMenu.Enabled = true;
            if (page == null)
            {
                return;
            }
            if (page.OpenInViewer && !IsExternalURL(page.RelativePath))
            {
                SetCurrentPage(page.RelativePath, page.Title, addTabHistory, loadPage, highlightTerms, highlightWholeWordsOnly);
            }
            else
            {
                OpenExternally(page.RelativePath);
            }

        }

        /// <summary>
        /// Resolution order: a video opens externally; otherwise the path is tried as a binding ID,
        /// then as a binding file name, then as a static page, then as a bare internal page, and
        /// only an http or https path goes to the system handler.
        /// </summary>
        public void SetCurrentPage(string path, bool addTabHistory = true, bool loadPage = true, bool callPageLeave = false, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false)
        {
            if (IsVideo(path))
            {
                LaunchVideo(path);
                return;
            }
            TreeViewBinding binding = controller.FindBindingByID(path).FirstOrDefault();
            if (binding == null)
            {
                binding = controller.FindBindingByFileName(path).FirstOrDefault();
            }
            if (binding != null)
            {
                SetCurrentPage(binding, addTabHistory, callPageLeave, highlightTerms, highlightWholeWordsOnly, loadPage: loadPage);
            }
            else
            {
                // The static-page lookup strips the base help path and one separator:
                // BASE_HELP_PATH + separator + "x.html" is looked up as "x.html".
                StaticPage page = StaticPage.GetStaticPage(path.Replace(TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar, ""));
                if (page != null)
                {
                    SetCurrentPage(page, addTabHistory, loadPage, highlightTerms, highlightWholeWordsOnly);
                }
                else if (!IsExternalURL(path))
                {
                    // The empty string selects the path-and-title overload, so the page loads
                    // without a TOC binding, breadcrumb or book highlight.
                    SetCurrentPage(path, "", addTabHistory, loadPage, highlightTerms, highlightWholeWordsOnly);
                }
                else
                {
                    OpenExternally(path);
                }
            }
        }

        /// <summary>
        /// Main entry for TOC pages. It enables the menus and search, moves a search-results tab
        /// aside, filters and highlights the TOC, records history, gives the tab model its previous
        /// and next bindings, optionally loads the page, then resyncs back, forward and the
        /// breadcrumb.
        /// </summary>
        public void SetCurrentPage(TreeViewBinding binding, bool addTabHistory = true, bool callPageLeave = false, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false, bool loadPage = true, string anchor = null)
        {
            helpMenu.OptionsEnabled = true;
            configurationMenu.OptionsEnabled = true;
            fileMenu.OptionsEnabled = true;
            searchMenu.Enabled = true;
            btnSearch.Enabled = true;

            if (binding == null)
            {
                return;
            }
            // A search-results tab is kept: a new page tab is opened and the page is loaded there
            // instead.
            if (contentTabsControl.IsCurrentTabASearchResultsTab)
            {
                CreateNewTab();
            }

            tocControl.Enabled = true;

            // While the TOC is filtered it shows only the default filtered bindings that share
            // this binding's TopicName.
            if (IsTOCFiltered)
            {
                List<TreeViewBinding> subSetBindings = controller.DefaultFilteredBindings.FindAll(b => b.TopicName == binding.TopicName);
                tocControl.ShowBindings(subSetBindings);
            }

            Discipline discipline;
            // The discipline text is parsed ignoring case, and any unknown value falls back to
            // Discipline.Default, which sets the highlight colour, tab colour and graphic.
            if (!Enum.TryParse(binding.Discipline, true, out discipline))
            {
                discipline = Discipline.Default;
            }

            tocControl.RemoveNodeHighlighting();
            tocControl.HighlightBook(binding, DisciplineColorScheme.GetHighlightColor(discipline));

            SetDisplayType(DisplayType.HtmlPage);
            // History is recorded even when loadPage is false, as happens when a tab switch only
            // resyncs the view.
            controller.AddHistoryPage(binding.BindingID);
            HtmlTabsModel model;
            TreeViewBinding prevBinding = null, nextBinding = null;

            // The previous and next bindings come from the TOC nodes on either side of the
            // selected node. A neighbour whose Tag is not a binding leaves that side null.
            if (tocControl.SelectedNode != null)
            {
                Melmedex.UI.Toolkit.TreeNode prevNode = tocControl.GetPrevNode(tocControl.SelectedNode);
                Melmedex.UI.Toolkit.TreeNode nextNode = tocControl.GetNextNode(tocControl.SelectedNode);
                if (prevNode != null)
                {
                    prevBinding = prevNode.Tag as TreeViewBinding;
                }
                if (nextNode != null)
                {
                    nextBinding = nextNode.Tag as TreeViewBinding;
                }
            }

            model = contentTabsControl.GetModelFromTab(contentTabsControl.SelectedTab);
            model.BackwardBinding = prevBinding;
            model.ForwardBinding = nextBinding;

            // When loadPage is false only the surrounding UI is updated and the tab keeps the page
            // it already shows.
            if (loadPage)
            {
                contentTabsControl.SetHtmlTab(binding.BindingID, binding.Title, DisciplineColorScheme.GetHexColor(discipline), controller.GetAnnotations(binding.BindingID),
                addTabHistory, highlightTerms, highlightWholeWordsOnly, DisciplineColorScheme.GetGraphicLocation(discipline), anchor, callPageLeave, controller.GetPageAnnotations(binding.BindingID));
            }

            // The model is read again after the load step so that back and forward follow the
            // tab's history as it stands after SetHtmlTab.
            model = contentTabsControl.GetModelFromTab(contentTabsControl.SelectedTab);
            btnBack.Enabled = model.HasPrev;
            btnForward.Enabled = model.HasNext;

            // bcControl is null until AddListener has built the toolbars, hence the checks here
            // and below.
            if (bcControl != null)
            {
                bcControl.ClearBreadcrumb();
            }

            if (tocControl.SelectedNode != null)
            {
                tocControl.EnsureTreeNodeIsInVisibleRegion(tocControl.SelectedNode);
                if (bcControl != null)
                {
                    bcControl.SetBreadCrumb(tocControl.SelectedNode);
                }
            }

        }


        /// <summary>
        /// Overload for pages with no TOC binding: the TOC book highlight is cleared with the
        /// default colour, the breadcrumb is emptied and no neighbour bindings are set. SetHtmlTab
        /// is always asked to run the page-leave step.
        /// </summary>
        public void SetCurrentPage(string path, string title, bool addTabHistory = true, bool loadPage = true, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false)
        {
            helpMenu.OptionsEnabled = true;
            configurationMenu.OptionsEnabled = true;
            fileMenu.OptionsEnabled = true;
            searchMenu.Enabled = true;
            btnSearch.Enabled = true;
            if (contentTabsControl.IsCurrentTabASearchResultsTab)
            {
                CreateNewTab();
            }

            tocControl.Enabled = true;
            tocControl.HighlightBook(null, DisciplineColorScheme.GetHighlightColor(Discipline.Default));

            if (bcControl != null)
            {
                bcControl.ClearBreadcrumb();
            }
            SetDisplayType(DisplayType.HtmlPage);
            btnBack.Enabled = false;
            btnForward.Enabled = false;

            if (loadPage)
            {
                contentTabsControl.SetHtmlTab(path, title, DisciplineColorScheme.GetHexColor(Discipline.Default), controller.GetAnnotations(path),
                addTabHistory, highlightTerms, highlightWholeWordsOnly, null, null, true, controller.GetPageAnnotations(path));
            }
            HtmlTabsModel model = contentTabsControl.GetModelFromTab(contentTabsControl.SelectedTab);
            btnBack.Enabled = model.HasPrev;
            btnForward.Enabled = model.HasNext; 
          
            // An empty path is the blank state: navigation, print, search, history, favorites and
            // the menus' options are all turned off after the tab is set.
            if (path == "")
            {
                btnBack.Enabled = false;
                btnForward.Enabled = false;
                btnPrint.Enabled = false;
                btnSearch.Enabled = false;
                btnHome.Enabled = false;
                histMenu.Enabled = false;
                favMenu.Enabled = false;
                searchMenu.Enabled = false;
                helpMenu.OptionsEnabled = false;
                configurationMenu.OptionsEnabled = false;
                fileMenu.OptionsEnabled = false;
            }
        }


        /// <summary>
        /// The TOC is disabled first; SetDisplayType then switches the left pane to advanced search
        /// and disables the page-only controls.
        /// </summary>
        public void SetSearchResultsPage()
        {
            tocControl.Enabled = false;
            SetDisplayType(DisplayType.SearchResults);
        }

        /// <summary>
        /// Gets the next node in the table of the contents and sets that page if exists
        /// </summary>
        public void GoToNextNode()
        {
            // The ?. yields null when there is no next node, and a Tag that is not a binding also
            // gives null, so the call does nothing at the end of the TOC.
            TreeViewBinding binding = tocControl.GetNextNode(tocControl.SelectedNode)?.Tag as TreeViewBinding;

            if (binding != null)
            {
                SetCurrentPage(binding);
            }
        }

        /// <summary>
        /// Gets the previous node in the table of the contents  and sets that page if it exists
        /// </summary>
        public void GoToPrevNode()
        {
            TreeViewBinding binding = tocControl.GetPrevNode(tocControl.SelectedNode)?.Tag as TreeViewBinding;

            if (binding != null)
            {
                SetCurrentPage(binding);
            }
        }

        public Melmedex.UI.Toolkit.TreeNode SelectedNode { get { return tocControl.SelectedNode; } }

        public bool TableOfContentsEnabled
        {
            set
            {
                tocControl.TreeViewEnabled = value;
            }
        }

        /// <summary>
        /// Loading a new TOC resets the controller's filter state to unfiltered. Command search is
        /// enabled only when the command-reference book key is non-null.
        /// </summary>
        public void LoadTableOfContents(List<TreeViewBinding> bindings)
        {
            controller.CheckFilterTOC(false);
            tocControl.LoadBindings(bindings);
            advancedSearchControl.CommandSearchEnabled(TOCModel.MAPDL_COMMAND_REFERENCE_BOOK.Key != null);
        }

        /// <summary>
        /// Hidden bindings are always restored first so that hiding does not pile up over repeated
        /// toggles; they are hidden again only when IsFiltered is true.
        /// </summary>
        public void ToggleHiddenSets(List<TreeViewBinding> bindings, bool IsFiltered)
        {
            controller.CheckFilterTOC(IsFiltered);
            tocControl.RestoreHiddenBindings();

            if (IsFiltered)
            {
                tocControl.HideBindings(bindings);
            }
        }

        /// <summary>
        /// Every ancestor of the selected node that has a parent, the node included, is expanded so
        /// the node is visible. The page is then set with callPageLeave true, and focus goes back
        /// to the TOC.
        /// </summary>
        private void tocControl_SelectedItemChanged(object sender, TreeViewSelectionChangedEventArgs args)
        {
            tocControl.RemoveNodeHighlighting();

            if (args.SelectedNodes.Length > 0)
            {
                Melmedex.UI.Toolkit.TreeNode node;
                if ((node = args.SelectedNodes[0]) != null)
                {
                    Melmedex.UI.Toolkit.TreeNode parent = node;
                    while (parent.Parent != null)
                    {
                        if (!parent.IsExpanded)
                        {
                            parent.Expand();
                        }
                        if (parent.Parent != null)
                        {
                            parent = parent.Parent;
                        }
                    }

                    TreeViewBinding valueTag = node.Tag as TreeViewBinding;
                    SetCurrentPage(valueTag, callPageLeave: true);
                }
            }
            tocControl.Focus();
        }

        /// <summary>
        /// Routes a clicked link: a path starting with "http" goes through SetCurrentPage, videos
        /// open externally, and an "about:blank#" in-page anchor is ignored. Other links are made
        /// absolute and reduced to a path relative to the help root for a binding lookup.
        /// </summary>
        private void tabsControl_LinkSelected(object sender, string path, bool newTab)
        {
            if (path.StartsWith("http"))
            {
                SetCurrentPage(path);
                return;
            }
            if (IsVideo(path))
            {
                LaunchVideo(path);
                return;
            }
            if(path.StartsWith("about:blank#"))
            {
                return;
            }
            path = Path.GetFullPath(path);


            if(WindowController.IsUnix())
            {
                // On Unix a directory separator is put in front of the absolute path before the
                // help root is searched for.
                path = Path.DirectorySeparatorChar + path;
            }

            // The help root is found ignoring case and slash direction, and the text after it plus
            // one separator becomes the lookup key. For a root "C:\help", "C:\help\book\p.html#s"
            // gives "book/p.html#s" and the anchor "s".
            int splitPosition = path.Replace("\\", "/").ToLower().IndexOf(TOCModel.BASE_HELP_PATH.Replace("\\", "/").ToLower());
            string helpCall = path;
            if (splitPosition > -1)
            {
                helpCall = path.Substring(splitPosition + TOCModel.BASE_HELP_PATH.Length + 1).Replace("\\", "/");
            }
            string anchor = string.Empty;
            if(helpCall.Contains("#"))
            {
                anchor = helpCall.Split('#')[1];
            }
            // With no matching binding the full path is opened, so the string overload falls back
            // to static, bare or external handling. With a match the binding is used, and the
            // anchor is passed only when staying in the same tab.
            TreeViewBinding binding = controller.FindBindingByFileName(helpCall).FirstOrDefault();
            if (binding == null)
            {
                if (newTab)
                {
                    CreateNewTab(path);
                }
                else
                {
                    SetCurrentPage(path);
                }
            }
            else
            {
                if (newTab)
                {
                    CreateNewTab(binding.BindingID);
                }
                else
                {
                    SetCurrentPage(binding, loadPage:true, anchor:anchor);
                }
            }

        }

        /// <summary>
        /// TOC selection is refreshed first. A search-results tab puts its settings and term back
        /// into the advanced search control. A page tab with history has its view resynced through
        /// SetCurrentPage with history and loading both off, so switching tabs does not reload the
        /// page.
        /// </summary>
        private void tabsControl_SelectedTabChanged(object sender, SelectedTabChangedEventArgs args)
        {
            tocControl.SelectNodes();
            if (contentTabsControl.SelectedTab == null)
            {
                return;
            }

            if (contentTabsControl.SelectedTab != null && contentTabsControl.SelectedTab.Control is SearchResultBrowser)
            {
                SetDisplayType(DisplayType.SearchResults);

                SearchResultBrowser searchResultsBrowser = contentTabsControl.SelectedTab.Control as SearchResultBrowser;
                advancedSearchControl.SetSearchSettings(searchResultsBrowser.SearchSettings);
                advancedSearchControl.SearchTerm = searchResultsBrowser.SearchSettings.SearchTerm;
                advancedSearchControl.HideSuggestions();
            }
            else
            {
                HtmlTabsModel tabModel = contentTabsControl.GetModelFromTab(contentTabsControl.SelectedTab);
                if (tabModel == null)
                {
                    return;
                }
                if (tabModel.Count > 0)
                {
                    SetDisplayType(DisplayType.HtmlPage);
                    SetCurrentPage(tabModel.Current, false, false);
                }
            }
        }

        /// <summary>
        /// Annotations are saved for the page being left, and only when there was a current page.
        /// </summary>
        private void tabsControl_PageLeave(object sender, string current, string annotationJSON)
        {
            if (current != null)
            {
                controller.SaveAnnotations(current, annotationJSON);
            }
        }

        /// <summary>
        /// The context-menu forward and back paths move in the tab's history and load the link
        /// without adding history. Unlike the toolbar buttons they do not call CallPageLeave first.
        /// </summary>
        private void tabsControl_ContextMenuForwardClick(object sender)
        {
            tocControl.SelectNodes();
            string link = contentTabsControl.MoveNext();
            SetCurrentPage(link, false, true);
        }

        private void tabsControl_ContextMenuBackClick(object sender)
        {
            tocControl.SelectNodes();
            string link = contentTabsControl.MovePrev();
            SetCurrentPage(link, false, true);
        }

        public void UpdateAll()
        {
            windowManager.UpdateAll();
        }

        /// <summary>
        /// The order matters: the controller is stored before the menus and toolbars subscribe its
        /// handlers, and back and forward are wired only after AddToolBars has created the buttons.
        /// The cast throws if the controller is not a WindowController.
        /// </summary>
        public void AddListener(IController controller)
        {
            this.controller = (WindowController)controller;
            AddMenus();
            AddToolBars();
            btnBack.ToolBarButtonClick += this.btnBack_ToolBarButtonClick;
            btnForward.ToolBarButtonClick += this.btnForward_ToolBarButtonClick;

            Window.BeforeClose += this.controller.window_BeforeClose;
        }

        private void btnForward_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
        {
            // CallPageLeave runs before moving, so the page being left gets its page-leave step
            // before the tab moves in its history.
            CallPageLeave();
            tocControl.SelectNodes();
            string link = contentTabsControl.MoveNext();
            SetCurrentPage(link, false, true);
        }

        private void btnBack_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
        {
            CallPageLeave();
            tocControl.SelectNodes();
            string link = contentTabsControl.MovePrev();
            SetCurrentPage(link, false, true);
        }

        private bool IsExternalURL(string path)
        {
            return path.StartsWith("http://") || path.StartsWith("https://");
        }

        /// <summary>
        /// The order of the Items.Add calls sets the menu bar order: File, Search, History,
        /// Favorites, Tools, Help.
        /// </summary>
        private void AddMenus()
        {
            MenuBar menuBar = Window.CreateMenuBar();

            #region "File"
            fileMenu = new FileMenu(HelpViewerViewStrings.MenuBarFile);

            fileMenu.OnNewTabClick += (object sender) =>
            {
                CreateNewTab();
            };



            fileMenu.OnCloseTabClick += (object sender) =>
            {
                CloseTab();
            };


            fileMenu.OnExitClick += (object sender) =>
            {
                Close();
            };


            fileMenu.OnCloseAllTabsClick += (object sender) =>
            {
                CloseAllTabs();
            };


            fileMenu.OnPrintClick += (object sender) =>
            {
                PrintPage();
            };


            menuBar.Items.Add(fileMenu);
            #endregion

            #region "Search"
            searchMenu = new SearchMenu(HelpViewerViewStrings.MenuBarSearch);
            menuBar.Items.Add(searchMenu);
            searchMenu.OnSearchClick += new SearchMenu.SearchClick(controller.searchMenu_OnSearchClick);
            #endregion

            #region "History"
            histMenu = new HistoryMenu(HelpViewerViewStrings.MenuBarHistory);
            histMenu.BeforeOpen += controller.histMenu_BeforeOpen;
            histMenu.OnHistoryMenuItemClick += new HistoryMenu.HistoryMenuItemClick(controller.histMenu_OnHistoryMenuItemClick);

            menuBar.Items.Add(histMenu);
            #endregion

            #region "Favorites"
            favMenu = new FavoritesMenu(HelpViewerViewStrings.MenuBarBookmarks);

            menuBar.Items.Add(favMenu);
            favMenu.OnFavoritesAddItemClick += new FavoritesMenu.FavoritesAddItemClick(controller.favMenu_OnFavoritesAddItemClick);
            favMenu.OnFavoritesItemClick += new FavoritesMenu.FavoritesItemClick(controller.favMenu_OnFavoritesItemClick);
            favMenu.OnFavoritesRemoveItemClick += new FavoritesMenu.FavoritesRemoveItemClick(controller.favMenu_OnFavoritesRemoveItemClick);
            #endregion
            #region "Tools"
            configurationMenu = new ConfigurationMenu(HelpViewerViewStrings.MenuBarTools);
            menuBar.Items.Add(configurationMenu);
            configurationMenu.OnHelpLocationClick += new ConfigurationMenu.HelpLocationClick(controller.configurationMenu_OnHelpLocationClick);
            configurationMenu.OnTOCClick += new ConfigurationMenu.TOCClick(controller.configurationMenu_OnTOCClick);
            configurationMenu.OnToggleTableOfContentsVisibility += (object sender, bool visible) =>
            {
                controller.ConfigurationMenuOnToggleTableOfContentsVisibility(sender);
            };
            configurationMenu.OnManageAnnotationsClick += new ConfigurationMenu.ManageAnnotationsClick(controller.configurationMenu_OnManageAnnotationsClick);
            configurationMenu.OnCopyPageID += new ConfigurationMenu.CopyPage(control_OnCopyPageIDClicked);
            configurationMenu.OnCopyPageURL += new ConfigurationMenu.CopyURL(control_OnCopyPageURLClicked);
            configurationMenu.OnGoToPageID += new ConfigurationMenu.GoToPage(control_OnGoToUniquePageIDClicked);
            configurationMenu.BeforeOpen += new EventDelegate(this.controller.configurationMenu_OnBeforeOpen);
            configurationMenu.OnFilterTOCClick += new ConfigurationMenu.FilterTOCClick(this.controller.configurationMenu_OnFilterTOCClick);
            configurationMenu.OnResetZoomClick += (object sender) =>
            {
                ResetZoom();
            };
            configurationMenu.OnZoomClick += (object sender, float value) =>
            {
                Zoom(value);
            };
            #endregion

            #region "Help"
            helpMenu = new HelpMenu(HelpViewerViewStrings.MenuBarHelp);
            menuBar.Items.Add(helpMenu);
            helpMenu.OnFeedBackItemClicked += new HelpMenu.FeedBackItemClicked(control_OnFeedbackClicked);
            helpMenu.OnLegalNoticeItemClicked += (object sender) =>
            {
                // A TOC binding for the static page is preferred, so the page gets TOC
                // highlighting and a breadcrumb; the static page is opened directly only when no
                // binding exists. The using-help item below works the same way.
                TreeViewBinding binding = controller.FindBindingByStaticPage(StaticPage.LEGAL_NOTICE);
                if(binding != null)
                {
                    SetCurrentPage(binding);
                    return;
                }   
                SetCurrentPage(StaticPage.LEGAL_NOTICE);
            };

            helpMenu.OnUseHelpItemClicked += (object sender) =>
            {
                TreeViewBinding binding = controller.FindBindingByStaticPage(StaticPage.USING_HELP);
                if (binding != null)
                {
                    SetCurrentPage(binding);
                    return;
                }
                SetCurrentPage(StaticPage.USING_HELP);
            };
            helpMenu.OnAboutClicked += (object sender) =>
            {
                AboutDialog aD = new AboutDialog();
                aD.Show(Window);
            };
            #endregion
        }

        /// <summary>
        /// Loads the image from the Graphics folder. If the file is missing the button falls back
        /// to a text button labelled with the tooltip.
        /// </summary>
        private ToolBarButton GenerateButton(string filename, string toolTip)
        {
            Melmedex.UI.Toolkit.Image image = GetImage(filename);
            return GenerateButton(image, toolTip);
        }
        private ToolBarButton GenerateButton(Melmedex.UI.Toolkit.Image img, string toolTip)
        {
            ToolBarButton button;
            if (img != null)
            {
                button = new ToolBarButton(img) { ToolTipText = toolTip, ButtonStyle = ToolBarButtonStyle.PushButton };
            }
            else
            {
                button = new ToolBarButton(toolTip) { ToolTipText = toolTip, ButtonStyle = ToolBarButtonStyle.PushButton };
            }
            return button;
        }

        /// <summary>
        /// Returns null when the file is absent, which callers such as GenerateButton handle by
        /// using text.
        /// </summary>
        private Melmedex.UI.Toolkit.Image GetImage(string filename)
        {
            string path = GraphicsPath + filename;
            if (File.Exists(path))
            {
                return ImageReader.GetImage(path);
            }
            return null;
        }

        /// <summary>
        /// Four toolbars are created in this order: navigation (back, forward), search (term list
        /// and button), history (home, print), and one given to the breadcrumb control. Back and
        /// forward start disabled until a page with history is shown.
        /// </summary>
        private void AddToolBars()
        {
            // navigation bar
            ToolBar navigationBar = Window.CreateToolBar();
            btnHome = GenerateButton("home.png", HelpViewerViewStrings.Home);
            btnHome.ToolBarButtonClick += (object sender, ToolBarButtonClickEventArgs args) =>
            {
                SetCurrentPage(controller.GetIntroductionBindingID());
            };

            btnPrint = GenerateButton("print.png", HelpViewerViewStrings.Print);
            btnPrint.ToolBarButtonClick += new ToolBarButtonClickEventDelegate(btnPrint_ToolBarButtonClick);
            ToolBar searchBar = Window.CreateToolBar();
            btnSearchList = new HelpViewerToolBarComboBox() { IsTextEditable = true };
            btnSearchList.EditTextFinalized += new ComboBoxEditTextFinalizedEventDelegate(btnSearchList_EditTextFinalized);
            btnSearchList.SelectionChanged += new ComboBoxSelectionChangedEventDelegate(btnSearchList_SelectionChanged);
            // Index 0 is kept as a blank entry. New terms are inserted at index 1 and
            // SetPreviousSearchTerms rebuilds the list with the same blank first.
            btnSearchList.AddItem("");
            btnSearchList.AddItem("No previous search terms");
            searchBar.Items.Add(btnSearchList);

            btnSearch = GenerateButton("search.png", HelpViewerViewStrings.Search);
            btnSearch.ToolBarButtonClick += (object sender, ToolBarButtonClickEventArgs args) =>
            {
                controller.Search(btnSearchList.SelectedText);
            };

            searchBar.Items.Add(btnSearch);

            ToolBar historyBar = Window.CreateToolBar();

            historyBar.Items.Add(btnHome);
            historyBar.Items.Add(btnPrint);

            btnBack = GenerateButton("prev.png", HelpViewerViewStrings.Back);
            navigationBar.Items.Add(btnBack);
            btnBack.Enabled = false;
            btnForward = GenerateButton("next.png", HelpViewerViewStrings.Forward);
            navigationBar.Items.Add(btnForward);
            btnForward.Enabled = false;

            bcControl = new BreadCrumbControl(Window.CreateToolBar(), GetImage("copy.png"), GetImage("paste.png"), GetImage("copy_url.png"));

            // Crumb clicks go to the controller; copy, copy-URL and paste reuse the same handlers
            // as the Tools menu and the tab context menu.
            bcControl.CrumbSelected += new BreadCrumbControl.OnCrumbSelected(controller.crumb_ToolBarButtonClick);
            bcControl.CopyClicked += new BreadCrumbControl.OnCopyClicked(control_OnCopyPageIDClicked);
            bcControl.CopyURLClicked += new BreadCrumbControl.OnCopyURLClicked(control_OnCopyPageURLClicked);
            bcControl.PasteClicked += new BreadCrumbControl.OnPasteClicked(control_OnGoToUniquePageIDClicked);

        }

        private void btnSearchList_SelectionChanged(object sender, ComboBoxSelectionChangedEventArgs args)
        {
            // A search runs only when the selected text is one of the list's items, so the event
            // does not search on text that is not in the list.
            if (btnSearchList.getComboItems().Contains(btnSearchList.SelectedText))
            {
                controller.Search(btnSearchList.SelectedText);
            }
            UpdateAll();
        }

        private void btnSearchList_EditTextFinalized(object sender, ComboBoxEditTextFinalizedEventArgs args)
        {
            // Finishing the edit while the combo box has focus runs a search. Otherwise an unseen
            // term is added to the history and placed just under the blank entry, without
            // searching.
            if (args.ComboBoxFocus)
            {
                controller.Search(btnSearchList.SelectedText);
            }
            else if (!btnSearchList.getComboItems().Contains(btnSearchList.SelectedText))
            {
                btnSearchList.AddHistoryItem(btnSearchList.SelectedText);
                btnSearchList.InsertItem(1, btnSearchList.SelectedText);

            }
        }

        private void btnPrint_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
        {
            PrintPage();
        }

        public void PrintPage()
        {
            // Only a tab whose control is a WebBrowser can print; any other tab, or no tab, gets
            // an error box.
            if (contentTabsControl.SelectedTab == null || !(contentTabsControl.SelectedTab.Control is WebBrowser))
            {
                ShowMessageBox(HelpViewerViewStrings.CannotPrintThisPage, HelpViewerViewStrings.CannotPrint, MessageBoxType.Error, MessageBoxButtons.OK); 
                return;
            }

            (contentTabsControl.SelectedTab.Control as WebBrowser).Print();

        }

        public bool HistoryMenuEnabled
        {
            set
            {
                histMenu.Enabled = value;
            }
        }

        public void Close()
        {
            Window.Close();
        }

        /// <summary>
        /// Returns whether the window was already visible before this call. Off the UI thread the
        /// call is re-run on it through Invoke, and the result is passed back.
        /// </summary>
        public bool Show()
        {
            //set focus window to the help viewer
            if (Window.InvokeRequired)
            {
                return (bool)Window.Invoke(new ShowHandler(Show), null);
            }
            else
            {
                bool isVisible = Window.Visible;
                Window.Show();
                Window.BringToFront();
                return isVisible;
            }
        }

        public void Hide()
        {
            if (Window.InvokeRequired)
            {
                Window.Invoke(new HideHandler(Hide), null);
            }
            else
            {
                // Child windows such as annotation managers are hidden with the main window so
                // they do not stay on screen alone.
                foreach (Melmedex.UI.Toolkit.Window child in children)
                {
                    child.Hide();
                }
                Window.Hide();
            }
        }

        public void BringtoFront()
        {
            if (Window.InvokeRequired)
            {
                Window.Invoke(new BringtoFrontHandler(BringtoFront), null);
            }
            else
            {
                // A minimized window is restored first because bringing it to the front alone
                // would leave it minimized.
                if(Window.WindowState == WindowState.Minimized)
                {
                    Window.WindowState = WindowState.Normal;
                }
                Window.BringToFront();
            }
        }

        public void AddToFavorites(string title, string path)
        {
            favMenu.Add(title, path);
        }

        public void ShowRemoveFavoritesDialogue()
        {
            RemoveFavoritesDialogue dialogue = new RemoveFavoritesDialogue() { Location = ChildLocation };
            dialogue.OnRemoveFavoritesClick += new RemoveFavoritesDialogue.RemoveFavoritesClick(controller.removeFavDialog_OnRemoveFavoritesClick);
            // Each favorite's Tag holds a key and value pair; the dialog receives the value first
            // and the key second.
            foreach (MenuEntity entity in FavoriteItems)
            {
                MenuItem item = (MenuItem)entity;
                if (item.Tag != null)
                {
                    KeyValuePair<string, string> favorite = (KeyValuePair<string, string>)item.Tag;
                    dialogue.AddFavoriteItem(favorite.Value, favorite.Key);
                }
            }
            dialogue.ShowDialog(Window);
        }

        public IEnumerable<MenuEntity> FavoriteItems
        {
            get
            {
                // Only menu items with a non-null Tag are favorites, which leaves out the menu's
                // other entries.
                return favMenu.Items.Where(item => item is MenuItem && (item as MenuItem).Tag != null).Select(i => i);
            }
        }
        public void RemoveFavoriteItem(string BindingID)
        {
            favMenu.RemoveItem(BindingID);
        }
        public void ClearFavorites()
        {
            favMenu.ClearFavorites();
        }

        public DialogResult ShowMessageBox(string message, string title, MessageBoxType type, MessageBoxButtons buttons)
        {
            if (Window.InvokeRequired)
            {
                // Off the UI thread the same call is sent through Invoke with its four arguments,
                // and the boxed DialogResult is unboxed on return.
                return (DialogResult)Window.Invoke(new ShowMessageBoxHandler(ShowMessageBox), new object[] { message, title, type, buttons });
            }
            else
            {
                return Melmedex.UI.Toolkit.MessageBox.Show(Window, message, title, type, buttons);
            }
        }
        /// <summary>
        /// Switches the window between search-results and page mode. Search mode shows the
        /// advanced-search tab and disables TOC, history, home, print, favorites, navigation and
        /// copy options, and clears the breadcrumb. Page mode re-enables these but leaves back and
        /// forward to SetCurrentPage.
        /// </summary>
        public void SetDisplayType(DisplayType type)
        {
            if(type == DisplayType.SearchResults)
            {
                menuTabsControl.SelectedIndex = 1;
                tocControl.Enabled = false;
                histMenu.Enabled = false;
                btnHome.Enabled = false;
                btnPrint.Enabled = false;
                favMenu.Enabled = false;
                btnBack.Enabled = false;
                btnForward.Enabled = false;
                configurationMenu.CopyPageLocationEnabled = false;
                configurationMenu.CopyURLLocationEnabled = false;
                if (bcControl != null)
                {
                    bcControl.ClearBreadcrumb();
                }
            }
            else
            {
                menuTabsControl.SelectedIndex = 0;
                tocControl.Enabled = true;
                histMenu.Enabled = true;
                btnHome.Enabled = true;
                btnPrint.Enabled = true;
                favMenu.Enabled = true;
                configurationMenu.CopyPageLocationEnabled = true;
                configurationMenu.CopyURLLocationEnabled = true;
            }
        }

        /// <summary>
        /// A new tab with an empty HtmlTabsModel is created and focused. It then shows the given
        /// page ID, or the introduction page when pageID is null.
        /// </summary>
        public void CreateNewTab(string pageID = null)
        {
            contentTabsControl.CreateNewTab(new HtmlTabsModel());
            contentTabsControl.Focus();
            
            if (pageID != null)
            {
                SetCurrentPage(pageID);
            }
            else
            {
                SetCurrentPage(controller.GetIntroductionBindingID());
            }
        }

        public void CloseTab()
        {
            contentTabsControl.CloseTab();
        }

        public void CloseAllTabs()
        {
            contentTabsControl.CloseAllTabs();
        }

        public void AddSearchTab(SearchResultBrowser browser)
        {
            // Search tabs take part in the shared zoom, so zooming results also rescales the TOC
            // font.
            browser.OnZoomChanged += (float zoom) =>
             {
                 Zoom(zoom);
             };
            browser.OnZoomReset += () =>
            {
                ResetZoom();
            };
            contentTabsControl.AddSearchTab(browser);
            contentTabsControl.RefreshSize();
        }

        public void Highlight(List<string> terms, TreeViewBinding previousBinding, TreeViewBinding nextBinding, string[] pageAnnotations)
        {
            contentTabsControl.Highlight(terms, false, previousBinding: previousBinding, nextBinding:nextBinding, pageAnnotations:pageAnnotations);
        }

        /// <summary>
        /// Asks the tab control for the next highlight index and scrolls the frame to that span:
        /// index 3 looks for span[id='Highlight3'] and sets the vertical scroll to its Y. Tabs that
        /// are not browsers and missing spans are ignored; ScrollToPrevHighlight does the same
        /// backwards.
        /// </summary>
        public void ScrollToNextHighlight()
        {
            WebBrowser browser = contentTabsControl.SelectedTab.Control as WebBrowser;
            if (browser == null)
            {
                return;
            }
            int position = contentTabsControl.GetNextHighlight();
            WebElement element = browser.WebPage.MainFrame.FindFirstElement($"span[id='Highlight{position}']");
            if (element != default(WebElement))
            {
                element.WebFrame.VerticalScrollBarValue = element.Bounds.Y;
            }
        }
        public void ScrollToPrevHighlight()
        {
            WebBrowser browser = contentTabsControl.SelectedTab.Control as WebBrowser;
            if (browser == null)
            {
                return;
            }
            int position = contentTabsControl.GetPreviousHighlight();
            WebElement element = browser.WebPage.MainFrame.FindFirstElement($"span[id='Highlight{position}']");
            if (element != default(WebElement))
            {
                element.WebFrame.VerticalScrollBarValue = element.Bounds.Y;
            }
        }



        /// <summary>
        /// Returns null when the selected tab is not a search-results tab.
        /// </summary>
        public SearchSettings GetSearchSettings()
        {
            SearchResultBrowser searchResultBrowser = contentTabsControl.SelectedTab.Control as SearchResultBrowser;
            if(searchResultBrowser != null)
            {
                return searchResultBrowser.SearchSettings;
            }
            return null;
        }

        public void CallPageLeave()
        {
            contentTabsControl.CallPageLeave();
        }

        /// <summary>
        /// Reloads the current page of the selected tab to show changed annotations, keeping its
        /// highlight terms and not adding history.
        /// </summary>
        public void ReloadAnnotations()
        {
            HtmlTabsModel model = contentTabsControl.GetModelFromTab(contentTabsControl.SelectedTab);
            if (model != null)
            {
                Tab2 tab = contentTabsControl.SelectedTab;
                WebBrowser browser = tab.Control as WebBrowser;
                int scrollValue = -1;

                if(browser != null && browser.MainFrame != default(WebFrame))
                {
                    // The scroll position is captured before the reload. A one-shot LoadFinished
                    // handler puts it back and unsubscribes itself; it is declared null first so
                    // the lambda can refer to itself.
                    scrollValue = browser.MainFrame.VerticalScrollBarValue;
                    EventDelegate restoreScrollPosition = null;
                    restoreScrollPosition = (object sender, Melmedex.UI.Toolkit.EventArgs args) =>
                    {
                        browser.MainFrame.VerticalScrollBarValue = scrollValue;
                        browser.LoadFinished -= restoreScrollPosition;
                    };
                    browser.LoadFinished += restoreScrollPosition;
                }

                SetCurrentPage(model.Current, false, true, highlightTerms: model.HighlightTerms, highlightWholeWordsOnly: model.HighlightWholeWordsOnly);
            }

        }
        /// <summary>
        /// Toggles whether or not the left pane is visible
        /// </summary>
        public void ToggleTableofContentsVisibility(bool visible)
        {
            if (visible)
            {
                windowManager.Show(leftPane);
                windowManager.Unfloat(leftPane);
                
            } else
            {
                windowManager.Hide(leftPane);
            }
        }

        public void ResetZoom()
        {
            // The TOC font goes back to DEFAULT_FONT_SIZE in the same family while the tab control
            // resets its own zoom.
            tocControl.Font = new Font(tocControl.Font.FamilyName, DEFAULT_FONT_SIZE);
            contentTabsControl.ResetZoom();
        }



        private const float DEFAULT_FONT_SIZE = 10f;
        /// <summary>
        /// The TOC font follows the factor reported by the tab control, and only when TryZoom
        /// succeeds: a reported 1.5 gives 10 × 1.5 = 15 points.
        /// </summary>
        public void Zoom(float factor)
        {
          float currentZoomFactor;
            if(contentTabsControl.TryZoom(factor, out currentZoomFactor))
            {
                tocControl.Font = new Font(tocControl.Font.FamilyName, DEFAULT_FONT_SIZE * currentZoomFactor);
            }
        }
        /// <summary>
        /// Signatures used by the Invoke calls that move ShowMessageBox, Show, Hide and
        /// BringtoFront onto the UI thread.
        /// </summary>
        private delegate DialogResult ShowMessageBoxHandler(string message, string title, MessageBoxType type, MessageBoxButtons buttons);
        private delegate bool ShowHandler();
        private delegate void HideHandler();
        private delegate void BringtoFrontHandler();
        /// <summary>
        /// Rebuilds the list with a blank entry first, keeping index 0 blank as
        /// btnSearchList_EditTextFinalized expects when it inserts at 1.
        /// </summary>
        public void SetPreviousSearchTerms(string[] previousSearchTerms)
        {
            btnSearchList.DeleteAllItems();
            btnSearchList.AddItem("");
            btnSearchList.AddItems(previousSearchTerms);
        }

        public void SetSearchSettings(SearchSettings settings)
        {
            advancedSearchControl.SetSearchSettings(settings);
        }

        public void FocusAdvancedSearch()
        {
            // Index 1 is the advanced-search tab added second in the constructor.
            if(menuTabsControl.SelectedIndex != 1)
            {
                menuTabsControl.SelectedIndex = 1;
            }
            advancedSearchControl.FocusSearch();
        }

        public void AutoCorrect(Dictionary<string, List<string>> corrections)
        {
            advancedSearchControl.AutoCorrect(corrections);
        }

        /// <summary>
        /// Finds the TOC node for the page location and builds its breadcrumb; a page with no node
        /// gives an empty string.
        /// </summary>
        public string GenerateBreadcrumb(string pageLocation)
        {
            Melmedex.UI.Toolkit.TreeNode node = tocControl.FindNode(pageLocation);
            return GenerateBreadcrumb(node);
        }
        /// <summary>
        /// Walks from the node up to the root, putting each ancestor's text in front: a node
        /// "Install" under "Guide" under "Root" gives "Root &gt; Guide &gt; Install". A null node
        /// gives an empty string.
        /// </summary>
        public string GenerateBreadcrumb(Melmedex.UI.Toolkit.TreeNode node)
        {
            StringBuilder breadcrumbBuilder = new StringBuilder();

            for (Melmedex.UI.Toolkit.TreeNode root = node; root != null; root = root.Parent)
            {
                if(breadcrumbBuilder.Length == 0)
                {
                    breadcrumbBuilder.Append(root.Text);
                } else
                {
                    breadcrumbBuilder.Insert(0, " > ");
                    breadcrumbBuilder.Insert(0, root.Text);
                }
            }

            return breadcrumbBuilder.ToString();
        }

        public void HideFilteredTopics()
        {
            configurationMenu.HideFilteredTopics();
        }


        /// <summary>
        /// Switches to the advanced-search tab and fills in the term without running a search.
        /// </summary>
        public void ShowSearchTab(string searchTerm)
        {
            menuTabsControl.SelectedIndex = 1;
            advancedSearchControl.SearchTerm = searchTerm;
        }

        public bool IsVideo(string path)
        {
            // The check ignores case and null: "Intro.MP4" is a video and null is not.
            return path != null && path.ToLower().EndsWith(".mp4");
        }

        private void LaunchVideo(string path)
        {
            // Any exception from opening the file is caught and shown as a video error box, so a
            // failed launch does not propagate to the caller.
            try
            {
                OpenExternally(path);
            } catch(Exception)
            {
                ShowMessageBox(HelpViewerViewStrings.ErrorLaunchingVideo, HelpViewerViewStrings.VideoError, MessageBoxType.Error, MessageBoxButtons.OK);
            }
        }
    }
}
