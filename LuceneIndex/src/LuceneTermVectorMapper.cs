using Lucene.Net.Index;
using System.Collections.Generic;

namespace LuceneIndex
{
    /// <summary>
    /// Collects the distinct terms that start with a prefix from one document's term vector.
    /// </summary>
    public class LuceneTermVectorMapper
    {
        public int TotalHits { get; private set; }
        private string prefix;
        private string currentField;
        public IEnumerable<string> FoundTerms { get { return termToHits.Keys; } }

        private Dictionary<string, int> termToHits = new Dictionary<string, int>();

        public LuceneTermVectorMapper(string termPrefix)
        {
            prefix = termPrefix;
            TotalHits = 0;
        }

        /// <summary>
        /// Only term text is needed, so offsets and positions are not requested.
        /// </summary>
        public bool IsIgnoringOffsets
        {
            get { return true; }
        }

        public bool IsIgnoringPositions
        {
            get { return true; }
        }

        public void SetExpectations(string field, int numTerms, bool storeOffsets, bool storePositions)
        {
            currentField = field;
        }

        public void Map(string term, int frequency, int[] offsets, int[] positions)
        {
            //we pass in the wildStar term, ending the prefix on this so that we're
            //ensure that we're only searching for terms beginning with our preifx.
            //however this will also return other terms starting with just the prefix and terms
            //in other fields, so we need to check this is a matching term.
            if (!term.StartsWith(prefix))
                return;

            if (!termToHits.ContainsKey(term))
                termToHits.Add(term, 0);
            //this only increment the entry for prefix, as there are actual multiple entries
            //if there are actually different words. e.g. rut | ruthless so this will be added
            //to the dictionary twice with the prefix 'rut' and we therefore need to increment,
            //not just assign to ensure we pick up terms.
            termToHits[term]++;
            // Map runs once per distinct term, so each count and TotalHits ignore frequency: "rut"
            // occurring five times counts as 1.
            TotalHits++;
        }
    }
}
