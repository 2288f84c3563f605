/*
 * Runs the indexer executable under mono in a child process, as a user would, then checks the
 * indexes it writes by searching them through the library classes. HelpSet and WriteBook lay out a
 * minimal language folder with toc_config.xml, a book's toc.toc and one page under a temp root.
 * Build runs the BUILD operation into that folder's LuceneIndex. The SPELL, AUTO, MERGE,
 * MERGE_FORMAT and CUSTOM_HELP operations then read that output. Search opens an index and returns
 * the sorted relative paths of its hits. Each instance has its own root, which Dispose deletes.
 */
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using NewGenViewer.Search;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// Runs HelpViewer.Indexer.exe with mono, as a user does, on help sets written to a temp folder.
    /// </summary>
    public class IndexerTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "indexer-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(root, true);

        private static string Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpViewer.Indexer.exe");
            // Each argument is wrapped in double quotes so a path with spaces reaches the tool as
            // one argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                // Redirecting the standard streams requires UseShellExecute to be false.
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Closing standard input gives the tool end-of-input at once if it reads from it,
                // rather than leaving it waiting.
                process.StandardInput.Close();
                // Output and error are both read to the end before waiting and returned together,
                // so a test can look for text wherever the tool printed it.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // Waits at most two minutes; on timeout the assertion message shows what the tool
                // printed.
                Assert.True(process.WaitForExit(120000), output);
                return output;
            }
        }

        /// <summary>
        /// A language folder with toc_config.xml and one book whose toc.toc lists one page.
        /// </summary>
        private string HelpSet(string name, string book, string pageText)
        {
            string language = Path.Combine(root, name);
            Directory.CreateDirectory(Path.Combine(language, "help", book));
            // The one book is listed under category "Fluids".
            File.WriteAllText(Path.Combine(language, "toc_config.xml"), "<tree><book path=\"" + book + "\" cat=\"Fluids\"/></tree>");
            WriteBook(Path.Combine(language, "help", book), book, pageText);
            return language;
        }

        private static void WriteBook(string folder, string book, string pageText)
        {
            // The toc names the book with its page as href and one chapter entry linking to the
            // same page; for book "pumps" that is pumps/toc.toc pointing at pumps.html.
            File.WriteAllText(Path.Combine(folder, "toc.toc"),
                "<toc><book href=\"" + book + ".html\" title2=\"" + book + " long\">" + book + "</book>" +
                "<dl><dt><span class=\"chapter\"><a href=\"" + book + ".html\">1. " + book + "</a></span></dt></dl></toc>");
            File.WriteAllText(Path.Combine(folder, book + ".html"), "<html><head><title>" + book + "</title></head><body><p>" + pageText + "</p></body></html>");
        }

        private static string[] Search(string index, string term)
        {
            var engine = new SearchEngine(index, "");
            // Returning the relative path unchanged makes each result's Path the path stored in
            // the index, such as "pumps/pumps.html"; sorting keeps the comparison independent of
            // ranking.
            engine.OnCreateAbsolutePath += relativePath => relativePath;
            return engine.Search(term).Select(r => r.Path).OrderBy(p => p).ToArray();
        }

        private string Build(string language)
        {
            string index = Path.Combine(language, "LuceneIndex");
            // Writes the index into the help set's LuceneIndex folder, with -quiet given.
            Run("-operation", "BUILD", "-outputDir", index, "-quiet", "-inputDir", language);
            return index;
        }

        [Fact]
        public void Build_IndexesTheHelpSetsPages()
        {
            string index = Build(HelpSet("en-us", "pumps", "The centrifugal pump moves water."));
            Assert.Equal(new[] { "pumps/pumps.html" }, Search(index, "centrifugal"));
        }

        [Fact]
        public void SpellAndAuto_GiveSuggestionsFromTheIndex()
        {
            string language = HelpSet("en-us", "pumps", "The centrifugal pump moves water.");
            string index = Build(language);
            string spell = Path.Combine(language, "SpellCheckerIndex"), auto = Path.Combine(language, "AutoCompleteIndex");
            Run("-operation", "SPELL", "-outputDir", spell, "-inputDir", index);
            Run("-operation", "AUTO", "-outputDir", auto, "-inputDir", index);
            // The spell index is built from the Lucene index, and the misspelled "centrifugel"
            // gets "centrifugal" as its first suggestion.
            Assert.Equal("centrifugal", new SpellCheckerSuggestions(spell).getSimilarWords("centrifugel", 5)[0]);
            Assert.Contains("centrifugal", new AutoCompleteSuggestions(auto).getSimilarWords("centri", 5));
        }

        [Fact]
        public void SpellAndAuto_LookUpEveryTermOfAHelpSetWhoseTermsShareTheirPrefixes()
        {
            // Every prefix of 1..1000 is a number of the page: the autocomplete index's terms are its words.
            var words = Enumerable.Range(1, 1000).Select(n => n.ToString()).ToList();
            string language = HelpSet("en-us", "pumps", string.Join(" ", words.Select(n => "unit " + n)));
            string index = Build(language);
            string spell = Path.Combine(language, "SpellCheckerIndex"), auto = Path.Combine(language, "AutoCompleteIndex");
            Run("-operation", "SPELL", "-outputDir", spell, "-inputDir", index);
            Run("-operation", "AUTO", "-outputDir", auto, "-inputDir", index);
            var autoComplete = new AutoCompleteSuggestions(auto);
            var spellChecker = new SpellCheckerSuggestions(spell);
            foreach (string word in words)
            {
                // Autocomplete is expected to offer a number for itself only when it has three or
                // more characters: "7" and "42" are not suggested, "100" and "1000" are. The spell
                // checker's first suggestion must be the word itself for every one of the 1000
                // words.
                Assert.Equal(word.Length >= 3, autoComplete.getSimilarWords(word, 5).Contains(word));
                Assert.Equal(word, spellChecker.getSimilarWords(word, 5).FirstOrDefault());
            }
        }

        [Fact]
        public void Merge_JoinsTwoIndexes()
        {
            string first = Build(HelpSet("one", "pumps", "A pump moves water."));
            string second = Build(HelpSet("two", "valves", "A valve stops water."));
            string merged = Path.Combine(root, "merged");
            // -inputDir takes both index folders, and the merged index finds the water page from
            // each set.
            Run("-operation", "MERGE", "-outputDir", merged, "-inputDir", first, second);
            Assert.Equal(new[] { "pumps/pumps.html", "valves/valves.html" }, Search(merged, "water"));
        }

        [Fact]
        public void MergeFormat_MergesOnlyTheFoldersMatchingThePattern()
        {
            string indexes = Path.Combine(root, "indexes");
            Directory.CreateDirectory(indexes);
            Directory.Move(Build(HelpSet("one", "pumps", "A pump moves water.")), Path.Combine(indexes, "LuceneIndex_pumps"));
            Directory.Move(Build(HelpSet("two", "valves", "A valve stops water.")), Path.Combine(indexes, "Other_valves"));
            string merged = Path.Combine(root, "merged");
            // Only folders whose names match LuceneIndex_* are merged, so Other_valves is skipped
            // and only the pumps page is found.
            Run("-operation", "MERGE_FORMAT", "-format", "LuceneIndex_*", "-outputDir", merged, "-inputDir", indexes);
            Assert.Equal(new[] { "pumps/pumps.html" }, Search(merged, "water"));
        }

        [Fact]
        public void CustomHelp_AddsTheCustomFoldersPagesToTheMergedIndex()
        {
            string language = HelpSet("en-us", "pumps", "A pump moves water.");
            // The built index is renamed LuceneIndex_pumps, which leaves the LuceneIndex name free
            // for the combined index checked below.
            Directory.Move(Build(language), Path.Combine(language, "LuceneIndex_pumps"));
            string custom = Path.Combine(language, "help", "mynotes");
            Directory.CreateDirectory(custom);
            WriteBook(custom, "mynotes", "My own notes about water.");
            // CUSTOM_HELP is given the custom book folder and its own output folder; afterwards
            // the language folder is expected to hold a LuceneIndex with both the custom and the
            // pumps page, and an AutoCompleteIndex that knows "notes".
            Run("-operation", "CUSTOM_HELP", "-outputDir", Path.Combine(language, "LuceneIndex_custom"), "-inputDir", custom);
            Assert.Equal(new[] { "mynotes/mynotes.html", "pumps/pumps.html" }, Search(Path.Combine(language, "LuceneIndex"), "water"));
            Assert.Contains("notes", new AutoCompleteSuggestions(Path.Combine(language, "AutoCompleteIndex")).getSimilarWords("note", 5));
        }

        [Fact]
        public void MissingRequiredOption_PrintsUsageAndIndexesNothing()
        {
            string language = HelpSet("en-us", "pumps", "A pump moves water.");
            string index = Path.Combine(language, "LuceneIndex");
            // -outputDir is left out, so the tool prints its usage text and creates no index
            // folder.
            string output = Run("-operation", "BUILD", "-inputDir", language);
            Assert.Contains("Usage", output);
            Assert.False(Directory.Exists(index));
        }
    }
}
