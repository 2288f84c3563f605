/*
 * Dialog that collects three free-text word lists for a boolean query: words that must all appear,
 * words of which any may appear, and words that must not appear. OK and Cancel only set
 * DialogResult, and Enter in any box triggers OK. The caller reads the three text properties
 * afterwards and builds the query itself; nothing here parses or checks the text.
 */
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using System;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Assisted search dialog, provides an assisted search ui to the user.
    /// </summary>
    public class AssistedSearchDialog : Dialog
    {
        TableLayoutPanel layout;
        Button btnSearch;
        Button btnCancel;

        TextBox txtMustHave;
        TextBox txtMightHave;
        TextBox txtCantHave;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AssistedSearchDialog()
        {
            // Opens at 600 wide so the text boxes have room, and can shrink to 350 wide; the
            // height stays at 160 either way.
            MinimumSize = new Size(350, 160);
            Size = new Size(600, 160);
            Text = HelpViewerControlStrings.BuildBooleanQuery;

            var labelFont = new Font(Font.FamilyName, 10, FontStyle.Regular);
            var titleFont = new Font(Font.FamilyName, 10, FontStyle.Bold);

            txtMustHave = new TextBox();
            txtMustHave.KeyUp += txtField_KeyUp; 
            txtMightHave = new TextBox();
            txtMightHave.KeyUp += txtField_KeyUp;
            txtCantHave = new TextBox();
            txtCantHave.KeyUp += txtField_KeyUp;

            btnSearch = new Button(HelpViewerControlStrings.OK);
            btnSearch.Click += _btnSearch_Click;

            btnCancel = new Button(HelpViewerControlStrings.Cancel);
            btnCancel.Click += _btnCancel_Click;

            layout = new TableLayoutPanel();

            // Six columns: padding, a 150-unit label column, one stretching column and two narrow
            // ones for the inputs, then padding.
            layout.Columns.Add(TableLayoutSizeType.Custom, 5); //pad
            layout.Columns.Add(TableLayoutSizeType.Custom, 150); //label
            layout.Columns.Add(TableLayoutSizeType.StretchRatio, 100); //input 1
            layout.Columns.Add(TableLayoutSizeType.Absolute, 2); //input 2
            layout.Columns.Add(TableLayoutSizeType.Absolute, 3); //input 2
            layout.Columns.Add(TableLayoutSizeType.Custom, 5); //pad

            // Eight rows: a spacer, the title row, a 15-unit spacer, three input rows, the button
            // row and a bottom spacer.
            layout.Rows.Add(TableLayoutSizeType.Custom, 10);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 1);
            layout.Rows.Add(TableLayoutSizeType.Custom, 15);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 3);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 4);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 5);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 5);
            layout.Rows.Add(TableLayoutSizeType.Custom, 5);

            // The bold title sits on row 1 and spans the label column and the first two input
            // columns.
            layout.Controls.Add(new Label(HelpViewerControlStrings.FindPagesWith) { Font = titleFont }, 1, 1, 1, 3);

            layout.Controls.Add(new Label(HelpViewerControlStrings.AllOfTheseWords) { Font = labelFont }, 3, 1);
            // Each text box shares its row with its label and spans the three columns to the
            // label's right; the same placement repeats for the other two boxes.
            layout.Controls.Add(txtMustHave, 3, 2, 1, 3);

            layout.Controls.Add(new Label(HelpViewerControlStrings.AnyOfTheseWords) { Font = labelFont }, 4, 1);
            layout.Controls.Add(txtMightHave, 4, 2, 1, 3);

            layout.Controls.Add(new Label(HelpViewerControlStrings.NoneOfTheseWords) { Font = labelFont }, 5, 1);
            layout.Controls.Add(txtCantHave, 5, 2, 1, 3);

            // OK and Cancel sit side by side on row 6, in the two narrow columns.
            layout.Controls.Add(btnSearch, 6, 3);
            layout.Controls.Add(btnCancel, 6, 4);
         
            Controls.Add(layout);
        }

        /// <summary>
        /// Shared by all three boxes, so Enter in any of them accepts the dialog through the OK
        /// button's own handler.
        /// </summary>
        void txtField_KeyUp(object sender, KeyEventArgs args)
        {
            if(args.KeyCode == Keys.Enter)
            {
                btnSearch.PerformClick();
            }
        }

        void _btnCancel_Click(object sender, EventArgs args)
        {
            // Setting DialogResult is the only action here; neither button clears the fields, so a
            // reused dialog still holds the earlier terms.
            DialogResult = DialogResult.Cancel;
        }

        void _btnSearch_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Gets or sets a string containing searh terms that all must be present.
        /// </summary>
        public string MustHaveTerms
        {
            get
            {
                return txtMustHave.Text;
            }
            // This is a plain pass-through to the text box, with no splitting or trimming in
            // either direction, so the caller splits the words.
            set
            {
                txtMustHave.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets a string containing searh terms which at least one must be present.
        /// </summary>
        public string MightHaveTerms
        {
            get
            {
                return txtMightHave.Text;
            }
            // Same pass-through as MustHaveTerms; any one of these words is enough for a match.
            set
            {
                txtMightHave.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets a string containing searh terms that none of them most be present.
        /// </summary>
        public string CantHaveTerms
        {
            get
            {
                return txtCantHave.Text;
            }
            // Same pass-through; pages containing any of these words are to be excluded by whoever
            // builds the query.
            set
            {
                txtCantHave.Text = value;
            }
        }
    }

}
