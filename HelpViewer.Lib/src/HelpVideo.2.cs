/*
 * Plain data record for a help video, with the same descriptive fields as HelpFile. PhysicsString
 * joins the Physics tags with "|^|" on both ends, or gives "" when there are none. The lowercase
 * properties are recomputed on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HelpViewer.Lib
{
    public class HelpVideo
    {
        public string Content { get; set; }
        public string Chapter { get; set; }
        public string RelativePath { get; set; }
        public string Title { get; set; }
        public string LongTitle { get; set; }
        public string TopicName { get; set; }
        public string BookName { get; set; }
        public string Breadcrumb { get; set; }
        private string spacer = "|^|";
        
        public string PhysicsString { get { return this.Physics != null && this.Physics.Count > 0 ? this.spacer + string.Join(this.spacer, this.Physics.ToArray()) + spacer : ""; } }
        public List<string> Physics { get; set; }

        public string Content_LowerCase
        {
            get { return Content.ToLower(); }
        }
        public string Title_LowerCase
        {
            get { return Title.ToLower(); }
        }
    }
}
