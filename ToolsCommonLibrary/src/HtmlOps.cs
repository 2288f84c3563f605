namespace ToolsCommonLibrary
{
    using System;
    using System.Text.RegularExpressions;

    public class HtmlOps
    {
        /// <summary>
        /// Carriage returns are removed first so that "\r\n" yields a single "&lt;br /&gt;".
        /// </summary>
        public static string ConvertLineBreaks(string textToConvert)
        {
            textToConvert = textToConvert.Replace("\r", String.Empty);
            return textToConvert.Replace("\n", "<br />");
        }

        /// <summary>
        /// Parse existing HTML, replacing &lt; and &gt; with the codes used to show the literal characters
        /// </summary>
        /// <param name="textToConvert">Text to parse.</param>
        /// <param name="RemoveLinks">Set this flag to true to convert tags indiscriminately.  Set to false to ignore certain tags (like 'a').</param>
        /// <returns></returns>
        public static string ReplaceExistingHtml(string textToConvert, bool RemoveLinks)
        {
            if (RemoveLinks)
            {
                // Only angle brackets are escaped. '&' is left as is, so existing entities pass
                // through unchanged.
                return textToConvert.Replace("<", "&lt;").Replace(">", "&gt;");
            }
            else
            {
                //ignore anchor tags
                Regex regAnchor = new Regex(@"<(?!/?a\b)/?([^<]*)>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                // The whole match is escaped, brackets included. Text outside the matches is not
                // touched.
                textToConvert = regAnchor.Replace(textToConvert, match => match.Groups[0].ToString().Replace("<", "&lt;").Replace(">", "&gt;"));
                return textToConvert;
            }

        }

        public static string ConvertAll(string textToConvert, bool RemoveLinks)
        {
            // Escaping must run before the line-break conversion. Otherwise the "<br />" tags it
            // inserts would be escaped as well.
            textToConvert = ReplaceExistingHtml(textToConvert, RemoveLinks);
            textToConvert = ConvertLineBreaks(textToConvert);
            return textToConvert;
        }

        public static string parseOutputForWebsite(string output)
        {
            Regex doubleSpaceToken = new Regex(@"[ ]{2}");
            Regex tripleSpaceToken = new Regex("&nbsp; ");
            string returnString = "";
            // Line breaks and tabs are converted before the space rules. A tab becomes four
            // non-breaking spaces.
            returnString = output.Trim().Replace("\r", "").Replace("\n", "<br />").Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            // Single spaces stay plain so text can still wrap. Example: four spaces become
            // "&nbsp;&nbsp;&nbsp;&nbsp;".
            returnString = doubleSpaceToken.Replace(returnString, "&nbsp;&nbsp;");
            // Handles odd-length runs. Three spaces become "&nbsp;&nbsp; " after the previous step
            // and then "&nbsp;&nbsp;&nbsp;".
            returnString = tripleSpaceToken.Replace(returnString, "&nbsp;&nbsp;");
            return returnString;
        }
    }
}
