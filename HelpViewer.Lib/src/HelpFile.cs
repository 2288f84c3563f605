/*
 * Holds one help page's path, titles, book details, plain-text content, physics tags and videos.
 * One constructor takes physics as a delimited string and splits it. The other, used by the search
 * indexer, takes a ready list. RefreshContentFromFile reloads the text and videos from disk
 * through HelpFileParser. Equality and hashing both rest on RelativePath alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HelpViewer.Lib {
    /// <summary>
    /// POCO containing all relevant information about a single HelpFile.
    /// </summary>
    public class HelpFile {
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
                // Joins with the spacer and wraps both ends, so ["a","b"] gives |^|a|^|b|^|. A
                // null or empty list gives "".
                if (Physics != null && Physics.Count > 0)
                {
                    return spacer + string.Join(spacer, Physics.ToArray()) + spacer;
                }
                return "";
            }
        }
        public List<string> Physics { get; set; }
        public List<HelpVideo> Videos { get; set; }
        /// <summary>
        /// Both lowercase properties call ToLower on every read, so a null Content or Title throws
        /// here.
        /// </summary>
        public string Content_LowerCase { get { return Content.ToLower(); } }
        public string Title_LowerCase { get { return Title.ToLower(); } }

        /// <summary>
        /// spacer and splitter hold the same delimiter. One builds PhysicsString, and the other
        /// splits that form back apart in the string constructor.
        /// </summary>
        private string spacer = "|^|";
        private string[] splitter = new string[] {"|^|"};

        #endregion variables

        public HelpFile(string relativePath, string title, string chapter, string content, string topicName, string bookName, string breadcrumb, string physics = "", string longTitle = "") {
          Title = title;
          // An empty or null longTitle falls back to title.
          LongTitle = String.IsNullOrEmpty(longTitle) ? title : longTitle;
           
          Content = content;
          Chapter = chapter;
          RelativePath = relativePath;
          TopicName = topicName;
          BookName = bookName;
          Breadcrumb = breadcrumb;
          Physics = new List<string>();
          // RemoveEmptyEntries drops the blanks left by the outer delimiters. So "|^|a|^|b|^|"
          // gives ["a","b"], the reverse of PhysicsString.
          Physics.AddRange(physics.Split(splitter, StringSplitOptions.RemoveEmptyEntries));
          Videos = new List<HelpVideo>();

        }
        
        public HelpFile(string relativePath, string title, string chapter, string content, string topicName, string bookName, string breadcrumb,
            List<string> physics, List<string> topics, List<string> books, string longTitle = "") //this constructor is used by the search indexer
        {
            Title = title ?? "";
            // Here only a null longTitle falls back to title. An empty one stays empty, unlike in
            // the other constructor.
            LongTitle = longTitle ?? title;
            Content = content ?? "";
            Chapter = chapter ?? "";
            RelativePath = relativePath;
            TopicName = topicName;
            BookName = bookName;
            Breadcrumb = breadcrumb;
            // The caller's list reference is stored, so later changes to that list show through
            // Physics. A null list makes PhysicsString return "".
            Physics = physics;
            Videos = new List<HelpVideo>();
        }

        public void RefreshContentFromFile(string rootPath) {
            string filePath = Path.Combine(rootPath, RelativePath);
            string anchor = "";
            // A path such as a.htm#sec splits into file a.htm and anchor sec. The parser then
            // narrows content and videos to the section around that named anchor.
            if (filePath.Contains("#")) {
                string[] splits = filePath.Split('#');
                filePath = splits[0];
                anchor = splits[1];
            }

            // A missing file resets Content and Videos to empty instead of throwing.
            if (File.Exists(filePath)) {
                Content = HelpFileParser.ParseHtmlContent(filePath, anchor);
                Videos = HelpFileParser.GetVideos(filePath, anchor);
            }
            else {
                Content = "";
                Videos = new List<HelpVideo>();
            }
        }

        #region overrides
        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (GetType() != obj.GetType())
                return false;
            HelpFile other = (HelpFile)obj;
            // Matching is ordinal and case-sensitive on RelativePath, the same field GetHashCode
            // uses. This keeps equal files hashing alike as dictionary or set keys.
            if (this.RelativePath.Equals(other.RelativePath))
                return true;
            return false;
        }

        public override int GetHashCode() {
            return RelativePath.GetHashCode();
        }
        #endregion overrides
    }
}
