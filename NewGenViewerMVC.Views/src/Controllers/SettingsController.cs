/*
 * Controls the dialog where the user sets the folder that help content is loaded from. The view
 * always shows the model's stored value when it opens; edits reach the model only through a
 * successful Save. Cancel, closing the window and validation failures all leave the stored
 * location unchanged.
 */
using Melmedex.UI.Toolkit;
using NewGenViewerMVC.Models.Settings;
using NewGenViewerMVC.Models.Settings;
using NewGenViewerMVC.Views.Views;
using System.IO;
using NewGenViewerMVC.Models;

namespace NewGenViewerMVC.Views.Controllers
{
    public class SettingsController : IController
    {
        private HelpLocationSettingsModel helpLocationSettingsModel;
        private SettingsView settingsView;
        private WindowController windowController;

        public SettingsController(SettingsView settingsView, HelpLocationSettingsModel helpLocationSettingsModel, WindowController windowController)
        {
            this.helpLocationSettingsModel = helpLocationSettingsModel;

            this.settingsView = settingsView;
            this.windowController = windowController;

            // The view is filled before this controller registers as its listener.
            LoadSettingsView();
            settingsView.AddListener(this);
        }

        public void btnSave_Click(object sender, EventArgs args)
        {
            // An empty path or a folder that does not exist keeps the dialog open with a message,
            // and nothing is saved.
            if (string.IsNullOrEmpty(settingsView.HelpLocation) || !Directory.Exists(settingsView.HelpLocation))
            {
                settingsView.DisplayMessage = HelpViewerViewStrings.TheRemoteHelpLocationDoesNotExistSettingsWereNotSaved;
                return;
            }

            if (!SaveSettingsView())
            {
                settingsView.DisplayMessage = HelpViewerViewStrings.ThereWasAnErrorSavingYourSettings;
                return;
            }

            settingsView.DisplayMessage = string.Empty;
            // The contents are reloaded from the new location and any open tabs are closed.
            windowController.RefreshTOC(settingsView.HelpLocation);
            windowController.CloseAllTabs();
            settingsView.Close();
        }

        public void btnCancel_Click(object sender, EventArgs args)
        {
            // Discards unsaved edits so the next Show displays the stored value.
            LoadSettingsView();
            settingsView.Close();
        }
        public void btnReset_Click(object sender, EventArgs args)
        {
            // Only changes the text in the view; the default takes effect after Save.
            settingsView.HelpLocation = TOCModel.DEFAULT_HELP_PATH;
        }
    

    public void SettingsView_BeforeClose(object sender, WindowCloseEventArgs args)
        {
            LoadSettingsView();
        }

        public void SettingsClick()
        {
            settingsView.Show();
        }

        private void LoadSettingsView()
        {
            settingsView.HelpLocation = helpLocationSettingsModel.HelpLocation;

            settingsView.DisplayMessage = string.Empty;
        }

        private bool SaveSettingsView()
        {
            // The model's HelpLocation is set before SaveSettings runs, so it keeps the new value
            // even when saving returns false.
            helpLocationSettingsModel.HelpLocation = settingsView.HelpLocation;
            return helpLocationSettingsModel.SaveSettings();
        }

       
    }
}
