/*
 * Builds a separate suggestion index from the terms of one field of an existing index and answers
 * prefix lookups against it. BuildAutoCompleteForIndex reads every distinct term of that field and
 * writes one document per term. Each document holds the lowercased term as stored text, the same
 * term split into edge n-grams, and how many source documents contain it. GetSuggestions matches
 * typed input against the n-grams and returns the stored terms. Each method opens and closes its
 * own directory, reader or writer on every call.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using LuceneIndex.Analyzers;
using SpellChecker.Net.Search.Spell;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LuceneIndex
{
    /// <summary>
    /// Handles creating and managing access to an AutoComplete index.
    /// </summary>
    public class AutoCompleteIndex : Index
    {
        private LuceneVersion luceneVersion;
        /// <summary>
        /// Field names of the suggestion documents: the stored original term, its analyzed
        /// prefixes, and the document frequency used for ordering.
        /// </summary>
        private readonly string SOURCE_TERM = "SOURCE";
        private readonly string GRAMMED_WORDS = "WORDS";
        private readonly string COUNT = "COUNT";

        public AutoCompleteIndex(string indexDirectory, LuceneVersion version)
        {
            IndexDirectory = indexDirectory;
            luceneVersion = version;
        }

        /// <summary>
        /// Uses the specified <paramref name="directoryToIndex"/> to find the number of hits for each term in the specified <paramref name="fieldToIndex"/>.
        /// </summary>
        /// <param name="directoryToIndex"></param>
        /// <param name="fieldToIndex"></param>
        /// <param name="maxRamMB"></param>
        public void BuildAutoCompleteForIndex(string directoryToIndex, string fieldToIndex, int maxRamMB)
        {
            // Per the base class, a directory counts as valid when it exists and holds at least
            // one file; otherwise an ArgumentException is thrown before anything is opened.
            if (!IsIndexValid(directoryToIndex))
            {
                throw new ArgumentException("The specified directoryToIndex does not contain a valid index");
            }

            using (FSDirectory sourceIndex = FSDirectory.Open(directoryToIndex))
            {
                using (IndexReader reader = DirectoryReader.Open(sourceIndex))
                {
                    using (FSDirectory indexDirectory = FSDirectory.Open(IndexDirectory))
                    {
                        using (var analyzer = new AutoCompleteAnalyzer(luceneVersion))
                        {
                            // CREATE replaces any earlier suggestion index, so each build starts
                            // empty; the high merge factor lets segments pile up during the bulk
                            // load until the final single-segment merge.
                            using (var writer = new IndexWriter(indexDirectory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer) { OpenMode = OpenMode.CREATE, MergePolicy = new LogByteSizeMergePolicy { MergeFactor = 300 } }))
                            {
                                writer.Config.RAMBufferSizeMB = maxRamMB;
                                // Yields each distinct term indexed in fieldToIndex of the source
                                // index.
                                var dictionary = new LuceneDictionary(reader, fieldToIndex);

                                foreach (string word in dictionary)
                                {
                                    // Terms under three characters, such as "go", never become
                                    // suggestions.
                                    if (word.Length >= 3)
                                    {
                                        var lowercaseWord = word.ToLower();
                                        int docFreq = reader.DocFreq(new Term(fieldToIndex, lowercaseWord));
                                        var document = new Document();
                                        document.Add(new Field(SOURCE_TERM, lowercaseWord, Field.Store.YES, Field.Index.NOT_ANALYZED));
                                        // Only this field goes through AutoCompleteAnalyzer;
                                        // "london" is indexed as l, lo, lon, lond, londo, london,
                                        // so any typed prefix of it matches.
                                        document.Add(new Field(GRAMMED_WORDS, lowercaseWord, Field.Store.YES, Field.Index.ANALYZED));
                                        // Indexed but not stored, since it is only read for
                                        // sorting.
                                        document.Add(new Field(COUNT, docFreq.ToString(), Field.Store.NO, Field.Index.NOT_ANALYZED));
                                        writer.AddDocument(document);
                                    }
                                }

                                writer.ForceMerge(1);
                                writer.Dispose();
                            }
                            
                            analyzer.Dispose();
                        }
                        
                        indexDirectory.Dispose();
                    }
                    reader.Dispose();
                }
                sourceIndex.Dispose();
            }
        }

        /// <summary>
        /// Gets an IEnumerable of suggested terms for the specified <paramref name="term"/> in the index.
        /// </summary>
        /// <param name="term"></param>
        /// <param name="maxResults"></param>
        /// <returns></returns>
        public IEnumerable<string> GetSuggestions(string term, int maxResults)
        {
            if (!IsIndexValid())
                return new string[] { };

            string[] terms;
            using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
            {
                using (IndexReader reader = DirectoryReader.Open(directory))
                {
                    var searcher = new IndexSearcher(reader);
                    // The input is not analyzed, so its lowercased form must equal one indexed
                    // prefix exactly: "Lon" finds "london", while input longer than 20 characters
                    // matches nothing.
                    var query = new TermQuery(new Term(GRAMMED_WORDS, term.ToLower()));
                    // Most frequent words first: COUNT is read as a number, highest first.
                    var orderBy = new Sort(new SortField(COUNT, SortFieldType.INT32, true));
                    var topFilterResults = searcher.Search(query, null, maxResults, orderBy);

                    // ToArray runs the lazy Select before the reader is disposed, since loading
                    // stored fields needs an open reader.
                    terms = topFilterResults.ScoreDocs.Select(doc => reader.Document(doc.Doc).Get(SOURCE_TERM)).ToArray();
                    reader.Dispose();
                }

                directory.Dispose();
            }

            return terms;
        }

        /// <summary>
        /// Clears the entire lucene index - clears all data in the directory only
        /// </summary>
        public bool ClearLuceneIndex()
        {
            // Any failure while opening or clearing is reported as false rather than thrown.
            try
            {
                using (FSDirectory directory = FSDirectory.Open(IndexDirectory))
                {
                    using (var analyzer = new AutoCompleteAnalyzer(luceneVersion))
                    {
                        using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer) { MergePolicy = new LogByteSizeMergePolicy { MergeFactor = 300 } }))
                        {
                            // Removes every suggestion document but leaves the index files in
                            // place, so the directory still passes the validity check and
                            // GetSuggestions then finds no hits.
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
    }
}
