/*
 * Builds a menu, captioned with the given text, whose one item "Advanced Search..." (Ctrl+S)
 * raises OnSearchClick with the menu as the sender.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
    public class SearchMenu : Menu
    {
        #region Events
        public delegate void SearchClick(object sender);
        public event SearchClick OnSearchClick;
        #endregion Events

        public SearchMenu(string MenuText)
        {
            Text = MenuText;

            var search = new MenuItem(HelpViewerControlStrings.AdvancedSearchDotDotDot);
            search.Clicked += (object sender, MenuItemClickEventArgs args) => 
            {
                SearchClicked();
            };

            search.SetShortcut(Keys.Control | Keys.S);
            Items.Add(search);

        }

        private void SearchClicked()
        {
            // Nothing is raised when no handler is attached, so the click is silently ignored.
            if (OnSearchClick != null)
            {
                OnSearchClick(this);
            }
        }
    }
}
