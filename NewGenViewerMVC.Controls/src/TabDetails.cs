namespace NewGenViewerMVC.Controls
{
    using System.Collections.Generic;
    using HelpViewer.Lib;

    /// <summary>
    /// Holds the navigation and search highlight state of a tab.
    /// </summary>
    public class TabDetails
    {

        /// <summary>
        /// Maximum highlight count
        /// </summary>
        public int MaxHighlightTerms;

        /// <summary>
        /// Current Highlight count
        /// </summary>
        public int CurrentHighlightTerms;

        /// <summary>
        /// Searched terms
        /// </summary>
        public List<string> SearchTerms;

        /// <summary>
        /// Foward bindings for the listview click event
        /// </summary>
        public TreeViewBinding ForwardBinding;

        /// <summary>
        /// Backward bindings for the listview click event
        /// </summary>
        public TreeViewBinding BackwardBinding;

        /// <summary>
        /// Page current location
        /// </summary>
        public string PageLocation;

        /// <summary>
        /// Creates a new instance for TabDetail
        /// </summary>
        public TabDetails()
        {
        }
    }
}
