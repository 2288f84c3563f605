/*
 * Holds one search hit as public fields: path, titles, topic and book names, breadcrumb, chapter,
 * score, and the match options used to find it. The constructor fills most fields. SearchString
 * and SearchTerms are assigned afterwards by SearchEngine, and the constructor leaves Book null.
 */
using System.Collections.Generic;

namespace NewGenViewer.Search
{
	public class SearchInfo
	{
		public string Path;
		public string Title;
        public string LongTitle;
        /// <summary>
        /// SearchEngine copies this straight from the index result's value of the same name.
        /// </summary>
        public float ScoreOrHits;
        public string Book;
        public string BookName;
        public string TopicName;
		public string Breadcrumb;
        public string Chapter;
        public string SearchString;
        public List<string> SearchTerms;
        public bool WholeWordsOnly;
        public bool CaseSensitive;
        public bool SearchInTitlesOnly;

        public SearchInfo(string chapter, string path, string title, string longTitle, string topicName, string bookName, string breadcrumb, float scoreOrHits,
             bool wholeWordsOnly, bool caseSensitive, bool searchInTitlesOnly)
		{
			Chapter = chapter;
			Path = path;
			Title = title;
            LongTitle = longTitle;
            TopicName = topicName;
            BookName = bookName;
			Breadcrumb = breadcrumb;
            ScoreOrHits = scoreOrHits;
            WholeWordsOnly = wholeWordsOnly;
            CaseSensitive = caseSensitive;
            SearchInTitlesOnly = searchInTitlesOnly;
		}
	}
}
