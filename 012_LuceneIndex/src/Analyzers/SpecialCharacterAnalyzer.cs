using LuceneIndex.Tokenizers;
using Lucene.Net.Analysis;
using Lucene.Net.Util;
using System.IO;

namespace LuceneIndex.Analyzers
{
    /// <summary>
    /// All splitting is done by SpecialCharacterTokenizer; CustomSplitter keeps punctuation inside
    /// terms to split highlight terms the same way.
    /// </summary>
    public class SpecialCharacterAnalyzer : Analyzer
    {
        private Version luceneVersion;

        public SpecialCharacterAnalyzer(Version version)
        {
            luceneVersion = version;
        }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new SpecialCharacterTokenizer(reader);
        }

        /// <summary>
        /// Keeps one tokenizer per thread and rebinds it to each new reader instead of allocating a
        /// new one.
        /// </summary>
        public override TokenStream ReusableTokenStream(string fieldName, TextReader reader)
        {
            Tokenizer tokenizer = (Tokenizer)PreviousTokenStream;
            if (tokenizer == null)
            {
                tokenizer = new SpecialCharacterTokenizer(reader);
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
