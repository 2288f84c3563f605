/*
 * Controls the dialog where the user picks which table-of-contents sets are hidden. Items move
 * between a visible list and a hidden list inside the view, and nothing reaches the settings model
 * until Save. Save stores the hidden sets and refreshes the contents tree. Cancel and closing the
 * window instead ask the window controller to refresh the configuration before the view closes.
 */
using Melmedex.UI.Toolkit;
using NewGenViewerMVC.Models.Settings;
using NewGenViewerMVC.Views.Views;

namespace NewGenViewerMVC.Views.Controllers
{
    public class TOCConfigurationController : IController
    {
        private TOCConfigurationView tocConfigurationView;
        private TOCSettingsModel tocSettingsModel;
        private WindowController windowController;

        public TOCConfigurationController(TOCConfigurationView tocConfigurationView, TOCSettingsModel tocSettingsModel, WindowController windowController)
        {
            this.tocConfigurationView = tocConfigurationView;
            this.tocSettingsModel = tocSettingsModel;
            this.windowController = windowController;

            tocConfigurationView.AddListener(this);
        }

        public void btnSave_Click(object sender, EventArgs args)
        {
            // Reads the current hidden list from the view, saves it through the model, then
            // refreshes the tree so the change shows at once.
            tocSettingsModel.HiddenTOC = tocConfigurationView.GetHiddenSets();
            tocSettingsModel.SaveSettings();
            windowController.RefreshTOC(true);
            tocConfigurationView.Close();
        }

        public void btnCancel_Click(object sender, EventArgs args)
        {
            // Hands the discarding of unsaved list moves to the window controller before the
            // dialog closes.
            windowController.RefreshTOCConfiguration();
            tocConfigurationView.Close();
        }

        public void VisibleListBox_SelectionChanged(object sender, EventArgs args)
        {
            // Selecting an item enables the matching move button; these handlers only ever turn
            // the buttons on.
            tocConfigurationView.MoveToHiddenEnable = true;
        }

        public void HiddenListBox_SelectionChanged(object sender, EventArgs args)
        {
            tocConfigurationView.MoveToVisibleEnable = true;
        }

        public void TOCConfigurationView_BeforeClose(object sender, WindowCloseEventArgs args)
        {
            windowController.RefreshTOCConfiguration();
            tocConfigurationView.Close();
        }

        public void MoveToHidden_Click(object sender, EventArgs args)
        {
            tocConfigurationView.MoveSelectedItemstoHidden();
        }

        public void MoveToVisible_Click(object sender, EventArgs args)
        {
            tocConfigurationView.MoveSelectedItemstoVisible();
        }
    }
}
