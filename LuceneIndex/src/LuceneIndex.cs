using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using Lucene.Net.Search.Spans;
using Lucene.Net.Store;
using Lucene.Net.Util;
using LuceneIndex.Analyzers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace LuceneIndex
{
    /// <summary>
    /// Handles creating and managing access to a Lucene index for the specified type T
    /// and whichever attributes the user needs to supply in order to construct the searchable index.
    /// <para></para>
    /// This is done by inheriting from this class and implementing the abstract methods.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="A"></typeparam>
    public abstract class LuceneIndex<T, A> : Index
    {
        /// <summary>
        /// Terms that produced hits in the latest Search. It is reset at the start of each Search
        /// and filled by GetHits, and is shared by every call on this instance.
        /// </summary>
        public List<string> FoundTerms { get; private set; }

        /// <summary>
        /// Gets/sets the max number of results that should be returned by searching this index.
        /// </summary>
        public int MaxResultsReturned { get; private set; }

        /// <summary>
        /// When implemented in inherting class, returns an instance of type T based on the attributes present in the supplied <paramref name="doc"/>.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        protected abstract T GetDataTypeFromDocument(Document doc);
        /// <summary>
        /// When implemented in inherting class, returns an lucene Analyzer which will be used for indexing the index records.
        /// </summary>
        /// <returns></returns>
        protected abstract Analyzer GetIndexAnalzyer();
        /// <summary>
        /// When implemented in inheriting class, returns an enumerable of Lucene Documents which represent the given type T.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract IEnumerable<Document> GetDocumentsFromDataType(T item);
        /// <summary>
        /// When implemented in inheriting class, returns a Lucene TermQuery which is used for deleting existing indexes when updating the index.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract TermQuery GetDeleteTermQuery(T item);
        /// <summary>
        /// When implemented in inheriting class, returns a Lucene Analyzer which is used to the parse the supplied <paramref name="searchTerm"/> when searching.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        protected abstract Analyzer GetSearchAnalyzer(string searchTerm, A searchAttributes);
        /// <summary>
        /// When implemented in inheriting class, returns a Lucene Query which is used to search the index.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="analyzer"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        protected abstract Query GetQuery(string searchTerm, Analyzer analyzer, A searchAttributes);
        /// <summary>
        /// When implemented in inheriting class, returns a string[] of the actual terms. This only termed for highlighting.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        public abstract string[] GetTerms(string searchTerm, A searchAttributes);
        /// <summary>
        /// When implemented in inheriting class, returns a string[] of the found terms. This only used for highlighting.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        public abstract string[] GetTermsForHighlight(string searchTerm, A searchAttributes);
        /// <summary>
        /// When implemented in inheriting class returns a string[] of fields that are to be searched for the given searchTerm.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        protected abstract string[] GetSearchFields(string searchTerm, A searchAttributes);

		/// <summary>
		/// Constructor for the LuceneIndex class
		/// </summary>
		/// <param name="indexDirectory"></param>
		/// <param name="maxResultsReturned"></param>
		public LuceneIndex(string indexDirectory, int maxResultsReturned = 1000)
        {
            // maxResultsReturned caps the hits returned by each Search; it defaults to 1000.
            IndexDirectory = indexDirectory;
            MaxResultsReturned = maxResultsReturned;
        }
        
        #region Public Methods

        /// <summary>
        /// Adds or updates the given <paramref name="item"/> in the given index.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="maxRamMB"></param>
        public void AddOrUpdateContent(T item, int maxRamMB)
        {
            AddOrUpdateContent(new List<T> { item }, maxRamMB);
        }

        /// <summary>
        /// Adds or updates a list of content to add to the current index
        /// </summary>
        /// <param name="items"></param>
        public void AddOrUpdateContent(IEnumerable<T> items, int maxRamMB)
        {
            using (var directory = FSDirectory.Open(IndexDirectory))
            {
                using (var analyzer = GetIndexAnalzyer())
                {
                    // Creates the index if it is missing, otherwise appends, and holds the
                    // directory's write lock until disposed.
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        // Buffered documents are flushed to disk each time maxRamMB is reached.
                        writer.Config.RAMBufferSizeMB = maxRamMB;
                        //Delete the existing content, which gets the record id so we can check where the content is updated
                        //then add the content as a new record.
                        foreach (var item in items)
                        {
                            // The delete is issued before the item's documents are added, and a
                            // buffered delete only affects documents added before it, so the new
                            // documents survive. If one item appears twice, the later copy
                            // replaces the earlier one.
                            var deleteTerm = GetDeleteTermQuery(item);
                            writer.DeleteDocuments(deleteTerm);
                            foreach (var document in GetDocumentsFromDataType(item))
                            {
                                // Null documents from GetDocumentsFromDataType are skipped.
                                if (document != null)
                                {
                                    writer.AddDocument(document);
                                }
                            }
                        }

                        writer.Dispose();
                    }

                    analyzer.Dispose();
                }

                directory.Dispose();
            }
        }

        /// <summary>
        /// Gets all of the Lucene Document entries and maps to a list of specified type <typeparamref name="T"/>.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetAllIndexRecords()
        {
            // Returns an empty list when the index is missing or empty.
            if (!IsIndexValid())
                return new List<T>();

            List<Document> docs = new List<Document>();
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (IndexReader reader = DirectoryReader.Open(directory))
                {
                    var searcher = new IndexSearcher(reader);
                    // Every document is loaded into memory before mapping, so memory use grows
                    // with the index.
                    IBits liveDocs = MultiFields.GetLiveDocs(reader);
                    for (int doc = 0; doc < reader.MaxDoc; doc++)
                    {
                        if (liveDocs == null || liveDocs.Get(doc))
                            docs.Add(searcher.Doc(doc));
                    }
                }
            }

            return MapLuceneToDataList(docs);
        }

        /// <summary>
        /// Clears the entire lucene index - clears all data in the directory only
        /// </summary>
        public bool ClearLuceneIndex()
        {
            // Failures, e.g. a held write lock, return false. DeleteAll leaves the index files in
            // place, so IsIndexValid still returns true afterwards.
            try
            {
                using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
                {
                    using (Analyzer analyzer = GetIndexAnalzyer())
                    {
                        using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                        {
                            writer.DeleteAll();
                            writer.Dispose();
                        }
                        analyzer.Dispose();
                    }
                    directory.Dispose();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decreases the total file numbers that are in the lucene index (for faster searches)
        /// </summary>
        public void Optimize()
        {
            // Merges all segments into one; this needs the write lock and can take long on a large
            // index.
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (Analyzer analyzer = GetIndexAnalzyer())
                {
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        writer.ForceMerge(1);
                        analyzer.Dispose();
                        writer.Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Searchs the index checking the supplied search terms against the index fields. Returns an IEnumerable of SearchResult<T>.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <param name="useHits">Should hits should be calculated?</param>
        /// <returns></returns>
        public virtual IEnumerable<SearchResult<T>> Search(string searchTerm, A searchAttributes, bool useHits = true)
        {
            // Reset before the early returns, so FoundTerms never carries terms from an earlier
            // search.
            FoundTerms = new List<string>();

            // A term made only of asterisks, e.g. "***", returns no results. A null searchTerm
            // throws here.
            if (Regex.IsMatch(searchTerm, "^[*]+$"))
                return new List<SearchResult<T>>();

            if (!IsIndexValid())
                return new List<SearchResult<T>>();

            IEnumerable<SearchResult<T>> results = new List<SearchResult<T>>();
            // Create the searcher passing in our index directory
            using (FSDirectory indexDirectory = FSDirectory.Open(IndexDirectory))
            {
                using (var reader = DirectoryReader.Open(indexDirectory))
                {
                    var searcher = new IndexSearcher(reader);
                    //Get the default search analyzer
                    using (Analyzer analyzer = GetSearchAnalyzer(searchTerm, searchAttributes))
                    {
                        // The query comes from the subclass; hits are capped at MaxResultsReturned
                        // and ordered by relevance.
                        Query filter = GetQuery(searchTerm, analyzer, searchAttributes);

                        //Search using the supplied query to get the lucene document records; doDocScores
                        //ensures that scoring works
                        var hits = searcher.Search(filter, null, MaxResultsReturned, Sort.RELEVANCE, true, false).ScoreDocs;

                        // Results are built into a list here, while the searcher and analyzer are
                        // still open.
                        results = GetSearchResultsFromDocuments(hits, searcher, searchTerm, searchAttributes, GetTerms(searchTerm, searchAttributes), analyzer, useHits);

                        //Dispose of references
                        analyzer.Dispose();
                    }
                }
            }

            return results;
        }
        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// ToList maps at once, before the searcher or reader that produced the documents is
        /// disposed.
        /// </summary>
        protected IEnumerable<T> MapLuceneToDataList(IEnumerable<Document> docs) => docs.Select(GetDataTypeFromDocument).ToList();
        protected IEnumerable<T> GetDataTypesFromDocuments(IEnumerable<ScoreDoc> docs, IndexSearcher searcher) => docs.Select(doc => GetDataTypeFromDocument(searcher.Doc(doc.Doc))).ToList();

        /// <summary>
        /// This method takes in the hits and converts them to search results for later processing.
        /// </summary>
        /// <param name="docs"></param>
        /// <param name="searcher"></param>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <param name="searchTerms"></param>
        /// <param name="analyzer"></param>
        /// <param name="useHits">If true, will actually go retrieve hits, if false, the score will be returned as the actually hits</param>
        /// <returns></returns>
        protected IEnumerable<SearchResult<T>> GetSearchResultsFromDocuments(IEnumerable<ScoreDoc> docs, IndexSearcher searcher, string searchTerm, A searchAttributes, string[] searchTerms, Analyzer analyzer, bool useHits = true)
        {
            List<SearchResult<T>> results = new List<SearchResult<T>>();

            // Highlight terms are computed once and shared by every result.
            string[] termsForHighlight = GetTermsForHighlight(searchTerm, searchAttributes);
            foreach (var scoreDoc in docs)
            {
                var doc = searcher.Doc(scoreDoc.Doc);
                var topic = GetDataTypeFromDocument(doc);

                // This is the actual hit count for this document against the search term(s)
                if (useHits)
                {
                    // Each result opens its own reader in GetHits, so cost grows with the number
                    // of results, up to MaxResultsReturned.
                    int hits = GetHitsFromDocument(scoreDoc.Doc, searchTerm, searchAttributes, analyzer);
                    // This hit count represents a total count of all words in this search result that matched the search terms
                    results.Add(new SearchResult<T>(topic, hits, searchTerm, termsForHighlight));
                }
                else
                {
                    //This is the actual score that has been calculated based on ngram score and lucene score
                    results.Add(new SearchResult<T>(topic, scoreDoc.Score, searchTerm, termsForHighlight));

                }
            }

            return results;
        }

        /// <summary>
        /// Get the counts within this particular document that are like the search terms entered by the user.
        /// </summary>
        protected int GetHits(int doc, string[] terms, string[] searchFields, Query searchQuery, Type analyzerType)
        {
            // Counts occurrences of each user term in one document across searchFields, adding
            // matched terms to FoundTerms, which Search must already have set.
            int hits = 0;
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (IndexReader reader = DirectoryReader.Open(directory))
                {
                    //loop over each term the user entered searching for hits
                    foreach (var term in terms)
                    {
                        // Reset per user term. Once a single-word term is counted in one field,
                        // the remaining fields are skipped for that term.
                        bool enough = false;
                        //loop over each field in the user supplied query
                        foreach (var searchField in searchFields)
                        {
                            //If for some reason we have more than a single instanc of the original term in the index, then don't continue looking for multiple hits on the same search term.
                            if (enough)
                                break;

                            // Without a trailing wildcard, the user term itself is the only term
                            // counted.
                            var termsForHighlight = new[] { term };
                            //This is used for wildcards only - create a list of all terms for this field that contain this wildcard search
                            if (term.EndsWith("*") || term.EndsWith("?"))
                            {
                                // Wildcards are recognised only at the end, and a leading + or -
                                // is stripped, e.g. "+rut*" looks for terms starting with "rut".
                                var t = term;
                                if (t.StartsWith("+") || t.StartsWith("-"))
                                {
                                    t = t.Substring(1);
                                }
                                LuceneTermVectorMapper wildCardMapper = new LuceneTermVectorMapper(t.TrimEnd('*', '?'));
                                // Only terms in this document's term vector for the field are
                                // found, e.g. "rut" and "ruthless"; a field without term vectors
                                // yields none.
                                var termsEnum = reader.GetTermVector(doc, searchField)?.GetEnumerator();
                                while (termsEnum != null && termsEnum.MoveNext())
                                {
                                    wildCardMapper.Map(termsEnum.Term.Utf8ToString(), (int)termsEnum.TotalTermFreq, null, null);
                                }
                                termsForHighlight = wildCardMapper.FoundTerms.ToArray();
                            }

                            foreach (var termForHighlight in termsForHighlight)
                            {
                                //The terms returned from the search are the base terms as entered by the user. But when searching for exact searches the exact syntax is returned: " "exact search" "
                                //as a result, these invalid characters get highlighted (the space is actually highlighted)
                                //so we replace all double quotes that might occur (for exact searches)
                                string searchHighlightTerm = termForHighlight.Replace("\"", "");

                                //We need to split the term to search for if the searched term spans multiple terms
                                //depending on the analyzer type we need to split based on whitespace (when using the basic analyzer)
                                //based on all seperators for standard and edge ngram analyzers
                                var searchTerms = CustomSplitter(searchHighlightTerm, analyzerType);
                                // Several words are counted as an exact phrase: slop 0, in order.
                                if (searchTerms.Length > 1)
                                {
                                    //This code will hit the database and evaluate how many times the specified term exists in the specified field of the given doc.
                                    //loop over each of the terms we're searching for
                                    SpanQuery[] clauses = new SpanQuery[searchTerms.Length];
                                    for (int j = 0; j < searchTerms.Length; j++)
                                    {
                                        clauses[j] = new SpanTermQuery(new Term(searchField, searchTerms[j]));
                                    }

                                    try
                                    {
                                        //This code uses spans to query the database looking for the specified terms (as a sequence of terms) in the index
                                        SpanNearQuery snq = new SpanNearQuery(clauses, 0, true);
                                        // Spans run over the whole index, so only matches in doc
                                        // are counted, one hit per phrase occurrence. A failing
                                        // span query adds nothing.
                                        foreach (var leaf in reader.Leaves)
                                        {
                                            var spans = snq.GetSpans(leaf, leaf.AtomicReader.LiveDocs, new Dictionary<Term, TermContext>());

                                            while (spans.MoveNext())
                                            {
                                                if (spans.Doc + leaf.DocBase == doc)
                                                {
                                                    hits++;
                                                    if (!FoundTerms.Contains(termForHighlight))
                                                        FoundTerms.Add(termForHighlight);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        //span query failed - ignore
                                    }
                                }
                                else if (searchTerms.Length == 1)
                                {
                                    //Trigger an indication that we should not continue looking for multiple instances of this term in this particular field.
                                    enough = true;

                                    {
                                        //replace any characters in the search term that might be a lucene query operator.
                                        //this splits them on a space - there may be a better way to do this.
                                        const string QueryOperators = @"\\(\|\+|\-|\!|\(|\)|\:|\^|\[|\]|\{|\}|\~|\*|\?)";
                                        // Removes the backslash from an escaped query operator so
                                        // the raw term is looked up, e.g. "e\-mail" becomes
                                        // "e-mail".
                                        var searchHighlightTermStripped = Regex.Replace(searchTerms[0], QueryOperators, match => match.Value.Length > 1 ? match.Value.Substring(1) : match.Value);

                                        // Exact lookup against the indexed form of the term; a
                                        // match adds its full in-field frequency to hits.
                                        var termDocs = MultiFields.GetTermDocsEnum(reader, MultiFields.GetLiveDocs(reader), searchField, new BytesRef(searchHighlightTermStripped));

                                        //We have a match on this particular search term in this document.
                                        if (termDocs != null && termDocs.Advance(doc) == doc && termDocs.Freq > 0)
                                        {
                                            //We are looking for the document with the ID that matches the designated current document, increment the total hits
                                            hits += termDocs.Freq;
                                            if (!FoundTerms.Contains(termForHighlight))
                                            FoundTerms.Add(termForHighlight);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    reader.Dispose();
                }
            }

            return hits;
        }
        /// <summary>
        /// Re-derives fields, terms and query for every document scored.
        /// </summary>
        protected int GetHitsFromDocument(int doc, string searchTerm, A searchAttributes, Analyzer analyzer)
        {
            var hits = 0;
            var searchFields = GetSearchFields(searchTerm, searchAttributes);
            var searchTerms = GetTerms(searchTerm, searchAttributes);
            Type analyzerType = analyzer.GetType();
            var searchQuery = GetQuery(searchTerm, analyzer, searchAttributes);
            hits = GetHits(doc, searchTerms, searchFields, searchQuery, analyzerType);
            return hits;
        }

        /// <summary>
        /// Given some content, will return the portion of the content that contains the search term.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="searchTerm"></param>
        /// <param name="searchAttributes"></param>
        /// <returns></returns>
        public string GetSnippet(string content, string searchTerm, A searchAttributes, string mixedCaseContent)
        {
            var analyzer = GetSearchAnalyzer(searchTerm, searchAttributes);
            var query = GetQuery(searchTerm, analyzer, searchAttributes);
            var format = new SimpleHTMLFormatter("<span style='font-weight:bold;'>", "</span>");
            // Fragments of about 400 characters; the fallback below cuts to the same length.
            var fragmenter = new SimpleFragmenter(400);
            var scorer = new QueryScorer(query);

            var highlighter = new Highlighter(format, new SimpleHTMLEncoder(), scorer);
            highlighter.TextFragmenter = fragmenter;
            string text;

            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (IndexReader reader = DirectoryReader.Open(directory))
                {
                    // Offsets come from analysing content but are applied to mixedCaseContent, so
                    // both must hold the same text at the same character positions.
                    var tokenStream = analyzer.GetTokenStream("", new StringReader(content));
                    var bestFrag = highlighter.GetBestFragment(tokenStream, mixedCaseContent);

                    //highlighter fails if there are no matches, so we just send the content back as a snippet,
                    //encoded as the highlighted fragments are
                    //this shoud never happen, given that we are already stipulating that queries without results are not returned
                    if (bestFrag == null)
                        bestFrag = highlighter.Encoder.EncodeText(content.Substring(0, content.Length < 400 ? content.Length : 400));

                    text = bestFrag;

                    reader.Dispose();
                }
                directory.Dispose();
            }

            return text;
        }

        #endregion

        /// <summary>
        /// Splits a highlight term the way the given analyzer tokenises it. BasicAnalyzer keeps
        /// TOKEN_CHARS and SpecialCharacterAnalyzer keeps punctuation, e.g. "e-mail me" gives
        /// "e-mail" and "me". Any other analyzer splits on spaces only.
        /// </summary>
        private string[] CustomSplitter(string input, Type analzyerType)
        {
            // A single character is returned unchanged, even if it would otherwise be a separator.
            if (input.Length == 1)
                return new string[] { input };
            List<string> result = new List<string>();
            char[] chars = new char[] { };

            bool basic = false;
            bool sc = false;

            if (analzyerType == typeof(BasicAnalyzer))
            {
                chars = BasicAnalyzer.TOKEN_CHARS;
                basic = true;
            }
            else if (analzyerType == typeof(SpecialCharacterAnalyzer))
            {
                sc = true;
            }
            else
            {
                // Consecutive spaces yield empty entries here.
                return input.Split(' ');
            }

            string term = "";
            foreach (var character in input)
            {
                // && binds before ||, so letters and digits are kept for both analyzers.
                if (basic && chars.Contains(character) || (sc && char.IsPunctuation(character) || char.IsLetterOrDigit(character)))
                {
                    term += character;
                }
                else
                {
                    if (term.Length > 0)
                    {
                        result.Add(term);
                    }

                    term = "";
                }
            }

            if (term.Length > 0)
            {
                result.Add(term);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Adds the supplied <paramref name="indexDirectories"/> to the managed <see cref="LuceneIndex"/>.
        /// </summary>
        /// <param name="indexDirectories"></param>
        /// <param name="maxRamMB"></param>
        public void AddIndexes(IEnumerable<string> indexDirectories, int maxRamMB)
        {
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (Analyzer analyzer = GetIndexAnalzyer())
                {
                    using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
                    {
                        writer.Config.RAMBufferSizeMB = maxRamMB;
                        foreach (var directoryToMerge in indexDirectories)
                        {
                            using (FSDirectory dir = FSDirectory.Open(directoryToMerge))
                            {
                                // Adds the source segments without a final optimise; call Optimize
                                // afterwards to merge them.
                                writer.AddIndexes(dir);
                            }
                        }
                        
                        writer.Dispose();
                    }

                    analyzer.Dispose();
                }

                directory.Dispose();
            }
        }
    }
}
