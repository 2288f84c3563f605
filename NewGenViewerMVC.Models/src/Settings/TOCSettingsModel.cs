/*
 * Keeps table-of-contents preferences in TOCSettings.xml: the hidden TOC sets, stored as a string
 * array, and the binding ID of the selected entry.
 */
using System;
using System.Collections.Generic;

namespace NewGenViewerMVC.Models.Settings
{
    public class TOCSettingsModel : SettingsModel
    {
        protected string savedFilePath;

        public TOCSettingsModel(string version)
        {
            this.fileName = "TOCSettings.xml";
            this.version = version;
            LoadSettings();
        }

        /// <summary>
        /// Each read returns a fresh copy, so callers must assign the edited list back for it to be
        /// stored.
        /// </summary>
        public List<String> HiddenTOC
        {
            get
            {
                if (this.Settings.ContainsKey("HiddenTOCSets"))
                {
                    return new List<String>((String[])this.Settings["HiddenTOCSets"]);
                }
                else
                {
                    return new List<String>();
                }
            }
            set
            {
                this.Settings["HiddenTOCSets"] = value.ToArray();
            }
        }

        public string SelectedTOCBindingID
        {
            get
            {
                // Returns an empty string, not null, when no selection has been stored.
                if(this.Settings.ContainsKey("SelectedTOCBindingID"))
                {
                    return (string)this.Settings["SelectedTOCBindingID"];
                } else
                {
                    return String.Empty;
                }
            }
            set
            {
                this.Settings["SelectedTOCBindingID"] = value;
            }
        }
    }
}
