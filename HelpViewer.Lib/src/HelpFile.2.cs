/*
 * Describes one searchable help topic: its text, titles, location, book, breadcrumb, physics tags
 * and linked videos. Physics tags round-trip through a single string joined and wrapped with the
 * "|^|" delimiter. RefreshContentFromFile reloads Content and Videos from the HTML on disk through
 * HelpFileParser. Equality and hashing use only RelativePath.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HelpViewer.Lib
{
    public class HelpFile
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
        private string[] splitter = new string[] { "|^|" };

        /// <summary>
        /// Wraps the tags in delimiters on both ends, e.g. ["a","b"] gives "|^|a|^|b|^|"; no tags
        /// gives "".
        /// </summary>
        public string PhysicsString { get { return this.Physics != null && this.Physics.Count > 0 ? this.spacer + string.Join(this.spacer, this.Physics.ToArray()) + spacer : ""; } }
        public List<string> Physics { get; set; }
        public List<HelpVideo> Videos { get; set; }

        /// <summary>
        /// Recomputed on every read; there is no cached lowercase copy.
        /// </summary>
        public string Content_LowerCase
        {
            get { return Content.ToLower(); }
        }
        public string Title_LowerCase
        {
            get { return Title.ToLower(); }
        }

        public HelpFile(string relativePath, string title, string chapter, string content, string topicName, string bookName, string breadcrumb, string physics = "", string longTitle = "")
        {
            Title = title;
            LongTitle = string.IsNullOrEmpty(longTitle) ? title : longTitle;
            Content = content;
            Chapter = chapter;
            RelativePath = relativePath;
            TopicName = topicName;
            BookName = bookName;
            Breadcrumb = breadcrumb;
            Physics = new List<string>();
            // Splitting with RemoveEmptyEntries reverses PhysicsString: "|^|a|^|b|^|" gives
            // ["a","b"], and "" gives an empty list.
            Physics.AddRange(physics.Split(splitter, StringSplitOptions.RemoveEmptyEntries));
            Videos = new List<HelpVideo>();
        }
        public HelpFile(string relativePath, string title, string chapter, string content, string topicName, string bookName, string breadcrumb, List<string> physics, List<string> topics, List<string> books, string longTitle = "")
        {
            Title = title ?? "";
            // Unlike the other constructor, an empty longTitle is kept; only null falls back to
            // the title.
            LongTitle = longTitle ?? title;
            Content = content ?? "";
            Chapter = chapter ?? "";
            RelativePath = relativePath;
            TopicName = topicName;
            BookName = bookName;
            Breadcrumb = breadcrumb;
            // The list is stored as passed, not copied, and may be null; PhysicsString then
            // returns "".
            Physics = physics;
            Videos = new List<HelpVideo>();
        }
        /// <summary>
        /// A "#" in the path separates the file from an anchor. For example, "guide/page.htm#sec2"
        /// reads guide/page.htm and narrows parsing to the section around anchor "sec2". A missing
        /// file clears Content and Videos.
        /// </summary>
        public void RefreshContentFromFile(string rootPath)
        {
            var filePath = Path.Combine(rootPath, this.RelativePath);

            var anchor = "";

            if (filePath.Contains("#"))
            {
                var splitInfo = filePath.Split('#');
                filePath = splitInfo[0];
                anchor = splitInfo[1];
            }

            if (File.Exists(filePath))
            {
                this.Content = HelpFileParser.ParseHtmlContent(filePath, anchor);
                this.Videos = HelpFileParser.GetVideos(filePath, anchor);
            }
            else
            {
                this.Content = "";
                this.Videos = new List<HelpVideo>();
            }
        }
        /// <summary>
        /// Two topics are equal when their RelativePath strings match exactly (ordinal and
        /// case-sensitive), whatever their other fields. GetHashCode below keeps the same rule for
        /// dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (GetType() != obj.GetType())
                return false;

            var objCT = (HelpFile)obj;


            if (this.RelativePath.Equals(objCT.RelativePath))
                return true;
            else
                return false;
        }
        public override int GetHashCode()
        {
            return this.RelativePath.GetHashCode();
        }
    }

}
