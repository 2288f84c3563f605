/*
 * Shows the details of one annotated page: a bold title, a breadcrumb, an editable annotation and,
 * when present, the annotated text in a single read-only grid cell. SetDetails fills the controls
 * from a PageBinding and two strings, and edits in the annotation box are passed to subscribers
 * through the TextChanged event along with the box's current text.
 */
using System;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using HelpViewer.Lib;
using NewGenViewerMVC.Models;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;

namespace NewGenViewerMVC.Controls
{
    public class AnnotationDetailPanel : TableLayoutPanel
    {
        Label lblTitle = new Label();
        Label lblBreadcrumb = new Label();
        Label lblAnnotationHeader = new Label(HelpViewerControlStrings.Annotation);
        RichTextBox txtAnnotation = new RichTextBox();
        Label lblAnnotatedTextHeader = new Label(HelpViewerControlStrings.AnnotatedText);
        GridView view = new GridView { ColumnCount = 1, RowCount = 1 };

        private string pageLocation;

        public AnnotationDetailPanel()
        {
            // Builds the title font from the label's own family and size, so only the style
            // changes to bold.
            lblTitle.Font = new Font(lblTitle.Font.FamilyName, lblTitle.Font.PointSize, FontStyle.Bold);
            Columns.Add(TableLayoutSizeType.Distribute, 100);
            Rows.Add(TableLayoutSizeType.Absolute, 0);
            Rows.Add(TableLayoutSizeType.Absolute, 1);
            Rows.Add(TableLayoutSizeType.Percent, 10);
            Rows.Add(TableLayoutSizeType.Absolute, 3);
            Rows.Add(TableLayoutSizeType.Distribute, 50);
            Rows.Add(TableLayoutSizeType.Percent, 10);
            Rows.Add(TableLayoutSizeType.Absolute, 6);
            Rows.Add(TableLayoutSizeType.Distribute, 50);

            // The six controls go into rows 0, 1, 3, 4, 6 and 7 of the eight rows added above, so
            // rows 2 and 5 hold no control.
            Controls.Add(lblTitle, 0, 0);
            Controls.Add(lblBreadcrumb, 1, 0);
            Controls.Add(lblAnnotationHeader, 3, 0);
            Controls.Add(txtAnnotation, 4, 0);
            Controls.Add(lblAnnotatedTextHeader, 6, 0);
            Controls.Add(view, 7, 0);

            view.Columns[0].AutoSizeMode = GridViewAutoSizeMode.DataWidth;

            txtAnnotation.TextChanged += TxtAnnotation_TextChanged;
        }

        public delegate void OnTextChanged(object sender, string annotationText);
        public event OnTextChanged TextChanged;

        private void TxtAnnotation_TextChanged(object sender, EventArgs args)
        {
            // Nothing is raised when no handler is attached; otherwise the panel itself, not the
            // inner box, is passed as sender.
            if (TextChanged != null)
                TextChanged(this, txtAnnotation.Text);
        }

        public void SetDetails(PageBinding binding, string annotation, string annotatedText)
        {
            SuspendLayout();

            lblTitle.Text = binding.LongTitle;
            lblBreadcrumb.Text = binding.Breadcrumb;
            txtAnnotation.Text = annotation;
            pageLocation = binding.PageLocation;
            // A null or empty annotated text hides its header and grid instead of showing an empty
            // cell.
            if (String.IsNullOrEmpty(annotatedText))
            {
                lblAnnotatedTextHeader.Visible = false;
                view.Visible = false;
            }
            else
            {
                // Windows line pairs are replaced first, so "a\r\nb\nc" becomes "a b c" rather
                // than keeping a stray carriage return before the space.
                annotatedText = annotatedText.Replace("\r\n", "\n").Replace("\n", " ");
                lblAnnotatedTextHeader.Visible = true;
                view.Visible = true;
                view.SuspendLayout();
                // The grid cell is created on the first call that has annotated text; later calls
                // only replace its text.
                if (view.Cells[0, 0] == null)
                {
                    var cell = new GridViewTextCell(annotatedText)
                    {
                        TextAlignment = Alignment.TopLeft,
                        ReadOnly = true,
                        ToolTipText = "",
                        TextWrap = TextWrap.CharacterWrap
                    };
                    view.Cells.SetCell(0, 0, cell);
                }
                else
                {
                    view.Cells[0, 0].Text = annotatedText;
                }
                view.ResumeLayout();
            }

            ResumeLayout();
        }
    }
}
