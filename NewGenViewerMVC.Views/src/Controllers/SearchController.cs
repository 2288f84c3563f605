/*
 * Runs full-text searches for the viewer and shows the results in a new search tab. Search is the
 * main path: it calls the search model, records the term in a history of up to ten entries, and on
 * an empty first attempt can offer spelling corrections before any tab is built. The result
 * browser it creates calls back into this controller for snippets, selection, context messages and
 * filtering. All of these share one search model, so each call replaces the model's current
 * SearchResults.
 */
using Melmedex.UI.Toolkit;
using Lucene.Net.Search;
using NewGenViewer.Search;
using NewGenViewerMVC.Controls;
using NewGenViewerMVC.Models;
using System;
using System.Collections.Generic;
using System.Linq;


namespace NewGenViewerMVC.Views.Controllers
{
    public class SearchController : IController
    {
        /// <summary>
        /// Holds the search history with the oldest entry first and the newest last, capped at ten
        /// by AddSearchTerm.
        /// </summary>
        private List<string> previousSearchTerms = new List<string>();
        private SearchModel searchModel;
        private WindowController windowController;
        /// <summary>
        /// Set to false after one empty search that offered corrections, so the next empty search
        /// builds a result tab instead of offering corrections again.
        /// </summary>
        private bool firstSearchTry = true;
        /// <summary>
        /// Returns a new array on each read, so callers cannot change the history list.
        /// </summary>
        public string[] SearchHistory { get { return previousSearchTerms.ToArray(); } }

        /// <summary>
        /// Maps a result's file location to the path used for snippet lookup;
        /// browser_SnippetRequested calls it only when a handler is attached.
        /// </summary>
        public delegate String GetBindingIDRequested(String fileLocation);
        public event GetBindingIDRequested OnGetBindingIDRequested;
        public delegate void SearchResultContextChanged(string contextMessage);
        public event SearchResultContextChanged OnSearchResultContextChanged;

