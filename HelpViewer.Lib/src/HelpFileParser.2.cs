/*
 * Extracts plain searchable text and linked videos from help HTML files with HtmlAgilityPack. Both
 * public methods load the file, pick a root node, and remove legal footer, date footer and
 * application blocks. The root is the element five levels above an a element whose name matches
 * the anchor; with no anchor, or when that lookup finds nothing, it falls back to the body, or to
 * the whole document if there is no body. ExtractText flattens the root to spaced,
 * punctuation-tidied, entity-decoded text. ExtractVideos turns links to .mp4 files into HelpVideo
 * records.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace HelpViewer.Lib
{
    public class HelpFileParser
    {
        public static string ParseHtmlContent(string filePath, string anchor)
        {
            var doc = new HtmlDocument();
            doc.Load(filePath);

            var rootNode = doc.DocumentNode;
            if (!string.IsNullOrEmpty(anchor))
            {
                // The anchor element sits five levels below the container of its section, so the
                // five parent steps select the whole section.
                var anchorNode = rootNode.SelectSingleNode(string.Format("//a[@name='{0}']/../../../../..", anchor));

                if(anchorNode != null)
                {
                    rootNode = anchorNode;
                }
            }
            else
            {
                var bodyNode = rootNode.SelectNodes("//body");
                if(bodyNode != null && bodyNode.Count > 0)
                {
                    rootNode = bodyNode[0];
                }
            }

            // These paths start with //, so they match across the whole loaded document, not only
            // under rootNode.
            RemoveNodes(rootNode.SelectNodes("//p[@class='legalfooter']"));
            RemoveNodes(rootNode.SelectNodes("//p[@class='datefooter']"));
            RemoveNodes(rootNode.SelectNodes("//div[@class='application']"));

            return ExtractText(rootNode);
        }

        private static void RemoveNodes(HtmlNodeCollection collection)
        {
            if (collection == null) return;

            foreach (var node in collection)
            {
                node.Remove();
            }
        }

        /// <summary>
        /// Adds separators before reading InnerText so that adjacent elements do not run together.
        /// List items end with ", " and every other node gets a trailing space.
        /// </summary>
        private static string ExtractText(HtmlNode node)
        {
            foreach (var child in node.DescendantNodes())
            {
                if (child.Name.ToLower() == "li")
                {
                    child.InnerHtml = child.InnerHtml.TrimEnd() + ", ";
                }
                else
                {
                    child.InnerHtml = child.InnerHtml + " ";
                }
            }

            var pageInfo = node.InnerText;
            // The cleanup runs in order: whitespace runs collapse to one space, a space before
            // punctuation is removed unless the mark is "(", "|" or "*", and a space after "(" is
            // removed. For example, "( note ) ." becomes "(note).".
            pageInfo = Regex.Replace(pageInfo, @"\s+", " ");
            pageInfo = Regex.Replace(pageInfo, @" (?<punctuation>(?![\(|*])\p{P})", "${punctuation}");
            pageInfo = Regex.Replace(pageInfo, @"\( ", "(");

            // Decoding runs last, so entities such as &amp; become characters only after the
            // spacing rules have been applied.
            return HttpUtility.HtmlDecode(pageInfo);
        }

        /// <summary>
        /// Repeats ParseHtmlContent's root selection and footer removal, then collects video links
        /// in place of text.
        /// </summary>
        public static List<HelpVideo> GetVideos(string filePath, string anchor)
        {
            var doc = new HtmlDocument();
            doc.Load(filePath);

            var rootNode = doc.DocumentNode;
            if (!string.IsNullOrEmpty(anchor))
            {
                var anchorNode = rootNode.SelectSingleNode(string.Format("//a[@name='{0}']/../../../../..", anchor));

                if (anchorNode != null)
                {
                    rootNode = anchorNode;
                }
            }
            else
            {
                var bodyNode = rootNode.SelectNodes("//body");
                if (bodyNode != null && bodyNode.Count > 0)
                {
                    rootNode = bodyNode[0];
                }
            }


            RemoveNodes(rootNode.SelectNodes("//p[@class='legalfooter']"));
            RemoveNodes(rootNode.SelectNodes("//p[@class='datefooter']"));
            RemoveNodes(rootNode.SelectNodes("//div[@class='application']"));

            return ExtractVideos(rootNode);
        }

        private static List<HelpVideo> ExtractVideos(HtmlNode node)
        {
            var videos = new List<HelpVideo>();

            var anchorNodes = node.SelectNodes("//a[@class='xref']");

            if(anchorNodes != null)
            {
                foreach (var anchorNode in anchorNodes)
                {
                    // Only xref links whose href ends in .mp4, ignoring case, count as videos.
                    // Missing keywords or title attributes become "", and the title also fills
                    // LongTitle.
                    if (anchorNode.Attributes["href"] != null && anchorNode.Attributes["href"].Value.ToLower().EndsWith(".mp4"))
                    {
                        var relativePath = anchorNode.Attributes["href"].Value;
                        var content = anchorNode.Attributes["keywords"] != null ? anchorNode.Attributes["keywords"].Value : "";
                        var title = anchorNode.Attributes["title"] != null ? anchorNode.Attributes["title"].Value : "";
                        var video = new HelpVideo()
                        {
                            RelativePath = relativePath,
                            Content = content,
                            Title = title,
                            LongTitle = title
                        };

                        videos.Add(video);
                    }
                }
            }

            return videos;
        }
    }
}
