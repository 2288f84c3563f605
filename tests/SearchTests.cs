/*
 * The tests build one small help corpus in a temporary folder through a shared xUnit class
 * fixture, then check searching, snippets, autocomplete and spell suggestions against it. The
 * fixture writes three HTML pages, indexes them with HelpViewerIndex, and derives the spell
 * checker and autocomplete indexes from the ContentCI field of that index. Every test in
 * SearchTests gets the same fixture instance, and Engine() hands out a fresh SearchEngine each
 * time. Dispose removes the whole temporary root, including any extra indexes a test writes under
 * it.
 */
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using LuceneIndex;
using Lucene.Net.Util;
using NewGenViewer.Search;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// Writes three help pages, indexes them with HelpViewerIndex and builds the spell checker
    /// and autocomplete indexes from that index, once for all the search tests.
    /// </summary>
    public class SearchIndexFixture : IDisposable
    {
        /// <summary>
        /// The "N" Guid format gives each fixture its own folder, so separate runs or leftovers
        /// from earlier runs do not share index files.
        /// </summary>
        public string Root = Path.Combine(Path.GetTempPath(), "search-" + Guid.NewGuid().ToString("N"));
        public string HelpDir => Path.Combine(Root, "help");
        public string IndexDir => Path.Combine(Root, "LuceneIndex");
        public string SpellDir => Path.Combine(Root, "SpellCheckerIndex");
        public string AutoDir => Path.Combine(Root, "AutoCompleteIndex");

        public SearchIndexFixture()
        {
            var files = new List<HelpFile>
            {
                Page("mech/pump.html", "Pump Setup", "The Pump moves water through the valve of the tank. Check the e-mail settings.", "Mechanical", "Guides", "MechBook"),
                Page("fluid/valve.html", "Valve Control", "A valve controls the flow of the pump fluid. See the footer.", "Fluids", "Reference", "FluidBook"),
                Page("fluid/beam.html", "Beam Theory", "Beam deflection basics for every structure.", "Structural", "Reference", "FluidBook"),
            };
            // This must run first, because the spell checker and autocomplete builds on the next
            // two lines read their words from IndexDir.
            new HelpViewerIndex(IndexDir).AddOrUpdateContent(files, 16);
            new SpellCheckerIndex(SpellDir, LuceneVersion.LUCENE_30).BuildSpellCheckForIndex(IndexDir, "ContentCI", 16);
            new AutoCompleteIndex(AutoDir, LuceneVersion.LUCENE_30).BuildAutoCompleteForIndex(IndexDir, "ContentCI", 16);
        }

        /// <summary>
        /// The page is written to disk under HelpDir and then parsed back from that file, so the
        /// indexed text is what HelpFileParser extracts from real HTML; physics becomes a one-item
        /// list.
        /// </summary>
        private HelpFile Page(string relativePath, string title, string text, string physics, string topic, string book)
        {
            string path = Path.Combine(HelpDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<html><head><title>" + title + "</title></head><body><p>" + text + "</p></body></html>");
            return new HelpFile(relativePath, title, "1", HelpFileParser.ParseHtmlContent(path, ""), topic, book, title, new List<string> { physics }, null, null);
        }

        public SearchEngine Engine()
        {
            var engine = new SearchEngine(IndexDir, HelpDir);
            // Each result path is mapped to "help/" plus its relative path, which is why every
            // expected path below starts with "help/".
            engine.OnCreateAbsolutePath += relativePath => "help/" + relativePath;
            return engine;
        }

        public void Dispose() => Directory.Delete(Root, true);
    }

    public class SearchTests : IClassFixture<SearchIndexFixture>
    {
        private readonly SearchIndexFixture index;

        public SearchTests(SearchIndexFixture index)
        {
            this.index = index;
        }

        /// <summary>
        /// Sorting drops the ranking order, so assertions compare only which pages matched.
        /// </summary>
        private static string[] Paths(IEnumerable<SearchInfo> results) => results.Select(r => r.Path).OrderBy(p => p).ToArray();

        [Fact]
        public void Search_AppliesCaseTitleAndWholeWordOptions()
        {
            var engine = index.Engine();
            // A partial word matches by default without regard to case: pump.html has "Pump" and
            // valve.html has "pump fluid". Only pump.html holds a capital "Pump", and only
            // valve.html has "valve" in its title.
            Assert.Equal(new[] { "help/fluid/valve.html", "help/mech/pump.html" }, Paths(engine.Search("pum")));
            Assert.True(engine.Search("pump")[0].ScoreOrHits > 0);
            Assert.Equal(new[] { "help/mech/pump.html" }, Paths(engine.Search("Pump", caseSensitive: true)));
            Assert.Equal(new[] { "help/fluid/valve.html" }, Paths(engine.Search("valve", searchInTitles: true)));
            Assert.Empty(engine.Search("pum", matchWholeWordsOnly: true));
            Assert.Equal(2, engine.Search("pump", matchWholeWordsOnly: true).Count);
        }

        [Fact]
        public void Search_TakesOrBetweenWordsAndAnUnclosedQuote()
        {
            var engine = index.Engine();
            // OR joins two words from different pages: "beam" is only in beam.html, "tank" only in
            // pump.html.
            Assert.Equal(new[] { "help/fluid/beam.html", "help/mech/pump.html" }, Paths(engine.Search("beam OR tank")));
            Assert.Equal(new[] { "help/fluid/beam.html", "help/mech/pump.html" }, Paths(engine.Search("Beam OR tank", caseSensitive: true)));
            // The unclosed quote is expected to be dropped, leaving a plain search for "pump".
            Assert.Equal(new[] { "help/fluid/valve.html", "help/mech/pump.html" }, Paths(engine.Search("\"pump")));
        }

        [Fact]
        public void Search_KeepsHyphenatedWordsWhole()
        {
            var engine = index.Engine();
            // "e-mail" must match as one whole word, while "mail" on its own must not match inside
            // it.
            Assert.Equal(new[] { "help/mech/pump.html" }, Paths(engine.Search("e-mail", matchWholeWordsOnly: true)));
            Assert.Empty(engine.Search("mail", matchWholeWordsOnly: true));
        }

        [Fact]
        public void Search_FiltersByPhysicsTopicAndBook()
        {
            var engine = index.Engine();
            // With the word "pump" in both of the other pages, each filter alone decides which
            // page remains: Fluids keeps only valve.html and Guides keeps only pump.html.
            Assert.Equal(new[] { "help/fluid/valve.html" }, Paths(engine.Search("pump", filteredPhysics: new[] { "Fluids" })));
            Assert.Equal(new[] { "help/mech/pump.html" }, Paths(engine.Search("pump", filteredTopics: new[] { "Guides" })));
            var books = new Dictionary<string, List<string>> { { "Reference", new List<string> { "FluidBook" } } };
            // The book filter maps the topic Reference to FluidBook, which removes pump.html even
            // though it contains "the"; beam.html's only "the" is the start of "Theory" in its
            // title.
            Assert.Equal(new[] { "help/fluid/beam.html", "help/fluid/valve.html" }, Paths(engine.Search("the", filteredBooks: books)));
        }

        [Fact]
        public void GetSnippet_BoldsTheTermInTheOriginalText()
        {
            // The page starts with empty content and is filled from the file the fixture wrote.
            var page = new HelpFile("mech/pump.html", "Pump Setup", "1", "", "Guides", "MechBook", "");
            page.RefreshContentFromFile(index.HelpDir);
            // The lowercased text is searched, while the original text is shown, so the bold word
            // keeps its capital "P".
            string snippet = index.Engine().GetSnippet(page.Content.ToLower(), "pump", false, false, false, page.Content);
            Assert.Contains("<span style='font-weight:bold;'>Pump</span> moves water", snippet);
            // Content with no match is sent back encoded, as the highlighted fragments are.
            Assert.Equal("a &lt;b&gt; tag", index.Engine().GetSnippet("a <b> tag", "pump", false, false, false, "a <b> tag"));
        }

        [Fact]
        public void AutoCompleteSuggestions_CompleteAPrefix()
        {
            Assert.Contains("valve", new AutoCompleteSuggestions(index.AutoDir).getSimilarWords("Val", 5));

            // The word in most pages comes first.
            string popular = Path.Combine(index.Root, "popular");
            // "pumping" appears in two of the three pages and "pump" in one, so "pumping" is
            // expected to rank first for the prefix "pum".
            var files = new[] { "pump", "pumping", "pumping" }.Select((word, i) => new HelpFile("p" + i + ".html", "P", "1", word, "T", "B", "P")).ToList();
            new HelpViewerIndex(Path.Combine(popular, "LuceneIndex")).AddOrUpdateContent(files, 16);
            new AutoCompleteIndex(Path.Combine(popular, "AutoCompleteIndex"), LuceneVersion.LUCENE_30).BuildAutoCompleteForIndex(Path.Combine(popular, "LuceneIndex"), "ContentCI", 16);
            Assert.Equal(new[] { "pumping", "pump" }, new AutoCompleteSuggestions(Path.Combine(popular, "AutoCompleteIndex")).getSimilarWords("pum", 5));
        }

        [Fact]
        public void SpellCheckerSuggestions_CorrectAMisspeltWordAndKeepAKnownOne()
        {
            var spell = new SpellCheckerSuggestions(index.SpellDir);
            // "valvx" is one substitution away from "valve", and a known word typed with a capital
            // is still expected to come back lowercase.
            Assert.Equal("valve", spell.getSimilarWords("valvx", 5)[0]);
            Assert.Equal("valve", spell.getSimilarWords("Valve", 5)[0]);
        }

        [Fact]
        public void GenerateBooleanQueryFromSimpleText_GivesAQueryThatFindsThePage()
        {
            var engine = index.Engine();
            string query = engine.GenerateBooleanQueryFromSimpleText("pump", "valve beam", "footer");
            // The three arguments become words that must all appear, words of which any may
            // appear, and words that must not appear.
            Assert.Equal("+pump +(valve OR beam) -footer", query);
            // Only pump.html has "pump" together with "valve" and no "footer"; valve.html is
            // excluded by its "footer".
            Assert.Equal(new[] { "help/mech/pump.html" }, Paths(engine.Search(query)));
        }

        [Fact]
        public void Search_OfOnlyAsterisksFindsNothing()
        {
            // A query of nothing but asterisks is expected to return no results at all.
            Assert.Empty(index.Engine().Search("***"));
        }
    }
}
