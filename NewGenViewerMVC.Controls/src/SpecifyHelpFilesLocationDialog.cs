using System;
namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Represents a dialog for specifying the location of remote help files,
    /// with options to reset, save, or specify later.
    /// </summary>
    public class SpecifyHelpFilesLocationDialog : Melmedex.UI.Toolkit.Dialog
    {
        /// <summary>
        /// Textbox for displaying/editing the help location text.
        /// </summary>
        private Melmedex.UI.Toolkit.TextBox txtRemoteHelpLocation;

        /// <summary>
        /// Button for browsing to specify the help location.
        /// </summary>
        private Melmedex.UI.Toolkit.Button btnBrowse;
        
        /// <summary>
        /// Button to reset the help location to default
        /// </summary>
        private Melmedex.UI.Toolkit.Button btnReset;

        /// <summary>
        /// Button to save the help location and close the dialog
        /// </summary>
        private Melmedex.UI.Toolkit.Button btnSave;

        /// <summary>
        /// Button to specify location later
        /// </summary>
        private Melmedex.UI.Toolkit.Button btnSpecifyLater;
        
        /// <summary>
        /// Label for error and warning messages
        /// </summary>
        private Melmedex.UI.Toolkit.Label lblMessage;

        /// <summary>
        /// The layout of the dialog
        /// </summary>
        private Melmedex.UI.Toolkit.TableLayoutPanel layout;

        /// <summary>
        /// Default help location used for resetting
        /// </summary>
        private string defaultHelpLocation;

        /// <summary>
        /// Height of the message label at its last size change. -1 means no change has been seen
        /// yet, so the first change counts its whole height plus one as growth.
        /// </summary>
        private int lastHeight = -1;

        /// <summary>
        /// For the folder browser dialog
        /// </summary>
        private Melmedex.UI.Toolkit.Window parentWindow;
        /// <summary>
        /// Folder names looked for under the typed path. The constructor does not check them, so a
        /// null array would throw in TextChanged.
        /// </summary>
        private string[] languages;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SpecifyHelpFilesLocationDialog"/> class
        /// </summary>
        /// <param name="defaultHelpLocation">Default help location</param>
        /// <param name="currentHelpLocation">Current help location</param>
        /// <param name="parentWindow">Parent window for the folder browser dialog</param>
        /// <param name="languages">Language folders expected under the help location</param>
        public SpecifyHelpFilesLocationDialog(string defaultHelpLocation, string currentHelpLocation, Melmedex.UI.Toolkit.Window parentWindow, string[] languages)
        {
            this.defaultHelpLocation = defaultHelpLocation;
            this.parentWindow = parentWindow;
            this.languages = languages;
            this.Text = NewGenViewerMVC.Controls.HelpViewerControlStrings.HelpLocation;
            // The starting size equals the minimum. layout_SizeChanged later moves both by the
            // same amount as the message label grows or shrinks.
            this.MinimumSize = new Melmedex.UI.Toolkit.Drawing.Size(450, 140);
            this.Size = this.MinimumSize;

            this.layout = new Melmedex.UI.Toolkit.TableLayoutPanel();
            this.layout.CellPadding = new Melmedex.UI.Toolkit.Padding(2, 2, 5, 5);
            this.layout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Absolute, 10);
            this.layout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 1); // Row 1
            this.layout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 2); // Row 2
            this.layout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 3); // Row 3
            this.layout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 4); // Row 4
            this.layout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Absolute, 5);
            this.layout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100); // Column 1
            this.layout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 6); // Column 2
            this.layout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Absolute, 5);

            // The description spans two columns, so the textbox and Browse button in column 2 sit
            // beside it on rows 1 and 2.
            Melmedex.UI.Toolkit.Label lblDescription = new Melmedex.UI.Toolkit.Label(NewGenViewerMVC.Controls.HelpViewerControlStrings.CannotFindHelpFilesInDefaultLocation + " " + NewGenViewerMVC.Controls.HelpViewerControlStrings.PleaseSpecifyThePathToYourHelpFilesAndClickSave);
            this.layout.Controls.Add(lblDescription, 1, 1, 1, 2);

            // The textbox starts with the current location. TextChanged is wired after this, so no
            // validation runs until the first edit, and Save stays enabled until then.
            this.txtRemoteHelpLocation = new Melmedex.UI.Toolkit.TextBox(currentHelpLocation);
            this.txtRemoteHelpLocation.TextChanged += new Melmedex.UI.Toolkit.TextBoxTextChangedEventDelegate(txtRemoteHelpLocation_TextChanged);
            this.layout.Controls.Add(txtRemoteHelpLocation, 2, 1);

            this.btnBrowse = new Melmedex.UI.Toolkit.Button(NewGenViewerMVC.Controls.HelpViewerControlStrings.Browse);
            this.btnBrowse.Click += new Melmedex.UI.Toolkit.EventDelegate(btnBrowse_Click);
            this.layout.Controls.Add(btnBrowse, 2, 2);

            this.btnReset = new Melmedex.UI.Toolkit.Button(NewGenViewerMVC.Controls.HelpViewerControlStrings.ResetToDefault);
            this.btnReset.Click += new Melmedex.UI.Toolkit.EventDelegate(btnReset_Click);

            this.btnSave = new Melmedex.UI.Toolkit.Button(NewGenViewerMVC.Controls.HelpViewerControlStrings.Save);
            this.btnSave.Click += new Melmedex.UI.Toolkit.EventDelegate(btnSave_Click);

            this.btnSpecifyLater = new Melmedex.UI.Toolkit.Button(NewGenViewerMVC.Controls.HelpViewerControlStrings.SpecifyLater);
            this.btnSpecifyLater.Click += new Melmedex.UI.Toolkit.EventDelegate(btnSpecifyLater_Click);
            this.btnSpecifyLater.ToolTipText = NewGenViewerMVC.Controls.HelpViewerControlStrings.HowToSpecifyHelpFilesLocation;

            // The message label starts empty and red. Row 3 spans both content columns so long
            // messages can wrap across the dialog.
            this.lblMessage = new Melmedex.UI.Toolkit.Label() { ForeColor = Melmedex.Utilities.Palette.Red };
            this.layout.Controls.Add(lblMessage, 3, 1, 1, 2);

            Melmedex.UI.Toolkit.TableLayoutPanel buttonsLayout = new Melmedex.UI.Toolkit.TableLayoutPanel();
            buttonsLayout.Rows.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100);
            buttonsLayout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.Percent, 100);
            buttonsLayout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 10);
            buttonsLayout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 10);
            buttonsLayout.Columns.Add(Melmedex.UI.Toolkit.TableLayoutSizeType.AutoSize, 10);
            // Reset, Save and Later go in columns 1 to 3 of the button strip. Column 0 takes the
            // rest of the width, which pushes the buttons to the right.
            buttonsLayout.Controls.Add(this.btnReset, 0, 1);
            buttonsLayout.Controls.Add(this.btnSave, 0, 2);
            buttonsLayout.Controls.Add(this.btnSpecifyLater, 0, 3);
            this.layout.Controls.Add(buttonsLayout, 4, 1, 1, 2);
            // The dialog tracks the label's height rather than the layout's, so its height changes
            // only when message text wraps to more or fewer lines.
            this.lblMessage.SizeChanged += new Melmedex.UI.Toolkit.SizeChangedEventDelegate(layout_SizeChanged);
            this.Controls.Add(layout);
        }

        /// <summary>
        /// To resize as and when message is displayed
        /// </summary>
        /// <param name="sender">The Sender</param>
        /// <param name="args">The event args</param>
        private void layout_SizeChanged(object sender, Melmedex.UI.Toolkit.SizeChangedEventArgs args)
        {
            // Both branches apply the same signed difference, so the dialog grows or shrinks by
            // exactly the change in label height. For example, a label going from 15 to 45 adds 30
            // to both MinimumSize and Size. When the height is unchanged, nothing is resized.
            if (lastHeight > args.Height)
            {
                this.MinimumSize = new Melmedex.UI.Toolkit.Drawing.Size(this.MinimumSize.Width, this.MinimumSize.Height + (args.Height - lastHeight));
                this.Size = new Melmedex.UI.Toolkit.Drawing.Size(this.Size.Width, this.Size.Height + (args.Height - lastHeight));
            }
            else if (lastHeight < args.Height)
            {
                this.MinimumSize = new Melmedex.UI.Toolkit.Drawing.Size(this.MinimumSize.Width, this.MinimumSize.Height + (args.Height - lastHeight));
                this.Size = new Melmedex.UI.Toolkit.Drawing.Size(this.Size.Width, this.Size.Height + (args.Height - lastHeight));
            }
            lastHeight = args.Height;
        }

        /// <summary>
        /// Event handler for the textbox TextChanged event
        /// </summary>
        /// <param name="sender">The Sender</param>
        /// <param name="args">The event args</param>
        private void txtRemoteHelpLocation_TextChanged(object sender, Melmedex.UI.Toolkit.TextBoxTextChangedEventArgs args)
        {
            // Save is disabled first, so every early return below leaves it disabled unless the
            // directory exists.
            this.btnSave.Enabled = false;
            if (!System.IO.Directory.Exists(txtRemoteHelpLocation.Text))
            {
                this.lblMessage.Text = NewGenViewerMVC.Controls.HelpViewerControlStrings.ThePathSpecifiedDoesNotExist;
                this.lblMessage.ForeColor = Melmedex.Utilities.Palette.Red;
                return;
            }

            // Save is allowed once the directory exists, even if no help files are found. The red
            // warning below is advisory only.
            this.btnSave.Enabled = true;
            bool containsLanguagePath = false;
            foreach (string language in languages)
            {
                // A folder is valid when any language subfolder holds toc_config.xml. The first
                // hit ends the check in green.
                string checkPath = System.IO.Path.Combine(txtRemoteHelpLocation.Text, language) + System.IO.Path.DirectorySeparatorChar + "toc_config.xml";
                if(System.IO.File.Exists(checkPath))
                {
                    this.lblMessage.Text = NewGenViewerMVC.Controls.HelpViewerControlStrings.ValidHelpFilePath;
                    this.lblMessage.ForeColor = Melmedex.Utilities.Palette.ForestGreen;
                    return;
                }
                // This detects a path that already ends in, or passes through, a language folder.
                // It compares path segments without regard to case, so the user can be told to
                // point at the parent folder instead.
                if (System.Array.IndexOf<string>(txtRemoteHelpLocation.Text.ToLower().Split(new char[] { '/', '\\' }), language.ToLower()) != -1)
                {
                    containsLanguagePath = true;
                }
            }
            this.lblMessage.Text = NewGenViewerMVC.Controls.HelpViewerControlStrings.CannotLocateHelpFilesInSpecifiedPath;
            this.lblMessage.ForeColor = Melmedex.Utilities.Palette.Red;
            // The hint is added only after every language has been checked and none had help
            // files.
            if (containsLanguagePath)
                this.lblMessage.Text += " " + NewGenViewerMVC.Controls.HelpViewerControlStrings.NoteDontIncludeLanguageFolder;
            return;
        }

        /// <summary>
        /// Event handler for the Browse Click event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The event args</param>
        private void btnBrowse_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            string selectedPath;
            // The browser opens at the currently typed path. Assigning the result fires
            // TextChanged, which revalidates it.
            Melmedex.UI.Toolkit.DialogResult result = Melmedex.UI.Toolkit.FolderBrowserDialog.ShowFolderBrowserDialog(this.parentWindow, this.txtRemoteHelpLocation.Text, out selectedPath);
            if (result == Melmedex.UI.Toolkit.DialogResult.OK)
            {
                this.txtRemoteHelpLocation.Text = selectedPath;
            }
        }

        /// <summary>
        /// Event handler for the reset button click event
        /// </summary>
        /// <param name="sender">the Sender</param>
        /// <param name="args">The event args</param>
        private void btnReset_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            // Setting the text fires TextChanged, so the default location is validated the same
            // way as typed input.
            this.txtRemoteHelpLocation.Text = this.defaultHelpLocation;
        }


        /// <summary>
        /// Event handler for save button click
        /// </summary>
        /// <param name="sender">The Sender</param>
        /// <param name="args">The event args</param>
        private void btnSave_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            // This is checked again here because Save may still be enabled from the initial text,
            // which was never validated. An empty path is also refused.
            if (string.IsNullOrEmpty(this.txtRemoteHelpLocation.Text) || !System.IO.Directory.Exists(this.txtRemoteHelpLocation.Text))
            {
                this.DisplayMessage = NewGenViewerMVC.Controls.HelpViewerControlStrings.TheRemoteHelpLocationDoesNotExistSettingsWereNotSaved;
                return;
            }
            // Returning OK tells the caller to read HelpLocation. Help files are not required,
            // only that the directory exists.
            this.DialogResult = Melmedex.UI.Toolkit.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Event handler for specify later button click
        /// </summary>
        /// <param name="sender">The Sender</param>
        /// <param name="args">The event args</param>
        private void btnSpecifyLater_Click(object sender, Melmedex.UI.Toolkit.EventArgs args)
        {
            // Cancel means no location is saved. The caller decides when to ask again.
            this.DialogResult = Melmedex.UI.Toolkit.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Gets the entered remote help location
        /// </summary>
        public string HelpLocation
        {
            get { return this.txtRemoteHelpLocation.Text; }
        }

        /// <summary>
        /// Display message if the dialog has not closed successfully
        /// </summary>
        public string DisplayMessage
        {
            get { return this.lblMessage.Text; }
            set
            {
                // Any message set from outside is always shown as an error in red.
                this.lblMessage.Text = value;
                this.lblMessage.ForeColor = Melmedex.Utilities.Palette.Red;
            }
        }
    }
}
