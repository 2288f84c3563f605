/*
 * Shows one annotation in a single-column table: title, breadcrumb, an editable note box and a
 * read-only grid cell holding the annotated text. SetDetails fills every control from a
 * PageBinding plus the two strings, and it hides the annotated-text header and grid when that text
 * is absent. Each change the note box reports is passed on through TextChanged, carrying the box's
 * full current text rather than a delta.
 */
using HelpViewer.Lib;
using NewGenViewerMVC.Data;
using System;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Represents a panel containing details for a given annotation
    /// </summary>
    public class AnnotationDetailPanel : Melmedex.UI.Toolkit.TableLayoutPanel
    {
        /// <summary>
        /// Represents a method which handles <see cref="AnnotationDetailPanel.TextChanged"/> events
        /// </summary>
        public delegate void OnTextChanged(object sender, string annotationText);

        /// <summary>
        /// Fires when the text for the annotation is changed by the user
        /// </summary>
        public event OnTextChanged TextChanged;
        private Melmedex.UI.Toolkit.Label lblTitle = new Melmedex.UI.Toolkit.Label();
        private Melmedex.UI.Toolkit.Label lblBreadcrumb = new Melmedex.UI.Toolkit.Label();
        private Melmedex.UI.Toolkit.Label lblAnnotationHeader = new Melmedex.UI.Toolkit.Label(HelpViewerControlStrings.Annotation);
        private Melmedex.UI.Toolkit.RichTextBox txtAnnotation = new Melmedex.UI.Toolkit.RichTextBox();
        private Melmedex.UI.Toolkit.Label lblAnnotatedTextHeader = new Melmedex.UI.Toolkit.Label(HelpViewerControlStrings.AnnotatedText);
        private Melmedex.UI.Toolkit.GridView view = new Melmedex.UI.Toolkit.GridView() { ColumnCount = 1, RowCount = 1 };
        private string pageLocation;

        /// <summary>
        /// Creates the annotation detail panel
        /// </summary>
        public AnnotationDetailPanel()
            : base()
        {
            // Set up the title label
            lblTitle.Font = new Melmedex.UI.Toolkit.Drawing.Font(lblTitle.Font.FamilyName, lblTitle.Font.PointSize, Melmedex.UI.Toolkit.Drawing.FontStyle.Bold);

            Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100);
            // Rows 2 and 5 get no control and act as fixed 10-unit gaps, while the two 50 percent
            // rows split the leftover height evenly between the note box and the annotated-text
            // grid.
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 0);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 1);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Absolute, 10);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 3);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 50);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Absolute, 10);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 6);
            Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 50);

            // Controls are placed by row, then column, so everything sits in column 0 and the row
            // numbers match the row list above.
            Controls.Add(lblTitle, 0, 0);
            Controls.Add(lblBreadcrumb, 1, 0);
            Controls.Add(lblAnnotationHeader, 3, 0);
            Controls.Add(txtAnnotation, 4, 0);
            Controls.Add(lblAnnotatedTextHeader, 6, 0);
            Controls.Add(view, 7, 0);

            // Fill makes the only column span the grid's width, so the word-wrapped annotated text
            // wraps at the panel edge instead of at a narrow default column.
            view.Columns[0].AutoSizeMode = Melmedex.UI.Toolkit.GridViewAutoSizeMode.Fill;
            txtAnnotation.TextChanged += txtAnnotation_TextChanged;
        }

        private void txtAnnotation_TextChanged(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            // With no subscribers the event field is null, and invoking it would throw, so the
            // note box's change is dropped in that case.
            if (TextChanged != null)
            {
                TextChanged(this, txtAnnotation.Text);
            }
        }

        /// <summary>
        /// Sets the details for the currently shown annotation
        /// </summary>
        public void SetDetails(PageBinding binding, string annotation, string annotatedText)
        {
            // Layout is held until every label, the note box and the grid have new values, so the
            // panel lays out once at the end.
            SuspendLayout();

            lblTitle.Text = binding.LongTitle;
            lblBreadcrumb.Text = binding.Breadcrumb;
            txtAnnotation.Text = annotation;
            pageLocation = binding.PageLocation;

            // Null or empty text hides the header and grid; any earlier cell text stays in the
            // hidden cell until the next non-empty call overwrites it.
            if (string.IsNullOrEmpty(annotatedText))
            {
                lblAnnotatedTextHeader.Visible = false;
                view.Visible = false;
            }
            else
            {
                // Turns each line break into one space, for example "a\r\nb\nc" becomes "a\nb\nc"
                // and then "a b c"; doing "\r\n" first stops a stray "\r" from surviving before
                // the space.
                annotatedText = annotatedText.Replace("\r\n", "\n").Replace("\n", " ");
                lblAnnotatedTextHeader.Visible = true;
                view.Visible = true;
                view.SuspendLayout();

                // The first call with text creates the single read-only, word-wrapped cell; later
                // calls only replace its text, so the cell settings are set once.
                if (view.Cells[0, 0] == null)
                {
                    Melmedex.UI.Toolkit.GridViewTextCell textCell = new Melmedex.UI.Toolkit.GridViewTextCell(annotatedText)
                    {
                        TextAlignment = Melmedex.UI.Toolkit.Alignment.LEADING,
                        ReadOnly = true,
                        ToolTipText = "",
                        TextWrap = Melmedex.UI.Toolkit.TextWrap.Word
                    };
                    view.Cells.SetCell(0, 0, textCell);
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
