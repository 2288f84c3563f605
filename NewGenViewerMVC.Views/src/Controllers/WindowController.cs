/*
 * Coordinates the help viewer window with its table of contents, search, favorites, history and
 * annotation storage. The constructor wires everything in a set order: it registers itself with
 * the view, builds settings models keyed by the VERSION string, loads the table of contents from
 * the stored help location, creates the search controller, fills the favorites menu and opens a
 * first tab. Most navigation goes through tocModel, which turns paths, file names and IDs into
 * bindings that the view then displays. Favorites live in the view's menu while the window is open
 * and are written back to storage only by SaveSettings, which runs when the window closes.
 * Annotation edits are saved as soon as they are made.
 */
using Melmedex.UI.Toolkit;
using HelpViewer.Lib;
using Newtonsoft.Json;
using NewGenViewerMVC.Controls;
using NewGenViewerMVC.Models;
using NewGenViewerMVC.Models.Settings;
using NewGenViewerMVC.Views.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Application = Melmedex.UI.Toolkit.Application;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;
using MessageBox = Melmedex.UI.Toolkit.MessageBox;
using MessageBoxType = Melmedex.UI.Toolkit.MessageBoxType;
using TreeNode = Melmedex.UI.Toolkit.TreeNode;

namespace NewGenViewerMVC.Views.Controllers
{
    public class WindowController : IController
    {
        #region Private Variables

        // Views
        private NewGenViewerMVC.Views.Views.WindowView windowView;
        /// <summary>
        /// Created in the constructor and used for running searches, search suggestions, boolean
        /// query building and search history.
        /// </summary>
        private SearchController searchController;
        /// <summary>
        /// Starts true and is flipped by ConfigurationMenuOnToggleTableOfContentsVisibility. It is
        /// kept here rather than read from the view, so it stays correct only while that method is
        /// the only thing that toggles the pane.
        /// </summary>
        private bool tocVisible = true;

        // Settings Models
        private HelpLocationSettingsModel helpLocationSettings;
        private SearchSettingsModel searchSettingsModel;
        private TOCSettingsModel tocSettingsModel;
        private AnnotationsSettingsModel annotationsSettingsModel;

        // Data Models
        private SearchModel searchModel;
        private WindowModel windowModel;
        /// <summary>
        /// Created on the first click of the help location menu item, then kept and shown again on
        /// later clicks.
        /// </summary>
        private SettingsView settingsView;
        /// <summary>
        /// Created on the first click of the TOC configuration menu item and reused after that,
        /// just like settingsView.
        /// </summary>
        private TOCConfigurationView tocConfigurationView;
        private FavoritesModelSettings favoritesModel;
        private TOCModel tocModel;

        // Stablish Version for storage subkeys
        private readonly string VERSION = "v261";

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// The listener is registered before any view calls are made. The TOC is loaded before the
        /// search controller and favorites are set up, and a tab is created before UpdateAll runs.
        /// </summary>
        public WindowController(WindowView windowView, WindowModel windowModel, string version, string language)
        {
            this.windowView = windowView;
            this.windowModel = windowModel;
            windowView.AddListener(this);
            helpLocationSettings = new HelpLocationSettingsModel(VERSION);
            searchSettingsModel = new SearchSettingsModel(VERSION);
            tocSettingsModel = new TOCSettingsModel(VERSION);
            // Reads the help location from the settings model created just above, so the stored
            // location decides which help the TOC is built from.
            tocModel = new TOCModel(helpLocationSettings.HelpLocation, language, null);

            // The stored default search settings, not the last-used ones, are what the view starts
            // with.
            windowView.SetSearchSettings(searchSettingsModel.DefaultSearchSettings);
            windowView.LoadTableOfContents(tocModel.BINDINGS);
            annotationsSettingsModel = new AnnotationsSettingsModel(VERSION);

            searchModel = new SearchModel();

            // Search controller
            this.searchController = new SearchController(searchModel, this, language);
            favoritesModel = new FavoritesModelSettings(VERSION);

            // update favorites menu
            UpdateFavoritesMenu();

            // Opens an initial tab with no page path, so the window has a tab before UpdateAll
            // refreshes the view.
            windowView.CreateNewTab(null);
            UpdateAll();
        }
        #region Files Location Selection Methods

