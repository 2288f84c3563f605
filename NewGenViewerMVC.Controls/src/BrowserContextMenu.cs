/*
 * Supplies a web browser's right-click menu whose items are created once in the constructor and
 * reassembled by UpdateMenu for each element under the cursor. Most item clicks are re-raised as
 * this class's events. Zoom in and zoom out send a positive or negative ZOOM_INCREMENT step, and
 * reset has its own event. Reload, Select All and Copy are action items produced by the browser
 * and given localized text. For an IMG element, a copy-image-location item is generated fresh on
 * each update. For an anchor, the link item is shown, and its Tag carries the element from
 * UpdateMenu to the click.
 */
using System;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.WebBrowser;
using NewGenViewerMVC.Data;

namespace NewGenViewerMVC.Controls;

public class BrowserContextMenu : ContextMenu
{
	public delegate void ForwardClicked(object sender);

	public delegate void BackClicked(object sender);

	public delegate void SearchClicked(object sender);

	public delegate void GotoUniquePageIDClicked(object sender);

	public delegate void CopyPageIDClicked(object sender);

	public delegate void CopyPageURLClicked(object sender);

	public delegate void OpenLinkInNewTabClicked(object sender, string link);

	public delegate void AddBookmarkClicked(object sender);

	public delegate void PrintClicked(object sender);

	public delegate void ZoomChanged(float zoom);

	public delegate void ZoomReset();

	private MenuItem miPrint;

	private MenuItem miBack;

	private MenuItem miForward;

	/// <summary>
	/// Used both by the constructor and by UpdateMenu to generate browser-action menu items.
	/// </summary>
	private WebBrowser _browser;

	private MenuItem copyPageLocation;

	private MenuItem copyURLLocation;

	private MenuItem goToPage;

	private MenuItem addBookmark;

	/// <summary>
	/// Its Tag is set by UpdateMenu to the anchor element, and its click handler reads href from
	/// that element.
	/// </summary>
	private MenuItem openLinkInNewTab;

	private Menu menuZoom;

	private MenuItem miReload;

	private MenuItem miSelectAll;

	private MenuItem miCopy;

	public event ForwardClicked OnForwardClick;

	public event BackClicked OnBackClick;

	public event SearchClicked OnSearchClick;

	public event GotoUniquePageIDClicked OnGoToPageClicked;

	public event CopyPageIDClicked OnCopyPageLocationClicked;

	public event CopyPageURLClicked OnCopyPageURLLocationClicked;

	public event OpenLinkInNewTabClicked OnOpenLinkInNewTabClicked;

	public event AddBookmarkClicked OnAddBookmarkClicked;

	public event PrintClicked OnPrintClicked;

	public event ZoomChanged OnZoomChanged;

	public event ZoomReset OnZoomReset;

	/// <summary>
	/// No items are added to the menu here; UpdateMenu does that. The constructor only builds the
	/// reusable item instances and wires their handlers.
	/// </summary>
	public BrowserContextMenu(WebBrowser browser)
	{
		_browser = browser;
		miPrint = new MenuItem(HelpViewerControlStrings.Print);
		miPrint.SetShortcut(Keys.Control | Keys.P);
		miPrint.Clicked += miPrint_Clicked;
		miBack = new MenuItem(HelpViewerControlStrings.Back);
		miBack.Clicked += MiBackClicked;
		miForward = new MenuItem(HelpViewerControlStrings.Forward);
		miForward.Clicked += MiForwardClicked;
		addBookmark = new MenuItem(HelpViewerControlStrings.AddToBookmarks);
		addBookmark.Clicked += addBookmark_Clicked;
		addBookmark.SetShortcut(Keys.Control | Keys.B);
		copyPageLocation = new MenuItem(HelpViewerControlStrings.CopyPageLocationAlt);
		copyPageLocation.Clicked += copyPageLocation_Clicked;
		copyPageLocation.SetShortcut(Keys.Control | Keys.D);
		copyURLLocation = new MenuItem(HelpViewerControlStrings.CopyURLLocationAlt);
		copyURLLocation.Clicked += copyPageURLLocation_Clicked;
		copyURLLocation.SetShortcut(Keys.Control | Keys.U);
		goToPage = new MenuItem(HelpViewerControlStrings.GoToPageAlt);
		goToPage.Clicked += goToPage_Clicked;
		goToPage.SetShortcut(Keys.Control | Keys.Shift | Keys.D);
		openLinkInNewTab = new MenuItem(HelpViewerControlStrings.OpenLinkInNewTab);
		openLinkInNewTab.Clicked += openLinkInNewTab_Clicked;
		menuZoom = new Menu(HelpViewerControlStrings.Zoom);
		MenuItem resetZoom = new MenuItem(HelpViewerControlStrings.ResetZoom);
		resetZoom.SetShortcut(Keys.Control | Keys.D0);
		resetZoom.Clicked += delegate
		{
			if (this.OnZoomReset != null)
			{
				this.OnZoomReset();
			}
		};
		menuZoom.Items.Add(resetZoom);
		menuZoom.Items.Add(new MenuSeparator());
		MenuItem zoomIn = new MenuItem(HelpViewerControlStrings.ZoomIn);
		zoomIn.SetShortcut(Keys.Control | Keys.Add);
		zoomIn.Clicked += delegate
		{
			if (OnZoomChanged != null)
			{
				// Zoom in passes the increment as a signed step, not as an absolute zoom level.
				OnZoomChanged(ZoomConstants.ZOOM_INCREMENT);
			}
		};
		menuZoom.Items.Add(zoomIn);
		MenuItem zoomOut = new MenuItem(HelpViewerControlStrings.ZoomOut);
		zoomOut.SetShortcut(Keys.Control | Keys.Subtract);
		zoomOut.Clicked += delegate
		{
			if (OnZoomChanged != null)
			{
				// Negating the same increment gives zoom out a step of equal size in the other
				// direction.
				OnZoomChanged(ZoomConstants.ZOOM_INCREMENT * -1f);
			}
		};
		menuZoom.Items.Add(zoomOut);
		// The browser's generated items keep their built-in action, and only their displayed text
		// is replaced.
		miReload = _browser.GenerateMenuItem(WebAction.Reload);
		miReload.Text = HelpViewerControlStrings.Reload;
		miSelectAll = _browser.GenerateMenuItem(WebAction.SelectAll);
		miSelectAll.Text = HelpViewerControlStrings.SelectAll;
		miCopy = _browser.GenerateMenuItem(WebAction.Copy);
		miCopy.Text = HelpViewerControlStrings.Copy;
	}

