/*
 * Builds a breadcrumb trail on a toolbar from a tree node and its chain of parents, followed by
 * three fixed action buttons, and re-raises their clicks as this class's own events. SetBreadCrumb
 * clears the bar, walks from the selected node up to the root creating one button per node,
 * reverses that list so the root comes first, and hands it to AddBreadCrumbs. Every method that
 * touches the toolbar checks InvokeRequired and, when needed, re-runs itself on the toolbar's
 * thread through Invoke. Each crumb's Tag holds its TreeNode, so a CrumbSelected handler can read
 * the node from the sender.
 */
using System;
using System.Collections.Generic;
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls;

public class BreadCrumbControl
{
	public delegate void OnCopyClicked(object sender);

	public delegate void OnCopyURLClicked(object sender);

	public delegate void OnCrumbSelected(object sender, ToolBarButtonClickEventArgs args);

	public delegate void OnPasteClicked(object sender);

	private delegate void AddBreadCrumbsHandler(List<ToolBarButton> list);

	private delegate void ClearBreadcrumbHandler();

	private delegate ToolBarButton CreateABreadCrumbHander(string text);

	private readonly ToolBar toolBar;

	public TreeNode CurrentNode { get; private set; }

	private Image imgCopy;

	private Image imgPaste;

	private Image imgCopyURL;

	public event OnCrumbSelected CrumbSelected;

	public event OnCopyClicked CopyClicked;

	public event OnCopyURLClicked CopyURLClicked;

	public event OnPasteClicked PasteClicked;

	public BreadCrumbControl(ToolBar toolBar, Image copyImage, Image pasteImage, Image copyURLImage)
	{
		this.toolBar = toolBar;
		imgCopy = copyImage;
		imgPaste = pasteImage;
		imgCopyURL = copyURLImage;
	}

	public void SetBreadCrumb(TreeNode selectedNode)
	{
		// ClearBreadcrumb resets CurrentNode to null, so the assignment below must come after it
		// or the new node would be wiped.
		ClearBreadcrumb();
		CurrentNode = selectedNode;
		// Only the selected node's label lacks the " >" suffix. For C under B under A, the list is
		// built as [C, "B >", "A >"] and then reversed to show "A >", "B >", "C".
		ToolBarButton toolBarButton = CreateABreadCrumb(selectedNode.Text);
		toolBarButton.Tag = selectedNode;
		List<ToolBarButton> list = new List<ToolBarButton> { toolBarButton };
		TreeNode treeNode = selectedNode;
		while (treeNode.Parent != null)
		{
			treeNode = treeNode.Parent;
			toolBarButton = CreateABreadCrumb(treeNode.Text + " >");
			toolBarButton.Tag = treeNode;
			list.Add(toolBarButton);
		}
		list.Reverse();
		AddBreadCrumbs(list);
	}

	public void ClearBreadcrumb()
	{
		if (toolBar.InvokeRequired)
		{
			// Invoke blocks until the marshalled call has run on the UI thread, so returning here
			// skips the direct path.
			toolBar.Invoke(new ClearBreadcrumbHandler(ClearBreadcrumb), null);
			return;
		}
		CurrentNode = null;
		toolBar.Items.Clear();
	}

	private void AddBreadCrumbs(List<ToolBarButton> list)
	{
		if (toolBar.InvokeRequired)
		{
			toolBar.Invoke(new AddBreadCrumbsHandler(AddBreadCrumbs), new object[1] { list });
			return;
		}
		foreach (ToolBarButton crumb in list)
		{
			// Every call creates new buttons, so handlers are attached to fresh objects and are
			// not stacked on reused ones.
			crumb.ToolBarButtonClick += crumb_ToolBarButtonClick;
			toolBar.Items.Add(crumb);
		}
		// The copy, copy-URL and paste buttons are rebuilt after the crumbs each time, because
		// ClearBreadcrumb removes every toolbar item.
		ToolBarButton copyButton = new ToolBarButton(imgCopy)
		{
			ToolTipText = HelpViewerControlStrings.CopyPageLocation,
			ButtonStyle = ToolBarButtonStyle.Normal
		};
		copyButton.ToolBarButtonClick += copy_ToolBarButtonClick;
		toolBar.Items.Add(copyButton);
		ToolBarButton copyURLButton = new ToolBarButton(imgCopyURL)
		{
			ToolTipText = HelpViewerControlStrings.CopyURLLocation,
			ButtonStyle = ToolBarButtonStyle.Normal
		};
		copyURLButton.ToolBarButtonClick += copyURL_ToolBarButtonClick;
		toolBar.Items.Add(copyURLButton);
		ToolBarButton pasteButton = new ToolBarButton(imgPaste)
		{
			ToolTipText = HelpViewerControlStrings.GoToPage,
			ButtonStyle = ToolBarButtonStyle.Normal
		};
		pasteButton.ToolBarButtonClick += paste_ToolBarButtonClick;
		toolBar.Items.Add(pasteButton);
	}

	private void copy_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
	{
		// With no subscribers the click is ignored; only the sender is forwarded and the event
		// args are dropped.
		if (CopyClicked != null)
		{
			CopyClicked(sender);
		}
	}

	private void copyURL_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
	{
		if (CopyURLClicked != null)
		{
			CopyURLClicked(sender);
		}
	}

	private void paste_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
	{
		if (PasteClicked != null)
		{
			PasteClicked(sender);
		}
	}

	private ToolBarButton CreateABreadCrumb(string text)
	{
		if (toolBar.InvokeRequired)
		{
			// The button is created on the toolbar's thread and passed back to the calling thread
			// through Invoke's return value.
			return (ToolBarButton)toolBar.Invoke(new CreateABreadCrumbHander(CreateABreadCrumb), new object[1] { text });
		}
		return new ToolBarButton(text);
	}

	private void crumb_ToolBarButtonClick(object sender, ToolBarButtonClickEventArgs args)
	{
		if (CrumbSelected != null)
		{
			// The sender is the clicked crumb, whose Tag holds its TreeNode; args is passed
			// through unchanged.
			CrumbSelected(sender, args);
		}
	}
}