        public string ShowNoBindingsMessage()
        {
            // With no help found and no help location set, the user is asked for the folder; a
            // saved folder is returned, null otherwise.
            if(this.tocModel.FLATTENED_BINDINGS.Count == 0 && String.IsNullOrEmpty(helpLocationSettings.HelpLocation))
            {
                // This branch is reached only when the stored help location is empty, so the
                // dialog is given an empty current location alongside the default help path.
                SpecifyHelpFilesLocationDialog dialog = new SpecifyHelpFilesLocationDialog(TOCModel.DEFAULT_HELP_PATH, helpLocationSettings.HelpLocation, windowView.Window, AppSettings.Globals.getLanguageFolderNames());
                if (dialog.ShowDialog(windowView.Window) == DialogResult.OK)
                {
                    helpLocationSettings.HelpLocation = dialog.HelpLocation;
                    // The new location is saved before it is returned, so it persists even though
                    // the TOC is not reloaded here.
                    helpLocationSettings.SaveSettings();
                    return dialog.HelpLocation;
                }
            }
            return null;
        }

        #endregion


        public List<TreeViewBinding> FindBindingByFileName(string fileName)
        {
            return tocModel.FindBindingByFileName(fileName);
        }

        public List<TreeViewBinding> FindBindingByID(string bindingID)
        {
            return tocModel.FindBindingByID(bindingID);
        }

        

        /// <summary>
        /// Several bindings can share a file name in different folders. The method first narrows
        /// the list by file name, then keeps the binding whose BindingID equals the page's full
        /// relative path. Both sides are normalised to forward slashes before comparing. It returns
        /// null when nothing matches.
        /// </summary>
        public TreeViewBinding FindBindingByStaticPage(HelpViewer.Lib.StaticPage page)
        {
            string fullPath = page.RelativePath.Replace("\\", "/");
            // Takes the text after the last slash as the file name. For example,
            // "topics\a\intro.html" becomes "topics/a/intro.html" and then "intro.html". A path
            // with no slash is used as it is.
            string fileName = fullPath.Contains("/") ? fullPath.Substring(fullPath.LastIndexOf("/") + 1) : fullPath;
            foreach (TreeViewBinding result in FindBindingByFileName(fileName))
                if (result.BindingID.Replace("\\", "/").Equals(page.RelativePath.Replace("\\", "/")))
                    return result;
            return null;
        }

        // sets whether the viewer runs standalone (quits on close) or not
        public bool StandaloneMode { get; set; }

        #region MessageBox methods

        public void ShowMessageBox(
            string message,
            string title,
            MessageBoxType type,
            MessageBoxButtons buttons)
        {
            windowView.ShowMessageBox(
                message,
                title,
                type,
                buttons);
        }
        #endregion



        #region Favorites

        // update favorites menu after creation
        private void UpdateFavoritesMenu()
        {
            // Each stored pair has the binding ID as its Key and the display name as its Value, so
            // the two are swapped when passed to AddToFavorites(name, id).
            foreach (KeyValuePair<string, string> favorite in favoritesModel.Favorites)
            {
                windowView.AddToFavorites(favorite.Value, favorite.Key);
            }
        }

        #endregion Favorites

        #region History

        public void UpdateSearchSettings(SearchSettings searchSettings)
        {
            // The value is only kept in memory on the settings model; unlike
            // SetDefaultSearchSettings, nothing is saved here.
            searchSettingsModel.LastSearchSettings = searchSettings;
        }

        public void SetDefaultSearchSettings(SearchSettings searchSettings)
        {
            searchSettingsModel.DefaultSearchSettings = searchSettings;
            searchSettingsModel.SaveSettings();
        }

        /// <summary>
        /// The view's favorites menu is treated as the source of truth. The stored favorites are
        /// cleared and rebuilt from its items, so favorites added or removed in the menu are stored
        /// only when this runs.
        /// </summary>
        public void SaveSettings()
        {
            // save favorites
            favoritesModel.Clear();
            foreach (MenuEntity item in windowView.FavoriteItems)
            {
                // Every favorites entry is cast to MenuItem; an entry of another type would raise
                // InvalidCastException.
                MenuItem favorite = (MenuItem)item;
                // Entries with no Tag are skipped. Those with a Tag must carry a KeyValuePair of
                // binding ID and name, in the same order UpdateFavoritesMenu reads back.
                if (favorite.Tag != null)
                {
                    KeyValuePair<string, string> favoritePair = (KeyValuePair<string, string>)favorite.Tag;
                    favoritesModel.AddFavorite(favoritePair.Key, favoritePair.Value);
                }
            }
            favoritesModel.SaveSettings();
        }

        #endregion History

        #region Page Title Setters

        // adds to history
        public void AddHistoryPage(string path)
        {
            windowModel.AddHistoryPage(path);
        }

        // gets html title from file path
        public string GetTitle(string path)
        {
            return tocModel.GetTitle(path);
        }


        #endregion Page Title Setters


        #region Bindings Located In Menu

        #region History

