/*
 * Opens an AutoCompleteIndex at the given location with the Lucene 3.0 version constant. It
 * returns the index's suggestions for a term and count, copied into a new list.
 */
using Lucene.Net.Util;
using LuceneIndex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewer.Search
{
    public class AutoCompleteSuggestions
    {
        AutoCompleteIndex autoCompleteIndex;

        public AutoCompleteSuggestions(string autoCompleteLocation)
        {
            autoCompleteIndex = new AutoCompleteIndex(autoCompleteLocation, Lucene.Net.Util.Version.LUCENE_30);
        }

        public List<string> getSimilarWords(string term, int count)
        {
            return autoCompleteIndex.GetSuggestions(term, count).ToList();
        }
    }
}
