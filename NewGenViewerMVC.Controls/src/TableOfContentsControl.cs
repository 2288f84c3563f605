/*
 * Wraps a HelpViewerTreeView in a one-cell table layout and passes loading, hiding, showing,
 * highlighting and selection calls straight to it. It adds its own behavior on top. A right-click
 * menu expands or collapses one node's subtree or the whole tree. Ctrl plus the mouse wheel raises
 * OnZoomChanged with a signed step. Font changes are copied to the tree. GetPrevNode and
 * GetNextNode walk the tree in top-to-bottom display order.
 */
using Melmedex.UI.Toolkit;
using Melmedex.Utilities;
using HelpViewer.Lib;
using HelpViewer.ToolkitExtensions;
using NewGenViewerMVC.Data;
using System.Collections.Generic;
using System.Linq;
using Drawing = Melmedex.UI.Toolkit.Drawing;

namespace NewGenViewerMVC.Controls
{
    public class TableOfContentsControl : TableLayoutPanel
    {
        #region Fields/Properties

        public TreeNode SelectedNode
        {
            get { return helpViewerTreeView.SelectedNode; }
        }

        private readonly HelpViewerTreeView helpViewerTreeView;

        private List<TreeViewBinding> currentlyHiddenBindings;
        #endregion Fields/Properties

        #region Events and Delegates

        public delegate void OnSelectedItemChanged(object sender, TreeViewSelectionChangedEventArgs e);
        /// <summary>
        /// Re-raised from the tree view's own event, keeping the tree as sender.
        /// </summary>
        public event OnSelectedItemChanged SelectedItemChanged;

        /// <summary>
        /// Receives a signed step, plus or minus ZOOM_INCREMENT, rather than an absolute zoom
        /// level.
        /// </summary>
        public delegate void ZoomChanged(float zoom);
        public event ZoomChanged OnZoomChanged;

        #endregion Events and Delegates

        #region Constructor/Destructor

        public TableOfContentsControl()
        {
            currentlyHiddenBindings = new List<TreeViewBinding>();

            //Setup Base TableLayoutPanel
            Rows.Add(TableLayoutSizeType.Percent, 100);
            Columns.Add(TableLayoutSizeType.Percent, 100);
            // Sets a 250-pixel width floor and keeps the current height.
            MinimumSize = new Drawing.Size(250, this.Size.Height);

            helpViewerTreeView = new HelpViewerTreeView(HelpViewerControlStrings.NoHelpFound)
            {
                IsMultiSelectable = false,
                BackColor = Palette.WhiteSmoke,
                ContextMenuEventsEnabled = true
            };

            helpViewerTreeView.MouseUp += treeView_MouseUp;
            helpViewerTreeView.SelectedItemChanged += helpViewerTreeView_SelectedItemChanged;
            Controls.Add(helpViewerTreeView, 0, 0);

            helpViewerTreeView.Visible = true;

            //TOC Zoom
            this.FontChanged += ((b, c) =>
            {
                // Subscribed before the Font is set below, so that initial font and any later
                // change also reach the tree.
                helpViewerTreeView.Font = this.Font;
            });

            this.MouseWheel += ((object sender, MouseEventArgs args) =>
            {
                // Reacts only with Ctrl alone held and no mouse button down. The sign of Delta
                // picks the direction, and a zero Delta sends nothing.
                if (args.Button == MouseButton.None && args.Modifiers == Keys.Control)
                {
                    if (args.Delta > 0)
                    {
                        OnZoomChanged(ZoomConstants.ZOOM_INCREMENT);
                    }
                    else if (args.Delta < 0)
                    {
                        OnZoomChanged(ZoomConstants.ZOOM_INCREMENT* -1);
                    }
                }
            });

            this.Font = new Drawing.Font(this.Font.FamilyName, 10f);
            //TOC Zoom

            this.GotFocus += ((object sender, EventArgs args) => 
            {
                // Forwards focus so keyboard navigation goes straight to the tree.
                helpViewerTreeView.Focus();
            });
        }

