using Melmedex.UI.Toolkit;
using System.Collections.Generic;
using System.Linq;

namespace HelpViewer.ToolkitExtensions
{
    public class HelpViewerToolBarComboBox : ToolBarComboBox
    {
        /// <summary>
        /// History kept apart from the combo's own items, so it can hold entries never shown in the
        /// list.
        /// </summary>
        List<string> historyCollection = new List<string>();

        public void DeleteAllItems()
        {
            // first clear your custom history collection
            historyCollection.Clear();
            // then clear toolbar combobox
            for (int i = Count - 1; i >= 0; i--)
            {
                DeleteItemAt(i);
            }
        }

        public List<string> getComboItems()
        {
            // Returns the live list, so callers' changes alter the history itself.
            return historyCollection;
        }

        public void AddItems(string[] items)
        {
            historyCollection.AddRange(items);
            // comboBox.AddItems modifies the order of Items and we should put the oldest item first
            foreach (string item in items.Reverse())
            {
                AddItem(item);
            }
        }

        public void AddHistoryItem(string item)
        {
            // Only recorded in history; the visible combo items are not updated.
            historyCollection.Add(item);
        }
    }
}
