/*
 * Collects a page-level annotation as free text in a fixed-size dialog. The Add button stays
 * disabled until the text box holds text, so an Ok result comes with a non-empty annotation.
 * Callers read Annotation once the dialog closes.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
    public class AddPageAnnotationDialog : Dialog
    {
        private RichTextBox txtAnnotation;
        private Button btnAdd;

        /// <summary>
        /// Reads the text box live, so it reflects whatever is typed when the caller asks.
        /// </summary>
        public string Annotation
        {
            get { return txtAnnotation.Text; }
        }

        public AddPageAnnotationDialog()
        {
            Text = HelpViewerControlStrings.AddPageLevelAnnotation;


            // The label sits in column 0 and the text box in column 1, both spanning all three
            // auto rows. Add and Cancel stack in column 2, and the final 5-pixel row pads the
            // bottom.
            var mainLayout = new TableLayoutPanel();
            mainLayout.Columns.Add(TableLayoutSizeType.Percent, 100);
            mainLayout.Columns.Add(TableLayoutSizeType.AutoSize, 1);
            mainLayout.Columns.Add(TableLayoutSizeType.AutoSize, 2);
            mainLayout.Rows.Add(TableLayoutSizeType.AutoSize, 0);
            mainLayout.Rows.Add(TableLayoutSizeType.AutoSize, 1);
            mainLayout.Rows.Add(TableLayoutSizeType.AutoSize, 1);
            mainLayout.Rows.Add(TableLayoutSizeType.Absolute, 5);

            var label = new Label(HelpViewerControlStrings.PageLevelAnnotationColon);
            mainLayout.Controls.Add(label, 0, 0, 1, 3);

            txtAnnotation = new RichTextBox();
            // Tab is inserted into the annotation rather than moving focus to the buttons.
            txtAnnotation.IsTabAnInputKey = true;
            txtAnnotation.TextChanged += delegate
            {
                //Enable the Add button if there is an Annotation present in the text box.
                btnAdd.Enabled = !string.IsNullOrEmpty(txtAnnotation.Text);
            };
            mainLayout.Controls.Add(txtAnnotation, 1, 0, 1, 3);

            btnAdd = new Button(HelpViewerControlStrings.Add) { Enabled = false };
            btnAdd.Click += delegate { DialogResult = DialogResult.Ok; };
            mainLayout.Controls.Add(btnAdd, 2, 1);

            var btnCancel = new Button(HelpViewerControlStrings.Cancel);
            mainLayout.Controls.Add(btnCancel, 2, 2);
            btnCancel.Click += delegate { DialogResult = DialogResult.Cancel; };

            Controls.Add(mainLayout);

            // Equal minimum and maximum sizes stop the user from resizing.
            Size = new Melmedex.UI.Toolkit.Drawing.Size(mainLayout.PreferredSize.Width + 100, mainLayout.PreferredSize.Height);
            MinimumSize = Size;
            MaximumSize = Size;

            txtAnnotation.Focus();
        }

        protected override void OnGotFocus(EventArgs args)
        {
            txtAnnotation.Focus();
        }

        protected override void OnShown(EventArgs args)
        {
            // Focusing the dialog runs OnGotFocus, which hands focus on to the text box.
            Focus();
        }

    }
}
