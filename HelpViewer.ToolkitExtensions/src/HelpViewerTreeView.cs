/*
 * Shows TreeViewBinding hierarchies as a tree and lets callers hide, re-show and highlight books
 * in it. LoadBindings rebuilds the whole tree and records every node in FlattenedNodes, which
 * later lookups search. HideBindings detaches nodes from the first root's children into
 * hiddenNodes, and ShowBindings reinserts them in their original order using DefaultPosition.
 * HighlightBookForBinding colors a book's expanded subtree, and the AfterExpand handler carries a
 * parent's color into children as they are opened. Each public method re-runs itself on the
 * control's thread through Invoke when it is called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melmedex.UI.Toolkit;
using HelpViewer.Lib;
using MColor = Melmedex.Utilities.Color;
using Melmedex.Utilities;

namespace HelpViewer.ToolkitExtensions
{
    public class HelpViewerTreeView : TreeView
    {
        #region Properties & Attributes
        /// <summary>
        /// Filled in depth-first pre-order by ProcessNode and emptied only by LoadBindings. Hidden
        /// nodes stay in this list, so lookups and highlight resets still reach them.
        /// </summary>
        public List<HelpViewerTreeNode> FlattenedNodes { get; private set; }

        /// <summary>
        /// Set by HighlightBookForBinding and cleared by RemoveNodeHighlighting or by a null
        /// binding.
        /// </summary>
        public TreeNode SelectedNode { get; private set; }

        private string noHelpFoundMessage = string.Empty;

        /// <summary>
        /// Nodes detached by HideBindings and still waiting for ShowBindings. Each node appears
        /// here at most once.
        /// </summary>
        private List<HelpViewerTreeNode> hiddenNodes = new List<HelpViewerTreeNode>();

        /// <summary>
        /// These signatures let each public method pass itself to Invoke with its own arguments
        /// when InvokeRequired is true.
        /// </summary>
        private delegate void UpdateBindingsHandler(IEnumerable<TreeViewBinding> bindings);
        private delegate void HighlightBookForBindingHandler(TreeViewBinding binding, MColor highlightColor);
        private delegate void RemoveNodeHighlightingHandler();
        private delegate void HighlightChildrenHandler(TreeNode node, MColor color);
        #endregion

        #region Events
        public delegate void OnSelectedItemChanged(object sender, TreeViewSelectionChangedEventArgs e);
        /// <summary>
        /// Raised only when a selection change actually adds or removes nodes.
        /// </summary>
        public event OnSelectedItemChanged SelectedItemChanged;

        #endregion

        #region Constructor
        public HelpViewerTreeView(string noHelpFoundMessage)
        {
            this.FlattenedNodes = new List<HelpViewerTreeNode>();
            this.noHelpFoundMessage = noHelpFoundMessage;
            // Both handlers are detached and reattached around programmatic changes later on, so
            // they must be attached here first.
            this.SelectionChanged += new TreeViewSelectionChangedEventDelegate(this.HelpViewerTreeView_SelectionChanged);
            this.AfterExpand += new TreeViewEventDelegate(this.HelpViewerTreeView_AfterExpand);
        }
        #endregion

        #region Load and Hide Bindings
        public void LoadBindings(IEnumerable<TreeViewBinding> bindings)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateBindingsHandler(LoadBindings), bindings);
                return;
            }

            // All three collections are cleared together, so no hidden node or lookup entry from
            // an earlier load survives the rebuild.
            this.Nodes.Clear();
            this.FlattenedNodes.Clear();
            this.hiddenNodes.Clear();

            //No help found specifically for this page
            if (!bindings.Any())
            {
                // For an empty sequence, a single placeholder with position 0 and no Binding is
                // shown instead of any books.
                HelpViewerTreeNode noHelpFoundNode = new HelpViewerTreeNode(0, this, noHelpFoundMessage);
                this.Nodes.Add(noHelpFoundNode);
            }
            else
            {
                // The counter gives each top-level book its DefaultPosition in the order the
                // bindings were supplied.
                int i = 0;
                foreach (TreeViewBinding binding in bindings)
                {
                    HelpViewerTreeNode bookNode = ProcessNode(binding, i);
                    i++;
                    this.FlattenedNodes.Add(bookNode);
                    this.Nodes.Add(bookNode);
                    bookNode.Expand();
                }
            }
        }

        public void HideBindings(IEnumerable<TreeViewBinding> bindings)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateBindingsHandler(HideBindings), bindings);
                return;
            }

            // The control stays disabled under a wait cursor while nodes are removed, and it is
            // re-enabled at the end.
            Cursor.Current = Cursors.Wait;
            this.Enabled = false;
            // The handler is detached so that the node removals below do not raise
            // SelectedItemChanged.
            this.SelectionChanged -= new TreeViewSelectionChangedEventDelegate(this.HelpViewerTreeView_SelectionChanged);
            HelpViewerTreeNode selectedNode = this.SelectedNodes.FirstOrDefault() as HelpViewerTreeNode;
            foreach (TreeViewBinding binding in bindings)
            {
                // The node that is currently selected first, matched by BindingID, is never
                // hidden.
                if (selectedNode == null || selectedNode.Binding == null || selectedNode.Binding.BindingID != binding.BindingID)
                {
                    // The lookup needs both the title and the very same binding object in Tag.
                    HelpViewerTreeNode node = this.FlattenedNodes.Find(n => n.Text == binding.Title && n.Tag == binding);
                    // Skipping nodes that are already hidden keeps hiddenNodes free of duplicates.
                    if (!this.hiddenNodes.Contains(node) && node != null)
                    {
                        this.hiddenNodes.Add(node);
                        // The node is detached only from the child list of the first root node.
                        this.Nodes[0].Nodes.Remove(node);
                    }
                }
            }
            this.SelectionChanged += new TreeViewSelectionChangedEventDelegate(this.HelpViewerTreeView_SelectionChanged);
            this.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        public void ShowBindings(IEnumerable<TreeViewBinding> bindings)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateBindingsHandler(ShowBindings), bindings);
                return;
            }

            Cursor.Current = Cursors.Wait;
            this.Enabled = false;
            HelpViewerTreeNode[] nodesToShow = new HelpViewerTreeNode[0];
            // A null argument means every hidden node is shown. Otherwise the nodes are picked by
            // whether their Binding is in the list, and any that are not hidden are skipped below.
            if (bindings == null)
            {
                nodesToShow = this.hiddenNodes.ToArray();
            }
            else
            {
                nodesToShow = this.FlattenedNodes.FindAll(n => bindings.Contains(n.Binding)).ToArray();
            }
            foreach (HelpViewerTreeNode node in nodesToShow)
            {
                if (this.hiddenNodes.Contains(node))
                {
                    // The node is inserted after the visible sibling with the largest lower
                    // DefaultPosition, or at index 0 if there is none. With positions 0 to 4,
                    // where 1 and 3 are hidden, showing 3 places it after 2, and showing 1 later
                    // places it after 0. This restores 0 to 4 in whichever order the nodes come
                    // back.
                    IEnumerable<TreeNode> nodes = this.Nodes[0].Nodes.Where(n => (n as HelpViewerTreeNode).DefaultPosition < node.DefaultPosition).OrderByDescending(n => (n as HelpViewerTreeNode).DefaultPosition);
                    HelpViewerTreeNode insertBeforeNode = nodes.FirstOrDefault() as HelpViewerTreeNode;
                    if (insertBeforeNode == null)
                    {
                        this.Nodes[0].Nodes.Insert(0, node);
                    }
                    else
                    {
                        this.Nodes[0].Nodes.Insert(this.Nodes[0].Nodes.IndexOf(insertBeforeNode) + 1, node);
                    }
                    // A re-shown node takes on its parent's current color, and its expanded
                    // descendants do too, so it matches a book that was highlighted while it was
                    // hidden.
                    if (node.Parent.BackColor != node.BackColor)
                    {
                        node.BackColor = node.Parent.BackColor;
                        if (node.IsExpanded)
                        {
                            HighlightChildren(node, node.Parent.BackColor);
                        }
                    }
                    this.hiddenNodes.Remove(node);
                }
            }
            this.Refresh();
            this.Enabled = true;
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region Highlight Operations
        public void HighlightBookForBinding(TreeViewBinding binding, MColor highlightColor)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HighlightBookForBindingHandler(HighlightBookForBinding), binding, highlightColor);
                return;
            }

            // A null binding means that nothing is highlighted, so the selection record and all
            // node colors are reset.
            if (binding == null)
            {
                this.SelectedNode = null;
                this.RemoveNodeHighlighting();
                return;
            }

            // Matching uses the BindingID of the binding stored in Tag, and the first match is
            // taken.
            IEnumerable<HelpViewerTreeNode> bookNodes = this.FlattenedNodes.Where(n =>
            {
                TreeViewBinding bind = n.Tag as TreeViewBinding;
                return bind != null && bind.BindingID == binding.BindingID;
            });
            HelpViewerTreeNode selectedNode = bookNodes.FirstOrDefault();
            // The handler is detached so that this programmatic selection does not raise
            // SelectedItemChanged.
            this.SelectionChanged -= new TreeViewSelectionChangedEventDelegate(this.HelpViewerTreeView_SelectionChanged);
            this.SelectNodes(new HelpViewerTreeNode[1] { selectedNode });
            this.SelectionChanged += new TreeViewSelectionChangedEventDelegate(this.HelpViewerTreeView_SelectionChanged);
            this.SelectedNode = selectedNode;

            if (selectedNode != null)
            {
                HelpViewerTreeNode parentNode = selectedNode;
                // The loop climbs to the ancestor whose parent is a root node. For root > book >
                // chapter > topic, selecting the topic colors the subtree of the book. When a root
                // node itself is selected, the loop does not run and only that node's subtree is
                // colored.
                while (parentNode.Parent != null && parentNode.Parent.Parent != null)
                {
                    parentNode = parentNode.Parent as HelpViewerTreeNode;
                }
                this.AfterExpand -= new TreeViewEventDelegate(this.HelpViewerTreeView_AfterExpand);
                this.HighlightChildren(parentNode, highlightColor);
                this.AfterExpand += new TreeViewEventDelegate(this.HelpViewerTreeView_AfterExpand);
            }
        }

        /// <summary>
        /// This resets every node in FlattenedNodes to transparent, including hidden ones, so they
        /// do not come back still colored.
        /// </summary>
        public void RemoveNodeHighlighting()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RemoveNodeHighlightingHandler(RemoveNodeHighlighting));
                return;
            }

            this.SelectedNode = null;
            foreach (TreeNode node in FlattenedNodes)
            {
                node.BackColor = Palette.Transparent;
            }
        }

        public HelpViewerTreeNode GetTreeNode(TreeViewBinding binding)
        {
            if (binding == null)
            {
                return null;
            }
            // The search uses Binding rather than Tag and returns the first node with the same
            // BindingID.
            return FlattenedNodes.Where(n => n.Binding.BindingID == binding.BindingID).FirstOrDefault();
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Builds a node and its subtree recursively. Each node is added to FlattenedNodes before
        /// its children, so the list ends up in pre-order. nodePosition is the index among
        /// siblings. The binding is stored in both Tag and Binding because Hide and Highlight read
        /// Tag, while Show and GetTreeNode read Binding.
        /// </summary>
        private HelpViewerTreeNode ProcessNode(TreeViewBinding binding, int nodePosition)
        {
            HelpViewerTreeNode node = new HelpViewerTreeNode(nodePosition, this);
            node.Text = binding.Title;
            node.Tag = binding;
            node.Binding = binding;
            node.BackColor = Palette.Transparent;
            FlattenedNodes.Add(node);
            if (binding.Children != null)
            {
                int i = 0;
                foreach (TreeViewBinding child in binding.Children)
                {
                    node.Nodes.Add(ProcessNode(child, i));
                    i++;
                }
            }
            return node;
        }

        /// <summary>
        /// This colors the node and its direct children, and it recurses only into expanded
        /// children. Collapsed branches get their color from the AfterExpand handler when they are
        /// opened.
        /// </summary>
        private void HighlightChildren(TreeNode node, MColor color)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new HighlightChildrenHandler(HighlightChildren), node, color);
                return;
            }

            node.BackColor = color;
            TreeNode childNode = node.FirstNode;
            while (childNode != null)
            {
                childNode.BackColor = color;
                if (childNode.IsExpanded)
                {
                    this.HighlightChildren(childNode, color);
                }
                childNode = childNode.NextNode;
            }
        }
        #endregion

        #region Event Handlers
        private void HelpViewerTreeView_SelectionChanged(object sender, TreeViewSelectionChangedEventArgs args)
        {
            if (SelectedItemChanged != null)
            {
                // Selection events that neither add nor remove nodes are not forwarded.
                if (args.AddedNodes.Length > 0 || args.RemovedNodes.Length > 0)
                {
                    this.SelectedItemChanged(sender, args);
                }
            }
        }

        private void HelpViewerTreeView_AfterExpand(object sender, TreeViewEventArgs args)
        {
            if (args.Node.Parent != null)
            {
                // A non-transparent parent counts as highlighted, so its color is copied into the
                // subtree that has just been expanded.
                if (args.Node.Parent.BackColor != Palette.Transparent)
                {
                    this.HighlightChildren(args.Node, args.Node.Parent.BackColor);
                }
            }
        }
        #endregion
    }
}
