/*
 * Shows a small dialog with a bold caption and the given page ID, plus two buttons. "Copy and
 * Close" puts the ID on the clipboard as text and closes the dialog. "Close" only closes it. The
 * constructor builds a table layout of fixed margins around auto-sized content. It keeps the ID
 * label in a field so the copy handler can read the text back later.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
    public sealed class GetPageIDControl : Dialog
    {
        /// <summary>
        /// A Label, not an editable box, so its Text is always the pageID given to the constructor.
        /// </summary>
        private Label txtTextBox;


        public GetPageIDControl(string pageID)
        {
            this.MinimumSize = new Melmedex.UI.Toolkit.Drawing.Size(300, 100);
            // Opens at the smallest allowed size, 300 by 100.
            this.Size = this.MinimumSize;

            Melmedex.UI.Toolkit.Drawing.Font boldFont = new Melmedex.UI.Toolkit.Drawing.Font(this.Font.FamilyName, 10, Melmedex.UI.Toolkit.Drawing.FontStyle.Bold); ;
            Melmedex.UI.Toolkit.Drawing.Font fontFont = new Melmedex.UI.Toolkit.Drawing.Font(this.Font.FamilyName, 10, Melmedex.UI.Toolkit.Drawing.FontStyle.Regular);

            var lbllocation = new Label(HelpViewerControlStrings.PageLocationColon);
            lbllocation.Font = boldFont;

            txtTextBox = new Label(pageID);
            txtTextBox.Font = fontFont;

            var btnCopy = new Button("Copy and Close");
            btnCopy.Font = fontFont;
            btnCopy.Click += btnCopy_Click;

            var btnButton = new Button("Close");
            btnButton.Font = fontFont;
            btnButton.Click += btnButton_Click;

            // The Absolute rows and columns act as fixed 10 or 5 pixel margins, and the single 100
            // percent column takes up any extra width.
            var panel = new TableLayoutPanel();
            panel.Rows.Add(TableLayoutSizeType.Absolute, 10);
            panel.Rows.Add(TableLayoutSizeType.AutoSize, 1);
            panel.Rows.Add(TableLayoutSizeType.AutoSize, 2);
            panel.Rows.Add(TableLayoutSizeType.Absolute, 5);
            panel.Rows.Add(TableLayoutSizeType.AutoSize, 3);
            panel.Rows.Add(TableLayoutSizeType.Absolute, 5);
            panel.Columns.Add(TableLayoutSizeType.Absolute, 5);
            panel.Columns.Add(TableLayoutSizeType.Percent, 100);
            panel.Columns.Add(TableLayoutSizeType.AutoSize, 1);
            panel.Columns.Add(TableLayoutSizeType.AutoSize, 1);
            panel.Columns.Add(TableLayoutSizeType.Absolute, 5);


            panel.Controls.Add(lbllocation, 1, 1, 1, 3);
            panel.Controls.Add(txtTextBox, 2, 1, 1, 3);

            panel.Controls.Add(btnCopy, 4, 2, 1, 1);
            panel.Controls.Add(btnButton, 4, 3, 1, 1);

            this.Controls.Add(panel);

            // Requests focus for the copy button, so the likely action is ready for the keyboard.
            btnCopy.Focus();
        }

        private void btnCopy_Click(object sender, EventArgs args)
        {
            // Wraps the ID in a DataObject as plain text before handing it to the clipboard, and
            // closes only after the copy.
            DataObject dataObj = new DataObject();
            dataObj.SetText(txtTextBox.Text);
            Clipboard.SetDataObject(dataObj);

            this.Close();
        }

        private void txtTextBox_KeyUp(object sender, KeyEventArgs args)
        {
            // Enter and Escape both just close; any other key is ignored.
            if (args.KeyCode == Keys.Enter || args.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void btnButton_Click(object sender, EventArgs args)
        {
            // Closes without touching the clipboard.
            this.Close();
        }
    }
}