        /// <summary>
        /// Passed on to every SearchResultBrowser this controller creates.
        /// </summary>
        string language = "en-us";
        public SearchController(SearchModel searchModel, WindowController windowController, string _language)
        {
            this.language = _language;
            this.searchModel = searchModel;
            this.windowController = windowController;
        }
        /// <summary>
        /// The window is disabled and the wait cursor is shown until the end of the method,
        /// including the early return.
        /// </summary>
        public void Search(string searchTerm, SearchSettings searchSettings, bool searchInResult = false)
        {
            Cursor.Current = Cursors.Wait;
            windowController.DisableWindow();

            SearchSettings modelSettings = new SearchSettings();
            bool getSearchSettings = true;
            try
            {
                if (searchInResult)
                {
                    // Search-in-results joins the previous term and the new one with a space, so
                    // "heart" then "valve" runs the query "heart valve".
                    searchModel.Search(searchSettings.SearchTerm + " " + searchTerm, searchSettings.CaseSensitive,
                         searchSettings.SearchInTitles, searchSettings.MatchWholeWordsOnly, searchSettings.FilteredPhysics,
                         searchSettings.FilteredTopics, searchSettings.FilteredBooks);
                    AddSearchTerm(searchSettings.SearchTerm + " " + searchTerm);
                    // A new settings object is built here so the combined term does not change the
                    // searchSettings passed in, which the browser still reads for LastSearchTerm.
                    modelSettings = new SearchSettings()
                    {
                        SearchTerm = searchSettings.SearchTerm + " " + searchTerm,
                        CaseSensitive = searchSettings.CaseSensitive,
                        SearchInTitles = searchSettings.SearchInTitles,
                        MatchWholeWordsOnly = searchSettings.MatchWholeWordsOnly,
                        FilteredPhysics = searchSettings.FilteredPhysics,
                        FilteredTopics = searchSettings.FilteredTopics,
                        FilteredBooks = searchSettings.FilteredBooks,
                        AutoCompleteOn = searchSettings.AutoCompleteOn
                    };

                }
                else
                {
                    searchModel.Search(searchTerm, searchSettings.CaseSensitive,
                        searchSettings.SearchInTitles, searchSettings.MatchWholeWordsOnly, searchSettings.FilteredPhysics,
                        searchSettings.FilteredTopics, searchSettings.FilteredBooks);
                    AddSearchTerm(searchTerm);
                    modelSettings = searchSettings;
                    modelSettings.SearchTerm = searchTerm;
                }
            }
            catch (BooleanQuery.TooManyClausesException)
            {
                getSearchSettings = false;
                windowController.EnableWindow();
                Cursor.Current = Cursors.Default;
                return;
            }
            // Corrections are offered only for a normal search that returns nothing and only when
            // firstSearchTry is still set.
            if (searchModel.SearchResults.Any() == false && firstSearchTry && !searchInResult)
            {
                firstSearchTry = false;
                windowController.ShowSearchTab(modelSettings.SearchTerm);

                Dictionary<string, List<string>> possibleCorrections = searchModel.GetAutoCorrectionWords(modelSettings.SearchTerm);
                // A correction counts only when a word has suggestions and its first suggestion
                // differs from the word itself; otherwise an empty result tab is still shown.
                if (possibleCorrections.Where(cor => cor.Value.Count > 0 && !cor.Value[0].Equals(cor.Key))
                    .Select(cor => cor).Any())
                {
                    windowController.AutoCorrect(possibleCorrections);
                    getSearchSettings = false;
                }


            }
            if (getSearchSettings)
            {
                // Resetting the flag here means one empty search after a shown result can again
                // trigger corrections.
                firstSearchTry = true;

                DynamicSettings dynamicSettings = new DynamicSettings();
                SearchResultBrowser browser = new SearchResultBrowser(searchModel.SearchResults, modelSettings,
                dynamicSettings.JavaScriptRoot, dynamicSettings.GraphicsPath, language)
                {
                    SearchSettings = modelSettings
                };

                // The browser calls these handlers for later actions, so the controller stays
                // referenced for as long as the browser is.
                browser.SearchResultsSelected += new SearchResultBrowser.OnSearchResultSelected(browser_SearchResultsSelected);
                browser.SnippetRequested += new SearchResultBrowser.OnSnippetRequested(browser_SnippetRequested);
                browser.ContextChanged += new SearchResultBrowser.OnContextChanged(browser_ContextChanged);
                browser.RequsetFilter += new SearchResultBrowser.OnRequestFilter(browser_RequsetFilter);

                // Lets the browser show the base term and the refining term separately.
                if (searchInResult)
                {
                    browser.LastSearchTerm = searchSettings.SearchTerm;
                    browser.SearchInResultsTerm = searchTerm;
                }

                browser.GenerateResultsHtml();

                windowController.AddSearchTab(browser);
                windowController.UpdateSearchSettings(modelSettings);
            }
            windowController.EnableWindow();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Generates a boolean query from simple text
        /// </summary>
        /// <param name="all">all words must</param>
        /// <param name="any">any words</param>
        /// <param name="none">none words</param>
        /// <returns></returns>
        public string GenerateBooleanQueryFromSimpleText(string all, string any, string none)
        {
            return searchModel.GenerateBooleanQueryFromSimpleText(all, any, none);
        }

        /// <summary>
        /// Gets a bunch of suggestions based on search term similarity.
        /// </summary>
        /// <param name="text">term</param>
        /// <returns></returns>
        public List<string> GetSearchSuggestions(string text)
        {
            // less than 3 characters isn't very accurate
            if (text.Split(' ').Last().Length > 2)
            {
                // Applies only when the last space-separated word is at least three characters;
                // "heart va" gives an empty list.
                return searchModel.GetSimilarWords(text);
            }
            return new List<string>();
        }

        private void AddSearchTerm(string term)
        {
            // Removing every existing copy and then appending moves a repeated term to the newest
            // position instead of storing it twice.
            while (!string.IsNullOrEmpty(term) && previousSearchTerms.Contains(term))
                previousSearchTerms.Remove(term);
            if (!string.IsNullOrEmpty(term))
                previousSearchTerms.Add(term);
            // Drops the oldest entries from the front; adding an eleventh term removes the one at
            // index 0.
            while (previousSearchTerms.Count > 10)
                previousSearchTerms.RemoveAt(0);
        }

        private String browser_SnippetRequested(object sender, SearchInfo e)
        {
            // Video results have no text snippet, so an empty string is returned without asking
            // the model.
            if (e.Path.EndsWith(".mp4"))
            {
                return "";
            }


            /*when calling a snippet request, the fileLocation will not have the correct
             * location and may have an incorrect ref*pdf.htm reference
             * We get the correct reference here.
             */
            if (OnGetBindingIDRequested != null)
            {
                // Overwrites the path on the SearchInfo that was passed in before it reaches
                // GetSnippet.
                e.Path = OnGetBindingIDRequested(e.Path);
            }
            return searchModel.GetSnippet(e);
        }

        private void browser_ContextChanged(object sender, string contextMessage)
        {
            if (OnSearchResultContextChanged != null)
                OnSearchResultContextChanged(contextMessage);
        }

        private void browser_SearchResultsSelected(object sender, SearchInfo searchInfo)
        {
            // A null selection is ignored; otherwise the document opens in a new tab with the
            // search terms for highlighting.
            if (searchInfo != null)
                windowController.CreateNewTab(searchInfo.Path, searchInfo.Title, searchInfo.SearchTerms, searchInfo.WholeWordsOnly);
        }

        /// <summary>
        /// Reruns the search on the shared model without touching the history, cursor or window
        /// state, and returns the model's new results.
        /// </summary>
        private IEnumerable<SearchInfo> browser_RequsetFilter(object sender, string searchTerm, SearchSettings settings)
        {
            searchModel.Search(searchTerm, settings.CaseSensitive,
                         settings.SearchInTitles, settings.MatchWholeWordsOnly, settings.FilteredPhysics,
                         settings.FilteredTopics, settings.FilteredBooks);
            return searchModel.SearchResults;
        }

    }
}
