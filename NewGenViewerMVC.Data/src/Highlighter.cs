using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace NewGenViewerMVC.Data
{
    /// <summary>
    /// Adds coloured span markup around search-term matches in an HTML document.
    /// </summary>
    public class Highlighter
    {

        #region Highlighting

        /// <summary>
        /// Highlights matches in HTML and returns the number of matches
        /// </summary>
        /// <param name="htmlDoc">The document to highlight</param>
        /// <param name="terms">The search terms</param>
        /// <param name="anchor">Optional anchor name limiting the highlighted part</param>
        /// <param name="wholeWordsOnly">Whether only whole words are matched</param>
        /// <returns>The number of matches</returns>
        public static int HighlightText(HtmlDocument htmlDoc, List<string> terms, string anchor = null, bool wholeWordsOnly = true)
        {
            if(terms == null) 
                terms = new List<string>();

            int termCount = 0;

            HtmlNode node = GetDocumentNode(htmlDoc, anchor);

            HighlightText(node, terms, wholeWordsOnly, ref termCount);


            HtmlNode bodyNode = htmlDoc.DocumentNode.SelectSingleNode("//body");
            if (bodyNode != null)
            {
                // Scrolling targets Highlight1, the id given to the last match overall, and the
                // script fails when there was no match.
                bodyNode.Attributes.Add("onLoad", "document.getElementById('Highlight1').scrollIntoView(true);");
            }
            return termCount;
        }

        private static HtmlNode GetDocumentNode(HtmlDocument htmlDoc, string anchor)
        {
            HtmlNode node = htmlDoc.DocumentNode;

            if (!string.IsNullOrEmpty(anchor))
            {                
                // Highlighting is limited to the element five levels above the named anchor; the
                // anchor is inserted into the XPath unescaped, so a quote in it breaks the query.
                HtmlNode anchorNode = node.SelectSingleNode(string.Format("//a[@name='{0}']/../../../../..", anchor));
                if (anchorNode != null)
                {
                    node = anchorNode;
                }
               
            }

            return node;
        }

        /// <summary>
        /// Recursively goes through a node and replaces text with highlighted text
        /// </summary>
        /// <param name="node"></param>
        /// <param name="terms"></param>
        private static void HighlightText(HtmlNode node, List<string> terms, bool wholeWordsOnly, ref int count)
        {
            List<string> termsLower = new List<string>();
            string[] highLightColors = new[] { "#FFFF55", "lightblue", "pink", "lightgreen" };

            // Exclude scripts and styles
            if (node.Name == "script" || node.Name == "style")
                return;

            for (int i = node.ChildNodes.Count - 1; i >= 0; --i)
            {
                HtmlNode tagNode = node.ChildNodes[i];
                if (tagNode.Name == "span" && tagNode.Id.StartsWith("Highlight"))
                {
                    // Unwraps a previous highlight span in place so a page highlighted again does
                    // not nest spans; walking children backwards keeps indexes valid while the
                    // parent's HTML is rebuilt.
                    tagNode.ParentNode.InnerHtml = tagNode.ParentNode.InnerHtml.Replace(tagNode.OuterHtml, tagNode.InnerHtml);
                }
            }

            if (node.NodeType == HtmlNodeType.Text && terms.Count > 0)
            {
                string text = WebUtility.HtmlDecode(((HtmlTextNode)node).Text);

                List<string> termRegex = new List<string>();
                // Build one regex alternative per term
                foreach (string termOrig in terms)
                {
                    string term = termOrig;
                    // A quoted term has its surrounding quotes stripped; a lone quote character is
                    // kept as is.
                    if (termOrig.Length > 1 && termOrig.StartsWith("\"") && termOrig.EndsWith("\""))
                    {
                        term = termOrig.Substring(1, termOrig.Length - 2);
                    }
                    if (!string.IsNullOrEmpty(term) && !String.IsNullOrEmpty(termOrig))
                    {
                        termsLower.Add(term.ToLower());

                        var termWordRegex = new List<string>();

                        string[] termWords = term.Split(new[] { ' ' });
                        foreach (string termWordOrig in termWords)
                        {
                            //remove any whitespace left in the word
                            string termWord = Regex.Replace(termWordOrig, @"\s", "");

                            string prefix = String.Empty;
                            string suffix = String.Empty;

                            if (wholeWordsOnly && termWord.Length > 0)
                            {
                                prefix = @"(?<=^|\W|_)";

                                // No trailing boundary is required when the word ends in a
                                // non-word character, because a lookahead for a boundary there
                                // would reject ordinary matches.
                                if (!Regex.IsMatch(termWord.Substring(termWord.Length - 1), @"\W"))
                                {
                                    suffix = @"(?=$|\W|_)";
                                }
                            }

                            // A search term's trailing "*" (a prefix search) matches the rest of the word.
                            termWordRegex.Add(prefix + Regex.Escape(termWord).Replace(@"\*", @"\w*") + suffix);
                        }

                        // Words of one term may be separated by any run of whitespace in the page.
                        termRegex.Add(string.Join(@"\s+", termWordRegex));
                    }
                }

                
                // With no usable terms this becomes an empty group that matches the empty string
                // everywhere; those matches are skipped below but still add to the count.
                string regex = "(" + string.Join("|", termRegex.ToArray()) + ")";
                MatchCollection textMatches = Regex.Matches(text, regex, RegexOptions.IgnoreCase);

                //Go in reverse order because highlighting adds extra text
                count += textMatches.Count;
                int currentNumber = 0;
                for (int t = textMatches.Count - 1; t >= 0; --t)
                {
                    Match textMatch = textMatches[t];

                    if (textMatch.Value == "") continue;

                    // Colour follows the term's position in the list, cycling through four
                    // colours; a match whose text differs from every term, such as a phrase
                    // matched across several spaces, gets index -1 and falls back to the first
                    // colour.
                    int colorPos = (termsLower.IndexOf(textMatch.Value.ToLower())) % highLightColors.Length;
                    if (colorPos == -1) colorPos = 0;

                    //Need some place holder beginning and end tags so they don't get HTML encoded. Put no quotes around the id so that scrolling works
                    string tag = "spanBegin id=sQuoteHighlight" + (count - currentNumber) + "sQuote style=sQuotebackground-color:" + highLightColors[colorPos] + "sQuote spanBeginEnd" + textMatch.Value + "spanEnd";
                    // Replacing from the last match backwards keeps earlier match indexes valid
                    // after the text grows.
                    text = text.Remove(textMatch.Index, textMatch.Length).Insert(textMatch.Index, tag);

                    currentNumber++;
                }

                ((HtmlTextNode)node).Text = WebUtility.HtmlEncode(text).Replace("spanBeginEnd", ">").Replace("spanBegin", "<span").Replace("spanEnd", "</span>").Replace("sQuote", "'");
            }
            else
            {
                //Make sure we don't highlight the annotator divs (just in case)
                string[] classesToExclude = new[]{ "annotator-notice", "annotator-outer", "annotator-adder" };

                for (int t = 0; t < node.ChildNodes.Count; ++t)
                {
                    HtmlNode childNode = node.ChildNodes[t];

                    if (childNode.Name == "head") continue;

                    // Hidden elements are skipped so their text is not counted or highlighted.
                    if (childNode.Attributes != null && childNode.Attributes["style"] != null &&
                        childNode.Attributes["style"].Value.Contains(@"display:none"))
                        continue;

                    //If it has a class (say), check to see if it's one we shouldn't mess with
                    if (childNode.Name == "div" && childNode.Attributes != null && childNode.Attributes["class"] != null)
                    {
                        bool skipNode = false;
                        foreach (string s in classesToExclude)
                        {
                            if (childNode.Attributes["class"].Value.Contains(s)) { skipNode = true; break; }
                        }
                        if (skipNode) continue;
                    }


                    HighlightText(childNode, terms, wholeWordsOnly, ref count);
                }
            }
        }
        #endregion
    }
}
