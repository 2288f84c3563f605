/*
 * Builds hidden HTML context menus with HtmlAgilityPack, one for help pages and a shorter one for
 * search results. Each menu is a div with id contextMenu that starts hidden, wrapping a div of
 * items. Every item is a div with class item whose onclick calls triggerViewerMethod with a
 * command string. The page's script acts on that command, and divider divs split the items into
 * groups. The help-page menu is built in the caller's document. The search-page menu is built in a
 * document it creates itself.
 */
using HtmlAgilityPack;
namespace HelpViewer.Lib
{
    public class ContextMenuHelper
    {
        /// <summary>
        /// The items are built in the same document as the wrapper, so the returned node can be
        /// appended straight into the caller's page.
        /// </summary>
        public static HtmlNode getContextMenuForHelpPage(HtmlDocument doc)
        {
            var div = doc.CreateElement("div");
            div.SetAttributeValue("id", "contextMenu");
            div.SetAttributeValue("class", "context-menu");
            div.SetAttributeValue("style", "display: none");
            var items = getContextMenuItemsForHelpPage(doc);
            div.AppendChild(items);
            return div;
        }

        /// <summary>
        /// Unlike the help-page builder, this creates its own HtmlDocument, so the returned node
        /// belongs to that new document rather than to any page the caller holds.
        /// </summary>
        public static HtmlNode getContextMenuForSearchResultPage()
        {
            var doc = new HtmlDocument();
            var div = doc.CreateElement("div");
            div.SetAttributeValue("id", "contextMenu");
            div.SetAttributeValue("class", "context-menu");
            div.SetAttributeValue("style", "display: none");
            var items = getContextMenuItemsForSearchPage(doc);
            div.AppendChild(items);
            return div;
        }

        /// <summary>
        /// Search results get only zoom, open-in-new-tab and copy-location items. Navigation,
        /// reload, select, copy, print, bookmarks and go-to-page are left out.
        /// </summary>
        private static HtmlNode getContextMenuItemsForSearchPage(HtmlDocument doc)
        {
            var div = doc.CreateElement("div");
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ZoomIn, "Zoom In"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ZoomOut, "Zoom Out"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ResetZoom, "Reset Zoom"));
            div.AppendChild(createContextMenuDivider(doc));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.OpenLinkInNewTab, "Open In New Tab", "contextOpenInNewTab"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.CopyPageLocation, "Copy Page Location"));
            return div;
        }

        /// <summary>
        /// Public, so a caller can take the item list without the hidden wrapper. Three dividers
        /// split it into four groups: navigation, zoom, page actions, then bookmark and location
        /// items.
        /// </summary>
        public static HtmlNode getContextMenuItemsForHelpPage(HtmlDocument doc)
        {
            var div = doc.CreateElement("div");
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.Back, "Back"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.Forward, "Forward"));
            div.AppendChild(createContextMenuDivider(doc));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ZoomIn, "Zoom In"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ZoomOut, "Zoom Out"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.ResetZoom, "Reset Zoom"));
            div.AppendChild(createContextMenuDivider(doc));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.Reload, "Reload"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.SelectAll, "Select All"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.Copy, "Copy"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.OpenLinkInNewTab, "Open In New Tab", "contextOpenInNewTab"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.Print, "Print"));
            div.AppendChild(createContextMenuDivider (doc));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.AddToBookmarks, "Add to Bookmarks"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.CopyPageLocation, "Copy Page Location"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.CopyURLLocation, "Copy Web Location"));
            div.AppendChild(createContextMenuItem(doc, HelpViewerLibStrings.GoToPage, "Go to Page..."));
            return div;
        }

        /// <summary>
        /// The label name is shown to the user, while viewerMethod is the command text placed in
        /// the onclick call. For example, viewerMethod "Zoom In" gives triggerViewerMethod('Zoom
        /// In').
        /// </summary>
        private static HtmlNode createContextMenuItem(HtmlDocument doc, string name, string viewerMethod, string id = null)
        {
            var div = doc.CreateElement("div");
            // A null id leaves the attribute off. Only the Open In New Tab items pass one,
            // contextOpenInNewTab, so the script can find that entry.
            if(id != null) div.SetAttributeValue("id", id);
            div.SetAttributeValue("class", "item");
            div.SetAttributeValue("onclick", $"triggerViewerMethod('{viewerMethod}')");
            // InnerHtml is used rather than text, so entities in a label, such as GoToPage's
            // &hellip;, render as characters.
            div.InnerHtml = name;
            return div;
        }

        /// <summary>
        /// A divider is an empty div with class divider and no onclick, so clicking it triggers
        /// nothing.
        /// </summary>
        private static HtmlNode createContextMenuDivider(HtmlDocument doc)
        {
            var div = doc.CreateElement("div");
            div.SetAttributeValue("class", "divider");
            return div;
        }
    }
}
