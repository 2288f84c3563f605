/*
 * Exposes help-viewer preferences kept in HelpSettings.xml: the help location, whether to use the
 * internet, whether the welcome dialog has been shown, and the language code. Each getter supplies
 * a default when its key is absent. The setters only change the in-memory table until SaveSettings
 * runs.
 */
using System;

namespace NewGenViewerMVC.Models.Settings
{
    public class HelpLocationSettingsModel : SettingsModel
    {

      public HelpLocationSettingsModel(string version)
        {
            this.fileName = "HelpSettings.xml";
            this.version = version;
            LoadSettings();
        }

        public string HelpLocation
        {
            get
            {
                if (Settings.ContainsKey("HelpLocation"))
                {
                    return Settings["HelpLocation"].ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            set
            {
                Settings["HelpLocation"] = value;                
            }
        }

        public bool useInternet
        {
            get
            {
                // Defaults to true when unset. The value is turned into text before
                // Convert.ToBoolean, so both a stored bool and a stored "True" or "False" string
                // can be read.
                return Settings.ContainsKey("useInternet") ? Convert.ToBoolean(Settings["useInternet"].ToString()) : true;
            }
            set
            {
                Settings["useInternet"] = value;
            }
        }

        public bool welcomeDialogShown
        {
            get
            {
                return Settings.ContainsKey("welcomeDialogShown") ? Convert.ToBoolean(Settings["welcomeDialogShown"].ToString()) : false;
            }
            set
            {
                Settings["welcomeDialogShown"] = value;
            }
        }

        public string LanguageCode
        {
            get
            {
                // Unlike HelpLocation, a missing or null entry gives null rather than an empty
                // string.
                if (Settings.ContainsKey("LanguageCode") && Settings["LanguageCode"] != null)
                {
                    return Settings["LanguageCode"].ToString();
                }
                else
                {
                    return null;
                }
            }

            set
            {
                Settings["LanguageCode"] = value;
            }
        }
    }
}