        // Called when user selects a history menu item
        public void histMenu_OnHistoryMenuItemClick(Object sender)
        {
            // The item's Tag is used as the lookup key for FindBinding, matching the path given to
            // histMenu.Add in histMenu_BeforeOpen.
            MenuItem mI = sender as MenuItem;
            TreeViewBinding tVB = tocModel.FindBinding(mI.Tag as string);
            windowView.SetCurrentPage(tVB);
        }

        // Grabs history from window model
        public void histMenu_BeforeOpen(object sender, EventArgs args)
        {
            // The menu is rebuilt from scratch each time it opens, so it always matches the window
            // model's history at that moment.
            HistoryMenu histMenu = sender as HistoryMenu;
            histMenu.Clear();
            foreach (string path in windowModel.GetHistoryEnumerator())
            {
                // Each entry shows the page's HTML title from the TOC model, while the raw path is
                // what gets used when the entry is clicked.
                histMenu.Add(tocModel.GetTitle(path), path);
            }
            // An empty history gets a placeholder entry instead of leaving the menu blank.
            if (histMenu.Items.Count == 0)
            {
                histMenu.AddNoBrowsingHistory();
            }
        }

        #endregion History

        #region Favorites

        // Called to add page to favorites
        public void AddCurrentPageToFavorites()
        {
            // Covers both no selection and a selected node with no binding attached, such as a
            // node that is not a page.
            if (windowView.SelectedNode == null || windowView.SelectedNode.Tag == null)
            {
                windowView.ShowMessageBox(HelpViewerViewStrings.CannotAddBookmarkMessage, HelpViewerViewStrings.CannotAddBookmark, MessageBoxType.Warning, MessageBoxButtons.OK);
                return;
            }
            TreeViewBinding node = windowView.SelectedNode.Tag as TreeViewBinding;
            // The favorite's key is the BindingID, or the FileLocation when the binding has no ID.
            // The long title is the default name the user can edit.
            AddFavoriteControl addFavorite = new AddFavoriteControl(node.BindingID == null ? node.FileLocation : node.BindingID, node.LongTitle);
            addFavorite.Text = HelpViewerViewStrings.AddBookmark;
            // Saving in the dialog only adds the item to the menu; it reaches storage later
            // through SaveSettings.
            addFavorite.OnSave += addFavoriteControl_OnSave;
            addFavorite.ShowDialog(windowView.Window);
        }

        // Called when user saves a favorite in the add favorites control
        private void addFavoriteControl_OnSave(AddFavoriteControl control, string bindingID, string name)
        {
            windowView.AddToFavorites(name, bindingID);
            control.Close();
        }

        /// <summary>
        /// Called when user selects to add a page to favorites
        /// from favorites menu
        /// </summary>
        /// <param name="sender"></param>
        public void favMenu_OnFavoritesAddItemClick(Object sender)
        {
            AddCurrentPageToFavorites();
        }

        /// <summary>
        /// Called when user selects a favorites menu item
        /// </summary>
        /// <param name="sender"></param>
        public void favMenu_OnFavoritesItemClick(Object sender)
        {
            // The Tag's Key is the binding ID or file location stored when the favorite was added,
            // and it is resolved back to a binding here.
            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)(sender as MenuItem).Tag;


            TreeViewBinding fav = tocModel.FindBinding(kvp.Key);
            windowView.SetCurrentPage(fav);
        }

        // Called when user selects to remove a bookmark
        public void favMenu_OnFavoritesRemoveItemClick(Object sender)
        {
            // The outcome comes back through removeFavDialog_OnRemoveFavoritesClick, which
            // rebuilds the favorites menu.
            windowView.ShowRemoveFavoritesDialogue();
        }

        #endregion Favorites
        #endregion


        #region General User Options
        // Exits Help Viewer if exit key binding is called
        public void window_BeforeClose(object sender, WindowCloseEventArgs args)
        {
            // close all tabs so dispose methods are called
            CloseAllTabs();
            // Runs after the tabs are closed, so favorites are written to storage on every close,
            // in both standalone and hosted mode.
            SaveSettings();
            // exit the applicaiton if in standalone mode
            if (StandaloneMode)
            {
                Application.Quit();
            }
            else
            {
                // In hosted mode the window is only hidden, so this controller, its lazily created
                // child views and its models stay alive for the next ShowMainWindow.
                HideMainWindow();
            }
        }


        // Determines if the program is running under Linux using mono
        public static bool IsUnix()
        {
            // The Mono.Runtime type can be found only when running on Mono, so this returns true
            // on any operating system under Mono.
            Type type = Type.GetType("Mono.Runtime");
            return type != null;
        }
        #endregion

        #region Controller Methods

        /// <summary>
        /// Updates the view
        /// </summary>
        public void UpdateAll()
        {
            windowView.UpdateAll();
        }

