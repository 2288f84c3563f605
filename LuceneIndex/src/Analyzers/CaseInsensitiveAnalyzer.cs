/*
 * Text is split by StandardTokenizer, passed through StandardFilter and lowercasing, then through
 * a StopFilter before indexing or querying.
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
    /// <summary>
    /// Lowercases tokens and, with an empty stop set, keeps every word.
    /// </summary>
    public class CaseInsensitiveAnalyzer : Analyzer
    {
        private LuceneVersion luceneVersion;
        public CaseInsensitiveAnalyzer(LuceneVersion version)
        {
            luceneVersion = version;
        }

        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            StandardTokenizer tokenizer = new StandardTokenizer(luceneVersion, reader);
            TokenStream filter = new StandardFilter(luceneVersion, tokenizer);
            // Lowercasing here makes "Smith" and "smith" the same term, so queries analysed the
            // same way match either spelling.
            filter = new LowerCaseFilter(luceneVersion, filter);
            var stream = new StopFilter(luceneVersion, filter, new CharArraySet(luceneVersion, new HashSet<string>(), true));
            // The tokenizer is given as the source so it is what gets rebound to each new reader,
            // while consumers read the filtered stream.
            return new TokenStreamComponents(tokenizer, stream);
        }
    }
}
