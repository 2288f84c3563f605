/*
 * Adds an XPath helper that callers can loop over directly, because HtmlAgilityPack's SelectNodes
 * returns null rather than an empty collection when nothing matches.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;

namespace HelpViewer.Lib
{
    internal static class HtmlAgilityPackExtension
    {
        #region ================  Functions  ================

        internal static IEnumerable<HtmlNode> SelectNodesOrEmpty(this HtmlNode htmlNode, string xpath)
        {
            var res = htmlNode.SelectNodes(xpath);
            return res ?? Enumerable.Empty<HtmlNode>();
        }

        #endregion
    }
}
