/*
 * Tokenizes with the standard tokenizer and filter but never lowercases, so "Apple" and "apple"
 * stay separate terms in the index and in any query analyzed with it.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
using System.Collections.Generic;
using System.IO;

namespace LuceneIndex.Analyzers
{
    public class CaseSensitiveAnalyzer : Analyzer
    {
        private LuceneVersion luceneVersion;

        public CaseSensitiveAnalyzer(LuceneVersion version)
        {
            luceneVersion = version;
        }

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            StandardTokenizer tokenizer = new StandardTokenizer(luceneVersion, reader);
            TokenStream filter = new StandardFilter(luceneVersion, tokenizer);
            // The stop set is empty, so this filter lets every token through.
            var stream = new StopFilter(luceneVersion, filter, new CharArraySet(luceneVersion, new HashSet<string>(), true));
            return new TokenStreamComponents(tokenizer, stream);
        }
    }
}
