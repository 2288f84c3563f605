/*
 * Keeps one tab's page history as a list of page IDs with a cursor, plus per-tab display and
 * highlight settings held as plain properties. AddHistoryPage appends at the cursor, MovePrev and
 * MoveNext shift it, and Prev, Current and Next read around it without moving it.
 */
using System.Collections.Generic;
using System.Dynamic;
using HelpViewer.Lib;
namespace NewGenViewerMVC.Models
{
    public class HtmlTabsModel
    {
        private List<string> _history;
        /// <summary>
        /// Index of the current page in _history; it is -1 only while the history is empty, and
        /// after that it stays between 0 and Count - 1.
        /// </summary>
        private int _historyLocation = -1;

        public HtmlTabsModel()
        {
            _history = new List<string>();
            MaxHighlightTerms = -1;
            CurrentHighlightTerm = -1;
            SearchTerms = new List<string>();
        }

        public void AddHistoryPage(string currentPageID)
        {
            //Remove all forward history that is after the _historyLocation
            if (HasNext)
            {
                // Drops every entry after the cursor. Example: with history A, B, C and the cursor
                // at 0, adding D removes B and C, leaving A, D with the cursor at 1.
                _history.RemoveRange(_historyLocation + 1, _history.Count - _historyLocation - 1);
            }
            _history.Add(currentPageID);
            _historyLocation = _history.Count - 1;
        }

        public void MovePrev()
        {
            if (HasPrev)
            {
                _historyLocation--;
            }
        }

        public void MoveNext()
        {
            if (HasNext)
            {
                _historyLocation++;
            }
        }

        public string Prev
        {
            get
            {
                if (HasPrev)
                {
                    return _history[_historyLocation - 1];
                }
                return null;
            }
        }

        public string Current
        {
            get {
                if (_historyLocation == -1)
                {
                    return null;
                }
                else
                {
                    return _history[_historyLocation];
                }
            }
        }

        public string Next
        {
            get
            {
                if (HasNext)
                {
                    return _history[_historyLocation + 1];
                }
                return null;
            }
        }

        public bool HasNext
        {
            get
            {
                // True when entries exist after the cursor; on an empty history -1 < -1 fails, so
                // it is false.
                return _historyLocation < _history.Count - 1;
            }
        }

        public bool HasPrev
        {
            get
            {
                // Requires the cursor to be past the first entry, so the first page has no
                // previous page, and an empty history (-1) reports false as well.
                return _historyLocation > 0;
            }
        }

        public int Count
        {
            get
            {
                return _history.Count;
            }
        }
        public List<string> HighlightTerms { get; set; }

        public bool HighlightWholeWordsOnly { get; set; }

        public int MaxHighlightTerms { get; set; }

        public int CurrentHighlightTerm { get; set; }

        public List<string> SearchTerms { get; set; }

        public string BackgroundColor { get; set; }

        public string WatermarkImage { get; set; }

        public TreeViewBinding ForwardBinding { get; set; }

        public TreeViewBinding BackwardBinding { get; set; }
    }
}
