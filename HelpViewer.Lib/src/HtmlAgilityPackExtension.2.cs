/*
 * Adds a SelectNodes variant that returns an empty sequence instead of null when nothing matches,
 * so callers can loop without a null check.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;

namespace HelpViewer.Lib
{
    internal static class HtmlAgilityPackExtension
    {
        internal static IEnumerable<HtmlNode> SelectNodesOrEmpty(this HtmlNode htmlNode, string xpath)
        {
            IEnumerable<HtmlNode> t = htmlNode.SelectNodes(xpath);
            if (t == null)
            {
                t = Enumerable.Empty<HtmlNode>();
            }
            return t;
        }
    }
}
