/*
 * Runs a bookmarks menu that opens with three fixed entries: an add command (Ctrl+B), a remove
 * command and a separator, all rebuilt by ClearFavorites. Favorites follow them, each tagged with
 * a KeyValuePair of path and title. Clicks on the add, remove and favorite entries go out through
 * their events with the clicked MenuItem as sender, so handlers can read its Tag. Before the menu
 * opens, the remove command is enabled only when a favorite exists.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class FavoritesMenu : Menu
	{
		public delegate void FavoritesAddItemClick(object sender);
		public event FavoritesAddItemClick OnFavoritesAddItemClick;

		public delegate void FavoritesItemClick(object sender);
		public event FavoritesItemClick OnFavoritesItemClick;

		public delegate void FavoritesRemoveItemClick(object sender);
		public event FavoritesRemoveItemClick OnFavoritesRemoveItemClick;

        /// <summary>
        /// Kept so BeforeOpen can toggle it, and replaced each time ClearFavorites rebuilds the
        /// fixed entries.
        /// </summary>
        MenuItem _removeItem;

        public FavoritesMenu(string text)
		{
            Text = text;
            ClearFavorites();
            BeforeOpen += FavoritesMenu_BeforeOpen;
        }

        void FavoritesMenu_BeforeOpen(object sender, EventArgs args)
        {
            _removeItem.Enabled = true;
            // The three fixed entries give a Count of 3 with no favorites, so anything below 4
            // means there is nothing to remove.
            if (Items.Count < 4)
            {
                _removeItem.Enabled = false;
            }
        }

        void removeItem_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnFavoritesRemoveItemClick != null)
            {
                OnFavoritesRemoveItemClick(sender);
            }
        }

        void addItem_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnFavoritesAddItemClick != null)
            {
                OnFavoritesAddItemClick(sender);
            }
        }

		/// <summary>
		/// Removes every entry, the add and remove commands included, whereas ClearFavorites puts
		/// the fixed entries back.
		/// </summary>
		public void Clear()
		{
            Items.Clear();
        }

        /// <summary>
        /// Adds an item to the FavoriteMenu.
        /// </summary>
        public void Add(string title, string path)
        {
            if (!string.IsNullOrEmpty(title))
            {
                var item = new MenuItem(title);
                item.Tag = new System.Collections.Generic.KeyValuePair<string, string>(path, title);
                // Duplicates are matched on path only, so adding a known path under a new title
                // keeps the existing entry and its title.
                if(!Items.Any(i => ((i is MenuItem) && (i as MenuItem).Tag is System.Collections.Generic.KeyValuePair<string, string> tag && tag.Key.Equals(path))))
                {
                    Items.Add(item);
                    item.Clicked += item_Clicked;
                }
            }
        }

        void item_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnFavoritesItemClick != null)
            {
                OnFavoritesItemClick(sender);
            }
        }

        public void RemoveItem(string BindingID)
        {
            // Entries with a null Tag, such as the fixed commands, are filtered out before the
            // cast below.
            var q = from MenuEntity i in Items
                    where i is MenuItem && (i as MenuItem).Tag != null
                    select i;

            foreach (MenuItem item in q)
            {
                string Url = ((System.Collections.Generic.KeyValuePair<string, string>)item.Tag).Key;

                if(Url != null && item.Tag != null && Url.Equals(BindingID))
                {
                    Items.Remove(item);
                    // Returning right after the removal means the changed Items collection is
                    // never enumerated again, and only the first match is removed.
                    return;
                }
            }
        }

		public void ClearFavorites()
		{
            Items.Clear();

            var item = new MenuItem(HelpViewerControlStrings.AddToBookmarks);
            item.Clicked += addItem_Clicked;
			item.SetShortcut(Keys.Control | Keys.B);
            Items.Add(item);

            _removeItem = new MenuItem(HelpViewerControlStrings.RemoveBookmarksDotDotDot);
            Items.Add(_removeItem);
            _removeItem.Clicked += removeItem_Clicked;

			var sep = new MenuSeparator();
			Items.Add(sep);
		}
	}
}
