/*
 * Turns text into front-edge prefixes for type-ahead matching. It tokenizes with the standard
 * tokenizer, lowercases, folds accented letters to ASCII, and drops stop words from a supplied
 * list (the English list below by default). It then emits every prefix of 1 to 20 characters of
 * each remaining token, so "Café" becomes "cafe" and then c, ca, caf, cafe.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.NGram;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
using System.IO;

namespace LuceneIndex.Analyzers
{
    public class AutoCompleteAnalyzer : Analyzer
    {
        private LuceneVersion luceneVersion;
        private string[] stopSet;
        public static readonly string[] DEFAULT_ENGLISH_STOP_WORDS = new string[] {
            "a", "an", "and", "are", "as", "at", "be", "but", "by",
            "for", "i", "if", "in", "into", "is", "no", "not", "of", "on", "or", "s", "such",
            "t", "that", "the", "their", "then", "there", "these",
            "they", "this", "to", "was", "will", "with"
        };

        public AutoCompleteAnalyzer(LuceneVersion version) : this(version, DEFAULT_ENGLISH_STOP_WORDS)
        {
        }

        public AutoCompleteAnalyzer(LuceneVersion version, string[] stopWords)
        {
            luceneVersion = version;
            stopSet = stopWords;
        }

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            var source = new StandardTokenizer(luceneVersion, reader);
            TokenStream res = new StandardFilter(luceneVersion, source);
            res = new LowerCaseFilter(luceneVersion, res);
            res = new ASCIIFoldingFilter (res);
			// Stop words are matched after lowercasing, so "The" is dropped, and before
			// n-gramming, so none of their prefixes are indexed.
			res = new StopFilter (luceneVersion, res, StopFilter.MakeStopSet(luceneVersion, stopSet));
			res = new EdgeNGramTokenFilter(luceneVersion, res, EdgeNGramTokenFilter.Side.FRONT, 1, 20);
            return new TokenStreamComponents(source, res);
        }
    }
}
