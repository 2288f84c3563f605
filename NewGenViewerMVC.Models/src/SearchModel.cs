/*
 * Wraps the help content's search services: a full-text engine, autocomplete and spell-check
 * suggesters, and a synonyms table, all read from under TOCModel.BASE_HELP_PATH. The constructor
 * and UpdateLocations build these from that base path, so UpdateLocations is needed after the base
 * path changes. Search rewrites the query through the synonyms, runs the engine and keeps the hits
 * for SearchResults. GetSnippet later reloads a hit's page to cut an excerpt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HelpViewer.Lib;
using System.IO;
using System.Text.RegularExpressions;


namespace NewGenViewerMVC.Models
{
    public class SearchModel
    {
        NewGenViewer.Search.SearchEngine srchEngine;
        NewGenViewer.Search.AutoCompleteSuggestions suggestions;
        NewGenViewer.Search.SpellCheckerSuggestions spellChecker;
        /// <summary>
        /// Results of the last Search call; null until Search first runs, and an empty list after
        /// an empty query or a failed search.
        /// </summary>
        List<NewGenViewer.Search.SearchInfo> searchInfo;

        string indexLocation;
        string spellCheckLocation;
        string autoCompleteLocation;
        string synonymsLocation;
        Dictionary<string, string> _synonyms;

        public SearchModel()
        {
            indexLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "LuceneIndex";
            spellCheckLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "SpellCheckerIndex";
            autoCompleteLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "AutoCompleteIndex";
            synonymsLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "synonyms.dat";
            srchEngine = new NewGenViewer.Search.SearchEngine(indexLocation, TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "help");
            srchEngine.OnCreateAbsolutePath += srchEngine_OnCreateAbsolutePath;
            suggestions = new NewGenViewer.Search.AutoCompleteSuggestions(autoCompleteLocation);
            spellChecker = new NewGenViewer.Search.SpellCheckerSuggestions(spellCheckLocation);
            _synonyms = Synonyms.GetSynonyms(synonymsLocation);
        }

        /// <summary>
        /// Handler for the engine's OnCreateAbsolutePath event; it prefixes the relative path with
        /// "help/", always using a forward slash.
        /// </summary>
        string srchEngine_OnCreateAbsolutePath(string relPath)
        {
            return "help/" + relPath;
        }

        /// <summary>
        /// Rebuilds every path, the engine with its event handler, both suggesters and the synonyms
        /// table from the current base path; results already in searchInfo are left as they are.
        /// </summary>
        public void UpdateLocations()
        {
            indexLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "LuceneIndex";
            spellCheckLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "SpellCheckerIndex";
            autoCompleteLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "AutoCompleteIndex";
            synonymsLocation = TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "synonyms.dat";
            srchEngine = new NewGenViewer.Search.SearchEngine(indexLocation, TOCModel.BASE_HELP_PATH + Path.DirectorySeparatorChar + "help");
            srchEngine.OnCreateAbsolutePath += srchEngine_OnCreateAbsolutePath;
            suggestions = new NewGenViewer.Search.AutoCompleteSuggestions(autoCompleteLocation);
            spellChecker = new NewGenViewer.Search.SpellCheckerSuggestions(spellCheckLocation);
            _synonyms = Synonyms.GetSynonyms(synonymsLocation);
        }

        public void Search(string searchTerm, bool CaseSensitive, bool searchInTitles, bool matchWholeWordsOnly, IEnumerable<string> filteredPhysics, IEnumerable<string> filteredTopics, Dictionary<string, List<string>> filteredBooks)
        {
            // The query is rewritten first, so the engine receives synonym groups in place of the
            // typed words.
            searchTerm = FixSynonyms(searchTerm);
            searchInfo = new List<NewGenViewer.Search.SearchInfo>();

            if (String.IsNullOrEmpty(searchTerm))
                return;

            try
            {
                searchInfo = srchEngine.Search(searchTerm, CaseSensitive, searchInTitles, matchWholeWordsOnly, filteredPhysics, filteredTopics, filteredBooks);
            }
            catch (Exception)
            {
                searchInfo = new List<NewGenViewer.Search.SearchInfo>();
            }
        }

        /// <summary>
        /// Splits on single spaces. For each non-empty word, it looks for a synonyms entry whose
        /// comma-separated key contains the lowercased word and replaces the word with that entry's
        /// query group. Example: with the line "car,auto" loaded, "red Car" becomes "red +( car or
        /// auto )". Empty pieces from repeated spaces are kept, so the spacing survives the join.
        /// </summary>
        string FixSynonyms(string term)
        {
            string[] words = term.Split(new char[] { ' ' });
            for (int i = 0; i < words.Length; i++)
            {
                string term1 = words[i];
                if (term1.Length == 0)
                    continue;
                IEnumerable<string> lookUpSynonyms = _synonyms.Where(s => s.Key.Split(new char[] { ',' }).Any(spliterm => spliterm.Equals(term1.ToLower()))).Select(s => s.Value);
                if (lookUpSynonyms.Any())
                {
                    // Only this whole word is swapped; other words and earlier groups stay as they
                    // are.
                    words[i] = lookUpSynonyms.First();
                }
            }
            return string.Join(" ", words);
        }

        public IEnumerable<NewGenViewer.Search.SearchInfo> SearchResults
        {
            get
            {
                return searchInfo;
            }
        }

        /// <summary>
        /// Asks the autocomplete index for words similar to the last space-separated word, passing
        /// 5. It keeps only suggestions made of ASCII letters, digits and spaces, and returns each
        /// one with everything before that word unchanged. Example: "open fil" with the suggestion
        /// "file" gives "open file".
        /// </summary>
        public List<string> GetSimilarWords(string searchTerm)
        {
            string searchWord = searchTerm.Split(' ').Last();
            List<string> synonyms = new List<string>();
            foreach (string term in suggestions.getSimilarWords(searchWord, 5))
            {
                if (!Regex.IsMatch(term, "[^A-Za-z0-9 ]"))
                {
                    // LastIndexOf finds the final occurrence, which is where the last word sits,
                    // so an earlier identical word is left alone.
                    int start = searchTerm.LastIndexOf(searchWord, StringComparison.Ordinal);
                    synonyms.Add(searchTerm.Substring(0, start) + term);
                }
            }
            return synonyms;
        }

        /// <summary>
        /// For each distinct space-separated term, returns the spell checker's suggestions when the
        /// first suggestion differs from the term as typed. Quotes are stripped only for the
        /// lookup, so the dictionary key keeps them.
        /// </summary>
        public Dictionary<string, List<string>> GetAutoCorrectionWords(string searchTerm)
        {
            string[] terms = searchTerm.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, List<string>> words = new Dictionary<string, List<string>>();
            foreach (string term in terms)
            {
                string termStripped = term.Replace("\"", "");
                List<string> l = spellChecker.getSimilarWords(termStripped, 5);
                if (l.Count > 0 && l[0] != term)
                {
                    if (!words.ContainsKey(term))
                    {
                        words.Add(term, l);
                    }
                }
            }
            return words;
        }

        public string GenerateBooleanQueryFromSimpleText(string all, string any, string none)
        {
            return srchEngine.GenerateBooleanQueryFromSimpleText(all, any, none);
        }

        public bool SearchIndexDirectoryExists
        {
            get
            {
                return Directory.Exists(indexLocation);
            }
        }

        public string GetSnippet(NewGenViewer.Search.SearchInfo info)
        {
            // Rebuilds a HelpFile from the stored hit fields and reloads its text from disk, so
            // the snippet reflects the file's current content.
            HelpFile hp = new HelpFile(info.Path, info.Title, info.Chapter, null, info.TopicName, info.BookName, info.Breadcrumb, "",info.LongTitle);
            hp.RefreshContentFromFile(TOCModel.BASE_HELP_PATH);
            string content = "";
            // Case-insensitive hits are matched against the lowercased text; the original text is
            // passed as the last argument as well.
            if(info.CaseSensitive)
            {
                content = hp.Content;
            }
            else
            {
                content = hp.Content_LowerCase;
            }
            return srchEngine.GetSnippet(content, info.SearchString, info.CaseSensitive, info.SearchInTitlesOnly, info.WholeWordsOnly, hp.Content);
        }
    }
}
