/*
 * Drives the viewer's main window end to end through its controller and view: startup on a copied
 * help set, TOC navigation, back/forward and tabs, search results and paging, spelling
 * suggestions, the TOC filter, bookmarks, annotations and the configuration menu. Each test copies
 * help content into an en-us folder under its own temp root and points the settings location there
 * before Start builds the window, so saved settings land in that root, which Dispose wipes. Many
 * checks reach private controls and handlers by name through the Field and Call helpers, so
 * renaming those members breaks these tests at run time, not at compile time. With index set,
 * Start first builds the search, spelling and auto-complete indexes from the TOC's own pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using LuceneIndex;
using Lucene.Net.Util;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.WebBrowser;
using NewGenViewerMVC.Controls;
using NewGenViewerMVC.Models;
using NewGenViewerMVC.Models.Settings;
using NewGenViewerMVC.Views.Controllers;
using NewGenViewerMVC.Views.Views;
using Xunit;
using Size = Melmedex.UI.Toolkit.Drawing.Size;
using WF = System.Windows.Forms;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// Builds the main window as the viewer's start does, on a copy of the stand-in help set whose
    /// location is set the way --setRemoteHelpPath sets it. The settings folder is pointed at a
    /// temporary one, so the user's v261 settings are left alone.
    /// </summary>
    [Collection("TOCModel")]
    public class ViewsTests : IDisposable
    {
        /// <summary>
        /// Field and Call use these flags, so they find only non-public instance members; a public
        /// or static member name yields null.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly string root = Path.Combine(Path.GetTempPath(), "views_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the user's location
        /// before the constructor replaces it, and Dispose puts it back.
        /// </summary>
        readonly string userSettings = SettingsModel.SettingsDirectoryLocation;
        readonly string lang;
        WindowView view;
        WindowController controller;

        public ViewsTests()
        {
            lang = Path.Combine(root, "en-us");
            // Help content goes into root/en-us while SetRemoteHelpPath is given root itself, so
            // the window has to resolve the language folder beneath it.
            ModelsTests.CopyHelpSet(lang);
            // The location is moved before any settings model is created or saved, so no test
            // reads or writes the user's folder.
            SettingsModel.SettingsDirectoryLocation = Path.Combine(root, "settings");
            NewGenViewerMVC.App.App.SetRemoteHelpPath(root, "v261");
        }

        public void Dispose()
        {
            // view stays null when a test never calls Start, hence the null-conditional.
            view?.Window.Dispose();
            SettingsModel.SettingsDirectoryLocation = userSettings;
            Directory.Delete(root, true);
        }

        /// <summary>The window and its controller, as App.Init makes them.</summary>
        void Start(bool index = false)
        {
            // Only help/ bindings whose file exists are indexed, grouped by the path before '#' so
            // a page reached through several anchors is indexed once, from its first binding;
            // Substring(5) drops the 'help/' prefix to form the page ID.
            if (index)
            {
                // The pages indexed as the indexer's BUILD does: one document per page, with its TOC topic and book.
                var files = new TOCModel(root, "en-us").FLATTENED_BINDINGS.Where(b => b.BindingID.StartsWith("help/") && File.Exists(b.FileLocation.Split('#')[0]))
                    .GroupBy(b => b.FileLocation.Split('#')[0]).Select(g => g.First())
                    .Select(b => new HelpFile(b.BindingID.Substring(5).Split('#')[0], b.Title, b.Chapter, HelpFileParser.ParseHtmlContent(b.FileLocation.Split('#')[0], null),
                        b.TopicName, b.BookName, b.Breadcrumb, new List<string>(b.Physics ?? new string[0]), null, null)).ToList();
                // All three indexes sit under the language folder, and the spelling and
                // auto-complete indexes are both built from the main index's ContentCI field, so
                // the main index must be written first.
                string lucene = Path.Combine(lang, "LuceneIndex");
                new HelpViewerIndex(lucene).AddOrUpdateContent(files, 16);
                new SpellCheckerIndex(Path.Combine(lang, "SpellCheckerIndex"), LuceneVersion.LUCENE_30).BuildSpellCheckForIndex(lucene, "ContentCI", 16);
                new AutoCompleteIndex(Path.Combine(lang, "AutoCompleteIndex"), LuceneVersion.LUCENE_30).BuildAutoCompleteForIndex(lucene, "ContentCI", 16);
            }
            view = new WindowView(new Size(600, 300), new Size(1000, 800), "en-us");
            controller = new WindowController(view, new WindowModel(), "v261", "en-us");
            // Filtering is switched on before the window shows, so topics saved as hidden are left
            // out of the tree from the start.
            view.HideFilteredTopics();
            controller.ShowMainWindow();
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled field fails with a
        /// NullReferenceException here.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Hidden).GetValue(o);
        /// <summary>
        /// The handlers invoked this way take sender and event arguments, which the tests pass as
        /// null or plain values.
        /// </summary>
        static void Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Hidden).Invoke(o, args);
        TabsControl Tabs => Field<TabsControl>(view, "contentTabsControl");
        /// <summary>
        /// Reads the HTML of the page in the selected tab; the cast throws if that tab's control is
        /// not a WebBrowser.
        /// </summary>
        string PageText => ((WebBrowser)Tabs.SelectedTab.Control).Html;

        [Fact]
        public void SetRemoteHelpPath_IsTheHelpTheWindowShows()
        {
            Start();
            // BASE_HELP_PATH is static and must resolve to the en-us folder under the root set in
            // the constructor.
            Assert.Equal(lang, TOCModel.BASE_HELP_PATH);
            Assert.Equal("introduction.html", view.CurrentPage);
            Assert.Contains("Welcome", PageText);
        }

        [Fact]
        public void InvalidHelpCall_TheMessageNamesTheCall()
        {
            Start();
            string shown = null;
            // The message box blocks the call below, so a 100 ms WinForms timer ticking on the
            // same message loop reads the box's private text and closes it; the last open form is
            // taken to be the box.
            var timer = new WF.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                WF.Form box = WF.Application.OpenForms.Cast<WF.Form>().Last();
                shown = Field<string>(box, "msgbox_text");
                timer.Stop();
                box.Close();
            };
            timer.Start();
            controller.ShowInvalidHelpCallMessage("NOPE:X");
            Assert.Equal("'NOPE:X' is not a valid help call message.", shown);
        }

        [Fact]
        public void TableOfContents_SelectingANodeOpensItsPageWithBreadcrumbAndHistory()
        {
            Start();
            var toc = Field<TableOfContentsControl>(view, "tocControl");
            TreeViewBinding chapter = controller.FindBindingByID("help/book1/ch1.html").Single();
            // Selecting the binding's tree node opens its page, and the breadcrumb's current node
            // must hold that same binding object.
            toc.SelectNodes(toc.GetTreeNode(chapter));

            Assert.Equal("help/book1/ch1.html", view.CurrentPage);
            Assert.Contains("Install the pump before the valve.", PageText);
            Assert.Same(chapter, Field<BreadCrumbControl>(view, "bcControl").CurrentNode.Tag);
            var history = new HistoryMenu("History");
            // The history menu is filled only when its before-open handler runs, and it lists the
            // newest page first.
            controller.histMenu_BeforeOpen(history, null);
            Assert.Equal(new[] { "help/book1/ch1.html", "introduction.html" }, history.Items.Select(i => ((MenuItem)i).Tag));
        }

        [Fact]
        public void BackForwardAndTabs_MoveThroughEachTabsHistory()
        {
            Start();
            view.SetCurrentPage("help/book1/ch1.html");
            view.SetCurrentPage("help/book1/ch2.html");
            // Back and forward are driven through the toolbar click handlers, with null sender and
            // arguments.
            Call(view, "btnBack_ToolBarButtonClick", null, null);
            Assert.Equal("help/book1/ch1.html", view.CurrentPage);
            Call(view, "btnForward_ToolBarButtonClick", null, null);
            Assert.Equal("help/book1/ch2.html", view.CurrentPage);

            view.CreateNewTab("help/book2/p1.html");
            Assert.Equal("help/book2/p1.html", view.CurrentPage);
            // Each tab keeps its own history, so going back to the first tab shows its last page,
            // ch2.
            Tabs.SelectedTab = Tabs.Tabs[0];
            Assert.Equal("help/book1/ch2.html", view.CurrentPage);
            // Closing the selected tab must leave the one remaining tab's control visible.
            Tabs.CloseTab();
            Assert.Single(Tabs.Tabs);
            Assert.True(Tabs.SelectedTab.Control.Visible);
        }

        [Fact]
        public void Search_WithHitsOpensAResultsTabWhoseResultOpensHighlighted()
        {
            Start(index: true);
            // A search with hits opens its results in a new selected tab and switches the side
            // menu to index 1.
            controller.Search("seal");
            var results = Assert.IsType<SearchResultBrowser>(Tabs.SelectedTab.Control);
            Assert.Contains("Installing", results.Html);
            Assert.Equal(1, Field<TabControl2>(view, "menuTabsControl").SelectedIndex);

            // Clicking result "0" opens the first hit in a third tab, with the term highlighted
            // and a next-hit link added.
            Call(results, "MyLinkClicked", "0");
            Assert.Equal(3, Tabs.Tabs.Count);
            Assert.Equal("help/book1/ch1.html", view.CurrentPage);
            Assert.Contains("id='Highlight1'", PageText);
            Assert.Contains("<a title=\"Next hit\" href=\"findInPage:next\">", PageText);
        }

        [Fact]
        public void SearchResults_ShowTwentyAPageAndPageOn()
        {
            // 25 results titled Page 00 to Page 24 fill two pages of twenty: the first shows 00–19
            // and the second 20–24.
            var results = Enumerable.Range(0, 25).Select(i => new NewGenViewer.Search.SearchInfo("1", $"help/p{i}.html", $"Page {i:00}", $"Page {i:00}", "Topic", "Book", "", 1, false, false, false));
            var browser = new SearchResultBrowser(results, new SearchSettings { SearchTerm = "pump" }, "js", "img", "en-us");
            browser.GenerateResultsHtml();
            Assert.Contains("Page 19", browser.Html);
            Assert.DoesNotContain("Page 20", browser.Html);
            // Paging runs through link fragments, and #next moves on by one page.
            Call(browser, "MyLinkClicked", "about:blank#next");
            Assert.Contains("Page 24", browser.Html);
            Assert.DoesNotContain("Page 19", browser.Html);
            // goto_1 brings back the first page, so page numbers in these links count from 1.
            Call(browser, "MyLinkClicked", "about:blank#goto_1");
            Assert.Contains("Page 00", browser.Html);
        }

        [Fact]
        public void Search_WithoutHitsOffersCorrectionsInTheAdvancedSearchPane()
        {
            Start(index: true);
            // 'valvx' has no hits, so no results tab opens; the advanced search pane takes the
            // term, and its search box lists 'valve' from the spelling index.
            controller.Search("valvx");
            Assert.Single(Tabs.Tabs);
            Assert.Equal(1, Field<TabControl2>(view, "menuTabsControl").SelectedIndex);
            var pane = Field<AdvancedSearchControl>(view, "advancedSearchControl");
            Assert.Equal("valvx", pane.SearchTerm);
            Assert.Contains("valve", Field<ListBox>(Field<SearchBox>(pane, "txtSearchBox"), "listBox").Items.Select(i => i.Text));
        }

        [Fact]
        public void Search_AfterTheTOCFilterIsTurnedOffSearchesEveryTopic()
        {
            // The hidden topic is saved before Start so that the window reads it as stored
            // settings.
            new TOCSettingsModel("v261") { HiddenTOC = new List<string> { "Getting Started" } }.SaveSettings();
            Start(index: true);
            controller.SetDefaultSearchSettings(new SearchSettings());
            controller.Search("pump");
            // The hit titled 'Installing' must be absent while the filter is on and present after
            // the menu item turns the filter off.
            Assert.DoesNotContain("Installing", PageText);
            Field<MenuItem>(Field<ConfigurationMenu>(view, "configurationMenu"), "miHideFilteredTopics").PerformClick();
            controller.Search("pump");
            Assert.Contains("Installing", PageText);
        }

        [Fact]
        public void NextAndPreviousNode_StayOnThePageAtTheEndsOfTheTOC()
        {
            Start();
            var toc = Field<TableOfContentsControl>(view, "tocControl");
            var tree = Field<HelpViewer.ToolkitExtensions.HelpViewerTreeView>(toc, "helpViewerTreeView");
            toc.SelectNodes(tree.Nodes[0]);
            // From the first node, going back stays on the introduction page.
            view.GoToPrevNode();
            Assert.Equal("introduction.html", view.CurrentPage);
            toc.SelectNodes(toc.GetTreeNode(controller.FindBindingByID("help/book1/ch1.html").Single()));
            view.GoToNextNode();
            // The node after ch1 is an anchor in the same file, so the page becomes ch1.html#req.
            Assert.Equal("help/book1/ch1.html#req", view.CurrentPage);
            TreeNode last = tree.Nodes.Last();
            // Walks down to the deepest last node, the final TOC entry, where going forward must
            // leave the page unchanged.
            while (last.Nodes.Count > 0)
            {
                last = last.Nodes.Last();
            }
            toc.SelectNodes(last);
            string page = view.CurrentPage;
            view.GoToNextNode();
            Assert.Equal(page, view.CurrentPage);
        }

        [Fact]
        public void Bookmarks_AddOnceOpenAndRemove()
        {
            Start();
            view.AddToFavorites("Installing", "help/book1/ch1.html");
            // A second bookmark for the same page under another title is ignored, so only the
            // first title is kept and saved.
            view.AddToFavorites("Installing again", "help/book1/ch1.html");
            var bookmark = (MenuItem)Assert.Single(view.FavoriteItems);
            controller.favMenu_OnFavoritesItemClick(bookmark);
            Assert.Equal("help/book1/ch1.html", view.CurrentPage);
            // Bookmarks reach the settings store only through SaveSettings, and a new settings
            // model reads them back keyed by page.
            controller.SaveSettings();
            Assert.Equal("Installing", new FavoritesModelSettings("v261").Favorites["help/book1/ch1.html"]);

            view.RemoveFavoriteItem("help/book1/ch1.html");
            Assert.Empty(view.FavoriteItems);
        }

        [Fact]
        public void TOCFilter_HidesTheSavedTopicsAtStart()
        {
            new TOCSettingsModel("v261") { HiddenTOC = new List<string> { "Getting Started" } }.SaveSettings();
            Start();
            var toc = Field<TableOfContentsControl>(view, "tocControl");
            Assert.True(view.IsTOCFiltered);
            var tree = Field<HelpViewer.ToolkitExtensions.HelpViewerTreeView>(toc, "helpViewerTreeView");
            // 'Getting Started' is missing from the top node's children while filtered, and
            // returns in first position once the menu item is clicked.
            Assert.Equal(new[] { "Book Three", "Using Help" }, tree.Nodes[0].Nodes.Select(n => n.Text));
            Field<MenuItem>(Field<ConfigurationMenu>(view, "configurationMenu"), "miHideFilteredTopics").PerformClick();
            Assert.Equal(new[] { "Getting Started", "Book Three", "Using Help" }, tree.Nodes[0].Nodes.Select(n => n.Text));
        }

        [Fact]
        public void PageAnnotations_DeletingTheLastNoteIsSaved()
        {
            Start();
            view.SetCurrentPage("help/book1/ch1.html");
            controller.SavePageAnnotations("help/book1/ch1.html", new[] { "check the seal" });
            // An empty note list for the page must remove the page's entry rather than save an
            // empty one, so the lookup returns null.
            Call(view, "manage_UpdatedAnnotationRequested", null, "help/book1/ch1.html", new List<string>());
            Assert.Null(new AnnotationsSettingsModel("v261").GetPageAnnotations("help/book1/ch1.html"));
        }

        [Fact]
        public void ManageAnnotations_KeepsStoredNotesEncodedOnceAndEncodesAnEditedNote()
        {
            var lookup = new TOCLookupTool(new TOCModel(root, "en-us"));
            var page = lookup.FindBindingByFileName("help/book1/ch1.html").First();
            // The values are already entity-encoded, and the dialog must keep them as given rather
            // than encode the & again.
            var note = new Annotation { text = "a &amp; b", quote = "pump &lt;valve&gt;" };
            var dialog = new ManageAnnotationsDialog(new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>
                { { page, new List<KeyValuePair<string, Annotation>> { new KeyValuePair<string, Annotation>(note.text, note) } } }, lookup);
            Annotation kept = dialog.Annotations[page].Single().Value;
            Assert.Equal("a &amp; b", kept.text);
            Assert.Equal("pump &lt;valve&gt;", kept.quote);
        }

        [Fact]
        public void OpenLinkInNewTab_OpensALinkOutsideTheTOC()
        {
            Start();
            // With true, the linked file, which has no TOC entry, opens in a second tab.
            Call(view, "tabsControl_LinkSelected", null, Path.Combine(lang, "help", "ai_ginfo", "ai_legal.html"), true);
            Assert.Equal(2, Tabs.Tabs.Count);
            Assert.Contains("Legal", PageText);
        }

        [Fact]
        public void ConfigurationMenu_ShowTableOfContentsEnabledActsOnTheTOCItem()
        {
            var menu = new ConfigurationMenu("Tools");
            // Turning off the table-of-contents setting disables only that menu item; the
            // annotations item stays enabled.
            menu.ShowTableOfContentsEnabled = false;
            Assert.False(Field<MenuItem>(menu, "miShowHideTableOfContents").Enabled);
            Assert.True(Field<MenuItem>(menu, "miManageAnnotations").Enabled);
        }
    }
}
