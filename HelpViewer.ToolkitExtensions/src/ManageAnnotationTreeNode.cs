/*
 * A tree node whose highlight state is its background color. Setting Highlighted paints the node,
 * then recomputes its parent, which becomes highlighted only when all of its children are. Because
 * the parent's own setter runs, the rule cascades up to the top of the tree. HighlightChanged is
 * raised only when the color actually changes.
 */
using Melmedex.UI.Toolkit;
using HelpViewer.Lib;
using System.Linq;
using Melmedex.Utilities;
using MColor = Melmedex.Utilities.Color;

namespace HelpViewer.ToolkitExtensions
{
    public class ManageAnnotationTreeNode : TreeNode
    {
        /// <summary>
        /// This exact color marks a node as highlighted. Any other background counts as not
        /// highlighted.
        /// </summary>
        private MColor highlightColor = new MColor(249, 227, 178);

        public PageBinding PageBinding { get; set; }

        public delegate void OnHighlightChanged(object sender, bool highlighted);
        private OnHighlightChanged m_OnHighlightChanged;
        /// <summary>
        /// Explicit add and remove accessors store the handlers in m_OnHighlightChanged, which the
        /// Highlighted setter calls directly.
        /// </summary>
        public event OnHighlightChanged HighlightChanged
        {
            add
            {
                m_OnHighlightChanged += value;
            }
            remove
            {
                m_OnHighlightChanged -= value;
            }
        }

        public ManageAnnotationTreeNode(TreeView treeView) : base(treeView)
        { }

        public ManageAnnotationTreeNode(TreeView treeView, string text) : base(treeView, text)
        { }

        public bool Highlighted
        {
            get
            {
                return BackColor == highlightColor;
            }
            set
            {
                MColor oldColor = BackColor;
                if (value)
                {
                    BackColor = highlightColor;
                }
                else
                {
                    BackColor = Palette.Transparent;
                }
                if (Parent != null && Parent is ManageAnnotationTreeNode)
                {
                    // Every child of the parent is read through Highlighted, so all siblings must
                    // be ManageAnnotationTreeNode. For example, unhighlighting one of three
                    // highlighted children unhighlights the parent.
                    if (Parent.Nodes.FirstOrDefault(x => !(x as ManageAnnotationTreeNode).Highlighted) == null)
                    {
                        (Parent as ManageAnnotationTreeNode).Highlighted = true;
                    }
                    else
                    {
                        (Parent as ManageAnnotationTreeNode).Highlighted = false;
                    }
                }
                // Comparing against the old color means that setting a node to the state it
                // already has raises no event.
                if (m_OnHighlightChanged != null && BackColor != oldColor)
                {
                    m_OnHighlightChanged(this, value);
                }
            }
        }
    }
}
