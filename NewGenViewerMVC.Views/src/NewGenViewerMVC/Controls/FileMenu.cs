/*
 * Builds a menu whose only child is an inner menu holding New Tab, Close Tab, Close All Tabs,
 * Print and Exit items, and turns each item's toolkit click into one of five events that carry
 * only a sender. Each click handler checks its event for subscribers before raising it, so an item
 * with no subscriber does nothing, and the toolkit's click arguments are dropped. OptionsEnabled
 * switches the tab and print items together and leaves Exit as it is.
 */
using Melmedex.UI.Toolkit;
using NewGenViewerMVC.Controls;
using NewGenViewerMVC.Data;
using NewGenViewerMVC.Models;
using NewGenViewerMVC.Views.Controllers;
using NewGenViewerMVC.Views.Views;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// File menu
    /// </summary>
    public class FileMenu : Menu
    {
        private readonly MenuItem exitItem;
        /// <summary>
        /// Inner menu titled with the file label. The constructor adds every item here and then
        /// adds this inner menu to the outer menu's own Items, so the items sit one level below
        /// this control.
        /// </summary>
        private readonly Menu fileMenu;
        private readonly MenuItem newTabItem;
        private readonly MenuItem closeTabItem;
        private readonly MenuItem closeAllTabsItem;
        private readonly MenuItem printItem;


        public delegate void NewTabClick(object sender);
        public delegate void CloseTabClick(object sender);
        public delegate void ExitClick(object sender);
        public delegate void CloseAllTabsClick(object sender);
        public delegate void PrintClick(object sender);

        /// <summary>
        /// Each event passes only the clicked MenuItem as sender; the handlers attached in
        /// WindowView ignore it.
        /// </summary>
        public event NewTabClick OnNewTabClick;
        public event CloseTabClick OnCloseTabClick;
        public event ExitClick OnExitClick;
        public event CloseAllTabsClick OnCloseAllTabsClick;
        public event PrintClick OnPrintClick;

        /// <summary>
        /// Constructor for the file menu
        /// </summary>
        public FileMenu(string menuName) : base(menuName)
        {
            #region "File"
            fileMenu = new Menu(HelpViewerViewStrings.MenuBarFile);

            newTabItem = new MenuItem(HelpViewerViewStrings.NewTab);
            newTabItem.MenuItemClick += new MenuItemClickEventDelegate(newTabItem_MenuItemClick);
            fileMenu.Items.Add(newTabItem);



            closeTabItem = new MenuItem(HelpViewerViewStrings.CloseTab);
            closeTabItem.MenuItemClick += new MenuItemClickEventDelegate(closeTabItem_MenuItemClick);
            fileMenu.Items.Add(closeTabItem);


            closeAllTabsItem = new MenuItem(HelpViewerViewStrings.CloseAllTabs);
            closeAllTabsItem.MenuItemClick += new MenuItemClickEventDelegate(closeAllTabsItem_MenuItemClick);
            fileMenu.Items.Add(closeAllTabsItem);


            printItem = new MenuItem(HelpViewerViewStrings.Print);
            printItem.MenuItemClick += new MenuItemClickEventDelegate(printItem_MenuItemClick);
            fileMenu.Items.Add(printItem);

            exitItem = new MenuItem(HelpViewerViewStrings.Exit);
            exitItem.MenuItemClick += new MenuItemClickEventDelegate(exitItem_MenuItemClick);
            fileMenu.Items.Add(exitItem);

            Items.Add(fileMenu);
            #endregion
           
        }
        /// <summary>
        /// Write-only switch for the four items other than Exit, so the application can still be
        /// closed while the other options are disabled.
        /// </summary>
        public bool OptionsEnabled
        {
            set
            {
                newTabItem.Enabled = value;
                closeTabItem.Enabled = value;
                closeAllTabsItem.Enabled = value;
                printItem.Enabled = value;
            }
        }

        private void printItem_MenuItemClick(object sender, MenuItemClickEventArgs args)
        {
            // The null check avoids invoking a delegate that has no subscribers; every forwarder
            // below uses the same guard.
            if(OnPrintClick != null)
            {
                OnPrintClick(sender);
            }
        }

        private void newTabItem_MenuItemClick(object sender, MenuItemClickEventArgs args)
        {
            if (OnNewTabClick != null)
            {
                OnNewTabClick(sender);
            }
        }

        private void closeTabItem_MenuItemClick(object sender, MenuItemClickEventArgs args)
        {
            if (OnCloseTabClick != null)
            {
                OnCloseTabClick(sender);
            }
        }
       
        private void closeAllTabsItem_MenuItemClick(object sender, MenuItemClickEventArgs args)
        {
            if (OnCloseAllTabsClick != null)
            {
                OnCloseAllTabsClick(sender);
            }
        }




        private void exitItem_MenuItemClick(object sender, MenuItemClickEventArgs args)
        {
            if(OnExitClick != null)
            {
                OnExitClick(sender);
            }
        }

    }
}
