/*
 * A tree node tied to a TreeViewBinding that remembers its original index among its siblings, so
 * the tree view can put it back in place after hiding it. Equality compares Text and Tag, while
 * the hash comes from Binding. The class also serves as an IEqualityComparer with the same rules.
 */
using HelpViewer.Lib;
using Melmedex.UI.Toolkit;
using System.Collections.Generic;

namespace HelpViewer.ToolkitExtensions
{
    public class HelpViewerTreeNode : TreeNode, IEqualityComparer<HelpViewerTreeNode>
    {
        /// <summary>
        /// Set once by the constructor. It is the node's index among its siblings when it was
        /// loaded, and ShowBindings uses it to restore order.
        /// </summary>
        public int DefaultPosition { get; private set; }
        public TreeViewBinding Binding { get; set; }
        public HelpViewerTreeNode(int position, HelpViewerTreeView treeView) : base(treeView)
        {
            this.DefaultPosition = position;
        }

        public HelpViewerTreeNode(int position, HelpViewerTreeView treeView, string text) : base(treeView, text)
        {
            this.DefaultPosition = position;
        }


        public override bool Equals(object obj)
        {
            HelpViewerTreeNode node = obj as HelpViewerTreeNode;
            if (node == null)
            {
                return false;
            }

            return node.Text == this.Text && node.Tag == this.Tag;
        }

        public override int GetHashCode()
        {
            // The hash reads Binding, so Binding must be set before the node is used as a hash
            // key, for example in a set or a dictionary.
            return this.Binding.GetHashCode();
        }

        /// <summary>
        /// Comparer form of Equals. It applies the same Text and Tag rule to two nodes that are
        /// passed in.
        /// </summary>
        public bool Equals(HelpViewerTreeNode node1, HelpViewerTreeNode node2)
        {
            return node1.Text == node2.Text && node1.Tag == node2.Tag;
        }

        public int GetHashCode(HelpViewerTreeNode node)
        {
            return node.GetHashCode();
        }
    }
}