        /// <summary>
        /// Sets the current html tabs page to the relative filepath given
        /// </summary>
        /// <param name="relPath"></param>
        public void SetHtmlTabRelativePath(string relPath)
        {
            // Builds the lookup key by adding "help/" and converting backslashes. For example,
            // "topics\a.html" becomes "help/topics/a.html".
            relPath = "help/" + relPath.Replace("\\", "/");
            TreeViewBinding tVB = tocModel.FindBinding(relPath);
            windowView.SetCurrentPage(tVB);
            // The window is brought forward after navigating so that a call from outside shows the
            // page to the user.
            this.windowView.BringtoFront();
        }

        /// <summary>
        /// Shows the Main Window
        /// </summary>
        /// <returns>True if the main window is focused</returns>
        public bool ShowMainWindow()
        {
            return windowView.Show();
        }

        /// <summary>
        /// Hides the main window of the help viewer
        /// </summary>
        public void HideMainWindow()
        {
            windowView.Hide();
        }

        /// <summary>
        /// Closes all of the tabs in the HelpViewer
        /// </summary>
        public void CloseAllTabs()
        {
            windowView.CloseAllTabs();
        }

        #endregion

        #region crumb methods

        // called when user clicks a breadcrumb button
        public void crumb_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
        {
            // The button's Tag is a TreeNode, and that node's Tag is the binding to navigate to.
            ToolBarButton button = sender as ToolBarButton;
            TreeNode node = button.Tag as TreeNode;
            TreeViewBinding newBin = node.Tag as TreeViewBinding;

            // Crumbs with no binding, or with a binding that has no BindingID, do nothing when
            // clicked.
            if (newBin == null || String.IsNullOrEmpty(newBin.BindingID))
            {
                return;
            }

            // navigate to this binding
            windowView.SetCurrentPage(newBin);
        }
        #endregion

        #region settings

        /// <summary>
        /// Called when user selects the
        /// located documentation menu item
        /// </summary>
        /// <param name="sender"></param>
        public void configurationMenu_OnHelpLocationClick(Object sender)
        {
            // A settings view that was already created is brought back instead of building a
            // second one.
            if (settingsView != null)
            {
                settingsView.Show();
                settingsView.BringToFront();
            }
            else
            {
                settingsView = new NewGenViewerMVC.Views.Views.SettingsView();
                settingsView.Location = windowView.ChildLocation;
                // The controller is not kept in a field; it is created only to connect the new
                // view to the help location settings and this controller.
                SettingsController settingsController = new SettingsController(settingsView, helpLocationSettings, this);
            }
            // Runs on both paths, so the settings view is registered as a child window each time
            // it is opened.
            windowView.AddChildWindow(settingsView);

        }


        /// <summary>
        /// Called when user selects the configure toc menu item
        /// </summary>
        /// <param name="sender"></param>
        public void configurationMenu_OnTOCClick(object sender)
        {
            if (tocConfigurationView != null)
            {
                tocConfigurationView.Show();
                tocConfigurationView.BringToFront();
            }
            else
            {
                tocConfigurationView = new TOCConfigurationView();
                tocConfigurationView.Location = windowView.ChildLocation;
                TOCConfigurationController tocController = new TOCConfigurationController(tocConfigurationView, tocSettingsModel, this);
                // The bindings are loaded only when the view is first created. Later openings show
                // whatever was last loaded unless RefreshTOCConfiguration is called.
                RefreshTOCConfiguration();
            }
            windowView.AddChildWindow(tocConfigurationView);
        }

        /// <summary>
        /// Reloads the binding paths and passes the new tree to the view.
        /// </summary>
        public void RefreshTOC(string remoteHelpLocation = null)
        {
            tocModel.UpdatePaths(remoteHelpLocation);
            windowView.LoadTableOfContents(tocModel.BINDINGS);

            // updates the directory the search controller gets its html locations from
            if (!string.IsNullOrEmpty(remoteHelpLocation))
            {
                // Search locations are refreshed only when a non-empty remote location is given; a
                // plain reload leaves them unchanged.
                searchModel.UpdateLocations();
            }
        }

        /// <summary>
        /// Only shows or hides the default filtered sets in the view; the TOC is not rebuilt.
        /// </summary>
        public void RefreshTOC(bool filtered)
        {
            windowView.ToggleHiddenSets(DefaultFilteredBindings, filtered);
        }

