using System;
using System.Collections.Generic;

namespace HelpViewer.Lib
{

    /// <summary>
    /// POCO containing all relevant information about a single HelpVideo. 
    /// </summary>
    public class HelpVideo
    {
        #region variables
        public string Content { get; set; }
        public string Chapter { get; set; }
        public string RelativePath { get; set; }
        public string Title { get; set; }
        public string LongTitle { get; set; }
        public string TopicName { get; set; }
        public string BookName { get; set; }
        public string Breadcrumb { get; set; }

        /// <summary>
        /// We allow physics string because we build our own (this is usually from the search index)
        /// </summary>
        public string PhysicsString
        {
            get
            {
                // Same format as HelpFile.PhysicsString. Physics has no default, so this stays ""
                // until a list is set.
                if (Physics != null && Physics.Count > 0)
                {
                    return spacer + string.Join(spacer, Physics.ToArray()) + spacer;
                }
                return "";
            }
        }
        public List<string> Physics { get; set; }
        /// <summary>
        /// Throws if Content or Title is null; ExtractVideos always sets both.
        /// </summary>
        public string Content_LowerCase { get { return Content.ToLower(); } }
        public string Title_LowerCase { get { return Title.ToLower(); } }

        private string spacer = "|^|";

        #endregion variables

    }
}
