/*
 * Lists visited pages as entries tagged with their path and forwards clicks with the clicked entry
 * as sender. A disabled placeholder can be shown while the menu is empty, and the
 * noBrowsingHistory flag makes the next Add clear it.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class HistoryMenu : Menu
	{
		public delegate void HistoryMenuItemClick(object sender);
		public event HistoryMenuItemClick OnHistoryMenuItemClick;

		private bool noBrowsingHistory = true;

		public HistoryMenu(string MenuName)
		{
			Text = MenuName;
		}

		public void Clear()
		{
			Items.Clear();
		}

		/// <summary>
		/// Adds an item to the HistoryMenu.
		/// </summary>
		public void Add(string title, string path)
		{
			// The placeholder is cleared even when the title turns out empty and nothing gets
			// added.
			if (noBrowsingHistory)
			{
				Items.Clear();
				noBrowsingHistory = false;
			}

			if (!string.IsNullOrEmpty(title))
			{
				MenuItem item = new MenuItem(title);
				Items.Add(item);
				item.Tag = path;

				item.Clicked += item_Clicked;
			}
		}

		public void AddNoBrowsingHistory()
		{
			if (Items.Count == 0)
			{
				noBrowsingHistory = true;
				MenuItem m = new MenuItem(HelpViewerControlStrings.NoBrowsingHistory);
				m.Enabled = false;
				Items.Add(m);
			}
		}

		private void item_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnHistoryMenuItemClick != null)
			{
				OnHistoryMenuItemClick(sender);
			}
		}
	}
}
