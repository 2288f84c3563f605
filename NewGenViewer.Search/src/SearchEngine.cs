/*
 * Runs searches against a help-file index and turns each hit into a SearchInfo, passing each hit's
 * relative path through a delegate that the caller supplies. The OnCreateAbsolutePath event must
 * have a handler before Search returns any hit, or the first hit throws. GetSnippet and
 * GenerateBooleanQueryFromSimpleText use the same index, passing the search options as
 * HelpViewerSearchAttributes.
 */
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using LuceneIndex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NewGenViewer.Search
{
	public class SearchEngine
	{
		private List<string> _foundTerms = new List<string>();

		private HelpViewerIndex index;

		public SearchEngine(string indexLocation, string helpFilesRootPath)
		{
			this.index = new HelpViewerIndex(indexLocation, 10000, helpFilesRootPath);
		}

		public List<SearchInfo> Search(
		  string searchterm, 
		  bool caseSensitive = false, 
		  bool searchInTitles = false, 
		  bool matchWholeWordsOnly = false, 
		  IEnumerable<string> filteredPhysics = null, 
		  IEnumerable<string> filteredTopics = null, 
		  Dictionary<string, List<string>> filteredBooks = null)
		{
			// Trims outer whitespace so " foo " searches as "foo". A null searchterm throws here.
			searchterm = searchterm.Trim();
			List<SearchInfo> searchInfoList = new List<SearchInfo>();
			foreach (SearchResult<HelpFile> result in this.index.Search(searchterm, new HelpViewerSearchAttributes()
			{
				CaseSensitive = caseSensitive,
				TitlesOnly = searchInTitles,
				WholeWordsOnly = matchWholeWordsOnly,
				PhysicsFilter = filteredPhysics,
				TopicsFilter = filteredTopics,
				BooksFilter = filteredBooks
			}, false))
			{
				// The check runs per hit, so an empty result set returns an empty list even when
				// no handler is attached.
				if (this.OnCreateAbsolutePath == null)
					throw new Exception("Absolute path creation delegate not set!");
				if (result.Result == null)
					throw new Exception("Could not parse Result object from index!");
				else
				{
					// Overwrites RelativePath on the result object itself, so the SearchInfo built
					// next gets the absolute path as its Path.
					result.Result.RelativePath = this.OnCreateAbsolutePath(result.Result.RelativePath);
					// The caller's flags are copied into each hit, matching the flag parameters
					// that GetSnippet takes.
					SearchInfo searchInfo = new SearchInfo(result.Result.Chapter, result.Result.RelativePath, result.Result.Title, result.Result.LongTitle, result.Result.TopicName, result.Result.BookName, result.Result.Breadcrumb, result.ScoreOrHits, matchWholeWordsOnly, caseSensitive, searchInTitles);
					searchInfo.SearchString = result.SearchString;
					searchInfo.SearchTerms = result.SearchTerms.ToList<string>();
					searchInfoList.Add(searchInfo);
				}
			}
			return searchInfoList;
		}

		public string GetSnippet(
		  string content, 
		  string searchString, 
		  bool caseSensitive, 
		  bool searchInTitlesOnly, 
		  bool wholeWordsOnly, 
		  string mixedCaseContent)
		{
			return this.index.GetSnippet(content, searchString, new HelpViewerSearchAttributes()
			{
				CaseSensitive = caseSensitive,
				TitlesOnly = searchInTitlesOnly,
				WholeWordsOnly = wholeWordsOnly
			}, mixedCaseContent);
		}

		/// <summary>
		/// Builds query text from three plain-text fields. If GetTerms yields a,b for all, c,d for
		/// any and e for none, the result is "+a +b +(c OR d) -e".
		/// </summary>
		public string GenerateBooleanQueryFromSimpleText(string all, string any, string none)
		{
			// Each field is split into terms with case-sensitive, whole-word attributes.
			List<string> allTerms = this.index.GetTerms(all, new HelpViewerSearchAttributes()
			{
				CaseSensitive = true,
				WholeWordsOnly = true
			}).ToList<string>();
			List<string> anyTerms = this.index.GetTerms(any, new HelpViewerSearchAttributes()
			{
				CaseSensitive = true,
				WholeWordsOnly = true
			}).ToList<string>();
			List<string> noneTerms = this.index.GetTerms(none, new HelpViewerSearchAttributes()
			{
				CaseSensitive = true,
				WholeWordsOnly = true
			}).ToList<string>();
			StringBuilder stringBuilder = new StringBuilder();
			if (allTerms.Count > 0)
			{
				stringBuilder.Append(" +");
				stringBuilder.Append(string.Join(" +", allTerms.ToArray()));
			}
			if (anyTerms.Count > 0)
			{
				// The any-terms become one required group, so at least one of them must match.
				stringBuilder.Append(" +(");
				stringBuilder.Append(string.Join(" OR ", anyTerms.ToArray()));
				stringBuilder.Append(")");
			}
			if (noneTerms.Count > 0)
			{
				stringBuilder.Append(" -");
				stringBuilder.Append(string.Join(" -", noneTerms.ToArray()));
			}
			// Trim drops the leading space added before the first group. When all three fields
			// yield no terms, the result is an empty string.
			return stringBuilder.ToString().Trim();
		}

		public event SearchEngine.CreateAbsolutePath OnCreateAbsolutePath;

		/// <summary>
		/// Receives a hit's relative path and returns the path that is stored on its SearchInfo.
		/// </summary>
		public delegate string CreateAbsolutePath(string relPath);
	}
}
