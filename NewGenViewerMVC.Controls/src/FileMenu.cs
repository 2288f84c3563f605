/*
 * Builds the file menu, with shortcuts: new tab (Ctrl+T), close tab (Ctrl+W), close all tabs
 * (Ctrl+Shift+W), print (Ctrl+P) and exit (Ctrl+Q). Each entry's click is forwarded through its
 * own event, with the menu itself as sender rather than the clicked item. Nothing is raised when
 * no handler is attached. Only the print entry is kept in a field, because OptionsEnabled needs it
 * after construction.
 */
using Melmedex.UI.Toolkit;

namespace NewGenViewerMVC.Controls
{
	public class FileMenu : Menu
	{
		public delegate void NewTabClick(object sender);
		public event NewTabClick OnNewTabClick;

		public delegate void ExitClick(object sender);
		public event ExitClick OnExitClick;

		public delegate void CloseTabClick(object sender);
		public event CloseTabClick OnCloseTabClick;

		public delegate void CloseAllTabsClick(object sender);
		public event CloseAllTabsClick OnCloseAllTabsClick;

        public delegate void PrintClick(object sender);
        public event PrintClick OnPrintClick;

        MenuItem miPrint;

        /// <summary>
        /// This property is write-only and enables or disables the print entry alone, leaving the
        /// tab and exit entries untouched.
        /// </summary>
        public bool OptionsEnabled
        {
            set { miPrint.Enabled = value; }
        }

        public FileMenu(string menuName)
		{
			Text = menuName;

			MenuItem miNewTab = new MenuItem(HelpViewerControlStrings.NewTabMenu);
            miNewTab.SetShortcut(Keys.Control | Keys.T);

            miPrint = new MenuItem(HelpViewerControlStrings.Print);
            miPrint.SetShortcut(Keys.Control | Keys.P);

            MenuItem miCloseTab = new MenuItem(HelpViewerControlStrings.CloseTab);
            miCloseTab.SetShortcut(Keys.Control | Keys.W);

			MenuItem miCloseAllTabs = new MenuItem(HelpViewerControlStrings.CloseAllTabs);
			miCloseAllTabs.SetShortcut(Keys.Control | Keys.Shift | Keys.W);

			MenuItem miExit = new MenuItem(HelpViewerControlStrings.Exit);
            miExit.SetShortcut(Keys.Control | Keys.Q);

			// The add order is the on-screen order, and the separators split the tab commands,
			// print and exit into groups.
			Items.Add(miNewTab);
			Items.Add(miCloseTab);
			Items.Add(miCloseAllTabs);
			Items.Add(new MenuSeparator());
            Items.Add(miPrint);
			Items.Add(new MenuSeparator());
			Items.Add(miExit);

			miNewTab.Clicked += newTab_Clicked;
			miExit.Clicked += exitItem_Clicked;
			miCloseTab.Clicked += closeTab_Clicked;
			miCloseAllTabs.Clicked += closeAllTabs_Clicked;
			miPrint.Clicked += printItem_Clicked;
		}

		void newTab_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnNewTabClick != null)
			{
				// The menu is passed as sender, so subscribers tell the actions apart only by
				// which event fired.
				OnNewTabClick(this);
			}
		}

		void exitItem_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnExitClick != null)
			{
				OnExitClick(this);
			}
		}

		void closeAllTabs_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnCloseAllTabsClick != null)
			{
				OnCloseAllTabsClick(this);
			}
		}

		void closeTab_Clicked(object sender, MenuItemClickEventArgs args)
		{
			if (OnCloseTabClick != null)
			{
				OnCloseTabClick(this);
			}
		}

        void printItem_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (OnPrintClick != null)
            {
                OnPrintClick(this);
            }
        }
    }
}
