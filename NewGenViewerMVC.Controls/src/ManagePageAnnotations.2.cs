/*
 * A fixed-size window for editing a page's list of annotations. The constructor keeps two copies
 * of the list: one untouched for comparison and one that edits change. Each tree node holds an
 * index into the current list, and the note box writes the selected node's text back to that slot.
 * Deleting nulls a slot instead of removing it, so the indices of the other nodes stay valid, and
 * adding appends a slot. Save raises UpdatedAnnotationRequested with the non-empty entries and
 * then closes; Cancel closes without raising it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using HelpViewer.Lib;
using NewGenViewerMVC.Data;
using HelpViewer.ToolkitExtensions;

namespace NewGenViewerMVC.Controls
{
	/// <summary>
	/// Represents a window for managing page level annotations
	/// </summary>
	public class ManagePageAnnotations : Window
	{
		/// <summary>
		/// Never changed after construction, so its length marks where annotations added in this
		/// window begin.
		/// </summary>
		private List<string> originalAnnotationList;
		/// <summary>
		/// Slot i holds the text of the node whose AnnotationIndex is i, or null once that node is
		/// deleted.
		/// </summary>
		private List<string> currentAnnotationList;
		private string breadcrumb;
		private RichTextBox txtAnnotation;
		private TreeView tvAnnotationList;

		public string PageLocation { get; private set; }

		/// <summary>
		/// Represents a method which handls the <see cref="ManagePageAnnotations.UpdatedAnnotationRequested"/> event
		/// </summary>
		public delegate void OnUpdatedAnnotationRequested(object sender, string pageLocation, List<string> annotationList);

		/// <summary>
		/// Fires when an updated annotation is requested
		/// </summary>
		public event OnUpdatedAnnotationRequested UpdatedAnnotationRequested;

		/// <summary>
		/// Creates an instance of manage page annotations window
		/// </summary>
		public ManagePageAnnotations(string breadcrumb, string pageLocation, IEnumerable<string> annotations)
			: base()
		{
			// Two separate ToList calls give independent lists, so editing the current list never
			// alters the original one.
			this.originalAnnotationList = annotations.ToList();
			this.currentAnnotationList = annotations.ToList();
			this.Text = HelpViewerControlStrings.PageLevelAnnotations;
			this.breadcrumb = breadcrumb;
			this.PageLocation = pageLocation;

			TableLayoutPanel tlpMain = new TableLayoutPanel();
			tlpMain.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 25);
			tlpMain.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 75);
			tlpMain.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 0);
			tlpMain.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100);
			tlpMain.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 2);

			Label lblBreadcrumb = new Label(breadcrumb);
			tlpMain.Controls.Add(lblBreadcrumb, 0, 0, 1, 2);

			tvAnnotationList = new TreeView();
			// Each node's index equals its position in both lists when the window opens.
			int index = 0;
			foreach (string annotation in originalAnnotationList)
			{
				AnnotationTreeNode node = new AnnotationTreeNode(index, annotation, tvAnnotationList);
				tvAnnotationList.Nodes.Add(node);
				index++;
			}
			tlpMain.Controls.Add(tvAnnotationList, 1, 0);


			txtAnnotation = new RichTextBox();
			tlpMain.Controls.Add(txtAnnotation, 1, 1);


			TableLayoutPanel tlpButtons = new TableLayoutPanel();
			tlpButtons.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 0);
			tlpButtons.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 1);
			tlpButtons.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100);
			tlpButtons.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 3);
			tlpButtons.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 4);

			Button btnAdd = new Button(HelpViewerControlStrings.Add);
			btnAdd.Click += btnAdd_Click;
			tlpButtons.Controls.Add(btnAdd, 0, 0);

			Button btnDelete = new Button(HelpViewerControlStrings.Delete);
			btnDelete.Click += btnDelete_Click;
			tlpButtons.Controls.Add(btnDelete, 0, 1);

			Button btnSave = new Button(HelpViewerControlStrings.Save);
			btnSave.Click += btnSave_Click;
			tlpButtons.Controls.Add(btnSave, 0, 3);

			Button btnCancel = new Button(HelpViewerControlStrings.Cancel);
			btnCancel.Click += btnCancel_Click;
			tlpButtons.Controls.Add(btnCancel, 0, 4);

			tlpMain.Controls.Add(tlpButtons, 2, 0, 1, 2);

			tvAnnotationList.SelectionChanged += tvAnnotationList_SelectionChanged;
			txtAnnotation.TextChanged += txtAnnotation_TextChanged;

			// Selecting the first node fills the note box; nothing is selected if the page has no
			// annotations.
			if (tvAnnotationList.Nodes.Any())
				tvAnnotationList.SelectNodes(new TreeNode[] { tvAnnotationList.Nodes.First() });

			Add(tlpMain);

			// Minimum and maximum are set to the same size, so the window cannot be resized; the
			// extra 100 is added to the preferred width only.
			Size = new Size(tlpMain.PreferredSize.Width + 100, tlpMain.PreferredSize.Height);
			MinimumSize = Size;
			MaximumSize = Size;
		}

		private void btnDelete_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
		{
			// Only the first selected node is deleted, and nothing happens without a selection.
			if (tvAnnotationList.SelectedNodes.Any())
			{
				AnnotationTreeNode selected = tvAnnotationList.SelectedNodes[0] as AnnotationTreeNode;
				// For example, with [a, b, c] deleting b leaves [a, null, c], so the node for c
				// still finds its text at index 2; Save later filters out the null.
				currentAnnotationList[selected.AnnotationIndex] = null;
				tvAnnotationList.Nodes.Remove(selected);
			}
		}

		private void btnCancel_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
		{
			Close();
		}

		private void btnSave_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
		{
			if (UpdatedAnnotationRequested != null)
			{
				// Entries cleared to empty text are dropped along with deleted ones, and the
				// sender passed on is the Save button rather than the window.
				UpdatedAnnotationRequested(sender, this.PageLocation, currentAnnotationList.Where(x => !string.IsNullOrEmpty(x)).ToList());
			}

			Close();
		}

		private void btnAdd_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
		{
			AddPageAnnotationDialog annotationDialog = new AddPageAnnotationDialog();

			if (annotationDialog.ShowDialog(this) == Melmedex.UI.Toolkit.DialogResult.OK)
			{
				// Count is read before the append below, so with three entries the new node gets
				// index 3, which is the slot the append fills.
				AnnotationTreeNode newNode = new AnnotationTreeNode(currentAnnotationList.Count, annotationDialog.Annotation, tvAnnotationList);
				tvAnnotationList.Nodes.Add(newNode);
				// Added nodes are marked modified at once; the text handler returns early for
				// them, so their "*" is never removed.
				newNode.Text += "*";
				newNode.Modified = true;
				// This append must come before selecting the node, because selection loads the
				// note box from this index and would fail on a missing slot.
				currentAnnotationList.Add(annotationDialog.Annotation);
				tvAnnotationList.SelectNodes(new TreeNode[] { newNode });
			}
		}

		/// <summary>
		/// Occurs when the selected annotation changes
		/// </summary>
		private void tvAnnotationList_SelectionChanged(object sender, TreeViewSelectionChangedEventArgs args)
		{
			// An empty selection, for example after the last node is deleted, clears and disables
			// the note box so no edit can target a slot.
			if (args.SelectedNodes.Any())
			{
				AnnotationTreeNode selectedNode = args.SelectedNodes[0] as AnnotationTreeNode;
				txtAnnotation.Text = currentAnnotationList[selectedNode.AnnotationIndex];
				txtAnnotation.Enabled = true;
			}
			else
			{
				txtAnnotation.Text = string.Empty;
				txtAnnotation.Enabled = false;
			}
		}

		/// <summary>
		/// Occurs when the selected annotation is changed
		/// </summary>
		private void txtAnnotation_TextChanged(object sender, Melmedex.UI.Toolkit.EventArgs args)
		{
			if (tvAnnotationList.SelectedNodes.Any())
			{
				AnnotationTreeNode selectedNode = tvAnnotationList.SelectedNodes[0] as AnnotationTreeNode;
				currentAnnotationList[selectedNode.AnnotationIndex] = txtAnnotation.Text;

				// Indices at or past the original count belong to added nodes, which have no
				// original text to compare with, so the marker logic is skipped.
				if (this.originalAnnotationList.Count <= selectedNode.AnnotationIndex)
				{
					return;
				}

				// The "*" shows that the text differs from the node's original; returning to the
				// original text strips the last character, so "Note*" becomes "Note". This relies
				// on "*" being appended exactly when Modified is set to true.
				if (txtAnnotation.Text == selectedNode.OriginalText && selectedNode.Modified)
				{
					selectedNode.Modified = false;
					selectedNode.Text = selectedNode.Text.Substring(0, selectedNode.Text.Length - 1);
				}
				else if (txtAnnotation.Text != selectedNode.OriginalText && !selectedNode.Modified)
				{
					selectedNode.Modified = true;
					selectedNode.Text += "*";
				}
			}
		}
	}
}
