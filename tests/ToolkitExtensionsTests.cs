/*
 * Checks that a help tree view built from nested bindings can hide child nodes and show them
 * again, and that node lookup still works both for hidden bindings and for a new binding that only
 * repeats an ID.
 */
using System.Linq;
using HelpViewer.Lib;
using HelpViewer.ToolkitExtensions;
using Xunit;

namespace NewGenViewer.Tests
{
    public class ToolkitExtensionsTests
    {
        /// <summary>
        /// Builds a binding whose Children list is taken from the params array, so nested calls
        /// describe a whole tree in one expression.
        /// </summary>
        static TreeViewBinding Binding(string id, string title, params TreeViewBinding[] children) =>
            new TreeViewBinding { BindingID = id, Title = title, Children = children.ToList() };

        [Fact]
        public void HelpViewerTreeView_HidesBindingsAndFindsTheirNodes()
        {
            TreeViewBinding book1 = Binding("b1.html", "Book One", Binding("ch1.html", "Chapter 1"));
            TreeViewBinding book2 = Binding("b2.html", "Book Two");
            var tree = new HelpViewerTreeView("No help found");
            tree.LoadBindings(new[] { Binding("intro.html", "Docs", book1, book2) });
            // The single root "Docs" holds both books as its child nodes, and Chapter 1 sits one
            // level lower, under Book One.
            Assert.Equal(new[] { "Book One", "Book Two" }, tree.Nodes[0].Nodes.Select(n => n.Text));

            tree.HideBindings(new[] { book1 });
            Assert.Equal(new[] { "Book Two" }, tree.Nodes[0].Nodes.Select(n => n.Text));
            // GetTreeNode still finds the node of a binding that is hidden.
            Assert.Same(book1, tree.GetTreeNode(book1).Binding);
            Assert.Same(tree.Nodes[0].Nodes[0], tree.GetTreeNode(book2));
            // The lookup goes by BindingID and not by reference, so a fresh binding with only
            // "ch1.html" and an empty title finds the chapter node.
            Assert.Equal("Chapter 1", tree.GetTreeNode(Binding("ch1.html", "")).Text);

            // A null argument shows every hidden node again.
            tree.ShowBindings(null);
            Assert.Equal(new[] { "Book One", "Book Two" }, tree.Nodes[0].Nodes.Select(n => n.Text));

            // Loaded again after a hide, Show All restores no node of the earlier tree.
            tree.HideBindings(new[] { book1 });
            tree.LoadBindings(new[] { Binding("intro.html", "Docs", book1, book2) });
            tree.ShowBindings(null);
            // Exactly two books are expected, so the hidden Book One from the earlier tree is not
            // brought back next to the new one.
            Assert.Equal(new[] { "Book One", "Book Two" }, tree.Nodes[0].Nodes.Select(n => n.Text));
        }
    }
}
