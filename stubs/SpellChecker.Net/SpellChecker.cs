// Stand-in for SpellChecker.Net.Search.Spell.SpellChecker of the Lucene.Net 3.0.3 contrib spell
// checker, which is not served for Lucene.Net 4.8. Only the members the project calls.
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpellChecker.Net.Search.Spell
{
    /// <summary>
    /// Keeps a dictionary of words in its own index, one document per word with the word's
    /// character n-grams, and suggests the indexed words closest to a misspelt one.
    /// </summary>
    public class SpellChecker
    {
        private const string WORD = "word";
        private static readonly int[] GRAM_SIZES = { 2, 3 };
        private readonly Directory spellIndex;

        public SpellChecker(Directory spellIndex)
        {
            this.spellIndex = spellIndex;
        }

        /// <summary>
        /// Adds each word of <paramref name="dict"/> that is not indexed yet.
        /// </summary>
        public void IndexDictionary(IEnumerable<string> dict, int mergeFactor, int ramMB)
        {
            var config = new IndexWriterConfig(LuceneVersion.LUCENE_48, null)
            {
                RAMBufferSizeMB = ramMB,
                MergePolicy = new LogByteSizeMergePolicy { MergeFactor = mergeFactor }
            };
            using (var writer = new IndexWriter(spellIndex, config))
            {
                var known = new HashSet<string>();
                if (DirectoryReader.IndexExists(spellIndex))
                {
                    using (var reader = DirectoryReader.Open(spellIndex))
                        known.UnionWith(new LuceneDictionary(reader, WORD));
                }
                foreach (var word in dict)
                {
                    if (!known.Add(word))
                        continue;
                    var doc = new Document();
                    doc.Add(new StringField(WORD, word, Field.Store.YES));
                    foreach (int n in GRAM_SIZES)
                    {
                        var grams = Grams(word, n);
                        foreach (var gram in grams)
                            doc.Add(new StringField("gram" + n, gram, Field.Store.NO));
                        if (grams.Length > 0)
                        {
                            doc.Add(new StringField("start" + n, grams[0], Field.Store.NO));
                            doc.Add(new StringField("end" + n, grams[grams.Length - 1], Field.Store.NO));
                        }
                    }
                    writer.AddDocument(doc);
                }
                writer.Commit();
            }
        }

        /// <summary>
        /// Up to <paramref name="numSug"/> indexed words that share n-grams with
        /// <paramref name="word"/>, closest (by edit distance) first; never the word itself.
        /// </summary>
        public string[] SuggestSimilar(string word, int numSug)
        {
            if (!DirectoryReader.IndexExists(spellIndex))
                return new string[0];
            var query = new BooleanQuery();
            foreach (int n in GRAM_SIZES)
            {
                var grams = Grams(word, n);
                if (grams.Length == 0)
                    continue;
                // A shared first or last gram counts more than one in the middle.
                query.Add(new TermQuery(new Term("start" + n, grams[0])) { Boost = 2 }, Occur.SHOULD);
                query.Add(new TermQuery(new Term("end" + n, grams[grams.Length - 1])), Occur.SHOULD);
                foreach (var gram in grams)
                    query.Add(new TermQuery(new Term("gram" + n, gram)), Occur.SHOULD);
            }
            if (query.Clauses.Count == 0)
                return new string[0];

            using (var reader = DirectoryReader.Open(spellIndex))
            {
                var searcher = new IndexSearcher(reader);
                return searcher.Search(query, Math.Max(numSug * 10, 50)).ScoreDocs
                    .Select(hit => searcher.Doc(hit.Doc).Get(WORD))
                    .Where(candidate => candidate != word)
                    .Select(candidate => new { candidate, similarity = Similarity(word, candidate) })
                    .Where(s => s.similarity >= 0.5f)
                    .OrderByDescending(s => s.similarity)
                    .Take(numSug)
                    .Select(s => s.candidate)
                    .ToArray();
            }
        }

        /// <summary>
        /// Whether <paramref name="word"/> is in the dictionary.
        /// </summary>
        public bool Exist(string word)
        {
            if (!DirectoryReader.IndexExists(spellIndex))
                return false;
            using (var reader = DirectoryReader.Open(spellIndex))
            {
                return reader.DocFreq(new Term(WORD, word)) > 0;
            }
        }

        private static string[] Grams(string word, int n)
        {
            if (word.Length < n)
                return new string[0];
            return Enumerable.Range(0, word.Length - n + 1).Select(i => word.Substring(i, n)).ToArray();
        }

        /// <summary>
        /// 1 for equal words, down to 0 when every character must change (Levenshtein distance
        /// over the longer length).
        /// </summary>
        private static float Similarity(string a, string b)
        {
            var previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                var current = new int[b.Length + 1];
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                    current[j] = Math.Min(substitution, Math.Min(previous[j], current[j - 1]) + 1);
                }
                previous = current;
            }
            return 1f - (float)previous[b.Length] / Math.Max(a.Length, b.Length);
        }
    }
}
