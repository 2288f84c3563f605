using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using System.IO;
using System.Linq;

namespace LuceneIndex.Tokenizers
{
    /// <summary>
    /// Splits on whitespace and punctuation, except the TOKEN_CHARS, which stay inside a token,
    /// e.g. "e-mail" or "/prep7". LuceneIndex.CustomSplitter splits highlight terms on the same set.
    /// </summary>
    public sealed class MyWhitespaceTokenizer : CharTokenizer
    {
        public static readonly char[] TOKEN_CHARS = { '-', '_', '/', '\'', '@', '#', '$', '%', '&', '+' };

        public MyWhitespaceTokenizer(TextReader reader) : base(LuceneVersion.LUCENE_48, reader)
        {
        }

        protected override bool IsTokenChar(int c) => char.IsLetterOrDigit((char)c) || TOKEN_CHARS.Contains((char)c);
    }
}
