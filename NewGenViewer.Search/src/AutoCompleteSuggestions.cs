/*
 * Wraps an autocomplete index opened from a folder path with Lucene 3.0 compatibility, and returns
 * its suggestions for a term as a list.
 */
using Lucene.Net.Util;
using LuceneIndex;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewer.Search
{
	public class AutoCompleteSuggestions
	{
		private LuceneIndex.AutoCompleteIndex autoCompleteIndex;

		public AutoCompleteSuggestions(string autoCompleteLocation)
		{
			autoCompleteIndex = new AutoCompleteIndex(autoCompleteLocation, LuceneVersion.LUCENE_30);
		}

		public List<string> getSimilarWords(string term, int count)
		{
			// ToList materializes the suggestions, so callers get an independent list.
			return autoCompleteIndex.GetSuggestions(term, count).ToList();
		}
	}
}
