/*
 * A window where the user types or browses to a folder of help files, and each text change
 * revalidates it. Validation checks that the folder exists, then looks in each language folder for
 * toc_config.xml, and shows a green or red message while enabling Save. Save, Cancel, Reset and
 * closing the window are handled by the SettingsController that AddListener attaches. Until that
 * call, no language folders are checked and every existing path is reported as missing help files.
 * The window's height follows the message label's height, and HelpLocation and DisplayMessage let
 * the controller read the path and set messages.
 */
using HelpViewer.Lib;
using System;
using System.Resources;
using System.IO;
using Melmedex.UI.Toolkit;
using Drawing = Melmedex.UI.Toolkit.Drawing;
using NewGenViewerMVC.Views.Controllers;
using Melmedex.Utilities;
using Melmedex.UI.Toolkit.Base;


namespace NewGenViewerMVC.Views.Views
{
    public class SettingsView : Melmedex.UI.Toolkit.Window, IView
    {
        #region Private variables

        private SettingsController controller;
        private TextBox txtRemoteHelpLocation;
        private Button btnBrowse;
        private Button btnReset;
        private Button btnSave;
        private Button btnCancel;
        private Label lblMessage;
        private TableLayoutPanel layout;
        /// <summary>
        /// Holds the label height from the previous SizeChanged event and starts at -1. So the
        /// first event adds the label height plus one: a 20-pixel label raises the minimum height
        /// from 140 to 161.
        /// </summary>
        private int lastHeight = -1;

        #endregion

        #region Construction

        /// <summary>
        /// This is the constructor
        /// </summary>
        public SettingsView()
        {
            Text = HelpViewerViewStrings.HelpLocation;
            MinimumSize = new Drawing.Size(450, 140);
            // Size always tracks MinimumSize: layout_SizeChanged changes both together.
            Size = MinimumSize;

            layout = new TableLayoutPanel();
            layout.CellPadding = new Padding(2, 2, 5, 5);
            layout.Rows.Add(TableLayoutSizeType.Absolute, 10);
            layout.Rows.Add(TableLayoutSizeType.Percent, 1);
            layout.Rows.Add(TableLayoutSizeType.Percent, 2);
            layout.Rows.Add(TableLayoutSizeType.Percent, 3);
            layout.Rows.Add(TableLayoutSizeType.Percent, 4);
            layout.Rows.Add(TableLayoutSizeType.Percent, 5);

            layout.Columns.Add(TableLayoutSizeType.Absolute, 5);
            layout.Columns.Add(TableLayoutSizeType.Stretch, 100);
            layout.Columns.Add(TableLayoutSizeType.Percent, 6);
            layout.Columns.Add(TableLayoutSizeType.Absolute, 5);

            //label
            Label lab = new Label(HelpViewerViewStrings.PleaseSpecifyThePathToYourHelpFilesAndClickSave);
            layout.Controls.Add(lab, 3, 1, 1, 2);

            //txtbox
            txtRemoteHelpLocation = new TextBox();
            txtRemoteHelpLocation.TextChanged += txtRemoteHelpLocation_TextChanged;
            layout.Controls.Add(txtRemoteHelpLocation, 4, 1);

            //btn Browse
            btnBrowse = new Button(HelpViewerViewStrings.Browse);
            btnBrowse.Click += btnBrowse_Click;
            layout.Controls.Add(btnBrowse, 4, 2);

            //label
            lblMessage = new Label();
            lblMessage.ForeColor = Palette.Red;
            layout.Controls.Add(lblMessage, 5, 1, 1, 2);

            //btns
            btnReset = new Button(HelpViewerViewStrings.ResetToDefault);
            btnSave = new Button(HelpViewerViewStrings.Save);
            btnCancel = new Button(HelpViewerViewStrings.Cancel);
            TableLayoutPanel rightBtnlayout = new TableLayoutPanel();
            rightBtnlayout.Rows.Add(TableLayoutSizeType.Stretch, 100);
            rightBtnlayout.Columns.Add(TableLayoutSizeType.Stretch, 100);
            rightBtnlayout.Columns.Add(TableLayoutSizeType.Percent, 10);
            rightBtnlayout.Columns.Add(TableLayoutSizeType.Percent, 10);
            rightBtnlayout.Columns.Add(TableLayoutSizeType.Percent, 10);
            rightBtnlayout.Controls.Add(btnReset, 1, 2);
            rightBtnlayout.Controls.Add(btnSave, 1, 3);
            rightBtnlayout.Controls.Add(btnCancel, 1, 4);
            layout.Controls.Add(rightBtnlayout, 6, 1,1,2);

            // Wired last, after the label is placed in the layout, so only later size changes
            // resize the window.
            lblMessage.SizeChanged += layout_SizeChanged;

            Add(layout);
            Show();
        }
        #endregion

