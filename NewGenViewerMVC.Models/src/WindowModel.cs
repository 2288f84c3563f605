/*
 * Tracks recently visited pages, newest first, capped at MaximumHistoryPages entries.
 */
using System.Collections.Generic;

namespace NewGenViewerMVC.Models
{
    public class WindowModel
    {
        private List<string> pages;
        private int maximumHistoryPages = 10;

        public WindowModel()
        {
            pages = new List<string>();
        }

        public void AddHistoryPage(string page)
        {
            pages.Insert(0, page);
            // The new page is at index 0, so any match further down is an older visit and is
            // removed. For [B, A], adding A gives [A, B, A] and then [A, B].
            int previousIndex = pages.LastIndexOf(page);
            if (previousIndex > 0)
            {
                pages.RemoveAt(previousIndex);
            }
            // Only the entry at the cap index is removed, so each call trims at most one item.
            if (pages.Count > maximumHistoryPages)
            {
                pages.RemoveAt(maximumHistoryPages);
            }
        }

        public int MaximumHistoryPages
        {
            get
            {
                return maximumHistoryPages;
            }
            set
            {
                maximumHistoryPages = value;
            }
        }

        public IEnumerable<string> GetHistoryEnumerator()
        {
            foreach (string page in pages)
            {
                yield return page;
            }
        }
    }
}
