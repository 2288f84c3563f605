using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;
using System.Collections.Generic;
using System.IO;

namespace LuceneIndex.Analyzers
{
    /// <summary>
    /// Lowercases tokens and, with an empty stop set, keeps every word.
    /// </summary>
    public class CaseInsensitiveAnalyzer : StandardAnalyzer
    {
        private Version luceneVersion;
        public CaseInsensitiveAnalyzer(Version version) : base(version)
        {
            luceneVersion = version;
        }

        /// <summary>
        /// Only TokenStream is overridden; ReusableTokenStream is still inherited from
        /// StandardAnalyzer.
        /// </summary>
        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            StandardTokenizer tokenizer = new StandardTokenizer(luceneVersion, reader);
            TokenStream filter = new StandardFilter(tokenizer);
            filter = new LowerCaseFilter(filter);
            var stream = new StopFilter(true, filter, new HashSet<string>(), true);
            return stream;
        }
    }
}
