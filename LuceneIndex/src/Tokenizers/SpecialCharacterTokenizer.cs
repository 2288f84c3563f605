using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using System.IO;

namespace LuceneIndex.Tokenizers
{
    /// <summary>
    /// Keeps letters, digits and punctuation together, so terms such as "*get" or "a.b()" stay
    /// whole; LuceneIndex.CustomSplitter splits highlight terms the same way.
    /// </summary>
    public sealed class SpecialCharacterTokenizer : CharTokenizer
    {
        public SpecialCharacterTokenizer(TextReader reader) : base(LuceneVersion.LUCENE_48, reader)
        {
        }

        protected override bool IsTokenChar(int c) => char.IsLetterOrDigit((char)c) || char.IsPunctuation((char)c);
    }
}
