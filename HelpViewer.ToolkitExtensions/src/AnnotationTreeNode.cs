/*
 * Represents an annotation as a tree node that keeps its index, its full original text and a
 * working copy of that text, while the visible label is a short one-line preview built from the
 * original text.
 */
using System;
using Melmedex.UI.Toolkit;
using HelpViewer.Lib;
using Melmedex.Utilities;

namespace HelpViewer.ToolkitExtensions
{
    public class AnnotationTreeNode : ManageAnnotationTreeNode
    {
        public int AnnotationIndex { get; set; }
        public bool Modified { get; set; }
        public string OriginalText { get; set; }
        public string CurrentText { get; set; }
        public string AnnotatedText { get; set; }
        public Annotation AnnotationObject { get; set; }

        /// <summary>
        /// The label turns CRLF into LF, then newlines and tabs into spaces, and cuts anything over
        /// 15 characters to 15 plus "...". For example, "Line one\r\nLine two" becomes "Line one
        /// Line t...". originalText must not be null.
        /// </summary>
        public AnnotationTreeNode(int originalAnnotationIndex, string originalText, TreeView treeView) : base(treeView, originalText.Replace("\r\n", "\n").Replace("\n", " ").Replace("\t", " ").Length > 15 ? originalText.Replace("\r\n", "\n").Replace("\n", " ").Replace("\t", " ").Substring(0, 15) + "..." : originalText.Replace("\r\n", "\n").Replace("\n", " ").Replace("\t", " "))
        {
            this.AnnotationIndex = originalAnnotationIndex;
            this.OriginalText = originalText;
            this.CurrentText = originalText;
        }
    }
}
