/*
 * Turns each help file and its videos into Lucene documents and answers searches over them.
 * Content and title are each indexed in four variants: as written, lowercased, and both again
 * under a special-character analyzer. The metadata is stored whole, without analysis. At search
 * time, GetSearchAnalyzer and GetSearchFields run the same escape-character test on the raw term,
 * so the query is analyzed the way the targeted variant was indexed. GetQuery rewrites the input
 * through GetTerms, parses it with AND as the default, and then requires the physics, topic and
 * book filters. Search moves video results ahead of page results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Util;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Index;
using LuceneIndex;
using System.Text.RegularExpressions;
using LuceneIndex.Analyzers;
using HelpViewer.Lib;

namespace HelpViewer.LuceneIndex
{
    public class HelpViewerIndex : LuceneIndex<HelpFile, HelpViewerSearchAttributes>
    {
        #region Member Variables
        private string helpContentRootDirectory;
        /// <summary>
        /// The index analyzers, the search analyzers and the query parsers all read this version.
        /// </summary>
        private LuceneVersion luceneVersion = LuceneVersion.LUCENE_30;
        /// <summary>
        /// These are query-syntax characters. A term containing any of them is searched in the
        /// SC/CISC fields with SpecialCharacterAnalyzer, and GetTerms puts a backslash before each
        /// one.
        /// </summary>
        private string escapeChars = @"[\!\(\)\:\^\[\]\{\}\~\*\?]";
        #endregion

        #region Constructor
        /// <summary>
        /// maxResults goes to the base index; the content root is only kept in a field here.
        /// </summary>
        public HelpViewerIndex(string indexDirectory, int maxResults = 1000, string helpContentRootDirectory = "")
            :
            base(indexDirectory, maxResults)
        {
            this.helpContentRootDirectory = helpContentRootDirectory;
        }
        #endregion

        #region Overrides
        protected override Analyzer GetIndexAnalzyer()
        {
            // Fields missing from the dictionary fall back to StandardAnalyzer. The CI and CISC
            // fields are given text that is already lowercased, so their analyzers never see
            // uppercase.
            PerFieldAnalyzerWrapper wrapper = new PerFieldAnalyzerWrapper(new StandardAnalyzer(luceneVersion), new Dictionary<string, Analyzer>
            {
                { "Content", new CaseSensitiveAnalyzer(luceneVersion) },
                { "ContentCI", new BasicAnalyzer(luceneVersion) },
                { "ContentCISC", new SpecialCharacterAnalyzer(luceneVersion) },
                { "ContentSC", new SpecialCharacterAnalyzer(luceneVersion) },

                { "Title", new CaseSensitiveAnalyzer(luceneVersion) },
                { "TitleCI", new BasicAnalyzer(luceneVersion) },
                { "TitleCISC", new SpecialCharacterAnalyzer(luceneVersion) },
                { "TitleSC", new SpecialCharacterAnalyzer(luceneVersion) }
            });

            return wrapper;
        }

        /// <summary>
        /// This is an iterator, so documents are built as they are enumerated. The help file comes
        /// first, then one document per video, and every document has the same field layout.
        /// </summary>
        protected override IEnumerable<Document> GetDocumentsFromDataType(HelpFile helpFile)
        {
            #region Help File

            var doc = new Document();
            // Term vectors with positions and offsets are recorded on every analyzed field. Of the
            // analyzed fields only Title is stored, so a retrieved document carries Title and the
            // untouched metadata, but not the content text.
            doc.Add(new Field("Content", helpFile.Content, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("ContentCI", helpFile.Content_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("ContentSC", helpFile.Content, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("ContentCISC", helpFile.Content_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));

            doc.Add(new Field("Title", helpFile.Title, Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("TitleCI", helpFile.Title_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("TitleSC", helpFile.Title, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
            doc.Add(new Field("TitleCISC", helpFile.Title_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));

            // Left unanalyzed, the whole path becomes one exact term, which is the term
            // GetDeleteTermQuery matches.
            doc.Add(new Field("RelativePath", helpFile.RelativePath, Field.Store.YES, Field.Index.NOT_ANALYZED));
            // The physics filter in GetQuery only finds a name that sits between |^| markers
            // within this single term.
            doc.Add(new Field("Physics", helpFile.PhysicsString, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field("Chapter", helpFile.Chapter, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field("LongTitle", helpFile.LongTitle, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field("TopicName", helpFile.TopicName, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field("BookName", helpFile.BookName, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field("Breadcrumb", helpFile.Breadcrumb, Field.Store.YES, Field.Index.NOT_ANALYZED));

            yield return doc;

            #endregion

            #region Videos
            // When Videos is null, only the help-file document is yielded.
            if (helpFile.Videos != null)
            {
                foreach (HelpVideo vid in helpFile.Videos)
                {
                    // A new Document is built for each video, so fields never carry over from the
                    // previous one.
                    doc = new Document();
                    doc.Add(new Field("Content", vid.Content, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("ContentCI", vid.Content_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("ContentSC", vid.Content, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("ContentCISC", vid.Content_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));

                    doc.Add(new Field("Title", vid.Title, Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("TitleCI", vid.Title_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("TitleSC", vid.Title, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));
                    doc.Add(new Field("TitleCISC", vid.Title_LowerCase, Field.Store.NO, Field.Index.ANALYZED, Field.TermVector.WITH_POSITIONS_OFFSETS));

                    doc.Add(new Field("RelativePath", vid.RelativePath, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("Physics", vid.PhysicsString, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("Chapter", vid.Chapter, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("LongTitle", vid.LongTitle, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("TopicName", vid.TopicName, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("BookName", vid.BookName, Field.Store.YES, Field.Index.NOT_ANALYZED));
                    doc.Add(new Field("Breadcrumb", vid.Breadcrumb, Field.Store.YES, Field.Index.NOT_ANALYZED));

                    yield return doc;
                }
            }
            #endregion
        }

        protected override TermQuery GetDeleteTermQuery(HelpFile item)
        {
            // This deletes every document whose RelativePath equals this item's path exactly.
            return new TermQuery(new Term("RelativePath", item.RelativePath));
        }

        protected override HelpFile GetDataTypeFromDocument(Document doc)
        {
            try
            {
                // Any exception while building the HelpFile turns this document into a null
                // result.
                return new HelpFile(doc.Get("RelativePath"), doc.Get("Title"), doc.Get("Chapter"), doc.Get("Content"), doc.Get("TopicName"), doc.Get("BookName"), doc.Get("Breadcrumb"), doc.Get("Physics"), doc.Get("LongTitle"));
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override Analyzer GetSearchAnalyzer(string searchTerm, HelpViewerSearchAttributes searchAttributes)
        {
            // Escape characters take priority over case sensitivity, so "a(b" gets
            // SpecialCharacterAnalyzer even when CaseSensitive is set.
            bool hasEscapeChars = Regex.IsMatch(searchTerm, escapeChars);

            if (hasEscapeChars)
            {
                return new SpecialCharacterAnalyzer(luceneVersion);
            }
            else if (searchAttributes.CaseSensitive)
            {
                return new CaseSensitiveAnalyzer(luceneVersion);
            }
            else
            {
                return new BasicAnalyzer(luceneVersion);
            }
        }

        /// <summary>
        /// Content and Title, or Title alone, in the variant that GetSearchAnalyzer's choice was
        /// indexed for: SC/CISC when the term holds escape characters, else the case-sensitive or
        /// CI field.
        /// </summary>
        protected override string[] GetSearchFields(string searchTerm, HelpViewerSearchAttributes searchAttributes)
        {
            // For example, the case-insensitive term "foo*" contains "*", so the suffix is CISC
            // and the fields are ContentCISC and TitleCISC. Plain "foo" with CaseSensitive set
            // gives the bare Content and Title fields.
            string suffix = Regex.IsMatch(searchTerm, escapeChars)
                ? (searchAttributes.CaseSensitive ? "SC" : "CISC")
                : (searchAttributes.CaseSensitive ? "" : "CI");
            return searchAttributes.TitlesOnly ? new[] { "Title" + suffix } : new[] { "Content" + suffix, "Title" + suffix };
        }

        protected override Query GetQuery(string searchTerm, Analyzer analyzer, HelpViewerSearchAttributes searchAttributes)
        {
            var fields = GetSearchFields(searchTerm, searchAttributes);
            // The pieces from GetTerms, with wildcards, phrases and groups already formed, are
            // joined back into one string for the parser.
            string term = String.Join(" ", GetTerms(searchTerm, searchAttributes));

            QueryParser qp;

            // With two fields, MultiFieldQueryParser expands each term over both Content and
            // Title.
            if (fields.Length == 1)
                qp = new QueryParser(luceneVersion, fields[0], analyzer);
            else
                qp = new MultiFieldQueryParser(luceneVersion, fields, analyzer);

            // AND as the default means every term must match unless an explicit || joins two
            // terms.
            qp.DefaultOperator = Operator.AND;

            if (searchAttributes.CaseSensitive)
            {
                // Otherwise the parser would lowercase wildcard terms such as "Foo*", and they
                // would miss in the case-sensitive fields.
                qp.LowercaseExpandedTerms = false;
            }

            Query query;
            try{
                query = qp.Parse(term);
            }
            catch(ParseException)
            {
                // The fallback escapes the whole joined string, including the appended "*", so it
                // searches literal text. A second ParseException propagates to the caller.
                query = qp.Parse(QueryParser.Escape(term));
            }

            // MaxClauseCount is static, so this limit applies to every BooleanQuery in the
            // process.
            BooleanQuery.MaxClauseCount = 10000;

            BooleanQuery bq = new BooleanQuery();
            // Each filter below is a required clause holding optional alternatives. A hit must
            // match the query and at least one entry from each non-empty filter.
            bq.Add(query, Occur.MUST);

            if(searchAttributes.PhysicsFilter != null && searchAttributes.PhysicsFilter.Count() > 0)
            {
                var physicsQB = new BooleanQuery();
                foreach (var physics in searchAttributes.PhysicsFilter)
                {
                    // For example, physics "Heat" becomes the pattern "*|^|Heat|^|*", which
                    // matches a stored value such as "|^|Flow|^|Heat|^|".
                    physicsQB.Add(new WildcardQuery(new Term("Physics", "*|^|" + physics + "|^|*")), Occur.SHOULD);
                }

                bq.Add(physicsQB, Occur.MUST);
            }

            if (searchAttributes.TopicsFilter != null && searchAttributes.TopicsFilter.Count() > 0)
            {
                var topicQB = new BooleanQuery();
                foreach (var topic in searchAttributes.TopicsFilter)
                {
                    // The topic is used directly as the pattern, so without "*" or "?" it must
                    // equal the whole TopicName.
                    topicQB.Add(new WildcardQuery(new Term("TopicName", topic)), Occur.SHOULD);
                }

                bq.Add(topicQB, Occur.MUST);
            }

            if (searchAttributes.BooksFilter != null && searchAttributes.BooksFilter.Count() > 0)
            {
                // Each key is a topic and each value lists book names. {"T": ["B1","B2"]} gives
                // (B1 in T) OR (B2 in T). If every list is empty, this required query has no
                // clauses and matches nothing.
                var bookQB = new BooleanQuery();
                foreach(var book in searchAttributes.BooksFilter)
                {
                    foreach (var bookName in book.Value)
                    {
                        var b = new BooleanQuery();
                        b.Add(new WildcardQuery(new Term("BookName", bookName)), Occur.MUST);
                        b.Add(new WildcardQuery(new Term("TopicName", book.Key)), Occur.MUST);

                        bookQB.Add(b, Occur.SHOULD);
                    }
                }

                bq.Add(bookQB, Occur.MUST);
            }

            return bq;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Boolean terms in Lucene are uppercase for NOT, AND and OR (not be confused with the operators || && !.
        /// Converts " NOT " to " -" and " AND " to " +".
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        private string ReplaceBooleanOperators(string term)
        {
            // Only operators with a space on both sides are rewritten, so a leading "NOT x" is
            // left as it is.
            term = term.Replace(" NOT ", " -");
            term = term.Replace(" AND ", " +");

            // Replace does not rescan its own output, so the loops repeat until nothing changes.
            // For example, "x + + + y" becomes "x + + y" on the first pass and "x + y" on the
            // second.
            while (term.Contains(" || || "))
            {
                term = term.Replace(" || || ", " || ");
            }

            while(term.Contains(" + + "))
            {
                term = term.Replace(" + + ", " + ");
            }

            while (term.Contains(" - - "))
            {
                term = term.Replace(" - - ", " - ");
            }

            return term;
        }

        public override string[] GetTerms(string searchTerm, HelpViewerSearchAttributes searchAttributes)
        {
            string[] terms = new string[0];

            string term = ReplaceBooleanOperators(searchTerm);
            // Every space-led || or \~ without a preceding backslash is dropped, so "a || b"
            // becomes "a b". Only OR written as a word turns into || further down.
            term = Regex.Replace(term, @"(?<!\\)( \|\|| \\~)", ""); // remove || operator when placed by itself

            if (!searchAttributes.CaseSensitive)
            {
                // Lowercasing comes before the escaping and the OR handling, which is why those
                // steps look for " or ".
                term = term.ToLower();
            }

            // This tests the original searchTerm, the same test used by GetSearchAnalyzer and
            // GetSearchFields. For example, "a:b" becomes "a\:b".
            if (Regex.IsMatch(searchTerm, escapeChars))
            {
                term = Regex.Replace(term, escapeChars, (match) => { return "\\" + match.ToString(); });
            }

            // Each plain word gets a trailing "*" for prefix matching unless whole words are
            // required.
            string wcard = (searchAttributes.WholeWordsOnly) ? "" : "*";

            // By this point a user's "+(" has already been escaped to "+\(", so this detects
            // quoted phrases or +-prefixed groups.
            if (term.Contains("\"") || term.Contains("+\\("))
            {

                // Each match is an optionally +/- prefixed quoted phrase, or a "+\(...\)" group.
                // Both can span several space-separated words.
                MatchCollection quotedTermCol = Regex.Matches(term, @"([\+\-]{0,1}""[^""]*?""|\+\\\([^\)]*?\\\))", RegexOptions.None);
                if (quotedTermCol.Count > 0)
                {
                    string[] splitTerms = term.Split(new char[] { ' ' });
                    List<string> listTerms = new List<string>();
                    int currQuotedTerm = 0;

                    // Tokens are walked in order, and currQuotedTerm points at the next unused
                    // match. When a token begins that match, the whole match becomes one term
                    // without a wildcard, and i skips past its words. For example, "\"big dog\"
                    // cat" yields "\"big dog\"" and "cat*".
                    for (int i = 0; i < splitTerms.Length; i++)
                    {
                        string currTerm = splitTerms[i];
                        if ((currTerm.StartsWith("\"") || currTerm.StartsWith("+\"") || currTerm.StartsWith("-\"")) && currQuotedTerm < quotedTermCol.Count && quotedTermCol[currQuotedTerm].Value.StartsWith(currTerm))
                        {
                            string[] quotedTerms = quotedTermCol[currQuotedTerm].Value.Split(new char[] { ' ' });
                            bool isChunkEqual = true;
                            for (int j = 0; j < quotedTerms.Length; j++)
                            {
                                if (splitTerms[i + j] != quotedTerms[j])
                                {
                                    isChunkEqual = false;
                                    break;
                                }
                            }

                            if (isChunkEqual)
                            {
                                listTerms.Add(quotedTermCol[currQuotedTerm].Value);
                                currQuotedTerm++;
                                i += (quotedTerms.Length - 1);
                                continue;
                            }
                        }
                        else if ((currTerm.StartsWith("\\(") || currTerm.StartsWith("+\\(") || currTerm.StartsWith("-\\(")) && currQuotedTerm < quotedTermCol.Count && quotedTermCol[currQuotedTerm].Value.StartsWith(currTerm))
                        {
                            string[] quotedTerms = quotedTermCol[currQuotedTerm].Value.Split(new char[] { ' ' });
                            bool isChunkEqual = true;
                            for (int j = 0; j < quotedTerms.Length; j++)
                            {
                                if (splitTerms[i + j] != quotedTerms[j])
                                {
                                    isChunkEqual = false;
                                    break;
                                }
                            }

                            if (isChunkEqual)
                            {
                                // For example, "+\(foo or bar\)" becomes "(foo OR bar)", so the
                                // parser sees a real group with OR inside.
                                string parenTerm = Regex.Replace(quotedTermCol[currQuotedTerm].Value, @"^\+\\\(", "(");
                                parenTerm = Regex.Replace(parenTerm, @"\\\)$", ")");
                                parenTerm = Regex.Replace(parenTerm, " or ", " OR ");

                                listTerms.Add(parenTerm);
                                currQuotedTerm++;
                                i += (quotedTerms.Length - 1);
                                continue;
                            }
                        }
                        
                        // In this branch a standalone "or" is dropped, and every other token gets
                        // the wildcard.
                        if(!currTerm.ToLower().Equals("or"))
                        {
                            listTerms.Add(currTerm + wcard);
                        }
                    }

                    terms = listTerms.ToArray();
                }
                else
                {
                    // An unclosed quote or group matches nothing, so its words are searched as
                    // ordinary terms.
                    terms = (term.Replace(" ", wcard + " ") + wcard).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }

            }
            else
            {
                // OR was lowercased with the rest of a case-insensitive term.
                term = term.Replace(searchAttributes.CaseSensitive ? " OR " : " or ", " || ");

                // Example: "foo bar" with prefix matching becomes "foo*" and "bar*", and
                // "foo || bar" becomes "foo* || bar*". Runs of spaces leave no empty entries.
                terms = (term
                .Replace(" ", wcard + " ") + wcard)
                .Replace("||" + wcard, "||")
                .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Duplicates, such as a word typed twice, are removed.
            return terms.Distinct().ToArray();
        }

        public override string[] GetTermsForHighlight(string searchTerm, HelpViewerSearchAttributes searchAttributes)
        {
            // This matches the "(a OR b)" groups that GetTerms produces, capturing what lies
            // between the outer parentheses.
            Regex orTerm = new Regex(@"^\((.*)\)$");

            var terms = GetTerms(searchTerm, searchAttributes);
            List<string> highlightTerms = new List<string>();

            for (int i = 0; i < terms.Length; i++)
            {
                // A group is split into its alternatives so that each alternative is highlighted
                // on its own. For example, "(foo OR bar)" yields "foo" and "bar".
                if (orTerm.IsMatch(terms[i]))
                {
                    Match m = orTerm.Match(terms[i]);
                    string orBlock = m.Groups[1].Value;

                    var orTerms = orBlock.Split(new string[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var term in orTerms)
                    {
                        highlightTerms.Add(term.Trim());
                    }
                }
                else if (!terms[i].StartsWith("-"))
                {
                    highlightTerms.Add(terms[i].Trim());
                }
            }

            return highlightTerms.ToArray();
        }

        public override IEnumerable<SearchResult<HelpFile>> Search(string searchTerm, HelpViewerSearchAttributes searchAttributes, bool useHits = true)
        {
            IEnumerable<SearchResult<HelpFile>> results = base.Search(searchTerm, searchAttributes, useHits);

            // Video results go first and page results follow, each group keeping the base order.
            // The check ignores case, so ".MP4" also counts.
            List<SearchResult<HelpFile>> mp4List = results.Where(x => x.Result.RelativePath.ToLower().EndsWith(".mp4")).ToList();

            if(mp4List.Any())
            {
                List<SearchResult<HelpFile>> list = new List<SearchResult<HelpFile>>();

                List<SearchResult<HelpFile>> webList = results.Where(x => !x.Result.RelativePath.ToLower().EndsWith(".mp4")).ToList();

                list.AddRange(mp4List);
                list.AddRange(webList);

                return list;
            }

            // With no video among the results, they are returned unchanged.
            return results;
        }
        #endregion
    }
}
