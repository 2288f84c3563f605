using NewGenViewerMVC.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewGenViewerMVC.Models.Settings
{
    /// <summary>
    /// Stores the recent-search list and a default search configuration in SearchSettings.xml. The
    /// history is kept as an array with the newest entry first and at most five entries.
    /// LastSearchSettings reads the head of that list and writes through SearchHistory.
    /// </summary>
    public class SearchSettingsModel : SettingsModel
    {
        public SearchSettingsModel(string version)
        {
            this.fileName = "SearchSettings.xml";
            this.version = version;
            LoadSettings();
        }

        /// <summary>
        /// The getter returns a new list on each read, so edits to it are kept only when the list
        /// is assigned back through the setter.
        /// </summary>
        public List<SearchSettings> SearchHistory
        {
            get
            {
                if(this.Settings.ContainsKey("searchHistory"))
                {
                    return new List<SearchSettings>((SearchSettings[])this.Settings["searchHistory"]);
                }
                else
                {
                    return new List<SearchSettings>();
                }
            }
            set
            {
                this.Settings["searchHistory"] = value.ToArray();
            }
        }

        public SearchSettings DefaultSearchSettings
        {
            get { 
                if(this.Settings.ContainsKey("defaultSearchSettings"))
                {
                    return (SearchSettings) this.Settings["defaultSearchSettings"];
                }
                else
                {
                    return new SearchSettings();
                }
            }
            set { this.Settings["defaultSearchSettings"] = value; }
        }

        public SearchSettings LastSearchSettings
        {
            get
            {
                return SearchHistory.Count > 0 ? SearchHistory[0] : new SearchSettings() ;
            }
            set
            {
                List<SearchSettings> history = SearchHistory;
                // A term already in the history, compared case-sensitively, is not added again and
                // stays where it is, so it does not move to the front. For example, five entries
                // plus a new term make six, and GetRange keeps the first five, dropping the
                // oldest.
                if(!history.Any(s => s.SearchTerm.Equals(value.SearchTerm, StringComparison.InvariantCulture)))
                {
                    history.Insert(0, value);
                }
                if(history.Count > 5)
                {
                    history = history.GetRange(0, 5);
                }
                SearchHistory = history;
            }
        }
    }
}
