/*
 * Lets the user review, edit, add and delete the annotations of one page, and hands the result
 * back through the UpdatedAnnotationRequested event. Each tree node stores an index into
 * currentAnnotationList, which is edited in place. originalAnnotationList is only read after
 * construction and only tells nodes that existed at opening apart from added ones. Deleting nulls
 * a slot instead of removing it, so the stored indexes stay valid, and saving drops null and empty
 * entries before raising the event; cancelling closes without raising it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using HelpViewer.ToolkitExtensions;
using EventArgs = Melmedex.UI.Toolkit.EventArgs;

namespace NewGenViewerMVC.Controls
{
    public class ManagePageAnnotations : Window
    {
        List<string> originalAnnotationList;
        List<string> currentAnnotationList;
        string breadcrumb;
        RichTextBox txtAnnotation;
        TreeView tvAnnotationList;

        public string PageLocation { get; private set; }

        public ManagePageAnnotations(string breadcrumb, string pageLocation, IEnumerable<string> annotations)
        {
            originalAnnotationList = annotations.ToList();
            currentAnnotationList = annotations.ToList();
            Text = HelpViewerControlStrings.PageLevelAnnotations;
            this.breadcrumb = breadcrumb;
            this.PageLocation = pageLocation;

            var mainPanel = new TableLayoutPanel();
            mainPanel.Columns.Add(TableLayoutSizeType.Distribute, 25);
            mainPanel.Columns.Add(TableLayoutSizeType.Distribute, 75);
            mainPanel.Rows.Add(TableLayoutSizeType.Absolute, 0);
            mainPanel.Rows.Add(TableLayoutSizeType.Distribute, 100);
            mainPanel.Rows.Add(TableLayoutSizeType.Absolute, 2);

            var label = new Label(breadcrumb);
            mainPanel.Controls.Add(label, 0, 0, 1, 2);

            tvAnnotationList = new TreeView();
            // Node indexes follow the input order, so node i maps to slot i of both lists.
            int count = 0;
            foreach (var annotation in originalAnnotationList)
            {
                var node = new AnnotationTreeNode(count, annotation, tvAnnotationList);
                tvAnnotationList.Nodes.Add(node);
                count++;
            }
            mainPanel.Controls.Add(tvAnnotationList, 1, 0);

            txtAnnotation = new RichTextBox();
            mainPanel.Controls.Add(txtAnnotation, 1, 1);

            var operationsPanel = new TableLayoutPanel();
            operationsPanel.Columns.Add(TableLayoutSizeType.Absolute, 0);
            operationsPanel.Columns.Add(TableLayoutSizeType.Absolute, 1);
            // The distributed middle column holds no button, so it sits between Delete and Save.
            operationsPanel.Columns.Add(TableLayoutSizeType.Distribute, 100);
            operationsPanel.Columns.Add(TableLayoutSizeType.Absolute, 3);
            operationsPanel.Columns.Add(TableLayoutSizeType.Absolute, 4);
            var btnAdd = new Button(HelpViewerControlStrings.Add);
            btnAdd.Click += BtnAdd_Click;
            operationsPanel.Controls.Add(btnAdd, 0, 0);
            var btnDelete = new Button(HelpViewerControlStrings.Delete);
            btnDelete.Click += BtnDelete_Click;
            operationsPanel.Controls.Add(btnDelete, 0, 1);
            var btnSave = new Button(HelpViewerControlStrings.Save);
            btnSave.Click += BtnSave_Click;
            operationsPanel.Controls.Add(btnSave, 0, 3);
            var btnCancel = new Button(HelpViewerControlStrings.Cancel);
            btnCancel.Click += BtnCancel_Click;
            operationsPanel.Controls.Add(btnCancel, 0, 4);
            mainPanel.Controls.Add(operationsPanel, 2, 0, 1, 2);

            tvAnnotationList.SelectionChanged += TvAnnotationList_SelectionChanged;
            txtAnnotation.TextChanged += TxtAnnotation_TextChanged;
            // The handlers are attached before the first node is selected, so the editor starts
            // filled with the first annotation and enabled. With no annotations, First throws
            // InvalidOperationException, so the list must not be empty.
            tvAnnotationList.SelectNodes(new TreeNode[] { tvAnnotationList.Nodes.First() });

            Add(mainPanel);

            // The width is the panel's preferred width plus 100, and equal minimum and maximum
            // sizes keep the window from being resized.
            this.Size = new Size(mainPanel.PreferredSize.Width+100, mainPanel.PreferredSize.Height);
            this.MinimumSize = this.Size;
            MaximumSize = this.Size;
        }

        private void BtnDelete_Click(object sender, EventArgs args)
        {
            if (tvAnnotationList.SelectedNodes.Any())
            {
                var node = tvAnnotationList.SelectedNodes[0] as AnnotationTreeNode;
                // The slot is set to null rather than removed, so every other node's
                // AnnotationIndex still points at its own text; deleting index 1 of [a, b, c]
                // leaves [a, null, c].
                currentAnnotationList[node.AnnotationIndex] = null;
                tvAnnotationList.Nodes.Remove(node);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs args)
        {
            Close();
        }

        public delegate void OnUpdatedAnnotationRequested(object sender, string pageLocation, List<string> annotationList);
        public event OnUpdatedAnnotationRequested UpdatedAnnotationRequested;

        private void BtnSave_Click(object sender, EventArgs args)
        {
            if(UpdatedAnnotationRequested != null)
                UpdatedAnnotationRequested(sender, PageLocation, currentAnnotationList.Where(x => !String.IsNullOrEmpty(x)).ToList());
            Close();
        }

        private void BtnAdd_Click(object sender, EventArgs args)
        {
            var dlg = new AddPageAnnotationDialog();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // A new node takes the list length as its index, which matches the slot appended
                // below. Its trailing asterisk is never removed by later edits, because its index
                // lies beyond the original list.
                var node = new AnnotationTreeNode(currentAnnotationList.Count, dlg.Annotation, tvAnnotationList);
                tvAnnotationList.Nodes.Add(node);
                node.Text += '*';
                node.Modified = true;
                currentAnnotationList.Add(dlg.Annotation);

                tvAnnotationList.SelectNodes(new TreeNode[] { node });
            }
        }

        private void TvAnnotationList_SelectionChanged(object sender, TreeViewSelectionChangedEventArgs args)
        {
            if(args.SelectedNodes.Any())
            {
                var node = args.SelectedNodes[0] as AnnotationTreeNode;
                // Loads the selected node's current text, which may already hold unsaved edits;
                // with nothing selected, the editor is cleared and disabled.
                txtAnnotation.Text = currentAnnotationList[node.AnnotationIndex];
                txtAnnotation.Enabled = true;
            }
            else
            {
                txtAnnotation.Text = String.Empty;
                txtAnnotation.Enabled = false;
            }
        }

        private void TxtAnnotation_TextChanged(object sender, EventArgs args)
        {
            if (tvAnnotationList.SelectedNodes.Any())
            {
                var node = tvAnnotationList.SelectedNodes[0] as AnnotationTreeNode;
                // Each edit is stored at once in the current list, so switching nodes keeps
                // unsaved changes.
                currentAnnotationList[node.AnnotationIndex] = txtAnnotation.Text;
                // Only nodes for annotations present at opening track changes against
                // OriginalText.
                if(originalAnnotationList.Count > node.AnnotationIndex)
                {
                    if (txtAnnotation.Text == node.OriginalText && node.Modified)
                    {
                        node.Modified = false;
                        // Typing the text back to its original value drops the asterisk that was
                        // added when the node first changed.
                        node.Text = node.Text.Substring(0, node.Text.Length - 1);
                    }
                    else if (txtAnnotation.Text != node.OriginalText && !node.Modified)
                    {
                        node.Modified = true;
                        node.Text += '*';
                    }
                }

            }
        }
    }
}
