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
        private Version luceneVersion;

        public BasicAnalyzer(Version version)
        {
            luceneVersion = version;
        }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new MyWhitespaceTokenizer(reader);
        }

        /// <summary>
        /// Keeps one tokenizer per thread and resets it onto each new reader.
        /// </summary>
        public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
        {
            Tokenizer tokenizer = (Tokenizer)PreviousTokenStream;
            if (tokenizer == null)
            {
                tokenizer = new MyWhitespaceTokenizer(reader);
                PreviousTokenStream = tokenizer;
            }
            else
            {
                tokenizer.Reset(reader);
            }

            return tokenizer;
        }
    }
}
