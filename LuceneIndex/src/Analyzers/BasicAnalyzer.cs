using LuceneIndex.Tokenizers;
using Lucene.Net.Analysis;
using Lucene.Net.Util;
using System.IO;

namespace LuceneIndex.Analyzers
{
    public class BasicAnalyzer : Analyzer
    {
        /// <summary>
        /// Exposed so CustomSplitter splits highlight terms on the same character set as
        /// MyWhitespaceTokenizer.
        /// </summary>
        public static readonly char[] TOKEN_CHARS = MyWhitespaceTokenizer.TOKEN_CHARS;
        private LuceneVersion luceneVersion;

        public BasicAnalyzer(LuceneVersion version)
        {
            luceneVersion = version;
        }

        /// <summary>
        /// Analyzer keeps one set of components per thread and resets it onto each new reader.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            return new TokenStreamComponents(new MyWhitespaceTokenizer(reader));
        }
    }
}
