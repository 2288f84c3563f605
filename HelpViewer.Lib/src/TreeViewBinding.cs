/*
 * Represents one node of the help contents tree, holding its file, binding id, display names,
 * visibility setting and child nodes. Title, LongTitle, BookName, TopicName and Chapter all store
 * their values through CleanupTitle. As a result, a null input reads back as an empty string, and
 * runs of whitespace collapse to one space.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace HelpViewer.Lib
{
    public class TreeViewBinding : PageBinding
    {
        #region ================  Fields  ================

        public string FileLocation;
        public string BindingID;
        private string title, longTitle , bookName, topicName, chapter, breadcrumb;       
        public Visibility Visible;
        public string[] Physics;
        public string Discipline;
        /// <summary>
        /// Child nodes, which make each binding the root of its own subtree.
        /// </summary>
        public List<TreeViewBinding> Children;

        public override string Breadcrumb { get => breadcrumb; set => breadcrumb = value; }
        /// <summary>
        /// The page location reported through PageBinding is BindingID, not FileLocation; assigning
        /// it throws NotImplementedException.
        /// </summary>
        public override string PageLocation { get => BindingID; set => throw new System.NotImplementedException(); }

        #endregion

        public enum Visibility { Always, Never , Default };

        #region ================  Properties  ================
        public string Title
        {
            get { return title; }
            set { title = value == null ? "" : CleanupTitle(value); }
        }
        public override string LongTitle
        {
            get { return longTitle; }
            set { longTitle = value == null ? "" : CleanupTitle(value); }
        }
        public string BookName
        {
            get { return bookName; }
            set { bookName = value == null ? "" : CleanupTitle(value); }
        }

        public string TopicName
        {
            get { return topicName; }
            set { topicName = value == null ? "" : CleanupTitle(value); }
        }

        public string Chapter
        {
            get { return chapter; }
            set { chapter = value == null ? "" : CleanupTitle(value); }
        }


        /// <summary>Used when traversing the tree and moving up</summary>
        public TreeViewBinding PreviousSibiling { get; set; }
        #endregion

        /// <summary>
        /// Starts with empty strings and an empty Children list, so callers can add children and
        /// read names without null checks. Physics is null, and Chapter and Discipline are left
        /// unassigned, so they stay null until set.
        /// </summary>
        public TreeViewBinding()
        {
            Title = string.Empty;
            LongTitle = string.Empty;
            Physics = null;
            TopicName = string.Empty;
            BookName = string.Empty;
            FileLocation = string.Empty;
            BindingID = string.Empty;
            Visible = Visibility.Default;
            Children = new List<TreeViewBinding>();
        }

        private string CleanupTitle(string title)
        {
            // Collapses each run of whitespace, newlines included, to one space and trims the
            // ends: "  Getting\n  Started " becomes "Getting Started".
            return Regex.Replace(title, @"(\n|\s)+", " ").Trim();
        }
    }
}
