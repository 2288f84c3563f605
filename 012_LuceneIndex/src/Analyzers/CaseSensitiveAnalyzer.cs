using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
using System.Collections.Generic;
using System.IO;

namespace LuceneIndex.Analyzers
{
    /// <summary>
    /// Nothing is lowercased, so "Smith" and "smith" are indexed as different terms.
    /// </summary>
    public class CaseSensitiveAnalyzer : Analyzer
    {
        private Version luceneVersion;

        public CaseSensitiveAnalyzer(Version version)
        {
            luceneVersion = version;
        }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            StandardTokenizer tokenizer = new StandardTokenizer(luceneVersion, reader);
            TokenStream filter = new StandardFilter(tokenizer);
            // The stop set is empty, so no tokens are removed.
            var stream = new StopFilter(true, filter, new HashSet<string>(), true);
            return stream;
        }
    }
}