	private void miPrint_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnPrintClicked != null)
		{
			// Unlike the other relays, this one passes the menu itself as sender rather than the
			// clicked item's sender.
			OnPrintClicked(this);
		}
	}

	private void addBookmark_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnAddBookmarkClicked != null)
		{
			OnAddBookmarkClicked(sender);
		}
	}

	private void openLinkInNewTab_Clicked(object sender, MenuItemClickEventArgs args)
	{
		// If the Tag holds no WebElement, the click is ignored.
		if (!(openLinkInNewTab.Tag is WebElement webElement))
		{
			return;
		}
		if (OnOpenLinkInNewTabClicked != null)
		{
			// The href is read again at click time from the stored element.
			OnOpenLinkInNewTabClicked(sender, webElement.GetAttribute("href"));
		}
	}

	private void goToPage_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnGoToPageClicked != null)
		{
			OnGoToPageClicked(sender);
		}
	}

	private void copyPageLocation_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnCopyPageLocationClicked != null)
		{
			OnCopyPageLocationClicked(sender);
		}
	}

	private void copyPageURLLocation_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnCopyPageURLLocationClicked != null)
		{
			OnCopyPageURLLocationClicked(sender);
		}
	}

	public void UpdateMenu(ContextMenuSelectType.SelectType selectType, WebElement element)
	{
		// The menu is rebuilt from scratch in a fixed order: back, forward, zoom, reload,
		// separator, select all, a copy variant, the optional link item, print, separator,
		// bookmark, copy page location, copy URL, go to page.
		base.Items.Clear();
		base.Items.Add(miBack);
		base.Items.Add(miForward);
		base.Items.Add(menuZoom);
		base.Items.Add(miReload);
		base.Items.Add(new MenuSeparator());
		base.Items.Add(miSelectAll);
		// ToUpper makes the tag-name match case-insensitive, so "img" also selects the
		// image-location item instead of plain Copy.
		if (element != null && element.Name != null && element.Name.ToUpper().Equals("IMG"))
		{
			// A new item is generated on each call, unlike the cached miCopy.
			base.Items.Add(_browser.GenerateMenuItem(WebAction.CopyImageLocation));
		}
		else
		{
			base.Items.Add(miCopy);
		}
		// The link item is added only for an anchor whose href attribute is not null.
		if (element != null && element.Name != null && element.Name.ToUpper().Equals("A"))
		{
			string href = element.GetAttribute("href");
			if (href != null)
			{
				if (href.StartsWith("http://") || href.StartsWith("https://"))
				{
					openLinkInNewTab.Text = HelpViewerControlStrings.OpenLinkInBrowser;
				}
				else
				{
					openLinkInNewTab.Text = HelpViewerControlStrings.OpenLinkInNewTab;
				}
				openLinkInNewTab.Tag = element;
				base.Items.Add(openLinkInNewTab);
			}
		}
		base.Items.Add(miPrint);
		base.Items.Add(new MenuSeparator());
		base.Items.Add(addBookmark);
		base.Items.Add(copyPageLocation);
		base.Items.Add(copyURLLocation);
		base.Items.Add(goToPage);
	}

	/// <summary>
	/// These properties toggle the cached item instances, so their Enabled state survives every
	/// UpdateMenu rebuild, which re-adds the same objects.
	/// </summary>
	public bool BackButtonEnabled
	{
		get
		{
			return miBack.Enabled;
		}
		set
		{
			miBack.Enabled = value;
		}
	}

	public bool ForwardButtonEnabled
	{
		get
		{
			return miForward.Enabled;
		}
		set
		{
			miForward.Enabled = value;
		}
	}

	private void MiForwardClicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnForwardClick != null)
		{
			OnForwardClick(sender);
		}
	}

	private void MiBackClicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnBackClick != null)
		{
			OnBackClick(sender);
		}
	}

	private void search_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnSearchClick != null)
		{
			OnSearchClick(sender);
		}
	}
}
