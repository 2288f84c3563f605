using System.IO;

namespace HelpViewer.Lib
{
    /// <summary>
    /// A File that is not apart of the TOC But is used to be displayed
    /// </summary>
    public class StaticPage : PageBinding
    {
        public static StaticPage PAGENOTFOUND = new StaticPage("404.html", "Page Not Found");
        public static StaticPage HELP_NOT_INSTALLED = new StaticPage("helpNotInstalled.html", "Help Not Insatlled");
        public static StaticPage LEGAL_NOTICE = new StaticPage(@"help" + Path.DirectorySeparatorChar + @"ai_ginfo" + Path.DirectorySeparatorChar + @"ai_legal.html", "Legal Notice");
        public static StaticPage USING_HELP = new StaticPage(@"help" + Path.DirectorySeparatorChar + @"viewer_help" + Path.DirectorySeparatorChar + @"viewer_help.html", "Using Help");
        public static StaticPage FEEDBACK = new StaticPage("feedback.html", "Help Feedback");       

        public static StaticPage GetStaticPage(string relativePath)
        {
            if (PAGENOTFOUND.RelativePath == relativePath) return PAGENOTFOUND;
            if (LEGAL_NOTICE.RelativePath == relativePath) return LEGAL_NOTICE;
            if (USING_HELP.RelativePath == relativePath) return USING_HELP;
            if (FEEDBACK.RelativePath == relativePath) return FEEDBACK;      
            return null;
        }

        /// <summary>RELATIVE path to the file from the current solution</summary>
        public string RelativePath { get; private set; }

        public override string LongTitle { get; set; }
        public string Title { get; set;  }

        /// <summary>if true it will open in the view, otherwise it just opens the static page</summary>
        public bool OpenInViewer { get; private set; }

        public StaticPage(string relativePath, string title, bool openInViewer = true)
        {
            RelativePath = relativePath;
            LongTitle = title;            
            Title = title;
            OpenInViewer = openInViewer;
        }

        public override string Breadcrumb { get; set; }
        public override string PageLocation { get => RelativePath; set => throw new System.NotImplementedException(); }
    }
}
