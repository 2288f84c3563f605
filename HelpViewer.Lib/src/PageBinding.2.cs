using System;
using System.Collections.Generic;
using System.IO;

namespace HelpViewer.Lib
{
    /// <summary>
    ///  This classs is used to bind the search strings and tocs to a common redirection page
    /// </summary>
    public abstract class PageBinding
    {
        /// <summary>
        /// The tab text comes from LongTitle.
        /// </summary>
        public abstract string LongTitle { get; set; } // this is used to show it on the tabs
        /// <summary>
        /// This is the key used to look a page up again. Static pages return their path, toc
        /// entries return BindingID.
        /// </summary>
        public abstract string PageLocation { get; set; } // used to identify
        public abstract string Breadcrumb { get; set; }
    }

    /// <summary>
    ///  This class is used to represent the pages that aren't loaded from the toc
    ///  Simple classs to hold a title and target relative path
    /// </summary>
    public class StaticPage : PageBinding
    {
        /// <summary>
        /// These are public mutable fields shared by all callers, and GetStaticPage compares
        /// against their current RelativePath.
        /// </summary>
        public static StaticPage PAGENOTFOUND = new StaticPage("404.html", "Page Not Found");
        public static StaticPage HELP_NOT_INSTALLED = new StaticPage("helpNotInstalled.html", "Help Not Insatlled");
        public static StaticPage LEGAL_NOTICE = new StaticPage("help" + Path.DirectorySeparatorChar + "ai_ginfo" + Path.DirectorySeparatorChar + "ai_legal.html", "Legal Notice");
        public static StaticPage USING_HELP = new StaticPage("help" + Path.DirectorySeparatorChar + "viewer_help" + Path.DirectorySeparatorChar + "viewer_help.html", "Using Help");
        /// <summary>
        /// The web pages are built with openInViewer false, so callers open them outside the
        /// viewer.
        /// </summary>
        public static StaticPage CUSTOMER_PORTAL = new StaticPage("http://www.vendor.example/customer/default.asp", "Customer Portal", false);
        public static StaticPage FEEDBACK = new StaticPage("http://www.vendor.example/misc/docfeedback.htm", "Feedback", false);

        /// <summary>
        /// Title and LongTitle both start as the given title.
        /// </summary>
        public StaticPage(string relativePath, string title, bool openInViewer=true)
        {
            RelativePath = relativePath;
            LongTitle = title;
            Title = title;
            OpenInViewer = openInViewer;
        }
        public string RelativePath { get; private set; }
        public override string LongTitle { get; set; }
        public string Title { get; set; } // this is used to show it on the tabs
        public bool OpenInViewer { get; private set; }

        public override string Breadcrumb
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override string PageLocation
        {
            get
            {
                return RelativePath;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Method to get the staticpage by the relative path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static StaticPage GetStaticPage(string relativePath)
        {
            // Matching is exact and case-sensitive. HELP_NOT_INSTALLED is not matched here, so its
            // path returns null.
            if(PAGENOTFOUND.RelativePath == relativePath)
            {
                return PAGENOTFOUND;
            }
            else if (LEGAL_NOTICE.RelativePath == relativePath)
            {
                return LEGAL_NOTICE;
            }
            else if (USING_HELP.RelativePath == relativePath)
            {
                return USING_HELP;
            }
            else if (CUSTOMER_PORTAL.RelativePath == relativePath)
            {
                return CUSTOMER_PORTAL; 
            }
            else if (FEEDBACK.RelativePath == relativePath)
            {
                return FEEDBACK;
            }
			
            return null;
        }
    }

    /// <summary>
    ///  This classs is used to represent the bindings to the tocreader
    /// </summary>
    public class TreeViewBinding : PageBinding
    {
        string title; // the title for the node
        string longTitle; // the title for the node
        string bookName;
        string topicName;
        string chapter;
        string breadcrumb;
        public TreeViewBinding PreviousSibiling { get; set; }//Used in the breadcrumb processing

        /// <summary>
        /// This path is relative to the toc base folder and is empty by default.
        /// </summary>
        public string FileLocation; // relative file location to the base toc
        public string BindingID; // usually the strings identifier or an anchor
        public Visibility Visible;
        public string[] Physics;
        public string Discipline;
        public List<TreeViewBinding> Children; // defaults to an empty list

        public enum Visibility
        {
            Always, Never, Default
        }


        public override string Breadcrumb
        {
            get
            {
                return breadcrumb;
            }
            set
            {
                breadcrumb = value;
            }
        }

        public override string PageLocation
        {
            get
            {
                return BindingID;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Title
        {
            get { return title; }
            // Null becomes an empty string, and whitespace runs collapse to single spaces. The
            // other title setters follow the same rule.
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

        /// <summary>
        /// Physics is left null, so callers must check it before use. Breadcrumb, Chapter and
        /// Discipline also stay null until they are set.
        /// </summary>
        public TreeViewBinding()
        {
            // to avoid null references initialize to empty string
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

        /// <summary>
        /// Many fields have embedded line feeds in the titles. We clean those up here so they don't 
        /// appear on the TOC tree lists and tabs
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private string CleanupTitle(string title)
        {
            // Any whitespace run, line feeds included, becomes one space. For example "Book\n  One
            // " becomes "Book One".
            return System.Text.RegularExpressions.Regex.Replace(title, @"(\n|\s)+", " ").Trim();
        }
    }
}
