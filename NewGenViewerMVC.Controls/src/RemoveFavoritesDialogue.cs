/*
 * Lets the user prune a list of favorites. Callers fill it with AddFavoriteItem, passing a title
 * and a binding ID. The list box shows the titles, while currentFavorites holds the binding IDs at
 * matching indices. "Remove Selected" deletes the chosen entries from both lists in step. "Save
 * and Close" raises OnRemoveFavoritesClick with the remaining IDs and titles but does not close
 * the dialog itself. Cancel closes and disposes it without raising the event.
 */
using Melmedex.UI.Toolkit;
using Melmedex.Utilities;
using System.Collections.Generic;
using System.Linq;
using Drawing = Melmedex.UI.Toolkit.Drawing;

namespace NewGenViewerMVC.Controls
{
    public class RemoveFavoritesDialogue : Dialog
    {
        /// <summary>
        /// bindingIDs and favoritesNames arrive as parallel lists of the entries still left after
        /// removals.
        /// </summary>
        public delegate void RemoveFavoritesClick(object sender, List<string> bindingIDs, List<string> favoritesNames);
        public event RemoveFavoritesClick OnRemoveFavoritesClick;

        private ListBox _favBoxItems;
        private Button _removeButton;
        private Button _cancelButton;
        private Button _saveAndCloseButton;
        private TableLayoutPanel _panel;
        private Label _lblRemoveFavs;

        /// <summary>
        /// Index i here is the binding ID of list box item i; every add and remove touches both
        /// lists so this pairing holds.
        /// </summary>
        private List<string> currentFavorites = new List<string>();

        public RemoveFavoritesDialogue()
        {
            this.Text = HelpViewerControlStrings.RemoveBookmarks;

            _panel = new TableLayoutPanel();
            _panel.CellPadding = new Padding(2, 2, 5, 5);

            // Multi-select lets one click of "Remove Selected" delete several entries.
            _favBoxItems = new ListBox { IsMultiSelectable = true};

            MinimumSize = new Drawing.Size(650, 350);

            _removeButton = new Button(HelpViewerControlStrings.RemoveSelected);
            _removeButton.Click += _removeButton_Click;

            _cancelButton = new Button(HelpViewerControlStrings.Cancel);
            _cancelButton.Click += _cancelButton_Click;

            _saveAndCloseButton = new Button(HelpViewerControlStrings.SaveAndClose);
            _saveAndCloseButton.Click += _saveAndCloseButton_Click;

            _lblRemoveFavs = new Label(HelpViewerControlStrings.SelectItemsToRemoveFromBookmarks);

            var newFont = new Drawing.Font(this.Font.FamilyName, 10, Drawing.FontStyle.Bold);
            _lblRemoveFavs.Font = newFont;

            // Layout setup
            _panel.Columns.Add(TableLayoutSizeType.Absolute, 5);
            _panel.Columns.Add(TableLayoutSizeType.Percent, 10);
            _panel.Columns.Add(TableLayoutSizeType.AutoSize, 25);
            _panel.Columns.Add(TableLayoutSizeType.AutoSize, 25);
            _panel.Columns.Add(TableLayoutSizeType.AutoSize, 15);
            _panel.Columns.Add(TableLayoutSizeType.AutoSize, 15);
            _panel.Columns.Add(TableLayoutSizeType.Absolute, 5);

            _panel.Rows.Add(TableLayoutSizeType.Absolute, 10);
            _panel.Rows.Add(TableLayoutSizeType.AutoSize, 5);
            _panel.Rows.Add(TableLayoutSizeType.Percent, 65);
            _panel.Rows.Add(TableLayoutSizeType.AutoSize, 8);
            _panel.Rows.Add(TableLayoutSizeType.AutoSize, 4);
            _panel.Rows.Add(TableLayoutSizeType.AutoSize, 8);
            _panel.Rows.Add(TableLayoutSizeType.Absolute, 5);

            _panel.Controls.Add(_lblRemoveFavs, 1, 1, 1, 5);
            _panel.Controls.Add(_favBoxItems, 2, 1, 1, 5);
            _panel.Controls.Add(_removeButton, 3, 5);
            _panel.Controls.Add(_saveAndCloseButton, 5, 4);
            _panel.Controls.Add(_cancelButton, 5, 5);

            this.Controls.Add(_panel);
        }

        private void _cancelButton_Click(object sender, EventArgs args)
        {
            Close();
            // Disposed right after closing, so this instance is not meant to be shown again after
            // Cancel.
            this.Dispose();
        }

        private void _saveAndCloseButton_Click(object sender, EventArgs args)
        {
            // With no subscriber the click does nothing, and the dialog stays open.
            if (OnRemoveFavoritesClick != null)
            {
                // Passes the live currentFavorites list and a fresh list of the shown titles;
                // after adding A, B and C and removing B, the handler gets [idA, idC] and ["A",
                // "C"].
                OnRemoveFavoritesClick(this, currentFavorites, _favBoxItems.Items.Select(i => i.Text).ToList());
            }
        }

        private void _removeButton_Click(object sender, EventArgs args)
        {
            // When every item is selected, both lists are emptied in one step.
            if (_favBoxItems.SelectedItems.Count.Equals(_favBoxItems.Items.Count))
            {
                _favBoxItems.Items.Clear();
                currentFavorites.Clear();
            }
            
            // Indices are snapshotted with ToList and removed highest first, so earlier removals
            // don't shift later ones. With [a,b,c,d] and 1 and 3 selected, removing 3 then 1
            // leaves [a,c]. Going in ascending order would remove b first and leave index 3 past
            // the end.
            foreach (var i in _favBoxItems.SelectedIndices.OrderByDescending(c => c).ToList())
            {
                _favBoxItems.Items.RemoveAt(i);
                // The same index comes out of the ID list, so titles and IDs stay aligned.
                currentFavorites.RemoveAt(i);
            }
        }

        public void AddFavoriteItem(string title, string bindingID)
        {
            // Appends to both lists together; duplicate titles or IDs are accepted as separate
            // entries.
            var favItem = new ListBoxItem(title);
            _favBoxItems.Items.Add(favItem);
            currentFavorites.Add(bindingID);
        }
    }
}
