// Stand-in for SpellChecker.Net.Search.Spell.LuceneDictionary of the Lucene.Net 3.0.3 contrib
// spell checker, which is not served for Lucene.Net 4.8. Only the members the project calls.
using Lucene.Net.Index;
using System.Collections;
using System.Collections.Generic;

namespace SpellChecker.Net.Search.Spell
{
    /// <summary>
    /// The distinct terms of one field of an index, each once, in term order.
    /// </summary>
    public class LuceneDictionary : IEnumerable<string>
    {
        private readonly IndexReader reader;
        private readonly string field;

        public LuceneDictionary(IndexReader reader, string field)
        {
            this.reader = reader;
            this.field = field;
        }

        public IEnumerator<string> GetEnumerator()
        {
            Terms terms = MultiFields.GetTerms(reader, field);
            if (terms == null)
                yield break;
            TermsEnum termsEnum = terms.GetEnumerator();
            while (termsEnum.MoveNext())
                yield return termsEnum.Term.Utf8ToString();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