        /// <summary>
        /// resize the window when the label increases or decreases in height
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void layout_SizeChanged(object sender, Melmedex.UI.Toolkit.SizeChangedEventArgs args)
        {
            // Both branches add the same signed delta, new height minus previous height, to the
            // minimum height and snap the window to it. A label growing from 20 to 40 adds 20, and
            // shrinking back removes 20. Equal heights change nothing.
            if (lastHeight > args.Height)
            {
                this.MinimumSize = new Drawing.Size(MinimumSize.Width, MinimumSize.Height + (args.Height - lastHeight));
                Size = MinimumSize;
            }
            else if (lastHeight < args.Height)
            {
                this.MinimumSize = new Drawing.Size(MinimumSize.Width, MinimumSize.Height + (args.Height - lastHeight));
                Size = MinimumSize;
            }
            lastHeight = args.Height;
        }

        private void btnBrowse_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            string folder;
            // The dialog opens at the current text. Only an Ok result copies the folder, and that
            // raises TextChanged, which revalidates the path.
            DialogResult dr = FolderBrowserDialog.ShowFolderBrowserDialog(this, txtRemoteHelpLocation.Text, out folder);
            if (dr == DialogResult.Ok)
            {
                txtRemoteHelpLocation.Text = folder;
            }
        }

        private void txtRemoteHelpLocation_TextChanged(object sender, TextBoxTextChangedEventArgs args)
        {
            // Save is disabled first and re-enabled whenever the directory exists, even if no help
            // files are found there.
            btnSave.Enabled = false;

            if (Directory.Exists(txtRemoteHelpLocation.Text))
            {
                this.btnSave.Enabled = true;
                bool wrongInputDetected = false;
                if(controller != null)
                {
                    // For each language folder name, success means the file
                    // path/<language>/toc_config.xml exists. The first match shows a green message
                    // and returns, which skips the red message below.
                    foreach (string c in AppSettings.Globals.getLanguageFolderNames())
                    {
                        if (File.Exists(Path.Combine(txtRemoteHelpLocation.Text, c) + Path.DirectorySeparatorChar + "toc_config.xml"))
                        {
                            lblMessage.Text = HelpViewerViewStrings.ValidHelpFilePath;
                            lblMessage.ForeColor = Palette.ForestGreen;
                            return;
                        }
                        //also detect if the user has entered a language folder
                        else if (Array.IndexOf(txtRemoteHelpLocation.Text.ToLower().Split('/', '\\'), c.ToLower()) != -1)
                        {
                            wrongInputDetected = true;
                        }
                    }
                }
                // Reached when no controller is attached yet or no language folder held the config
                // file.
                lblMessage.Text = HelpViewerViewStrings.CannotLocateHelpFilesInSpecifiedPath;
                lblMessage.ForeColor = Palette.Red;
                if (wrongInputDetected)
                {
                    lblMessage.Text = lblMessage.Text + " " + HelpViewerViewStrings.NoteDontIncludeLanguageFolder;
                }
            }
            else
            {
                lblMessage.Text = HelpViewerViewStrings.ThePathSpecifiedDoesNotExist;
                lblMessage.ForeColor = Palette.Red;
            }
        }

        public void AddListener(IController controller)
        {
            // The cast throws if the argument is not a SettingsController. Setting the field also
            // switches on the language-folder check in txtRemoteHelpLocation_TextChanged.
            this.controller = (SettingsController)controller;
            btnSave.Click += this.controller.btnSave_Click;
            btnCancel.Click += this.controller.btnCancel_Click;
            btnReset.Click += this.controller.btnReset_Click;
            BeforeClose += this.controller.SettingsView_BeforeClose;
        }

        #region Public Properties
        public string HelpLocation
        {
            // Assigning here raises TextChanged, so the new path is validated and the message
            // updated.
            set { this.txtRemoteHelpLocation.Text = value; }
            get { return this.txtRemoteHelpLocation.Text; }
        }

        public string DisplayMessage
        {
            get { return this.lblMessage.Text; }
            // Any message set through this property turns red, replacing the green of a valid-path
            // message.
            set { this.lblMessage.Text = value; this.lblMessage.ForeColor = Palette.Red; }
        }

        #endregion
    }
}