        private void helpViewerTreeView_SelectedItemChanged(object sender, TreeViewSelectionChangedEventArgs e)
        {
            if(SelectedItemChanged != null)
            {
                SelectedItemChanged(sender, e);
            }
        }

        private void treeView_MouseUp(object sender, MouseEventArgs args)
        {
            // Null when the click lands on empty space, which decides whether node-specific items
            // are offered.
            TreeNode node = helpViewerTreeView.GetNodeAtPoint(args.Location);

            if (args.Button == MouseButton.Right)
            {
                ContextMenu tocContextMenu = new ContextMenu();
                MenuItem expandTOC, collapseTOC;

                // Expand and Collapse for the clicked node appear only when a node was hit; the
                // whole-tree items are always added.
                if (node != null)
                {
                    MenuItem expandSelected = new MenuItem(HelpViewerControlStrings.Expand);
                    MenuItem collapseSelected = new MenuItem(HelpViewerControlStrings.Collapse);

                    // Expands the clicked node itself, then every descendant that has children.
                    expandSelected.Clicked += ((b, c) => { node.Expand(); ChangeTOCState(node.Nodes, true); });
                    collapseSelected.Clicked += ((b, c) => { node.Collapse(); ChangeTOCState(node.Nodes, false); });

                    tocContextMenu.Items.Add(expandSelected);
                    tocContextMenu.Items.Add(collapseSelected);
                    tocContextMenu.Items.Add(new MenuSeparator());
                }

                expandTOC = new MenuItem(HelpViewerControlStrings.ExpandTableOfContents);
                collapseTOC = new MenuItem(HelpViewerControlStrings.CollapseTableOfContents);



                expandTOC.Clicked += ((b, c) => { ChangeTOCState(helpViewerTreeView.Nodes, true); });
                collapseTOC.Clicked += ((b, c) => { ChangeTOCState(helpViewerTreeView.Nodes, false); });



                tocContextMenu.Items.Add(expandTOC);
                tocContextMenu.Items.Add(collapseTOC);

                // GlobalLocation places the menu at the click point rather than relative to the
                // tree.
                tocContextMenu.Show(args.GlobalLocation);
            }
        }

        public TreeNode GetNodeAtPoint(Drawing.Point p)
        {
            return helpViewerTreeView.GetNodeAtPoint(p);
        }

        public TreeNode FindNode(string pageLocation)
        {
            // Returns null when no page matches.
            return helpViewerTreeView.FlattenedNodes.Where(x => x.Binding.PageLocation == pageLocation).FirstOrDefault();
        }

        public void RestoreHiddenBindings()
        {
            // Same as ShowBindings with no argument; what a null list shows is up to the tree
            // view.
            ShowBindings(null);
        }

        public void HideBindings(List<TreeViewBinding> data)
        {
            helpViewerTreeView.HideBindings(data);
        }
        public void ShowBindings(List<TreeViewBinding> bindings = null)
        {
            helpViewerTreeView.ShowBindings(bindings);
        }

        public void LoadBindings(List<TreeViewBinding> data)
        {
            helpViewerTreeView.LoadBindings(data);
        }

        public void RemoveNodeHighlighting()
        {
            helpViewerTreeView.RemoveNodeHighlighting();
        }

