/*
 * Runs searches against one HelpViewerIndex, created in the constructor, and turns each hit into a
 * SearchInfo. Each hit's relative path is rewritten through the OnCreateAbsolutePath handler, so
 * that handler must be attached before any search that yields hits. The same index also builds
 * text snippets and splits all/any/none word lists into terms, which
 * GenerateBooleanQueryFromSimpleText joins into a Lucene boolean query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HelpViewer.LuceneIndex;
using HelpViewer.Lib;

namespace NewGenViewer.Search
{
    public class SearchEngine
    {
        public delegate string CreateAbsolutePath(string relPath);
        /// <summary>
        /// With several handlers attached, a multicast delegate returns the last handler's value,
        /// so only that one decides the stored path.
        /// </summary>
        public event CreateAbsolutePath OnCreateAbsolutePath;
        private HelpViewerIndex index;

        private List<string> _foundTerms = new List<string>();

        public SearchEngine(string indexLocation, string helpFilesRootPath)
        {
            index = new HelpViewerIndex(indexLocation, 10000 ,helpFilesRootPath);
        }

        public List<SearchInfo> Search(string searchterm, bool caseSensitive = false, bool searchInTitles = false, bool matchWholeWordsOnly = false,
            IEnumerable<string> filteredPhysics = null, IEnumerable<string> filteredTopics = null, Dictionary<string, List<string>> filteredBooks = null)
        {
            // Trimming happens before the index sees the term, so leading or trailing spaces never
            // change the query; a null searchterm throws here.
            searchterm = searchterm.Trim();
            List<SearchInfo> results = new List<SearchInfo>();
            var r = index.Search(searchterm,
                new HelpViewerSearchAttributes { CaseSensitive = caseSensitive, TitlesOnly= searchInTitles, WholeWordsOnly = matchWholeWordsOnly,
                PhysicsFilter=filteredPhysics, TopicsFilter=filteredTopics,BooksFilter=filteredBooks}, false);
                foreach (var result in r)
                {
                    // This check sits inside the loop, so a search with no hits returns an empty
                    // list even when no handler is attached.
                    if (OnCreateAbsolutePath == null)
                    {
                        throw new Exception("Absolute path creation delegate not set!");
                    }
                    if (result.Result == null)
                    {
                        throw new Exception("Could not parse Result object from index!");
                    }
                    // The path is overwritten on the index's own result object and then copied
                    // into the SearchInfo, so its Path holds the converted form.
                    result.Result.RelativePath = OnCreateAbsolutePath(result.Result.RelativePath);
                    SearchInfo sr = new SearchInfo(result.Result.Chapter, result.Result.RelativePath, result.Result.Title, result.Result.LongTitle, result.Result.TopicName, result.Result.BookName, result.Result.Breadcrumb, result.ScoreOrHits,
                         matchWholeWordsOnly, caseSensitive, searchInTitles);
                    // SearchString and SearchTerms come from the index result rather than the
                    // caller's input; ToList gives the SearchInfo its own list.
                    sr.SearchString = result.SearchString;
                    sr.SearchTerms = result.SearchTerms.ToList();
                    results.Add(sr);
                }

            return results;
        }

        /// <summary>
        /// Only the three match flags reach the index here; the physics, topic and book filters
        /// used by Search play no part in snippets.
        /// </summary>
        public string GetSnippet(string content, string searchString, bool caseSensitive, bool searchInTitlesOnly, bool wholeWordsOnly, string mixedCaseContent)
        {
            return index.GetSnippet(content, searchString,
                                         new HelpViewerSearchAttributes
                                         {
                                             CaseSensitive = caseSensitive,
                                             TitlesOnly = searchInTitlesOnly,
                                             WholeWordsOnly = wholeWordsOnly
                                         }, mixedCaseContent);
            
        }

        /// <summary>
        /// Each input string is split into terms by the index with case-sensitive, whole-word
        /// settings. For example, if all yields a and b, any yields c and d, and none yields e, the
        /// builder holds " +a +b +(c OR d) -e", which is trimmed on return.
        /// </summary>
        public string GenerateBooleanQueryFromSimpleText(string all, string any, string none)
        {
            var allTerms = index.GetTerms(all, new HelpViewerSearchAttributes {CaseSensitive = true, WholeWordsOnly = true}).ToList();
            var anyTerms = index.GetTerms(any, 
                new HelpViewerSearchAttributes {CaseSensitive = true, WholeWordsOnly = true}).ToList();
            var noneTerms = index.GetTerms(none,new HelpViewerSearchAttributes { CaseSensitive = true, WholeWordsOnly = true }).ToList();
            var sb = new StringBuilder();

            if (allTerms.Count >0)
            {
                sb.Append(" +");
                sb.Append(string.Join(" +", allTerms.ToArray()));
            }
            if (anyTerms.Count >0)
            {
                sb.Append(" +(");
                sb.Append(string.Join(" OR ", anyTerms.ToArray()));
                sb.Append(")");
            }
            if (noneTerms.Count >0)
            {
                sb.Append(" -");
                sb.Append(string.Join(" -", noneTerms.ToArray()));
            }


            // Trim removes the leading space that every clause starts with; when no input yields
            // any term, the result is an empty string.
            return sb.ToString().Trim();
        }
    }
}
