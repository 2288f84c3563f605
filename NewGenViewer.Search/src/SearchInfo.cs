/*
 * Holds one search hit's display data plus the search options that produced it. The constructor
 * fills the hit and option fields, and SearchEngine.Search sets SearchString and SearchTerms
 * afterwards. All fields are public and can be changed.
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
		/// Copied unchanged from the index result's ScoreOrHits.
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

		/// <summary>
		/// The parameter order differs from the field order, with chapter first and path second, so
		/// callers must match this order.
		/// </summary>
		public SearchInfo(
		  string chapter, 
		  string path, 
		  string title, 
		  string longTitle, 
		  string topicName, 
		  string bookName,
		  string breadcrumb, 
		  float scoreOrHits, 
		  bool wholeWordsOnly, 
		  bool caseSensitive, 
		  bool searchInTitlesOnly)
		{
			this.Chapter = chapter;
			this.Path = path;
			this.Title = title;
			this.LongTitle = longTitle;
			this.TopicName = topicName;
			this.BookName = bookName;
			this.Breadcrumb = breadcrumb;
			this.ScoreOrHits = scoreOrHits;
			this.WholeWordsOnly = wholeWordsOnly;
			this.CaseSensitive = caseSensitive;
			this.SearchInTitlesOnly = searchInTitlesOnly;
		}
	}
}
