/*
 * Lets the user choose an annotations file path, either typed into a text box or picked with a
 * file dialog, and reports OK or Cancel to the caller. The constructor builds the controls, wires
 * their click handlers and arranges them in two nested table layouts. Browse writes the chosen
 * path into the text box, which AnnotationFile reads back as-is. Import and Cancel each set
 * DialogResult before closing, so the caller can tell which one ended the dialog.
 */
using System.IO;

using Melmedex.Utilities;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// A simple ImportAnnotationsDialog.
    /// </summary>
    public class ImportAnnotationsDialog : Dialog
    {
        #region private members

        private TextBox txtImport;
        private Button btnImport;

        private const float MINIMUM_COLUMN_WIDTH = 35;

        /// <summary>
        /// Folder named Graphics beside the executable, kept with a trailing separator so a file
        /// name can be appended directly.
        /// </summary>
        private string GraphicsPath;

        #endregion

        #region public members

        /// <summary>
        /// Gets the annotation file.
        /// </summary>
        /// <value>The annotation file.</value>
        public string AnnotationFile
        {
            get
            {
                // Returns whatever the text box holds, typed or browsed, with no check that the
                // file exists; empty if nothing was entered.
                return txtImport.Text;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public ImportAnnotationsDialog()
        {
            GraphicsPath  = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar.ToString() +
                              "Graphics" + Path.DirectorySeparatorChar.ToString();

            Text = HelpViewerControlStrings.ImportAnnotations;

            MinimumSize = new Size(400, 75);
            // Starting size only; the minimum is replaced at the end of the constructor once the
            // layout's needs are known.
            Size = MinimumSize;

            // The icon file is resolved against GraphicsPath, so it must sit in the Graphics
            // folder next to the executable.
            Icon = new Icon(GraphicsPath + "MELMEDEX_HELP.png");

            Label lbl1 = new Label(HelpViewerControlStrings.ImportFrom);
            lbl1.Alignment = Alignment.Left;
            txtImport = new TextBox();

            Label lblNote = new Label(HelpViewerControlStrings.ImportNeedsApply);

            Button btnBrowse = new Button(HelpViewerControlStrings.Browse);
            btnBrowse.Click += btnBrowse_Click;

            btnImport = new Button(HelpViewerControlStrings.Import);
            btnImport.Click += btnImport_Click;

            Button btnCancel = new Button(HelpViewerControlStrings.Cancel);
            btnCancel.Click += btnCancel_Click;

            //layouts:
            TableLayoutPanel tlpMain = new TableLayoutPanel();
            // Fixed outer columns act as margins, and the Scale column takes all spare width, so
            // the text box widens with the dialog while its neighbours stay at content width.
            tlpMain.Columns.Add(TableLayoutSizeType.Absolute, 5f);
            tlpMain.Columns.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpMain.Columns.Add(TableLayoutSizeType.Scale, 100);
            tlpMain.Columns.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpMain.Columns.Add(TableLayoutSizeType.Absolute, 5f);

            // Preferred-size rows at indices 1, 3 and 5 hold content, separated by fixed gaps of
            // 10 above and 5 between and below.
            tlpMain.Rows.Add(TableLayoutSizeType.Absolute, 10f);
            tlpMain.Rows.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpMain.Rows.Add(TableLayoutSizeType.Absolute, 5f);
            tlpMain.Rows.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpMain.Rows.Add(TableLayoutSizeType.Absolute, 5f);
            tlpMain.Rows.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpMain.Rows.Add(TableLayoutSizeType.Absolute, 5f);

            // The scaling second column absorbs spare width, so the preferred-size columns after
            // it stay at their content width.
            TableLayoutPanel tlpButtons = new TableLayoutPanel();
            tlpButtons.Columns.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpButtons.Columns.Add(TableLayoutSizeType.Scale, 1);
            tlpButtons.Columns.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpButtons.Columns.Add(TableLayoutSizeType.PreferredSize, 1);
            tlpButtons.Controls.Add(btnImport, 1, 2);
            tlpButtons.Controls.Add(btnCancel, 1, 3);

            tlpMain.Controls.Add(lblNote, 1, 1, 1, 3);
            tlpMain.Controls.Add(lbl1, 3, 1);
            tlpMain.Controls.Add(txtImport, 3, 2);
            tlpMain.Controls.Add(btnBrowse, 3, 3);
            tlpMain.Controls.Add(tlpButtons, 5, 1, 1, 3);

            Controls.Add(tlpMain);

            // Replaces the 400 by 75 minimum with the layout's preferred size, which may be larger
            // or smaller, so the dialog cannot shrink below what its content needs.
            MinimumSize = tlpMain.GetPreferredSize();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Event called Import button is clicked.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">The event arguments.</param>
        private void btnImport_Click(object sender, EventArgs args)
        {
            // Import is never disabled, so OK can come back with an empty AnnotationFile; the
            // caller has to check it.
            DialogResult = Melmedex.UI.Toolkit.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Event called when Cancel button is clicked.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">The event arguments.</param>
        private void btnCancel_Click(object sender, EventArgs args)
        {
            DialogResult = Melmedex.UI.Toolkit.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Event called when Browse button is clicked.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="args">The event arguments.</param>
        private void btnBrowse_Click(object sender, EventArgs args)
        {
            string path;
            int fileType;
            // The path is used only when the file dialog returns OK; cancelling it leaves any
            // earlier text in place.
            if (FileDialog.ShowFileDialog(this, false, null, null, 0, out path, out fileType, HelpViewerControlStrings.ImportAnnotations, "annotations.xml", false) == Melmedex.UI.Toolkit.DialogResult.OK)
            {
                txtImport.Text = path;
                // Moves focus to Import, the next expected step after a path is chosen.
                btnImport.Focus();
            }
        }
       
        #endregion
    }
}