        /// <summary>
        /// Gives the configuration view the top-level children of the first root binding that are
        /// not hidden, along with the hidden titles. For example, children A, B and C with
        /// HiddenTOC ["B"] give bindings [A, C] and hidden ["B"]. An empty TOC gives an empty list.
        /// Nothing happens if the configuration view was never opened.
        /// </summary>
        public void RefreshTOCConfiguration()
        {
            if (tocConfigurationView != null)
            {
                var bindings = new List<TreeViewBinding>();
                if (tocModel.BINDINGS.Count > 0)
                {
                    bindings = tocModel.BINDINGS[0].Children.Where(bind => !tocSettingsModel.HiddenTOC.Contains(bind.Title)).Select(bind => bind).ToList();
                }
                tocConfigurationView.LoadBindings(bindings, tocSettingsModel.HiddenTOC);
            }
        }

        public TreeNode SelectedNode
        {
            get { return windowView.SelectedNode; }
        }
        #endregion

        #region Search

        /// <summary>
        /// Called when user selects the advance search menu item
        /// </summary>
        /// <param name="sender"></param>
        public void searchMenu_OnSearchClick(Object sender)
        {
            // Calling Search with no arguments does not run a search; it only moves focus to the
            // advanced search field.
            Search();
        }

        public void AddSearchTab(Controls.SearchResultBrowser browser)
        {
            this.windowView.AddSearchTab(browser);
            this.windowView.BringtoFront();
        }

        #endregion Search

        /// <summary>
        /// Creates a new tab with the given page path selected
        /// </summary>
        /// <param name="path"></param>
        public void CreateNewTab(string path, string title, List<string> highlightTerms = null, bool highlightWholeWordsOnly = false)
        {
            // Video paths do not get a new tab. They are combined with the base help path and
            // shown as the current page.
            if (windowView.IsVideo(path))
            {
                string vidPath = Path.Combine(TOCModel.BASE_HELP_PATH, path);
                windowView.SetCurrentPage(vidPath, true, true);
                return;
            }
            // Any other path opens a new tab first, then shows the binding found for the path with
            // the given highlight terms.
            windowView.CreateNewTab(null);
            TreeViewBinding tVB = tocModel.FindBinding(path);

            windowView.SetCurrentPage(tVB, true, false, highlightTerms, highlightWholeWordsOnly);
            return;
        }

        public void Highlight(string term, TreeViewBinding previousBinding, TreeViewBinding nextBinding,
            string pageLocation)
        {
            // An empty or null term produces an empty highlight list, so the view still gets the
            // page annotations.
            var highlightTerms = new List<string>();
            if (!string.IsNullOrEmpty(term))
            {
                highlightTerms.Add(term);
            }

            // The stored page-level annotations for pageLocation are loaded here and passed along
            // with the highlight request.
            windowView.Highlight(highlightTerms, previousBinding, nextBinding, GetPageAnnotations(pageLocation));
        }
        #region TOC functions

        public List<string> GetHiddenSets()
        {
            return tocSettingsModel.HiddenTOC;
        }

        #endregion

        #region Annotations
        /// <summary>
        /// Saves an array of annotations as a JSON in the application settings
        /// </summary>
        /// <param name="filepath">Key corresponding to the file path of the annotations</param>
        /// <param name="annotationJSON">JSON array in string format</param>
        public void SaveAnnotations(string filepath, string annotationJSON)
        {
            // Null or empty JSON is ignored, so this never removes an existing entry for filepath.
            if (String.IsNullOrEmpty(annotationJSON))
            {
                return;
            }
            annotationsSettingsModel.AddAnnotations(filepath, annotationJSON);
            annotationsSettingsModel.SaveSettings();
        }

        /// <summary>
        /// Saves an array of annotations for a page in the application settings
        /// </summary>
        /// <param name="filepath">Key corresponding to the file path of the annotations</param>
        /// <param name="annotations">Page annotations</param>
        public void SavePageAnnotations(string filepath, string[] annotations)
        {
            // A null or empty array deletes the page's entry instead of storing it.
            if (annotations == null || annotations.Length == 0)
            {
                annotationsSettingsModel.RemovePageAnnotationKey(filepath);
            }
            else
            {
                annotationsSettingsModel.AddPageAnnotations(filepath, annotations);
            }
            // Saved on both branches, so a removal is stored immediately just like an addition.
            annotationsSettingsModel.SaveSettings();
        }

        /// <summary>
        /// Gets the annotations stored in the settings for a specific filepath
        /// </summary>
        /// <param name="filepath">filepath key corresponding to the stored JSON</param>
        /// <returns>Stored JSON for annotations or null if there is no entry for the requested filepath</returns>
        public string GetAnnotations(string filepath)
        {
            return annotationsSettingsModel.GetAnnotations(filepath);
        }

