/*
 * Pairs a search text box with a titled suggestion list that stays hidden until PopulateListBox
 * fills it in AutoComplete or DidYouMean mode. Keys pressed in the text box drive it: Up and Down
 * move the single selection, Enter raises EnterPressed, and any other key raises
 * SearchTextChanged. Each selection change rewrites the text box from the chosen entry, so arrow
 * navigation previews suggestions in place. Showing or hiding the list raises RefreshExternalSize,
 * so the host can re-lay itself out using GetHeightCorrection.
 */
using System;
using System.Collections.Generic;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;

namespace NewGenViewerMVC.Controls
{
	public sealed class SearchBox : TableLayoutPanel
	{
		private TextBox txtBox;
		private ListBox listBox;
		private Label lblListBoxTitle;
		/// <summary>
		/// Set only when PopulateListBox enters DidYouMean mode: the text at that moment and the
		/// word the suggestions replace.
		/// </summary>
		private string searchTextBeforeDidYouMean, didYouMeanOriginalValue;

		public SearchBox()
		{
			txtBox = new TextBox();
            listBox = new ListBox() { Visible = false, IsMultiSelectable = false };
            lblListBoxTitle = new Label() { Visible = false };

            listBox.SelectionChanged += listBox_SelectionChanged;
            txtBox.KeyUp += txtBox_KeyUp;

            Columns.Add(TableLayoutSizeType.Percent, 100);

            Controls.Add(txtBox, 0, 0);
            Controls.Add(lblListBoxTitle, 1, 0);
            Controls.Add(listBox, 2, 0);

            // Focus given to the panel is passed on to the text box.
            GotFocus += delegate
            {
                txtBox.Focus();
            };
        }

        private void txtBox_KeyUp(object sender, KeyEventArgs args)
        {
            if (args.KeyCode == Keys.Down)
            {
                if (listBox.Visible && listBox.Items.Count > 0)
                {
                    // With nothing selected, Down picks the first entry, otherwise the next one.
                    // At the end it reselects the last entry, so with 3 entries and index 2
                    // selected, the selection stays at 2.
                    if (listBox.SelectedIndices.Count == 0 && listBox.Items.Count > 0)
                    {
                        listBox.SelectIndices(new int[] { 0 });
                    }
                    else if (listBox.SelectedIndices.Count > 0 && listBox.SelectedIndices[0] < listBox.Items.Count - 1)
                        listBox.SelectIndices(new int[] { listBox.SelectedIndices[0] + 1 });
                    else
                        listBox.SelectIndices(new int[] { listBox.Items.Count - 1 });
                }
            }
            else if (args.KeyCode == Keys.Up)
            {
                // Up does nothing when there is no selection or the first entry is already
                // selected.
                if (listBox.Visible && listBox.Items.Count > 0 && listBox.SelectedIndices.Count > 0
                    && listBox.SelectedIndices[0] != 0)
                    listBox.SelectIndices(new int[] { listBox.SelectedIndices[0] - 1 });
            }
            else if (args.KeyCode == Keys.Enter)
            {
                if (EnterPressed != null)
                {
                    EnterPressed();
                }
            }
            else
            {
                // This is raised for every other key, including ones such as Left that leave the
                // text unchanged.
                if (SearchTextChanged != null)
                {
                    SearchTextChanged(SearchText);
                }
            }
        }

        private void listBox_SelectionChanged(object sender, ListBoxSelectionChangedEventArgs args)
        {
            if (args.SelectedIndices.Count > 0)
            {
                ListBoxItemSelected();
            }
        }

        private void ListBoxItemSelected()
        {
            switch (currentMode)
            {
                case SearchBoxModes.AutoComplete:
                    txtBox.Text = listBox.SelectedItems[0].Text;
                    break;

                case SearchBoxModes.DidYouMean:
                    // Replaces every occurrence of the original word in the text captured at
                    // populate time, so "prnt setup" with original "prnt" and choice "print"
                    // becomes "print setup". Anything typed since then is discarded.
                    txtBox.Text = searchTextBeforeDidYouMean.Replace(didYouMeanOriginalValue, listBox.SelectedItems[0].Text);
                    break;
            }
        }

        public string SearchText
        {
            // Line breaks become spaces, so multi-line input reads as one query. The setter stores
            // the value as given and raises no SearchTextChanged.
            get { return txtBox.Text.Replace("\n", " "); }
            set { txtBox.Text = value; }
        }

        private void RefreshSize()
        {
            if (RefreshExternalSize != null)
                RefreshExternalSize();
        }

        public int GetHeightCorrection()
        {
            if (listBox.Visible)
            {
                // The height is 10 plus 15 per entry, so 4 suggestions give 10 + 60 = 70, and it
                // is zero while the list is hidden.
                return 10 + (listBox.Items.Count * 15/* listboxItemHeight */);
            }
            else
                return 0;
        }

        private SearchBoxModes currentMode = SearchBoxModes.Hidden;
        public void PopulateListBox(SearchBoxModes mode, List<string> values, string didYouMeanValue = null)
        {
            currentMode = mode;

            switch (mode)
            {
                case SearchBoxModes.AutoComplete:
                    lblListBoxTitle.Text = HelpViewerControlStrings.Suggestions;
                    break;

                case SearchBoxModes.DidYouMean:
                    searchTextBeforeDidYouMean = txtBox.Text;
                    didYouMeanOriginalValue = didYouMeanValue;
                    lblListBoxTitle.Text = HelpViewerControlStrings.DidYouMean;
                    break;

                default:
                    lblListBoxTitle.Text = "";
                    break;
            }

            // Previous entries are replaced, not merged, and an empty values list hides both the
            // title and the list while still setting the mode.
            listBox.Items.Clear();
            listBox.Items.AddRange(values);

            lblListBoxTitle.Visible = (listBox.Items.Count > 0);
            listBox.Visible = (listBox.Items.Count > 0);
            RefreshSize();
        }

        /// <summary>
        /// Appends without changing visibility or raising RefreshExternalSize, so an entry added to
        /// a list that was populated empty stays invisible.
        /// </summary>
        public void AddToListBox(string value)
        {
            if (currentMode != SearchBoxModes.Hidden)
                listBox.Items.Add(value);
        }

        public void HideListBox()
        {
            currentMode = SearchBoxModes.Hidden;
            listBox.Items.Clear();
        
            lblListBoxTitle.Visible = false;
            listBox.Visible = false;
            RefreshSize();
        }

        /// <summary>
        /// Keeps the current mode and visibility and raises no RefreshExternalSize.
        /// </summary>
        public void ClearListBox()
        {
            listBox.Items.Clear();
        }

        public delegate void OnEnterPressed();
        public event OnEnterPressed EnterPressed;

        public delegate void OnSearchTextChanged(string text);
        public event OnSearchTextChanged SearchTextChanged;

        public delegate void OnResize();
        public event OnResize RefreshExternalSize;
    }
}
