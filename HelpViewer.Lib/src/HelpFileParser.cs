using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Text;
using System;
using System.Web;
using System.Collections.Generic;

namespace HelpViewer.Lib
{
    /// <summary>
    /// Parses html help files and their content. Also used to strip out footers (their content should never be searchable)
    /// </summary>
    public class HelpFileParser
    {
        /// <summary>
        /// Parses out the text of an html page (or of the section around an anchor), with footers stripped.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ParseHtmlContent(string filePath, string anchor)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.Load(filePath, Encoding.UTF8);
            HtmlNode node = doc.DocumentNode;
            if (!String.IsNullOrEmpty(anchor))
            {
                // The section is the fifth ancestor of the named anchor. If no such anchor exists,
                // the whole document, head included, is used instead of the body.
                HtmlNode anchorNode = node.SelectSingleNode(String.Format("//a[@name={0}]/../../../../..", ToXPathLiteral(anchor)));
                if (anchorNode != null)
                {
                    node = anchorNode;
                }
            }
            else
            {
                HtmlNodeCollection bodyCollection = node.SelectNodes("//body");
                if (bodyCollection != null && bodyCollection.Count > 0)
                {
                    node = bodyCollection[0];
                }
            }

            //Strip footers
            RemoveNodes(node.SelectNodes("//p[@class='legalfooter']"));
            // The leading // searches the whole document, so footers are removed even when only an
            // anchor's section is read.
            RemoveNodes(node.SelectNodes("//p[@class='datefooter']"));
            RemoveNodes(node.SelectNodes("//div[@class='application']"));
            return ExtractText(node);
        }

        /// <summary>
        /// Quotes a value for use as a string literal inside an XPath expression.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ToXPathLiteral(string value)
        {
            // XPath 1.0 has no escape for quotes, so the value is wrapped in the other quote type.
            // When both types are present the value is split up: it's "x" becomes
            // concat('it',"'",'s "x"').
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Utility function for parsing content
        /// </summary>
        /// <param name="collection"></param>
        private static void RemoveNodes(HtmlNodeCollection collection)
        {
            // SelectNodes returns null, not an empty collection, when nothing matches.
            if (collection == null)
            {
                return;
            }
            foreach (HtmlNode node in collection)
            {
                node.Remove();
            }
        }

        /// <summary>
        /// takes in a node and extracts the text from its HTML, including descendents.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static string ExtractText(HtmlNode node)
        {
            // A space is appended to every element so that adjacent texts don't merge. List items
            // get ", " instead, so they read as a comma-separated list.
            foreach (var descendantNode in node.DescendantNodes())
            {
                if (descendantNode.Name.ToLower() == "li")
                {
                    descendantNode.InnerHtml = descendantNode.InnerHtml
                        .TrimEnd() + ", ";
                }
                else
                {
                    descendantNode.InnerHtml = descendantNode.InnerHtml
                       + " ";
                }
            }

            //this space strip is aggressive when it comes to striping extra spaces (eg after commas turned into spaces and before semi-colons). I can't see anything we really want to splace two spaces together in there
            string stripNewLines = Regex.Replace(node.InnerText, @"\s+", " ");
            // A space before any punctuation is dropped, except before (, | and *. For example,
            // "one , two ." becomes "one, two.".
            string stripSpacesBeforePunctuation = Regex.Replace(stripNewLines, @" (?<punctuation>(?![\(|*])\p{P})", "${punctuation}"); //this space strip is necessary to clean up after the comma->space replacements being necessary.
            string stripParenthesis = Regex.Replace(stripSpacesBeforePunctuation, @"\( ", "(");
            // Decoding runs last, so characters produced from entities are left untouched by the
            // regexes above.
            return HttpUtility.HtmlDecode(stripParenthesis);
        }

        public static List<HelpVideo> GetVideos(string filePath, string anchor)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.Load(filePath);
            HtmlNode node = doc.DocumentNode;
            if (!String.IsNullOrEmpty(anchor))
            {
                HtmlNode anchorNode = node.SelectSingleNode(String.Format("//a[@name={0}]/../../../../..", ToXPathLiteral(anchor)));
                if (anchorNode != null)
                {
                    node = anchorNode;
                }
            }
            else
            {
                HtmlNodeCollection bodyCollection = node.SelectNodes("//body");
                if (bodyCollection != null && bodyCollection.Count > 0)
                {
                    node = bodyCollection[0];
                }
            }

            //Strip footers
            RemoveNodes(node.SelectNodes("//p[@class='legalfooter']"));
            RemoveNodes(node.SelectNodes("//p[@class='datefooter']"));
            RemoveNodes(node.SelectNodes("//div[@class='application']"));
            return ExtractVideos(node);
        }

        private static List<HelpVideo> ExtractVideos(HtmlNode node)
        {
            List<HelpVideo> videos = new List<HelpVideo>();
            // Matches only elements whose class is exactly xref; an element with several classes
            // is not found.
            var videoNodes = node.SelectNodes("//a[@class='xref']");
            if (videoNodes != null)
            {
                foreach (var videoNode in videoNodes)
                {
                    // Only hrefs ending in .mp4, in any case, count. The keywords attribute
                    // becomes the searchable Content, the title fills both titles, and missing
                    // attributes give "".
                    if (videoNode.Attributes["href"] != null && videoNode.Attributes["href"].Value.ToLower().EndsWith(".mp4"))
                    {
                        string relativePath = videoNode.Attributes["href"].Value;
                        string content = videoNode.Attributes["keywords"] != null ? videoNode.Attributes["keywords"].Value : "";
                        string title = videoNode.Attributes["title"] != null ? videoNode.Attributes["title"].Value : "";
                        HelpVideo video = new HelpVideo() { RelativePath =  relativePath, Content = content, Title = title, LongTitle = title };
                        videos.Add(video);
                    }
                }
            }
            return videos;
        }
    }
}
