/*
 * Tests the viewer's models against a copied help set. TOCModel parses the table of contents into
 * bindings and static lists, and TOCLookupTool and AnnotationManipulator work on those bindings.
 * The settings models save to and load from the settings folder, and SearchModel queries indexes
 * built here from the parsed pages. Two history models track page navigation. The constructor
 * copies the set, adds a hidden book4, then parses it, and a unique version string keeps each
 * instance's saved settings in a folder that Dispose deletes along with the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using LuceneIndex;
using Lucene.Net.Util;
using NewGenViewerMVC.Models;
using NewGenViewerMVC.Models.Settings;
using Xunit;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// Runs on a copy of the help set in stubs/commonfiles/help, with a hidden book added. TOCModel
    /// keeps its paths in static fields, so tests that parse a help set join the "TOCModel" collection.
    /// </summary>
    [Collection("TOCModel")]
    public class ModelsTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "models_" + Guid.NewGuid().ToString("N"));
        readonly string lang;
        readonly string version = "vtest" + Guid.NewGuid().ToString("N");
        readonly TOCModel model;

        public ModelsTests()
        {
            lang = Path.Combine(root, "en-us");
            CopyHelpSet(lang);
            string config = Path.Combine(lang, "toc_config.xml");
            // Adds book4 with visible="false" just before the closing tree tag, so the tree holds
            // a book that must not appear among the flattened bindings.
            File.WriteAllText(config, File.ReadAllText(config).Replace("</tree>", "<book path=\"book4\" visible=\"false\"/></tree>"));
            Directory.CreateDirectory(Path.Combine(lang, "help", "book4"));
            File.WriteAllText(Path.Combine(lang, "help", "book4", "toc.toc"), "<toc><book href=\"b4.html\" title2=\"Hidden\">Hidden Book</book></toc>");
            // Parsed only after every file is in place; the first test reads the static lists this
            // fills, such as TOPICS and BOOKS.
            model = new TOCModel(root, "en-us");
        }

        /// <summary>Copies the stand-in help set (copied to the test output under help/en-us) to lang.</summary>
        internal static void CopyHelpSet(string lang)
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", "en-us");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // The substring keeps the leading separator of the part after source, so appending
                // it to lang rebuilds the same layout; each target folder is created before the
                // copy.
                string target = lang + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
            // Settings for this instance live under SettingsDirectoryLocation/version, so deleting
            // that folder removes only what these tests saved.
            string settings = Path.Combine(SettingsModel.SettingsDirectoryLocation, version);
            if (Directory.Exists(settings)) Directory.Delete(settings, true);
        }

        static string[] Titles(TreeViewBinding binding) { return binding.Children.Select(c => c.Title).ToArray(); }

        [Fact]
        public void TOCModel_ParsesSetsBooksFallbackHiddenAndCustomHelp()
        {
            // The static base path is the language folder itself, root/en-us.
            Assert.Equal(lang, TOCModel.BASE_HELP_PATH);
            Assert.Equal(new[] { "Melmedex Documentation", "Custom User Help" }, model.BINDINGS.Select(b => b.Title));
            var intro = model.BINDINGS[0];
            // The documentation root nests topics, then books, then chapters and sections; for
            // example Book One's chapter "1. Installing" holds "1.1. Requirements".
            Assert.Equal(new[] { "Getting Started", "Book Three", "Using Help" }, Titles(intro));
            var set = intro.Children[0];
            Assert.Equal(new[] { "Book One", "Book Two" }, Titles(set));
            Assert.Equal(new[] { "1. Installing", "2. Running" }, Titles(set.Children[0]));
            Assert.Equal(new[] { "1.1. Requirements" }, Titles(set.Children[0].Children[0]));
            Assert.Equal(new[] { "Page One", "Group A" }, Titles(set.Children[1]));
            Assert.Equal(new[] { "Page Two" }, Titles(set.Children[1].Children[1]));
            // Book Three is marked Always visible, while the hidden book4 does not appear in
            // FLATTENED_BINDINGS below.
            Assert.Equal(TreeViewBinding.Visibility.Always, intro.Children[1].Visible);
            Assert.Equal(new[] { "Custom Notes" }, Titles(model.BINDINGS[1]));
            Assert.Equal(new[] { "Custom section" }, Titles(model.BINDINGS[1].Children[0]));
            Assert.DoesNotContain(model.FLATTENED_BINDINGS, b => b.Title == "Hidden Book");

            // TOPICS come out in alphabetical order and include the custom help topic alongside
            // the set's own topics.
            Assert.Equal(new[] { "Book Three", "Getting Started", "My Custom Notes", "Using Help" }, TOCModel.TOPICS);
            Assert.Equal(new[] { "Book One", "Book Two" }, TOCModel.BOOKS);
            Assert.Equal(new[] { "Fluids", "Structural" }, TOCModel.PHYSICS);
            // A location with a fragment still resolves to the binding of its book.
            Assert.Equal("Book One", model.FindBinding("help/book1/ch1.html#req").BookName);
        }

        [Fact]
        public void TOCLookupTool_FindsBindingsBuildsBreadcrumbsAndChecksAnnotationContext()
        {
            var tool = new TOCLookupTool(model);
            // A file name relative to help/ finds the one binding, whose BindingID carries the
            // help/ prefix.
            var binding = (TreeViewBinding)Assert.Single(tool.FindBindingByFileName("book1/ch2.html"));
            Assert.Equal("help/book1/ch2.html", binding.BindingID);
            // With no BreadcrumbRequested handler the breadcrumb is empty; once one is attached
            // its return value is used, here "Getting Started > Book One" plus " > 2. Running".
            Assert.Equal("", tool.GenerateBreadcrumb(binding.BindingID));
            tool.BreadcrumbRequested += page => model.FindBinding(page).Breadcrumb + " > " + model.GetTitle(page);
            Assert.Equal("Getting Started > Book One > 2. Running", tool.GenerateBreadcrumb(binding.BindingID));

            var page1 = model.FindBinding("help/book1/ch1.html");
            var ranges = new[] { new Range { start = "/p[1]", end = "/p[2]" } };
            // The quote, double space included, is accepted for page1 over the range /p[1] to
            // /p[2]; with a null page the same kind of annotation is not valid.
            Assert.True(tool.IsContextValid(page1, new Annotation { quote = "the pump  before", ranges = ranges }));
            Assert.False(tool.IsContextValid(null, new Annotation { quote = "the pump", ranges = ranges }));
        }

        [Fact]
        public void AnnotationManipulator_ExportsAndImportsXmlAndOlderJson()
        {
            var lookup = new TOCLookupTool(model);
            lookup.BreadcrumbRequested += page => "Book One > 1. Installing";
            var page1 = model.FindBinding("help/book1/ch1.html");
            var inline = new Annotation { text = "inline note", quote = "Install the pump", ranges = new[] { new Range { start = "/p[1]", end = "/p[1]", endOffset = 16 } } };
            // Each page maps to its notes as text plus annotation: a null annotation marks a
            // page-level note, a non-null one an inline note.
            var stored = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>
            {
                { page1, new List<KeyValuePair<string, Annotation>> { new KeyValuePair<string, Annotation>("page note", null), new KeyValuePair<string, Annotation>(inline.text, inline) } }
            };

            // The export file as WindowController writes it, plus a page that the help set no longer holds.
            string file = Path.Combine(root, "annotations.xml");
            using (var xw = XmlWriter.Create(file))
            {
                xw.WriteStartElement("annotations");
                xw.WriteStartElement("pageLevel");
                // The page-level export gets two extra pages, one the help set does not hold and
                // 404.html.
                foreach (var page in AnnotationManipulator.GetPageLevelAnnotations(stored)
                    .Concat(new Dictionary<string, string[]> { { "help/gone/x.html", new[] { "lost note" } }, { "404.html", new[] { "static note" } } }))
                {
                    xw.WriteStartElement("page");
                    xw.WriteAttributeString("pageLocation", page.Key);
                    foreach (string anno in page.Value) xw.WriteElementString("annotation", anno);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.WriteStartElement("inline");
                foreach (var page in AnnotationManipulator.GetInLineAnnotations(stored))
                {
                    xw.WriteStartElement("page");
                    xw.WriteAttributeString("pageLocation", page.Key);
                    // Each page's inline annotations go out as a single annotation string.
                    xw.WriteElementString("annotation", page.Value);
                    xw.WriteEndElement();
                }
                // WriteEndDocument also closes the still-open inline and annotations elements.
                xw.WriteEndDocument();
            }

            // page1 gets both notes with the inline one first, and its breadcrumb comes from the
            // lookup handler. The note for the gone page lands in missing, and the 404.html note
            // is filed under StaticPage.PAGENOTFOUND.
            AnnotationManipulator.GetAnnotations(file, lookup, out var missing, out var results, out bool invalid);
            var notes = results[page1];
            Assert.Equal(new[] { "inline note", "page note" }, notes.Select(n => n.Key));
            Assert.Equal("Install the pump", notes[0].Value.quote);
            Assert.Null(notes[1].Value);
            Assert.Equal("Book One > 1. Installing", page1.Breadcrumb);
            Assert.Equal("lost note", Assert.Single(missing["help/gone/x.html"]).Key);
            Assert.False(invalid);
            Assert.Equal("static note", Assert.Single(results[StaticPage.PAGENOTFOUND]).Key);

            // The older JSON form; a note whose quote is gone from its page becomes page-level.
            File.WriteAllText(file, "{\"help/book1/ch1.html\":{\"Annotations\":{" +
                "\"0\":{\"id\":0,\"text\":\"kept\",\"ranges\":[{\"start\":\"/p[1]\",\"end\":\"/p[1]\"}],\"quote\":\"the valve\"}," +
                "\"1\":{\"id\":1,\"text\":\"moved\",\"ranges\":[{\"start\":\"/p[1]\",\"end\":\"/p[1]\"}],\"quote\":\"gone\"}}}}");
            // "kept" stays inline because its quote "the valve" is on page1; "moved" becomes
            // page-level with a null annotation. invalid comes back true for this file, and
            // nothing is missing.
            AnnotationManipulator.GetAnnotations(file, lookup, out missing, out results, out invalid);
            Assert.Equal("the valve", results[page1][0].Value.quote);
            Assert.Equal("moved", results[page1][1].Key);
            Assert.Null(results[page1][1].Value);
            Assert.True(invalid);
            Assert.Empty(missing);
        }

        [Fact]
        public void SettingsModels_SaveAndLoadAgain()
        {
            var help = new HelpLocationSettingsModel(version);
            // A new version has no saved file yet, so the help location settings start with
            // useInternet true.
            Assert.True(help.useInternet);
            help.HelpLocation = root;
            help.useInternet = false;
            help.SaveSettings();
            help = new HelpLocationSettingsModel(version);
            Assert.Equal(root, help.HelpLocation);
            Assert.False(help.useInternet);

            var search = new SearchSettingsModel(version);
            var defaults = new SearchSettings { SearchTerm = "pump", MatchWholeWordsOnly = true, FilteredPhysics = new List<string> { "Fluids" } };
            // FilteredBooks maps a topic to the books chosen under it.
            defaults.FilteredBooks.Add("Getting Started", new List<string> { "Book One" });
            search.DefaultSearchSettings = defaults;
            search.SaveSettings();
            var loaded = new SearchSettingsModel(version).DefaultSearchSettings;
            Assert.Equal("pump", loaded.SearchTerm);
            Assert.True(loaded.MatchWholeWordsOnly);
            Assert.Equal(new[] { "Fluids" }, loaded.FilteredPhysics);
            Assert.Equal(new[] { "Book One" }, loaded.FilteredBooks["Getting Started"]);

            var toc = new TOCSettingsModel(version) { HiddenTOC = new List<string> { "Book Three" } };
            toc.SaveSettings();
            Assert.Equal(new[] { "Book Three" }, new TOCSettingsModel(version).HiddenTOC);

            var favorites = new FavoritesModelSettings(version);
            favorites.AddFavorite("help/book1/ch1.html", "Installing");
            favorites.SaveSettings();
            Assert.Equal("Installing", new FavoritesModelSettings(version).Favorites["help/book1/ch1.html"]);

            var annotations = new AnnotationsSettingsModel(version);
            annotations.AddAnnotations("help/book1/ch1.html", "{\"0\":{\"id\":0}}");
            annotations.AddPageAnnotations("help/book1/ch1.html", new[] { "page note" });
            annotations.SaveSettings();
            annotations = new AnnotationsSettingsModel(version);
            Assert.Equal("{\"0\":{\"id\":0}}", annotations.GetAnnotations("help/book1/ch1.html"));
            Assert.Equal(new[] { "page note" }, annotations.GetPageAnnotations("help/book1/ch1.html"));
            // After saving "{}" and an empty page-note array, the inline JSON reads back as "{}"
            // but the page notes read back as null, not empty.
            annotations.AddAnnotations("help/book1/ch1.html", "{}");
            annotations.AddPageAnnotations("help/book1/ch1.html", new string[0]);
            annotations.SaveSettings();
            annotations = new AnnotationsSettingsModel(version);
            Assert.Equal("{}", annotations.GetAnnotations("help/book1/ch1.html"));
            Assert.Null(annotations.GetPageAnnotations("help/book1/ch1.html"));
        }

        [Fact]
        public void SearchModel_SearchesTheSetsIndexWithSynonyms()
        {
            // The pages indexed as the indexer's BUILD does: one document per page location.
            var files = model.FLATTENED_BINDINGS.Where(b => b.BindingID.StartsWith("help/") && File.Exists(b.FileLocation.Split('#')[0]))
                .GroupBy(b => b.FileLocation.Split('#')[0]).Select(g => g.First())
                .Select(b => new HelpFile(b.BindingID.Substring("help/".Length).Split('#')[0], b.Title, b.Chapter, HelpFileParser.ParseHtmlContent(b.FileLocation.Split('#')[0], null),
                    b.TopicName, b.BookName, b.Breadcrumb, new List<string>(b.Physics ?? new string[0]), null, null)).ToList();
            string index = Path.Combine(lang, "LuceneIndex");
            // Bindings outside help/ or without a file are skipped, and bindings are grouped by
            // file with the fragment cut off, so each page is added once. The stored path drops
            // "help/" and the fragment, so "help/book1/ch1.html#req" is stored as
            // "book1/ch1.html".
            new HelpViewerIndex(index).AddOrUpdateContent(files, 16);
            // The spell and autocomplete indexes are built from the ContentCI field of that index,
            // in folders next to it.
            new SpellCheckerIndex(Path.Combine(lang, "SpellCheckerIndex"), LuceneVersion.LUCENE_30).BuildSpellCheckForIndex(index, "ContentCI", 16);
            new AutoCompleteIndex(Path.Combine(lang, "AutoCompleteIndex"), LuceneVersion.LUCENE_30).BuildAutoCompleteForIndex(index, "ContentCI", 16);
            // One synonym line, pairing "prior" with "before".
            File.WriteAllText(Path.Combine(lang, "synonyms.dat"), "prior,before\n");

            var search = new SearchModel();
            search.Search("seals", false, false, true, null, null, null);
            // The hit's path comes back with the help/ prefix, "help/book2/p1.html", though it was
            // stored without it.
            Assert.Equal("help/book2/p1.html", Assert.Single(search.SearchResults).Path);
            search.Search("prior", false, false, true, null, null, null);
            // "prior" finds only chapter one's page, with "before" listed as its synonym.
            Assert.Equal("help/book1/ch1.html", Assert.Single(search.SearchResults).Path);
        }

        [Fact]
        public void HtmlTabsModel_GoesBackAndForwardAndDropsForwardPagesOnANewPage()
        {
            var tab = new HtmlTabsModel();
            tab.AddHistoryPage("a");
            tab.AddHistoryPage("b");
            tab.AddHistoryPage("c");
            tab.MovePrev();
            tab.MovePrev();
            // After a, b and c, two steps back reach a, the first page.
            Assert.Equal("a", tab.Current);
            Assert.False(tab.HasPrev);
            tab.MoveNext();
            Assert.Equal("c", tab.Next);
            // Adding d while b is current drops c, leaving a, b and d with d current, so Count is
            // 3 and there is no next page.
            tab.AddHistoryPage("d");
            Assert.Equal("d", tab.Current);
            Assert.Equal("b", tab.Prev);
            Assert.False(tab.HasNext);
            Assert.Equal(3, tab.Count);
        }

        [Fact]
        public void WindowModel_KeepsTheLastTenPagesNewestFirstWithoutRepeats()
        {
            var window = new WindowModel();
            for (int i = 0; i < 12; i++) window.AddHistoryPage("p" + i);
            // Twelve pages are more than the ten kept; adding p5 again moves it to the front
            // rather than adding a second copy, and the list stays at ten.
            window.AddHistoryPage("p5");
            var pages = window.GetHistoryEnumerator().ToList();
            Assert.Equal(10, pages.Count);
            Assert.Equal(new[] { "p5", "p11", "p10" }, pages.Take(3));
            Assert.Single(pages, p => p == "p5");
        }
    }
}
