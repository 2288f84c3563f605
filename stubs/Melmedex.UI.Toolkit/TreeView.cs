// Stands in for the Melmedex UI toolkit, which can't be had: its tree view over the Windows Forms
// one.
using System.Linq;
using Melmedex.UI.Toolkit.Base;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.Utilities;
using WF = System.Windows.Forms;

namespace Melmedex.UI.Toolkit
{
    public class TreeViewEventArgs : EventArgs
    {
        internal TreeViewEventArgs(TreeNode node) { Node = node; }
        public TreeNode Node { get; }
    }

    public delegate void TreeViewEventDelegate(object sender, TreeViewEventArgs args);

    public class TreeViewSelectionChangedEventArgs : EventArgs
    {
        internal TreeViewSelectionChangedEventArgs(TreeNode[] selected, TreeNode[] added, TreeNode[] removed)
        {
            SelectedNodes = selected; AddedNodes = added; RemovedNodes = removed;
        }

        public TreeNode[] SelectedNodes { get; }
        public TreeNode[] AddedNodes { get; }
        public TreeNode[] RemovedNodes { get; }
    }

    public delegate void TreeViewSelectionChangedEventDelegate(object sender, TreeViewSelectionChangedEventArgs args);

    public class TreeViewItemDoubleClickedEventArgs : EventArgs
    {
        internal TreeViewItemDoubleClickedEventArgs(TreeNode node) { SelectedNode = node; }
        public TreeNode SelectedNode { get; }
    }

    public delegate void TreeViewItemDoubleClickedEventDelegate(object sender, TreeViewItemDoubleClickedEventArgs args);

    public class TreeNodeCollection : NativeList<TreeNode>
    {
        internal TreeNodeCollection(WF.TreeNodeCollection native) : base(native) { }
    }

    /// <summary>A node; the tree view it is made for is where it will be added.</summary>
    public class TreeNode : NativeWrapper
    {
        internal WF.TreeNode N => (WF.TreeNode)NativeObject;
        Color backColor = Palette.Transparent;

        public TreeNode(TreeView treeView) : this(treeView, "") { }

        public TreeNode(TreeView treeView, string text) : base(new WF.TreeNode(text))
        {
            Nodes = new TreeNodeCollection(N.Nodes);
        }

        public TreeNodeCollection Nodes { get; }
        public object Tag { get; set; }
        public string Text { get => N.Text; set => UIThread.Do(() => N.Text = value); }
        public Color BackColor { get => backColor; set { backColor = value; UIThread.Do(() => N.BackColor = value.Native); } }
        public bool IsExpanded => N.IsExpanded;
        public TreeNode Parent => Of<TreeNode>(N.Parent);
        public TreeNode FirstNode => Of<TreeNode>(N.FirstNode);
        public TreeNode LastNode => Of<TreeNode>(N.LastNode);
        public TreeNode NextNode => Of<TreeNode>(N.NextNode);
        public TreeNode PreviousNode => Of<TreeNode>(N.PrevNode);

        public void Expand() => UIThread.Do(N.Expand);
        public void Collapse() => UIThread.Do(N.Collapse);
    }

    /// <summary>
    /// A single-selection tree. SelectionChanged follows both the user's clicks and SelectNodes,
    /// with the nodes that came into and left the selection.
    /// </summary>
    public class TreeView : Control
    {
        WF.TreeView Tree => (WF.TreeView)Native;
        TreeNode[] selection = new TreeNode[0];

        public TreeView() : base(new NativeTree { HideSelection = false, FullRowSelect = true })
        {
            Nodes = new TreeNodeCollection(Tree.Nodes);
            Tree.AfterSelect += (s, e) => SelectionMoved();
            Tree.AfterExpand += (s, e) => AfterExpand?.Invoke(this, new TreeViewEventArgs(Of<TreeNode>(e.Node)));
            Tree.NodeMouseDoubleClick += (s, e) => ItemDoubleClicked?.Invoke(this, new TreeViewItemDoubleClickedEventArgs(Of<TreeNode>(e.Node)));
        }

        public event TreeViewSelectionChangedEventDelegate SelectionChanged;
        public event TreeViewEventDelegate AfterExpand;
        public event TreeViewItemDoubleClickedEventDelegate ItemDoubleClicked;

        public TreeNodeCollection Nodes { get; }
        public TreeNode[] SelectedNodes => Tree.SelectedNode == null ? new TreeNode[0] : new[] { Of<TreeNode>(Tree.SelectedNode) };
        public Color BackColor { set => UIThread.Do(() => Tree.BackColor = value.Native); }
        public bool IsScrollable { set => UIThread.Do(() => Tree.Scrollable = value); }
        public bool IsMultiSelectable { get; set; }
        public bool ContextMenuEventsEnabled { get; set; }
        public bool ExpandNodeOnDoubleClickEnabled { get; set; }

        public void BeginUpdate() => UIThread.Do(Tree.BeginUpdate);
        public void EndUpdate() => UIThread.Do(Tree.EndUpdate);
        public void EnsureTreeNodeIsInVisibleRegion(TreeNode node) => UIThread.Do(node.N.EnsureVisible);
        public TreeNode GetNodeAtPoint(Point point) => Of<TreeNode>(Tree.GetNodeAt(point.X, point.Y));

        /// <summary>Selects the first node given that is not null, or none.</summary>
        public void SelectNodes(TreeNode[] nodes) => UIThread.Do(() =>
        {
            Tree.SelectedNode = nodes?.FirstOrDefault(n => !ReferenceEquals(n, null))?.N;
            SelectionMoved();
        });

        void SelectionMoved()
        {
            TreeNode[] now = SelectedNodes;
            if (now.Length == selection.Length && (now.Length == 0 || ReferenceEquals(now[0], selection[0]))) return;
            TreeNode[] removed = selection;
            selection = now;
            SelectionChanged?.Invoke(this, new TreeViewSelectionChangedEventArgs(now, now, removed));
        }

        /// <summary>Mono selects the top node when a tree with none selected gets the focus.</summary>
        class NativeTree : WF.TreeView
        {
            protected override void OnGotFocus(System.EventArgs e)
            {
                if (SelectedNode != null) base.OnGotFocus(e);
            }
        }
    }
}
