using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using HelpViewer.Lib;
using NewGenViewerMVC.Views.Controllers;

namespace NewGenViewerMVC.Views.Views
{
    /// <summary>
    /// Defines a window for filtering the table of contents.
    /// </summary>
    public class TOCConfigurationView : Window, IView
    {
        private TOCConfigurationController _settingsController;

        private ListBox _visibleListBox;
        private ListBox _hiddenListBox;

        private Button _btnOK;
        private Button _btnCancel;
        private Button _moveToHidden;
        private Button _moveToVisible;

        private Label _lblHiddenTopics;
        private string GraphicsPath;

        /// <summary>
        /// Instantiates a new instance of the <see cref="TOCConfigurationView"/> class.
        /// </summary>
        public TOCConfigurationView()
        {
           
             // The path ends with a separator, so file names can be appended to it directly.
             GraphicsPath= System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) 
                + System.IO.Path.DirectorySeparatorChar + "Graphics" + System.IO.Path.DirectorySeparatorChar   ;
            this.Text = HelpViewerViewStrings.TableOfContentsFilter;
            this.Icon = new Icon(GraphicsPath+"MELMEDEX_HELP.png");
            this.Size = new Size(600, 600);
            this.MinimumSize = new Size(300, 200);

            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.CellPadding = new Padding(2,2,5,5); 
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.Absolute, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.Percent, 50);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.Absolute, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.Percent, 50);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanel.Rows.Add(TableLayoutSizeType.Absolute, 5); 

            tableLayoutPanel.Columns.Add(TableLayoutSizeType.Absolute, 5);
            tableLayoutPanel.Columns.Add(TableLayoutSizeType.Percent, 50);
            tableLayoutPanel.Columns.Add(TableLayoutSizeType.AutoSize, 1);
            tableLayoutPanel.Columns.Add(TableLayoutSizeType.Percent, 50);
            tableLayoutPanel.Columns.Add(TableLayoutSizeType.Absolute, 5);


            Label lblDescription = new Label(HelpViewerViewStrings.UseTheListsBelowToFilterTheTableOfContents)
            {
                Font = new Font(this.Font.FamilyName, 10, FontStyle.Bold)
            };
            tableLayoutPanel.Controls.Add(lblDescription, 1, 1, 1, 3);

            Label lblVisibleTopics = new Label(HelpViewerViewStrings.VisibleTopics)
            {
                Font = new Font(this.Font.FamilyName, this.Font.PointSize, FontStyle.Bold)
            };
            tableLayoutPanel.Controls.Add(lblVisibleTopics, 2, 1, 1, 1);

            Label lblHiddenTopics = new Label(HelpViewerViewStrings.HiddenTopics)
            {
                Font = new Font(this.Font.FamilyName, this.Font.PointSize, FontStyle.Bold)
            };
            tableLayoutPanel.Controls.Add(lblHiddenTopics, 2, 3, 1, 1);

            _visibleListBox = new ListBox();
            _visibleListBox.IsMultiSelectable = true;
            tableLayoutPanel.Controls.Add(_visibleListBox, 3, 1, 5, 1);

            _hiddenListBox = new ListBox();
            _hiddenListBox.IsMultiSelectable = true;
            tableLayoutPanel.Controls.Add(_hiddenListBox, 3, 3, 5, 1);
          
            _moveToHidden = new Button(">");
            // The move buttons stay disabled until a selection exists. The controller's selection
            // handlers turn them on through MoveToHiddenEnable and MoveToVisibleEnable.
            _moveToHidden.Enabled = false;
            tableLayoutPanel.Controls.Add(_moveToHidden, 4, 2, 1, 1);

            _moveToVisible = new Button("<");
            _moveToVisible.Enabled = false;
            tableLayoutPanel.Controls.Add(_moveToVisible, 6, 2, 1, 1);

            _lblHiddenTopics = new Label();
            tableLayoutPanel.Controls.Add(_lblHiddenTopics, 8, 1, 1, 3);

            _btnOK = new Button(HelpViewerViewStrings.SaveAndClose);
            _btnCancel = new Button(HelpViewerViewStrings.Cancel);

            TableLayoutPanel tableLayoutPanelOkCancel = new TableLayoutPanel();
            tableLayoutPanelOkCancel.Rows.Add(TableLayoutSizeType.Percent, 100);
            tableLayoutPanelOkCancel.Columns.Add(TableLayoutSizeType.Percent, 100);
            tableLayoutPanelOkCancel.Columns.Add(TableLayoutSizeType.AutoSize, 10);
            tableLayoutPanelOkCancel.Columns.Add(TableLayoutSizeType.AutoSize, 10);

            tableLayoutPanelOkCancel.Controls.Add(_btnOK, 1, 2);
            tableLayoutPanelOkCancel.Controls.Add(_btnCancel, 1, 3);
            tableLayoutPanel.Controls.Add(tableLayoutPanelOkCancel, 9, 3);
            
            Add(tableLayoutPanel);
            // The window is shown before AddListener runs, so any clicks or selection changes that
            // happen before then have no controller handler.
            Show();
        }

        /// <summary>
        /// Registers this view's event handler accessory methods with the corresponding event providers in a given controller.
        /// </summary>
        /// <param name="controller">
        /// The controller for configuring a view event handler to interact with. This can be safely cast to a 
        /// corresponding controller class.
        /// </param>
        public void AddListener(IController controller)
        {
           
            // The cast throws InvalidCastException if the controller is not a
            // TOCConfigurationController.
            _settingsController = (TOCConfigurationController)controller;
            _btnOK.Click += _settingsController.btnSave_Click;
            _btnCancel.Click += _settingsController.btnCancel_Click;

            _visibleListBox.SelectionChanged += _settingsController.VisibleListBox_SelectionChanged;
            _hiddenListBox.SelectionChanged += _settingsController.HiddenListBox_SelectionChanged;

            _moveToVisible.Click += _settingsController.MoveToVisible_Click;
            _moveToHidden.Click += _settingsController.MoveToHidden_Click;

            // The controller is notified before the window closes, which is where the hidden sets
            // are read for saving.
            BeforeClose += _settingsController.TOCConfigurationView_BeforeClose;
        }


        /// <summary>
        /// Loads the control with the specified bindings data.
        /// </summary>
        /// <param name="visibleItems">
        /// The visible sets to be bound to the control.
        /// </param>
        /// <param name="hiddenItems">
        /// The hidden sets to be bound to the control.
        /// </param>
        public void LoadBindings(List<TreeViewBinding> visibleItems, List<string> hiddenItems)
        {
            // Both lists are rebuilt from scratch on every call. The move buttons start disabled
            // because the new lists have no selection.
            _visibleListBox.Items.Clear();
            _hiddenListBox.Items.Clear();

            _moveToHidden.Enabled = false;
            _moveToVisible.Enabled = false;

            // add saved hidden sets
            foreach (string item in hiddenItems)
            {
                ListBoxItem msListBoxItem = new ListBoxItem(item);
                _hiddenListBox.Items.Add(msListBoxItem);
            }

            // add not filtered sets first
            List<string> unfilteredList = new List<string>();
            foreach (TreeViewBinding item in visibleItems)
            {
                // Mandatory topics never enter the visible list box. This means they can never be
                // moved to the hidden list or returned by GetHiddenSets, and they are only named
                // in the note.
                if (item.Visible == TreeViewBinding.Visibility.Always)
                {
                    unfilteredList.Add(item.Title);
                }
                else
                {
                    ListBoxItem msListBoxItem = new ListBoxItem(item.Title);
                    _visibleListBox.Items.Add(msListBoxItem);
                }
            }

            // show the message for items that can't be filtered
            if (unfilteredList.Count > 0)
            {
                // Only the separator between titles adds the quote marks, so the titles "A" and
                // "B" become A", "B. The opening and closing quotes around the whole list are not
                // added here.
                _lblHiddenTopics.Text = string.Format(
                    HelpViewerViewStrings.TheFollowingTopicsCannotBeFiltered, 
                    string.Join("\", \"", unfilteredList.ToArray()));
            }
        }

        /// <summary>
        /// Gets the hidden sets.
        /// </summary>
        /// <returns>
        /// A string list of the hidden sets.
        /// </returns>
        public List<string> GetHiddenSets()
        {
            // Returns the titles in their current display order. An empty hidden list gives an
            // empty list, not null.
            return _hiddenListBox.Items.Select(item => item.Text).ToList();
        }

        /// <summary>
        /// Sets or gets whether the MoveToHidden button is enabled.
        /// </summary>
        public bool MoveToHiddenEnable
        {
            get { return _moveToHidden.Enabled; }
            set { _moveToHidden.Enabled = value; }
        }

        /// <summary>
        /// Sets or gets whether the MoveToVisible button is enabled.
        /// </summary>
        public bool MoveToVisibleEnable
        {
            get { return _moveToVisible.Enabled; }
            set { _moveToVisible.Enabled = value; }
        }

        /// <summary>
        /// Moves the selected items from the hidden list box to the visible list box.
        /// </summary>
        public void MoveSelectedItemstoVisible()
        {
			//Add the items that are selected in hidden list box into visible list box
    		foreach (string item in _hiddenListBox.SelectedItemTexts)
            {
                // A new item is created with the same text, so the two list boxes never share an
                // item object.
                ListBoxItem msListBoxItem = new ListBoxItem();
                msListBoxItem.Text = item;
                _visibleListBox.Items.Add(msListBoxItem);
            }
			//Removing all items from the hidden listbox, if all the items are selected, in hidden list box
	  		if (_hiddenListBox.SelectedItems.Count.Equals(_hiddenListBox.Items.Count)) _hiddenListBox.Items.Clear();
			
			int lastselindex = -1;
			//Removing the selected items from hidden list box, if only some of the items are selected
       		foreach (int index in _hiddenListBox.SelectedIndices.OrderByDescending(c => c).ToList())
            {
                lastselindex = index;
                _hiddenListBox.Items.RemoveAt(index);
            }
		    //After moving the items, again the next item of last selected item should be highlighted, where possible 
            //If not highlight the last item in the hidden list box
            if (lastselindex != -1 && _hiddenListBox.Items.Count > lastselindex)
            {
                _hiddenListBox.SelectIndices(new int[] { lastselindex });
                _moveToVisible.Enabled = true;
            }
            else if (lastselindex != -1 && _hiddenListBox.Items.Count > 0)
            {
                _hiddenListBox.SelectIndices(new int[] { _hiddenListBox.Items.Count - 1 });
                _moveToVisible.Enabled = true;
            }
            else _moveToVisible.Enabled = false;
        }

        /// <summary>
        /// Moves the selected items from the visible list box to the hidden list box.
        /// </summary>
        public void MoveSelectedItemstoHidden()
        {
		         //Add the items that are selected in visible list box into hidden list box
			    foreach (string item in _visibleListBox.SelectedItemTexts)
                {
                    ListBoxItem msListBoxItem = new ListBoxItem();
                    msListBoxItem.Text = item;
                    _hiddenListBox.Items.Add(msListBoxItem);
                }
				//Removing all items from the visible listbox, if all the items are selected, in visible list box
                if (_visibleListBox.SelectedItems.Count.Equals(_visibleListBox.Items.Count))  _visibleListBox.Items.Clear();
                
				int lastselindex = -1;
				//Removing the selected items from visible list box, if only some of the items are selected
                foreach (int index in _visibleListBox.SelectedIndices.OrderByDescending(c => c).ToList())
                {
                    lastselindex = index;
                    _visibleListBox.Items.RemoveAt(index);
                }
				//After moving the items, again the next item of last selected item should be highlighted, where possible 
                //If not highlight the last item in the visible list box
                if (lastselindex != -1 && _visibleListBox.Items.Count > lastselindex)
                {
                    _visibleListBox.SelectIndices(new int[] { lastselindex });
                    _moveToHidden.Enabled = true;
                }
                else if (lastselindex != -1 && _visibleListBox.Items.Count > 0)
                {
                    _visibleListBox.SelectIndices(new int[] { _visibleListBox.Items.Count - 1 });
                    _moveToHidden.Enabled = true;
                }
                else _moveToHidden.Enabled = false;
        }
    }
}
