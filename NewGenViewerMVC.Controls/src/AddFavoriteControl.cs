/*
 * Small dialog for entering a name for an item identified by a binding ID, prefilled with a given
 * title. Pressing Enter in the text box or clicking Save raises OnSave with the ID and the current
 * text. Neither path closes the dialog, so a subscriber must close it through the control it
 * receives. Cancel closes the dialog without raising anything.
 */
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using System;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// A small dialog prooviding the ability to rename objects.
    /// </summary>
    public sealed class AddFavoriteControl : Dialog
    {
        /// <summary>
        /// The dialog passes itself as the first argument so a subscriber can close the instance
        /// that asked.
        /// </summary>
        public delegate void Save(AddFavoriteControl control, string bindingID, string name);

        /// <summary>
        /// Fired when a saveis requested.
        /// </summary>
        public event Save OnSave;

        private TextBox txtTextBox;
        /// <summary>
        /// Not used by the dialog itself; it is handed unchanged to OnSave so the subscriber knows
        /// which item the name belongs to.
        /// </summary>
        private string bindingID;
        /// <summary>
        /// Directory of the running executable plus a Graphics subfolder, ending in a separator so
        /// a file name can be appended directly.
        /// </summary>
        private string GraphicsPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + System.IO.Path.DirectorySeparatorChar +
                    "Graphics" + System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bindingID">The id of the item being renamed</param>
        /// <param name="title">Initial title</param>
        public AddFavoriteControl(string bindingID, string title)
        {
            this.bindingID = bindingID;
            Icon = new Melmedex.UI.Toolkit.Drawing.Icon(GraphicsPath + "MELMEDEX_HELP.png");
            MinimumSize = new Size(300, 100);
            // The dialog opens at its minimum size of 300 by 100.
            Size = MinimumSize;

            Font labelFont = new Font(Font.FamilyName, 10, FontStyle.Bold);

            Label label = new Label(HelpViewerControlStrings.NameColon);
            label.Font = labelFont;

            txtTextBox = new TextBox(title);
            txtTextBox.Font = labelFont;
            txtTextBox.KeyUp += txtTextBox_KeyUp;

            Button saveButton = new Button(HelpViewerControlStrings.Save);
            saveButton.Font = labelFont;
            saveButton.Click += btnButton_Click;

            Button button = new Button(HelpViewerControlStrings.Cancel);
            button.Font = labelFont;

            button.Click += btnCancel_Click;

            // Five rows and five columns with padding at the edges. The label and the text box
            // each span the three middle columns on their own rows, and Save and Cancel sit side
            // by side on the row below, in the two right-hand columns.
            TableLayoutPanel table = new TableLayoutPanel();
            table.Rows.Add(TableLayoutSizeType.Custom, 10);
            table.Rows.Add(TableLayoutSizeType.Absolute, 1);
            table.Rows.Add(TableLayoutSizeType.Absolute, 2);
            table.Rows.Add(TableLayoutSizeType.Absolute, 3);
            table.Rows.Add(TableLayoutSizeType.Custom, 5);
            table.Columns.Add(TableLayoutSizeType.Custom, 5);
            table.Columns.Add(TableLayoutSizeType.StretchRatio, 100);
            table.Columns.Add(TableLayoutSizeType.Absolute, 1);
            table.Columns.Add(TableLayoutSizeType.Absolute, 1);
            table.Columns.Add(TableLayoutSizeType.Custom, 5);

            table.Controls.Add(label, 1, 1, 1, 3);
            table.Controls.Add(txtTextBox, 2, 1 ,1, 3);
            table.Controls.Add(saveButton, 3, 2 , 1, 1);
            table.Controls.Add(button, 3, 3, 1, 1);

            Controls.Add(table);

            // Because the prefilled title is selected, the user's first keystroke replaces it.
            txtTextBox.SelectAll();
            txtTextBox.Focus();
        }

        private void btnCancel_Click(object sender, EventArgs args)
        {
            Close();
        }
    
        private void txtTextBox_KeyUp(object sender, KeyEventArgs args)
        {
            // Enter saves the text exactly as typed; an empty box is passed on as an empty name,
            // and nothing is trimmed.
            if(args.KeyCode == Keys.Enter)
            {
                if (OnSave != null) OnSave(this, bindingID, txtTextBox.Text);
            }
        }

        private void btnButton_Click(object sender, EventArgs args)
        {
            if (OnSave != null) OnSave(this, bindingID, txtTextBox.Text);
        }
    }
}