        /// <summary>
        /// Gives the node just above in display order. With a previous sibling, it descends through
        /// LastNode to that sibling's deepest last descendant. Otherwise it returns the parent, and
        /// null for the first root. With roots A (children A1, A2 &gt; A2a) and B, the node before
        /// B is A2a.
        /// </summary>
        public TreeNode GetPrevNode(TreeNode currentNode)
        {
            if (currentNode == null)
            {
                return null;
            }
            if (currentNode.PreviousNode != null)
            {
                var lastNode = currentNode.PreviousNode;
                // Descends through nodes whether or not they are expanded.
                while (lastNode.Nodes != null && lastNode.Nodes.Count > 0)
                {
                    lastNode = lastNode.LastNode;
                }
                return lastNode;
            }
            else if (currentNode.Parent != null)
            {
                return currentNode.Parent;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the node just below in pre-order: the first child if any, else the next sibling,
        /// else the next sibling of the nearest ancestor that has one. From A2a in the tree above,
        /// this climbs past A2 to A and returns B; from the last node it returns null.
        /// </summary>
        public TreeNode GetNextNode(TreeNode currentNode)
        {
            if (currentNode == null)
            {
                return null;
            }

            // if there are children, the next node is the first child
            if (currentNode.Nodes.Count > 0)
            {
                TreeNode nextNode = currentNode.Nodes.FirstOrDefault();
                if (nextNode != null)
                {
                    return nextNode;
                }
            }

            // if the current node is directly above it's sibling, then the next 
            // node is it's sibling
            if (currentNode.NextNode != null)
            {
                return currentNode.NextNode;
            }

            // go back up to parents and find parents' siblings to go to
            if (currentNode.Parent == null)
            {
                return null;
            }

            var parentNode = currentNode.Parent;
            var parentSibling = parentNode.NextNode;
            // Climbs one level at a time until an ancestor has a next sibling or the root is
            // reached.
            while (parentSibling == null)
            {
                if (parentNode.Parent != null)
                {
                    parentNode = parentNode.Parent;
                    parentSibling = parentNode.NextNode;
                }
                else
                {
                    break;
                }
            }
            if (parentSibling != null)
            {
                return parentSibling;
            }

            return null;
        }

        public void EnsureTreeNodeIsInVisibleRegion(TreeNode node)
        {
            helpViewerTreeView.EnsureTreeNodeIsInVisibleRegion(node);
        }

        public TreeNode GetTreeNode(TreeViewBinding binding)
        {
            return helpViewerTreeView.GetTreeNode(binding);
        }

        public void HighlightBook(TreeViewBinding binding, Melmedex.Utilities.Color highlightColor)
        {
            helpViewerTreeView.HighlightBookForBinding(binding, highlightColor);
        }
        #endregion Constructor/Destructor

        #region MouseEvent methods
        public bool TreeViewEnabled
        {
            set { helpViewerTreeView.Enabled = value; }
        }

        private void ChangeTOCState(TreeNodeCollection nodeCollection, bool expanded)
        {
            // Shows a wait cursor and disables input for the bulk change; BeginUpdate and
            // EndUpdate batch the redraw into one.
            Cursor.Current = Cursors.Wait;
            this.Enabled = false;
            helpViewerTreeView.BeginUpdate();
            // Copies the collection to a list before walking it.
            ChangeTOCStateInternal(nodeCollection.ToList(), expanded);
            helpViewerTreeView.EndUpdate();
            this.Enabled = true;
            Cursor.Current = Cursors.Default;
            return;
        }

        private void ChangeTOCStateInternal(List<TreeNode> nodes, bool expanded)
        {
            foreach (TreeNode tn in nodes)
            {
                // Leaves are skipped; only nodes with children are expanded or collapsed and then
                // descended, so recursion depth matches tree depth.
                if (tn.Nodes != null && tn.Nodes.Count > 0)
                {
                    if (expanded)
                    {
                        tn.Expand();
                    }
                    else
                    {
                        tn.Collapse();
                    }
                    ChangeTOCStateInternal(tn.Nodes.ToList(), expanded);
                }
            }
        }

        /// <summary>
        /// params lets callers pass any number of nodes, including none, as separate arguments or
        /// an array.
        /// </summary>
        public void SelectNodes(params TreeNode[] treeNodes)
        {
            helpViewerTreeView.SelectNodes(treeNodes);
        }
        #endregion MouseEvent methods
    }
}
