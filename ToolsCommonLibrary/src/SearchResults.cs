/*
 * Abstract base for search results: subclasses implement LoadResults to fill the public DataSet
 * and the protected count, and Count reports that count.
 */
using System.Data;

namespace ToolsCommonLibrary {

    /// <summary>SearchResults provides access to search data.</summary>
    public abstract class SearchResults
    {
        /// <summary>
        /// Count returns only this field, not rows in m_data, so it stays 0 until a subclass sets
        /// it.
        /// </summary>
        protected int nResults;

        public string SearchCriteria;

        public DataSet m_data;

        public SearchResults()
        {
            m_data = null;
            nResults = 0;
        }

        public abstract void LoadResults();

        public int Count 
        {
            get{return nResults;}
        }
    }
}
