using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using SpellChecker.Net.Search.Spell;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LuceneIndex
{
    /// <summary>
    /// Handles creating and managing access to a spell checker index.
    /// </summary>
    public class SpellCheckerIndex : Index
    {
        private LuceneVersion luceneVersion;

        public SpellCheckerIndex(string indexDirectory, LuceneVersion version)
        {
            IndexDirectory = indexDirectory;
            luceneVersion = version;
        }

        /// <summary>
        /// Adds every distinct term of <paramref name="fieldToIndex"/> in <paramref name="directoryToIndex"/> to the spell checker index.
        /// </summary>
        public void BuildSpellCheckForIndex(string directoryToIndex, string fieldToIndex, int maxRamMB)
        {
            if (!IsIndexValid(directoryToIndex))
            {
                throw new ArgumentException("The specified directoryToIndex does not contain a valid index");
            }

            using (FSDirectory sourceIndex = FSDirectory.Open(directoryToIndex))
            using (IndexReader reader = DirectoryReader.Open(sourceIndex))
            using (FSDirectory indexDirectory = FSDirectory.Open(IndexDirectory))
            {
                new SpellChecker.Net.Search.Spell.SpellChecker(indexDirectory).IndexDictionary(new LuceneDictionary(reader, fieldToIndex), 300, maxRamMB);
            }
        }

        /// <summary>
        /// The lowercased <paramref name="term"/> itself first when the dictionary holds it, then the most similar words.
        /// </summary>
        public IEnumerable<string> GetSuggestions(string term, int maxResults)
        {
            if (!IsIndexValid())
                return new string[] { };

            term = term.ToLower();
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                var spellChecker = new SpellChecker.Net.Search.Spell.SpellChecker(directory);
                var similar = spellChecker.SuggestSimilar(term, maxResults);
                return spellChecker.Exist(term) ? new[] { term }.Concat(similar).Take(maxResults).ToArray() : similar;
            }
        }
    }
}
