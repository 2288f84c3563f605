/*
 * A browser context menu whose zoom submenu is always present and whose link actions appear only
 * for anchors. The constructor builds all items once; the zoom items raise OnZoomReset or
 * OnZoomChanged with a signed step. UpdateMenu must run for the element under the pointer before
 * the menu is shown. It rebuilds the item list and stores the anchor, and the link handlers read
 * that anchor's href attribute and raise their events with it.
 */
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.WebBrowser;
using NewGenViewerMVC.Data;
using System;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Represents a custom context menu for the WebPageViewer
    /// </summary>
    public class SearchResultBrowserContextMenu : ContextMenu
    {
        #region EventHandlers

        /// <summary>
        /// Represents a method which handles <see cref="SearchResultBrowserContextMenu.OnCopyPageLocationClicked"/> events
        /// </summary>
        public delegate void CopyPageIDClicked(object sender, string pageLocation);

        public delegate void CopyPageURLClicked(object sender, string pageLocation);

        /// <summary>
        /// Represents a method which handles <see cref="SearchResultBrowserContextMenu.OnOpenLinkInNewTabClicked"/> events
        /// </summary>
        public delegate void OpenLinkInNewTabClicked(object sender, string link);

        /// <summary>
        /// Represents a method which handles <see cref="SearchResultBrowserContextMenu.OnZoomChanged"/> events
        /// </summary>
        public delegate void ZoomChanged(float zoom);

        /// <summary>
        /// Takes no arguments; handlers restore their own default zoom level.
        /// </summary>
        public delegate void ZoomReset();

        #endregion EventHandlers

        #region Private Fields

        /// <summary>
        /// Created once in the constructor and re-added by UpdateMenu as needed, so their click
        /// subscriptions are never repeated.
        /// </summary>
        private MenuItem copyPageLocation;
        private MenuItem openLinkInNewTab;
        private Menu menuZoom;
        /// <summary>
        /// The anchor from the most recent UpdateMenu call, or null when that element was not an
        /// anchor.
        /// </summary>
        private WebElement linkElement;

        #endregion Private Fields

        #region Public Constructor

        /// <summary>
        /// At first only the zoom submenu is added; the link items exist but stay out of the menu
        /// until UpdateMenu sees an anchor.
        /// </summary>
        public SearchResultBrowserContextMenu()
            : base()
        {
            // Set up copy page location
            copyPageLocation = new MenuItem(HelpViewerControlStrings.CopyPageLocationAlt);
            copyPageLocation.Clicked += copyPageLocation_Clicked;

            // Set up open link in new tab
            openLinkInNewTab = new MenuItem(HelpViewerControlStrings.OpenLinkInNewTab);
            openLinkInNewTab.Clicked += openLinkInNewTab_Clicked;

            // Set up zoom
            menuZoom = new Menu(HelpViewerControlStrings.Zoom);
            MenuItem resetZoom = new MenuItem(HelpViewerControlStrings.ResetZoom);
            // Ctrl+0 resets zoom, alongside Ctrl with the Add and Subtract keys for zooming in and
            // out below.
            resetZoom.SetShortcut(Melmedex.UI.Toolkit.Keys.Control | Melmedex.UI.Toolkit.Keys.D0);
            resetZoom.Clicked += (sender, args) =>
            {
                if (OnZoomReset != null)
                {
                    OnZoomReset();
                }
            };
            menuZoom.Items.Add(resetZoom);
            menuZoom.Items.Add(new MenuSeparator());

            MenuItem zoomIn = new MenuItem(HelpViewerControlStrings.ZoomIn);
            zoomIn.SetShortcut(Melmedex.UI.Toolkit.Keys.Control | Melmedex.UI.Toolkit.Keys.Add);
            zoomIn.Clicked += (sender, args) =>
            {
                if (OnZoomChanged != null)
                {
                    // Handlers receive a change to apply, not an absolute zoom level.
                    OnZoomChanged(ZoomConstants.ZOOM_INCREMENT);
                }
            };
            menuZoom.Items.Add(zoomIn);

            MenuItem zoomOut = new MenuItem(HelpViewerControlStrings.ZoomOut);
            zoomOut.SetShortcut(Melmedex.UI.Toolkit.Keys.Control | Melmedex.UI.Toolkit.Keys.Subtract);
            zoomOut.Clicked += (sender, args) =>
            {
                if (OnZoomChanged != null)
                {
                    // The same step negated, so an increment of x zooms out by x.
                    OnZoomChanged(ZoomConstants.ZOOM_INCREMENT * -1);
                }
            };
            menuZoom.Items.Add(zoomOut);

            Items.Add(menuZoom);
        }

        #endregion Public Constructor

        #region Public Events

        public event CopyPageIDClicked OnCopyPageLocationClicked;

        public event CopyPageURLClicked OnCopyPageURLLocationClicked;

        /// <summary>
        /// Fires when the user clicks on the open link in new tab action
        /// </summary>
        public event OpenLinkInNewTabClicked OnOpenLinkInNewTabClicked;

        /// <summary>
        /// The float is a signed step: positive to zoom in, negative to zoom out.
        /// </summary>
        public event ZoomChanged OnZoomChanged;

        public event ZoomReset OnZoomReset;

        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// Updates the context menu for the given element
        /// </summary>
        public void UpdateMenu(WebElement element)
        {
            // Clearing first stops link items from piling up across calls and keeps the zoom
            // submenu as the first item.
            Items.Clear();
            Items.Add(menuZoom);
            // Lowercasing matches both "a" and "A"; a null element gets only the zoom submenu.
            if (element != null && element.Name.ToLower() == "a")
            {
                this.linkElement = element;
                Items.Add(new MenuSeparator());
                Items.Add(openLinkInNewTab);
                Items.Add(copyPageLocation);
            }
            else
            {
                // Cleared so a later non-link menu cannot act on an earlier link.
                this.linkElement = null;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Occurs when the open link in new tab is clicked
        /// </summary>
        private void openLinkInNewTab_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnOpenLinkInNewTabClicked != null)
            {
                // The stored anchor is non-null whenever this item is in the menu, since
                // UpdateMenu adds it only together with an anchor; the href value is passed on
                // unchanged.
                OnOpenLinkInNewTabClicked(sender, linkElement.GetAttribute("href"));
            }
        }

        private void copyPageLocation_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnCopyPageLocationClicked != null)
            {
                // Passes the same href as opening in a new tab; the subscriber decides what to
                // copy from it.
                OnCopyPageLocationClicked(sender, linkElement.GetAttribute("href"));
            }
        }

        private void copyPageURLLocation_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnCopyPageURLLocationClicked != null)
            {
                OnCopyPageURLLocationClicked(sender, linkElement.GetAttribute("href"));
            }
        }

        #endregion Private Methods
    }
}