        /// <summary>
        /// Gets the page annotations stored in the settings for a specific filepath
        /// </summary>
        /// <param name="filepath">filepath key corresponding to the stored array</param>
        /// <returns>Stored string array for page annotations or null if there is no entry for the requested filepath</returns>
        public string[] GetPageAnnotations(string filepath)
        {
            return annotationsSettingsModel.GetPageAnnotations(filepath);
        }
        /// <summary>
        /// Gets the list of in-line annotations and the files the belong to
        /// </summary>
        private Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> GetManageAnnotationList()
        {
            Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotationsList =
                new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();
            foreach (KeyValuePair<string, string> pair in annotationsSettingsModel.GetAnnotations())
            {
                // A page is matched by its file name, using the first binding found. When there is
                // no match it falls back to a static page.
                PageBinding tvb = tocModel.FindBindingByFileName(pair.Key).FirstOrDefault();

                // it is possible for the file with the annotation to not be in the toc model if it is static

                if (tvb == null)
                {
                    tvb = StaticPage.GetStaticPage(pair.Key);
                }

                // This writes a breadcrumb onto the binding object that was returned, so the
                // binding from the TOC model is itself changed.
                tvb.Breadcrumb = windowView.GenerateBreadcrumb(tvb.PageLocation);
                Dictionary<string, Annotation> annotationDict = JsonConvert.DeserializeObject<Dictionary<string, Annotation>>(pair.Value);
                List<KeyValuePair<string, Annotation>> annotationList = new List<KeyValuePair<string, Annotation>>();
                foreach (var anno in annotationDict)
                {
                    // Each in-line annotation is keyed by its own text, and the JSON dictionary
                    // keys are dropped.
                    annotationList.Add(new KeyValuePair<string, Annotation>(anno.Value.text, anno.Value));
                }
                annotationsList.Add(tvb, annotationList);
            }
            foreach (var pair in annotationsSettingsModel.GetPageAnnotations())
            {
                PageBinding tvb = tocModel.FindBindingByFileName(pair.Key).FirstOrDefault();
                if (tvb == null)
                {
                    tvb = StaticPage.GetStaticPage(pair.Key);
                }
                tvb.Breadcrumb = windowView.GenerateBreadcrumb(tvb.PageLocation);

                // A page can have both kinds of annotations, so page-level entries are added to
                // the existing list when the page already has in-line ones.
                if (!annotationsList.ContainsKey(tvb))
                {
                    annotationsList.Add(tvb, new List<KeyValuePair<string, Annotation>>());
                }
                foreach (var annotation in pair.Value)
                {
                    annotationsList[tvb].Add(new KeyValuePair<string, Annotation>(annotation, null));
                }
            }
            return annotationsList;
        }

