/*
 * Opens a SpellCheckerIndex at the given location with the Lucene 3.0 version constant. It returns
 * the index's suggestions for a term and count, copied into a new list.
 */
using Lucene.Net.Util;
using LuceneIndex;
using NewGenViewer.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewer.Search
{
    public class SpellCheckerSuggestions
    {
        SpellCheckerIndex spellChecker;
             
        public SpellCheckerSuggestions(string spellCheckerLocation)
        {
            spellChecker = new SpellCheckerIndex(spellCheckerLocation, Lucene.Net.Util.Version.LUCENE_30);
            
        }
        
        public List<string> getSimilarWords(string checkTerm, int count)
        {
            return spellChecker.GetSuggestions(checkTerm, count).ToList();
        }
               
    }
        
}
