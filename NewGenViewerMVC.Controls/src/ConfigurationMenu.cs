/*
 * Holds the viewer's settings menu, whose items are built once by the constructor and kept in
 * fields so properties can later enable, disable or check them. Each item click is forwarded to a
 * public event, so the menu itself carries no behaviour beyond the check state of the filter item.
 * The enable properties let a caller grey out the page options, the contents filter and the
 * contents visibility item separately. HideFilteredTopics lets code turn filtering on through the
 * same click path a user would take.
 */
using Melmedex.UI.Toolkit;
using NewGenViewerMVC.Data;

namespace NewGenViewerMVC.Controls;

/// <summary>
/// Settings menu for contents visibility and filtering, annotations, page location and zoom.
/// </summary>
public class ConfigurationMenu : Menu
{
	public delegate void HelpLocationClick(object sender);

	public delegate void TOCClick(object sender);

	public delegate void ToggleTableOfContentsVisibility(object sender, bool visible);

	public delegate void ManageAnnotationsClick(object sender);

	public delegate void CopyPage(object sender);

	public delegate void CopyURL(object sender);

	public delegate void GoToPage(object sender);

	public delegate void FilterTOCClick(object sender);

	public delegate void ZoomClick(object sender, float zoomValue);

	public delegate void ResetZoomClick(object sender);

	/// <summary>
	/// These items are kept as fields, and not only added to the menu, because the enable and check
	/// properties below reach them after construction.
	/// </summary>
	private MenuItem miGoToPage;

	private MenuItem miCopyPageLocation;

	private MenuItem miCopyURLLocation;

	private MenuItem miZoomReset;

	private MenuItem miZoomIn;

	private MenuItem miZoomOut;

	private MenuItem miManageAnnotations;

	/// <summary>
	/// This submenu holds the configure-hidden-topics item and the filter item. OptionsEnabled
	/// switches the submenu and both of its children.
	/// </summary>
	private Menu tocFilterGroup;

	private MenuItem miHideFilteredTopics;

	private MenuItem miShowHideTableOfContents;

	private MenuItem miConfigureTableOfContents;

	/// <summary>
	/// Write-only, like CopyURLLocationEnabled, so callers set these but cannot read them back
	/// through the menu.
	/// </summary>
	public bool CopyPageLocationEnabled
	{
		set
		{
			miCopyPageLocation.Enabled = value;
		}
	}

	public bool CopyURLLocationEnabled
	{
		set
		{
			miCopyURLLocation.Enabled = value;
		}
	}

	/// <summary>
	/// This is the filter item's own check state, so it also drops to false whenever
	/// HideFilteredTopicsEnabled is set to false.
	/// </summary>
	public bool IsTOCFiltered
	{
		get
		{
			return miHideFilteredTopics.IsChecked;
		}
		set
		{
			miHideFilteredTopics.IsChecked = value;
		}
	}

	public event HelpLocationClick OnHelpLocationClick;
	public event TOCClick OnTOCClick;
	public event ToggleTableOfContentsVisibility OnToggleTableOfContentsVisibility;

	public event ManageAnnotationsClick OnManageAnnotationsClick;

	public event CopyPage OnCopyPageID;

	public event CopyURL OnCopyPageURL;

	public event GoToPage OnGoToPageID;

	public event FilterTOCClick OnFilterTOCClick;

	public event ZoomClick OnZoomClick;

	public event ResetZoomClick OnResetZoomClick;

	/// <summary>
	/// OptionsEnabled does not cover this item, so it has to be switched through this property on
	/// its own.
	/// </summary>
	public bool ShowTableOfContentsEnabled
	{
		get
		{
			return miShowHideTableOfContents.Enabled;
		}
		set
		{
			miShowHideTableOfContents.Enabled = value;
		}
	}

	public bool HideFilteredTopicsEnabled
	{
		get
		{
			return miHideFilteredTopics.Enabled;
		}
		set
		{
			// Disabling also unchecks the filter, so a disabled option never shows as active.
			// Enabling leaves the check state as it was.
			miHideFilteredTopics.Enabled = value;
			if (!value)
			{
				miHideFilteredTopics.IsChecked = false;
			}
		}
	}

