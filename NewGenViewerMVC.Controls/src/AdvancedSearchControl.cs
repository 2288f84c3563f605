/*
 * A panel holding a search box, three match options, a command-search option with a nested option
 * that depends on it, and buttons that raise search, save-as-default and assisted-search events.
 * The control runs no searches itself: each button builds event arguments from the current text
 * and checkbox states and hands them to subscribers. Suggestions flow the other way: each text
 * change asks the SuggestionsRequested handler for terms and shows or hides the box's list. A host
 * can also push corrections or suggestions through the public methods. The nested option stays
 * enabled only while command search is checked.
 */
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using HelpViewer.ToolkitExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// A control containing all the ui needed for advanced search.
    /// </summary>
    public class AdvancedSearchControl : TableLayoutPanel
    {
        public delegate void OnSearchClicked(object sender, SearchEventArgs args);
        public delegate void OnSaveSearchSettingsClicked(object sender, SaveSettingsEventArgs args);
        public delegate void OnAssistedSearchClicked(object sender, EventArgs args);
        /// <summary>
        /// With several subscribers, only the last one's returned list reaches the caller, as with
        /// any multicast delegate that returns a value.
        /// </summary>
        public delegate List<string> OnSuggestionsRequested(string text);

        Button btnSearch;
        Button btnDefaultSearchConfig;
        Button btnPlainEnglishSearch;
        CheckBox cbMatchCase;
        CheckBox cbMatchWholeWord;
        CheckBox cbSearchInTitles;
        CheckBox cbMAPDLCommand;
        CheckBox cbIncludVMProblems;
        SearchBox txtSearchBox;

        /// <summary>
        /// Fired when searhc is clicked.
        /// </summary>
        public event OnSearchClicked SearchClicked;

        /// <summary>
        /// Fired when save search settings is clicked.
        /// </summary>
        public event OnSaveSearchSettingsClicked SaveSearchSettingsClicked;


        /// <summary>
        /// Fired when assisted search is clicked.
        /// </summary>
        public event OnAssistedSearchClicked AssistedSearchClicked;

        /// <summary>
        /// Fired when suggestions are requested.
        /// </summary>
        public event OnSuggestionsRequested SuggestionsRequested;

        /// <summary>
        /// The search term in afvanced.
        /// </summary>
        public string SearchTerm
        {
            get
            {
                return txtSearchBox.SearchText;
            }
            set
            {
                txtSearchBox.SearchText = value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="searchHistory"></param>
        /// <param name="defaultSettings"></param>
        public AdvancedSearchControl(List<NewGenViewerMVC.Models.SearchSettings> searchHistory, NewGenViewerMVC.Models.SearchSettings defaultSettings) : base ()
        {
            Label label = new Label(HelpViewerControlStrings.Find);
            var labelFont = new Font(Font.FamilyName, 10, FontStyle.Regular);
            label.Font = labelFont;

            cbMatchCase = new CheckBox(HelpViewerControlStrings.MatchCase);
            cbMatchWholeWord = new CheckBox(HelpViewerControlStrings.MatchWholeWord);
            cbSearchInTitles = new CheckBox(HelpViewerControlStrings.OnlySearchTitles);

            // Starts unchecked, matching the disabled and unchecked state given to
            // cbIncludVMProblems below.
            cbMAPDLCommand = new CheckBox(HelpViewerControlStrings.MAPDLCommandSearch) { IsChecked = false };
            // This handler uses cbIncludVMProblems, which is assigned only a few lines later. That
            // works because the initializer sets IsChecked before the handler is attached, so the
            // handler first runs after construction.
            cbMAPDLCommand.CheckStateChanged += (object sender, EventArgs args) =>
            {
                // The nested option follows the command option's checked state, and it is cleared
                // when disabled, so a disabled option never reports as checked in a search.
                cbIncludVMProblems.Enabled = cbMAPDLCommand.IsChecked;
                if (!cbIncludVMProblems.Enabled)
                {
                    cbIncludVMProblems.IsChecked = false;
                }
            };

            cbIncludVMProblems = new CheckBox(HelpViewerControlStrings.IncludeVMProblems) { IsChecked = false, Enabled = false };

            btnSearch = new Button(HelpViewerControlStrings.Search);
            btnSearch.Click += (object sender, EventArgs args) => {
                if(SearchClicked != null)
                {
                    // The two command flags travel beside the settings object because
                    // GetSearchSettings records only the three match options.
                    SearchClicked(sender, new SearchEventArgs(txtSearchBox.SearchText, GetSearchSettings(), cbMAPDLCommand.IsChecked, cbIncludVMProblems.IsChecked));
                }
            };

            txtSearchBox = new SearchBox();
            txtSearchBox.KeyUp += txtSearchBox_KeyUp;
            // Every text change asks the handler for terms, and an empty result hides the list
            // rather than showing an empty one. With no subscriber the list is left as it is.
            txtSearchBox.SearchTextChanged += (string text) =>
            {
                if(SuggestionsRequested != null)
                {
                    var results = SuggestionsRequested(text);
                    if (results.Any())
                    {
                        txtSearchBox.PopulateListBox(SearchBoxModes.AutoComplete, results);
                    }
                    else
                    {
                        txtSearchBox.HideListBox();
                    }
                }
            };

            btnDefaultSearchConfig = new Button(HelpViewerControlStrings.SaveSettingsAsDefault)
            {
                ToolTipText = HelpViewerControlStrings.SaveAsDefaultSeachConfiguration,
            };
            btnDefaultSearchConfig.Click += (object sender, EventArgs args) => {
                if (SaveSearchSettingsClicked != null)
                {
                    // Only the three match options are sent; the command-search state is never
                    // part of the saved defaults.
                    SaveSearchSettingsClicked(sender, new SaveSettingsEventArgs(GetSearchSettings()));
                }
            };
            btnPlainEnglishSearch = new Button(HelpViewerControlStrings.BuildBooleanQuery);
            btnPlainEnglishSearch.Click += (object sender, EventArgs args) =>
            {
                if (AssistedSearchClicked != null)
                {
                    AssistedSearchClicked(sender, args);
                }
            };

            // One stretching column and eleven rows. The input sits at row 1, the assisted-search
            // button at 2, the four options at 4 to 7, the nested option at 8 and the action
            // buttons at 10. The Custom rows 0, 3 and 9 provide spacing.
            Columns.Add(TableLayoutSizeType.StretchRatio, 100); //input
            Rows.Add(TableLayoutSizeType.Custom, 10); //Spacer
            Rows.Add(TableLayoutSizeType.Absolute, 1);
            Rows.Add(TableLayoutSizeType.Absolute, 7);
            Rows.Add(TableLayoutSizeType.Custom, 5);
            Rows.Add(TableLayoutSizeType.Absolute, 3);
            Rows.Add(TableLayoutSizeType.Absolute, 4);
            Rows.Add(TableLayoutSizeType.Absolute, 5);
            Rows.Add(TableLayoutSizeType.Absolute, 6);
            Rows.Add(TableLayoutSizeType.Absolute, 7);
            Rows.Add(TableLayoutSizeType.Custom, 15);
            Rows.Add(TableLayoutSizeType.Absolute, 8);

            // The label and the search box sit side by side on one row, with the box taking the
            // stretching second column.
            var inputTable = new TableLayoutPanel();
            inputTable.Columns.Add(TableLayoutSizeType.Absolute, 1);
            inputTable.Columns.Add(TableLayoutSizeType.StretchRatio, 100);
            inputTable.Controls.Add(label, 0, 0);
            inputTable.Controls.Add(txtSearchBox, 0, 1);

            // The empty stretching first column pushes the assisted-search button to the
            // right-hand edge.
            var searchTable = new TableLayoutPanel();
            searchTable.Columns.Add(TableLayoutSizeType.StretchRatio, 100);
            searchTable.Columns.Add(TableLayoutSizeType.Absolute, 1);
            searchTable.Controls.Add(btnPlainEnglishSearch, 0, 1);

            // The search button sits above the save-as-default button, stacked in two rows.
            var confidTable = new TableLayoutPanel();
            confidTable.Rows.Add(TableLayoutSizeType.Absolute, 1);
            confidTable.Rows.Add(TableLayoutSizeType.Absolute, 1);
            confidTable.Controls.Add(btnSearch, 0, 0);
            confidTable.Controls.Add(btnDefaultSearchConfig, 0, 1);


            Controls.Add(inputTable, 1, 0);
            Controls.Add(searchTable, 2, 0);


            Controls.Add(cbMatchCase, 4, 0);
            Controls.Add(cbMatchWholeWord, 5, 0);
            Controls.Add(cbSearchInTitles, 6, 0);
            Controls.Add(cbMAPDLCommand, 7, 0);

            // The empty 25-unit first column indents the nested option under the command option.
            var includeVMProblemsLayout = new TableLayoutPanel();
            includeVMProblemsLayout.Columns.Add(TableLayoutSizeType.Custom, 25);
            includeVMProblemsLayout.Columns.Add(TableLayoutSizeType.StretchRatio, 100);
            includeVMProblemsLayout.Controls.Add(cbIncludVMProblems, 0, 1);
            Controls.Add(includeVMProblemsLayout, 8, 0);
            Controls.Add(confidTable, 10, 0);
        }

        /// <summary>
        /// Enter goes through PerformClick, so it raises SearchClicked exactly as a button click
        /// would.
        /// </summary>
        private void txtSearchBox_KeyUp(object sender, KeyEventArgs args)
        {
            if(args.KeyCode == Keys.Enter)
            {
                btnSearch.PerformClick();
            }
        }

        /// <summary>
        /// Builds a fresh settings object on each call, so a receiver's copy does not change when
        /// the checkboxes change later.
        /// </summary>
        private Models.SearchSettings GetSearchSettings()
        {
            return new Models.SearchSettings()
            {
                CaseSensitive = cbMatchCase.IsChecked,
                MatchWholeWordsOnly = cbMatchWholeWord.IsChecked,
                SearchInTitles = cbSearchInTitles.IsChecked
            };
        }

        /// <summary>
        /// Set the current search settings.
        /// </summary>
        /// <param name="settings"></param>
        public void SetSearchSettings(Models.SearchSettings settings)
        {
            // Sets only the three match options; command search and its nested option keep their
            // current state.
            cbMatchCase.IsChecked = settings.CaseSensitive;
            cbMatchWholeWord.IsChecked = settings.MatchWholeWordsOnly;
            cbSearchInTitles.IsChecked = settings.SearchInTitles;
        }

        /// <summary>
        /// Focus the search box.
        /// </summary>
        public void FocusSearch()
        {
            txtSearchBox.Focus();
        }

        /// <summary>
        /// Provide a corrections dictionary. Typically comes from the core.
        /// </summary>
        /// <param name="corrections"></param>
        public void AutoCorrect(Dictionary<string, List<string>> corrections)
        {
            // Only the first entry the dictionary enumerates is offered: its value list is shown
            // in did-you-mean mode with its key passed along. An empty dictionary hides the list.
            if (corrections.Any())
            {
                txtSearchBox.PopulateListBox(SearchBoxModes.DidYouMean, corrections.First().Value,
                    corrections.First().Key);
            }
            else
            {
                txtSearchBox.HideListBox();
            }
        }

        /// <summary>
        /// Updates the suggestions with the specified terms.
        /// </summary>
        /// <param name="terms"></param>
        public void UpdateSuggestions(List<string> terms)
        {
            // Shows the terms in autocomplete mode with null in place of the key that AutoCorrect
            // supplies.
            txtSearchBox.PopulateListBox(SearchBoxModes.AutoComplete, terms,
                null);
        }

        /// <summary>
        /// Hide suggestions.
        /// </summary>
        public void HideSuggestions()
        {
            txtSearchBox.HideListBox();
        }

        /// <summary>
        /// Enables or disables command search.
        /// </summary>
        /// <param name="enabled">Value to set</param>
        public void CommandSearchEnabled(bool enabled)
        {
            // Disabling also unchecks both options and disables the nested one directly. Enabling
            // leaves the nested option disabled until the command option is checked again, which
            // re-enables it through its handler.
            cbMAPDLCommand.Enabled = enabled;
            if(!cbMAPDLCommand.Enabled)
            {
                cbMAPDLCommand.IsChecked = false;
                cbIncludVMProblems.IsChecked = false;
                cbIncludVMProblems.Enabled = false;
            }
        }
    }

    /// <summary>
    /// Event args of the searchs icked event.
    /// </summary>
    public class SearchEventArgs
    {
        /// <summary>
        /// Search settings.
        /// </summary>
        public NewGenViewerMVC.Models.SearchSettings SearchSettings { get; private set; }

        /// <summary>
        /// The search team.
        /// </summary>
        public string SearchTerm { get; private set; }

        /// <summary>
        /// Determines if we are searching for an MAPDL command.
        /// </summary>
        public bool MAPDLCommandSearch { get; private set; }

        /// <summary>
        /// Determines if we should include Verification Manual problems.
        /// </summary>
        public bool IncludeVMProblems { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="searchTerm"></param>
        /// <param name="settings"></param>
        /// <param name="mapdlCommandSearch">Whether or no we are searching for an MAPDLCommand (case sensitive, must match whole world and a title)</param>
        /// <param name="includeVMProblems">Whether or not Verification Manual problems should be inlcuded in our search results.</param>
        public SearchEventArgs(string searchTerm, NewGenViewerMVC.Models.SearchSettings settings, bool mapdlCommandSearch, bool includeVMProblems)
        {
            // All four values are set once here; the private setters keep them fixed for every
            // receiver.
            SearchTerm = searchTerm;
            SearchSettings = settings;
            MAPDLCommandSearch = mapdlCommandSearch;
            IncludeVMProblems = includeVMProblems;
        }
    }

    /// <summary>
    /// Event args of the save settings message.
    /// </summary>
    public class SaveSettingsEventArgs
    {
        /// <summary>
        /// Search settings.
        /// </summary>
        public NewGenViewerMVC.Models.SearchSettings SearchSettings { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings"></param>
        public SaveSettingsEventArgs(NewGenViewerMVC.Models.SearchSettings settings)

        {
            // Holds the snapshot built by GetSearchSettings at click time.
            SearchSettings = settings;
        }
    }
}
