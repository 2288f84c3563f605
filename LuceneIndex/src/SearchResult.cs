using System.Collections.Generic;

namespace LuceneIndex
{
    /// <summary>
    /// One hit of LuceneIndex.Search: the mapped item, its score (or hit count when hits are
    /// counted), the search string and the terms to highlight.
    /// </summary>
    public class SearchResult<T>
    {
        public T Result { get; set; }
        public float ScoreOrHits { get; set; }
        public string SearchString { get; set; }
        public IEnumerable<string> SearchTerms { get; set; }

        public SearchResult(T result, float scoreOrHits, string searchString, IEnumerable<string> searchTerms)
        {
            Result = result;
            ScoreOrHits = scoreOrHits;
            SearchString = searchString;
            SearchTerms = searchTerms;
        }
    }
}