	/// <summary>
	/// Items are added in the order they are created, which fixes the menu layout: contents toggle,
	/// filter submenu, annotations, the three page location items, then the zoom items. Separators
	/// split these groups.
	/// </summary>
	public ConfigurationMenu(string MenuName)
	{
		base.Text = MenuName;
		miShowHideTableOfContents = new MenuItem(HelpViewerControlStrings.HideTableOfContents);
		// The handler always passes true, whatever the item's caption shows.
		miShowHideTableOfContents.Clicked += delegate(object sender, MenuItemClickEventArgs args)
		{
			if (OnToggleTableOfContentsVisibility != null)
			{
				OnToggleTableOfContentsVisibility(sender, true);
			}
		};
		miShowHideTableOfContents.SetShortcut(Keys.Control | Keys.R);
		base.Items.Add(miShowHideTableOfContents);
		tocFilterGroup = new Menu(HelpViewerControlStrings.TableOfContentsFilter);
		miConfigureTableOfContents = new MenuItem(HelpViewerControlStrings.ConfigureHiddenTopics);
		miConfigureTableOfContents.Clicked += toc_Clicked;
		tocFilterGroup.Items.Add(miConfigureTableOfContents);
		// The filter is checkable and starts checked, so the contents list begins filtered.
		miHideFilteredTopics = new MenuItem(HelpViewerControlStrings.FilterTableOfContents)
		{
			IsCheckable = true,
			IsChecked = true
		};
		miHideFilteredTopics.Clicked += filter_Clicked;
		tocFilterGroup.Items.Add(miHideFilteredTopics);
		base.Items.Add(tocFilterGroup);
		base.Items.Add(new MenuSeparator());
		miManageAnnotations = new MenuItem(HelpViewerControlStrings.ManageAnnotationsDotDotDot);
		miManageAnnotations.Clicked += manageAnnotations_Clicked;
		base.Items.Add(miManageAnnotations);
		base.Items.Add(new MenuSeparator());
		miCopyPageLocation = new MenuItem(HelpViewerControlStrings.CopyPageLocationAlt);
		miCopyPageLocation.Clicked += copyLocation_Clicked;
		// These shortcut combinations match the ones the page context menu assigns to its copy
		// location, copy URL and go-to-page items.
		miCopyPageLocation.SetShortcut(Keys.Control | Keys.D);
		base.Items.Add(miCopyPageLocation);
		miCopyURLLocation = new MenuItem(HelpViewerControlStrings.CopyURLLocationAlt);
		miCopyURLLocation.Clicked += copyURLLocation_Clicked;
		miCopyURLLocation.SetShortcut(Keys.Control | Keys.U);
		base.Items.Add(miCopyURLLocation);
		miGoToPage = new MenuItem(HelpViewerControlStrings.GoToPageAlt);
		miGoToPage.Clicked += goToLocation_Clicked;
		miGoToPage.SetShortcut(Keys.Control | Keys.Shift | Keys.D);
		base.Items.Add(miGoToPage);
		base.Items.Add(new MenuSeparator());
		miZoomReset = new MenuItem(HelpViewerControlStrings.ResetZoom);
		miZoomReset.SetShortcut(Keys.Control | Keys.D0);
		// The zoom handlers pass the menu itself as sender, while the copy, go-to, filter and
		// annotation handlers pass on the sender of the clicked item.
		miZoomReset.Clicked += delegate(object sender, MenuItemClickEventArgs args)
		{
			if (OnResetZoomClick != null)
			{
				OnResetZoomClick(this);
			}
		};
		base.Items.Add(miZoomReset);
		miZoomIn = new MenuItem(HelpViewerControlStrings.ZoomIn);
		miZoomIn.SetShortcut(Keys.Control | Keys.Add);
		miZoomIn.Clicked += delegate(object sender, MenuItemClickEventArgs args)
		{
			if (OnZoomClick != null)
			{
				// Zoom in passes the positive step and zoom out its negative, both through
				// OnZoomClick, so a handler adds the value to the current zoom.
				OnZoomClick(this, ZoomConstants.ZOOM_INCREMENT);
			}
		};
		base.Items.Add(miZoomIn);
		miZoomOut = new MenuItem(HelpViewerControlStrings.ZoomOut);
		miZoomOut.SetShortcut(Keys.Control | Keys.Subtract);
		miZoomOut.Clicked += delegate(object sender, MenuItemClickEventArgs args)
		{
			if (OnZoomClick != null)
			{
				// Multiplying by -1f gives a step of the same size with the opposite sign. For
				// example, a step s applied to a current zoom z gives z - s.
				OnZoomClick(this, ZoomConstants.ZOOM_INCREMENT * -1f);
			}
		};
		base.Items.Add(miZoomOut);
	}

	/// <summary>
	/// Raised by the configure-hidden-topics item in the filter submenu, not by the filter
	/// checkbox.
	/// </summary>
	private void toc_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnTOCClick != null)
		{
			OnTOCClick(sender);
		}
	}

	/// <summary>
	/// Raised by the checkable filter item, and also when HideFilteredTopics clicks that item from
	/// code.
	/// </summary>
	private void filter_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnFilterTOCClick != null)
		{
			OnFilterTOCClick(sender);
		}
	}

	private void manageAnnotations_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnManageAnnotationsClick != null)
		{
			OnManageAnnotationsClick(sender);
		}
	}

	private void settings_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnHelpLocationClick != null)
		{
			OnHelpLocationClick(this);
		}
	}

	private void copyLocation_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnCopyPageID != null)
		{
			OnCopyPageID(sender);
		}
	}

	private void copyURLLocation_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnCopyPageURL != null)
		{
			OnCopyPageURL(sender);
		}
	}

	private void goToLocation_Clicked(object sender, MenuItemClickEventArgs args)
	{
		if (OnGoToPageID != null)
		{
			OnGoToPageID(sender);
		}
	}

	/// <summary>
	/// Toggles every page and contents option together. Zoom and the contents visibility item are
	/// left untouched.
	/// </summary>
	public bool OptionsEnabled
	{
		// Unlike the HideFilteredTopicsEnabled setter, disabling here does not uncheck the filter,
		// so IsTOCFiltered keeps its value while the options are greyed out.
		set
		{
			tocFilterGroup.Enabled = value;
			miConfigureTableOfContents.Enabled = value;
			miHideFilteredTopics.Enabled = value;
			miManageAnnotations.Enabled = value;
			miGoToPage.Enabled = value;
			miCopyPageLocation.Enabled = value;
			miCopyURLLocation.Enabled = value;
		}
	}

	/// <summary>
	/// Clicks the filter only when enabled and unchecked, so it toggles on and raises
	/// OnFilterTOCClick exactly once. When already checked or disabled nothing happens.
	/// </summary>
	public void HideFilteredTopics()
	{
		// Both checks are needed. Without the check on Enabled, a disabled option could still be
		// switched on from code. Without the check on IsChecked, a click on a filter that is
		// already on could turn it off.
		if (miHideFilteredTopics.Enabled && !miHideFilteredTopics.IsChecked)
		{
			miHideFilteredTopics.PerformClick();
		}
	}
}
