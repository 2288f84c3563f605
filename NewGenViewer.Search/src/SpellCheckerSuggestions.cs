/*
 * Wraps a spell-checker index opened from a folder path with Lucene 3.0 compatibility, and returns
 * its suggestions for a word as a list.
 */
using Lucene.Net.Util;
using LuceneIndex;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewer.Search
{
	public class SpellCheckerSuggestions
	{
		private LuceneIndex.SpellCheckerIndex spellChecker;

		public SpellCheckerSuggestions(string spellCheckerLocation)
		{
			spellChecker = new SpellCheckerIndex(spellCheckerLocation, LuceneVersion.LUCENE_30);
		}

		public List<string> getSimilarWords(string checkTerm, int count)
		{
			// count is passed straight to the index.
			return spellChecker.GetSuggestions(checkTerm, count).ToList<string>();
		}
	}
}