        /// <summary>
        /// Called when user select the manage annotations menu item
        /// </summary>
        /// <param name="sender"></param>
        public void configurationMenu_OnManageAnnotationsClick(object sender)
        {
            // A lookup tool wraps the TOC model for the dialog, and its breadcrumb requests are
            // answered by the view.
            TOCLookupTool tOCLookup = new TOCLookupTool(tocModel);
            tOCLookup.BreadcrumbRequested += (pageLocation) => { return windowView.GenerateBreadcrumb(pageLocation); };
            Dictionary<string,List<KeyValuePair<string, Annotation>>> unknownAnnotations;
            // The out parameter receives annotations whose stored page could not be resolved,
            // grouped by their stored page key.
            var annotationsList = AnnotationManipulator.GetManageAnnotationList(annotationsSettingsModel.GetAnnotations(), annotationsSettingsModel.GetPageAnnotations(), tOCLookup, out unknownAnnotations);
            // Defaults to No, so when every page resolves, no question is asked and nothing is
            // moved.
            var dialogResult = DialogResult.No;
            if (unknownAnnotations.Any())
            {
                // Both No and Cancel leave the unresolved annotations out of the list, but the
                // management dialog still opens.
                dialogResult = MessageBox.Show(windowView.Window, string.Format(HelpViewerViewStrings.NoPageFoundAddToIntro, unknownAnnotations.Count), HelpViewerViewStrings.ManageAnnotations, MessageBoxType.Question, MessageBoxButtons.YesNoCancel);
            }
            if (dialogResult == DialogResult.Yes)
            {
                //Here we will add the pages which do not exist anymore, since the file does not exist in our current package.
                //We will place the annotations on the introduction page
                PageBinding introBinding = tOCLookup.FindBindingByFileName("introduction.html").FirstOrDefault();
                // The unresolved annotations are gathered under the introduction page's binding,
                // which gets an empty list if it has none yet.
                if (!annotationsList.ContainsKey(introBinding))
                {
                    annotationsList.Add(introBinding, new List<KeyValuePair<string, Annotation>>());
                }
                foreach (var pair in unknownAnnotations)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        // The text of each moved annotation gets its old page key appended after a
                        // blank line. For example, "Check units" from "old/page.html" becomes
                        // "Check units\n\nold/page.html".
                        var newText = pair.Value[i].Key + "\n\n" + pair.Key;
                        // The null Annotation turns each moved entry into a page-level annotation.
                        // The list is changed in place before it is appended.
                        pair.Value[i] = new KeyValuePair<string, Annotation>(newText, null);
                    }
                    annotationsList[introBinding].AddRange(pair.Value);
                }
            }

            
                
            ManageAnnotationsDialog manageAnnotations = new ManageAnnotationsDialog(annotationsList, tOCLookup);
            manageAnnotations.ExportAnnotations += mannageAnnotations_ExportAnnotations;
            // Only OK replaces storage. The stored in-line and page-level annotations are cleared
            // and rebuilt from the dialog's result, so cancelling keeps everything, including
            // unresolved entries.
            if (manageAnnotations.ShowDialog(windowView.Window) == DialogResult.OK)
            {
                annotationsSettingsModel.ClearAnnotations();
                foreach (var pair in AnnotationManipulator.GetInLineAnnotations(manageAnnotations.Annotations))
                {
                    annotationsSettingsModel.AddAnnotations(pair.Key, pair.Value);
                }
                annotationsSettingsModel.ClearPageAnnotations();
                foreach (var pair in AnnotationManipulator.GetPageLevelAnnotations(manageAnnotations.Annotations))
                {
                    annotationsSettingsModel.AddPageAnnotations(pair.Key, pair.Value);
                }
                // Saved once after both sets are rebuilt, and then the view reloads annotations so
                // open pages show the result.
                annotationsSettingsModel.SaveSettings();
                windowView.ReloadAnnotations();
            }
            
        }

        /// <summary>
        /// Writes XML with a root "annotations" element holding two sections. "pageLevel" has one
        /// "page" element per page with one "annotation" child per text. "inline" has one "page"
        /// element per entry with a single "annotation" holding that page's value.
        /// </summary>
        private void mannageAnnotations_ExportAnnotations(
            Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations,
            string exportFile)
        {
            XmlWriter xw = XmlWriter.Create(exportFile);
            xw.WriteStartElement("annotations");
            xw.WriteStartElement("pageLevel");
            foreach (var page in AnnotationManipulator.GetPageLevelAnnotations(annotations))
            {
                xw.WriteStartElement("page");
                xw.WriteAttributeString("pageLocation", page.Key);
                foreach (string anno in page.Value)
                {
                    xw.WriteStartElement("annotation");
                    xw.WriteValue(anno);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.WriteStartElement("inline");
            foreach (var anno in AnnotationManipulator.GetInLineAnnotations(annotations))
            {
                xw.WriteStartElement("page");
                xw.WriteAttributeString("pageLocation", anno.Key);
                xw.WriteStartElement("annotation");
                xw.WriteValue(anno.Value);
                xw.WriteEndElement();
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.WriteEndElement();
            // Closing the writer flushes the document to exportFile; until then nothing is
            // guaranteed to be on disk.
            xw.Close();
        }

        #endregion Annotations

        #region remove favorites dialogue

        /// <summary>
        /// The dialog passes the favorites that remain as two parallel lists. The menu is cleared
        /// and rebuilt by index, so favoritesNames must be at least as long as bindingIDs.
        /// </summary>
        public void removeFavDialog_OnRemoveFavoritesClick(
            object sender,
            List<string> bindingIDs,
            List<string> favoritesNames)
        {
            windowView.ClearFavorites();
            for (int i = 0; i < bindingIDs.Count; i++)
            {
                windowView.AddToFavorites(favoritesNames[i], bindingIDs[i]);
            }
            // The dialog is closed and disposed only when the sender really is a
            // RemoveFavoritesDialogue.
            RemoveFavoritesDialogue dialogue = sender as RemoveFavoritesDialogue;
            if (dialogue != null)
            {
                dialogue.Close();
                dialogue.Dispose();
            }
        }

        #endregion remove favorites dialogue

        #region search

        public void Search(string searchTerm, SearchSettings settings = null)
        {
            // An empty or null term is ignored, and the search history stays unchanged.
            if (string.IsNullOrEmpty(searchTerm))
            {
                return;
            }
            if (settings == null)
            {
                // This is the settings model's default object, so the topic reset below is applied
                // to that default itself.
                settings = searchSettingsModel.DefaultSearchSettings;
                // The stored default keeps no topics from a search made while the TOC was filtered.
                settings.FilteredTopics = new List<string>();
            }
            // While the TOC is filtered, the search is limited to the distinct titles of top-level
            // children that are not default-filtered. This overwrites any topics in settings
            // passed by the caller. For example, children A, B and C with B filtered give ["A",
            // "C"].
            if (windowView.IsTOCFiltered)
            {
                IEnumerable<string> uniqueTitles = tocModel.BINDINGS[0].Children.Where(x => !DefaultFilteredBindings.Contains(x)).Select(x => x.Title);
                settings.FilteredTopics = uniqueTitles.Distinct().ToList();
            }
            searchController.Search(searchTerm, settings);
            // The view's search history list is refreshed after every search that actually runs.
            windowView.SetPreviousSearchTerms(searchController.SearchHistory);
        }

        public void Search()
        {
            windowView.FocusAdvancedSearch();
        }

        /// <summary>
        /// Maps a file name to the ID of the first binding with that name, and returns the file
        /// name unchanged when none is found.
        /// </summary>
        private string searchController_OnGetBindingIDRequested(string fileName)
        {
            TreeViewBinding tvb = tocModel.FindBindingByFileName(fileName).FirstOrDefault();
            if (tvb != null)
            {
                return tvb.BindingID;
            }
            return fileName;
        }
        #endregion
        #region New Configuration Methods

        /// <summary>
        /// Disables mouse and keyboard input on all child windows
        /// </summary>
        public void DisableWindow()
        {
            windowView.Window.Enabled = false;
        }

        /// <summary>
        /// Enables mouse and keyboard input on all child windows
        /// </summary>
        public void EnableWindow()
        {
            windowView.Window.Enabled = true;
        }

        public void configurationMenu_OnBeforeOpen(object sender, EventArgs args)
        {
            // The current page gets a leave call before the menu opens. The hide-filtered-topics
            // item is enabled only when at least one default-filtered binding exists.
            windowView.CallPageLeave();
            windowView.HideFilteredTopicsEnabled = DefaultFilteredBindings.Count > 0;
        }
        public void ShowInvalidHelpCallMessage(string input)
        {
            windowView.ShowInvalidHelpCallMessage(input);
        }
        public void ConfigurationMenuOnToggleTableOfContentsVisibility(object sender)
        {
            tocVisible = !tocVisible;
            windowView.ToggleTableofContentsVisibility(tocVisible);
        }
        #endregion
        /// <summary>
        /// Gets introduction Binding ID for fetch
        /// </summary>
        /// <returns></returns>
        public string GetIntroductionBindingID()
        {
            return tocModel.INTRODUCTION_BINDING_ID;
        }

        public string GenerateBooleanQueryFromSimpleText(string all, string any, string none)
        {
            return searchController.GenerateBooleanQueryFromSimpleText(all, any, none);
        }

        public void AutoCorrect(Dictionary<string, List<string>> corrections)
        {
            windowView.AutoCorrect(corrections);
        }

        public void CheckFilterTOC(bool value)
        {
            // Sets only the flag; the TOC is not changed until ToggleHiddenSets is called, for
            // example from configurationMenu_OnFilterTOCClick.
            windowView.IsTOCFiltered = value;
        }

        public void configurationMenu_OnFilterTOCClick(object sender)
        {
            // Applies the view's current flag, so the menu item's checked state decides whether
            // the hidden sets are shown or hidden.
            windowView.ToggleHiddenSets(DefaultFilteredBindings, windowView.IsTOCFiltered);
        }

        /// <summary>
        /// Recomputed on every access from the top-level children of the first root binding. It
        /// keeps those whose title is in the hidden sets and whose visibility is not Never. For
        /// example, HiddenTOC ["B"] with children A, B (Never) and C gives an empty list. An empty
        /// TOC also gives an empty list.
        /// </summary>
        public List<TreeViewBinding> DefaultFilteredBindings
        {
            get
            {
                List<TreeViewBinding> bindings = new List<TreeViewBinding>();
                if (tocModel.BINDINGS.Count > 0)
                {
                    List<string> hiddenSets = tocModel.BINDINGS[0].Children.Where(bind => GetHiddenSets().Contains(bind.Title)).Select(bind => bind.Title).ToList();
                    foreach (var binding in tocModel.BINDINGS[0].Children)
                    {
                        if (hiddenSets.Contains(binding.Title) && binding.Visible != TreeViewBinding.Visibility.Never)
                        {

                            bindings.Add(binding);
                        }
                    }
                }
                return bindings;
            }

        }
        public List<string> GetSearchSuggestions(string text)
        {
            return searchController.GetSearchSuggestions(text);
        }

        public void ShowSearchTab(string searchTerm)
        {
            windowView.ShowSearchTab(searchTerm);
        }
    }

    #endregion Controller Methods
}
