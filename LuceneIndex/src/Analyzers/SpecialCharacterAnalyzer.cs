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
        private LuceneVersion luceneVersion;

        public SpecialCharacterAnalyzer(LuceneVersion version)
        {
            luceneVersion = version;
        }

        /// <summary>
        /// Analyzer keeps one tokenizer per thread and rebinds it to each new reader instead of
        /// allocating a new one.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            return new TokenStreamComponents(new SpecialCharacterTokenizer(reader));
        }
    }
}
