// Stands in for the Melmedex UI toolkit, which can't be had: windows, dialogs, menus and tool
// bars over Windows Forms.
using System.Text.RegularExpressions;
using Melmedex.UI.Toolkit.Base;
using Melmedex.UI.Toolkit.Drawing;
using WF = System.Windows.Forms;

namespace Melmedex.UI.Toolkit
{
    public class WindowCloseEventArgs : EventArgs { }
    public delegate void WindowCloseEventDelegate(object sender, WindowCloseEventArgs args);
    public enum WindowState { Normal, Minimized, Maximized }

    public class ControlCollection
    {
        readonly Window window;
        internal ControlCollection(Window window) { this.window = window; }
        public void Add(Control control) => window.Add(control);
    }

    public class StatusBar
    {
        readonly WF.StatusStrip strip;
        internal StatusBar(WF.StatusStrip strip) { this.strip = strip; }
        public bool ShowGrip { set => UIThread.Do(() => strip.SizingGrip = value); }
    }

    /// <summary>
    /// A top-level window: menu bar and tool bars on top, the content below. Close raises
    /// BeforeClose and hides the window, which can be shown again.
    /// </summary>
    public class Window : Control
    {
        internal WF.Form Form => (WF.Form)Native;
        readonly WF.Panel content = new WF.Panel { Dock = WF.DockStyle.Fill };
        readonly WF.FlowLayoutPanel bars = new WF.FlowLayoutPanel { Dock = WF.DockStyle.Top, AutoSize = true };
        StatusBar statusBar;
        bool closing;

        public Window() : base(new WF.Form { StartPosition = WF.FormStartPosition.Manual })
        {
            Form.Controls.Add(content);
            Form.Controls.Add(bars);
            Controls = new ControlCollection(this);
            Form.FormClosing += (s, e) =>
            {
                if (e.CloseReason == WF.CloseReason.UserClosing && !Form.Modal)
                {
                    e.Cancel = true;
                    Close();
                }
            };
            // As in the toolkit, a window opens no smaller than its content needs.
            Form.Load += (s, e) =>
            {
                if (content.Controls.Count == 0) return;
                System.Drawing.Size need = TableLayoutPanel.Measure(content.Controls[0]) + (Form.ClientSize - content.Size);
                Form.ClientSize = new System.Drawing.Size(System.Math.Max(need.Width, Form.ClientSize.Width), System.Math.Max(need.Height, Form.ClientSize.Height));
            };
            Form.Shown += (s, e) => OnShown(new EventArgs());
            Form.Activated += (s, e) => OnGotFocus(new EventArgs());
        }

        public event WindowCloseEventDelegate BeforeClose;
        public ControlCollection Controls { get; }
        public Icon Icon { set => UIThread.Do(() => { if (value.Native != null) Form.Icon = value.Native; }); }
        public WindowState WindowState { get => (WindowState)Form.WindowState; set => UIThread.Do(() => Form.WindowState = (WF.FormWindowState)value); }

        public StatusBar StatusBar => UIThread.Get(() =>
        {
            if (statusBar == null)
            {
                var strip = new WF.StatusStrip();
                Form.Controls.Add(strip);
                statusBar = new StatusBar(strip);
            }
            return statusBar;
        });

        public void Add(Control control) => UIThread.Do(() => content.Controls.Add(Filled(control)));

        public MenuBar CreateMenuBar() => UIThread.Get(() =>
        {
            var strip = new WF.MenuStrip { Dock = WF.DockStyle.Top };
            Form.Controls.Add(strip);
            Form.MainMenuStrip = strip;
            return new MenuBar(strip);
        });

        public ToolBar CreateToolBar() => UIThread.Get(() =>
        {
            var toolBar = new ToolBar();
            bars.Controls.Add(toolBar.Native);
            return toolBar;
        });

        public override void Focus() => UIThread.Do(() =>
        {
            Form.Activate();
            OnGotFocus(new EventArgs());
        });

        public virtual void Close() => UIThread.Do(() =>
        {
            if (closing) return;
            closing = true;
            try
            {
                BeforeClose?.Invoke(this, new WindowCloseEventArgs());
                Form.Hide();
            }
            finally
            {
                closing = false;
            }
        });

        protected virtual void OnShown(EventArgs args) { }
    }

    /// <summary>A window shown modally; setting DialogResult ends ShowDialog.</summary>
    public class Dialog : Window
    {
        public Dialog()
        {
            Form.StartPosition = WF.FormStartPosition.CenterParent;
            Form.ShowInTaskbar = false;
            Form.MinimizeBox = false;
        }

        public DialogResult DialogResult { set => UIThread.Do(() => Form.DialogResult = (WF.DialogResult)value); }

        public DialogResult ShowDialog(Window owner) => UIThread.Get(() => (DialogResult)Form.ShowDialog(owner?.Form));

        public override void Close()
        {
            if (Form.Modal) UIThread.Do(Form.Close); else base.Close();
        }
    }

    public abstract class MenuEntity : NativeWrapper
    {
        internal MenuEntity(WF.ToolStripItem item) : base(item) { }
    }

    public class MenuItemClickEventArgs : EventArgs { }
    public delegate void MenuItemClickEventDelegate(object sender, MenuItemClickEventArgs args);

    public class MenuSeparator : MenuEntity
    {
        public MenuSeparator() : base(new WF.ToolStripSeparator()) { }
    }

    public class Menu : MenuEntity
    {
        WF.ToolStripMenuItem Item => (WF.ToolStripMenuItem)NativeObject;

        public Menu() : this("") { }

        public Menu(string text) : base(new WF.ToolStripMenuItem(text))
        {
            Items = new NativeList<MenuEntity>(Item.DropDownItems);
            Item.DropDownOpening += (s, e) => BeforeOpen?.Invoke(this, new EventArgs());
        }

        public event EventDelegate BeforeOpen;
        public NativeList<MenuEntity> Items { get; }
        public string Text { get => Item.Text; set => UIThread.Do(() => Item.Text = value); }
        public bool Enabled { set => UIThread.Do(() => Item.Enabled = value); }
    }

    public class MenuItem : MenuEntity
    {
        WF.ToolStripMenuItem Item => (WF.ToolStripMenuItem)NativeObject;

        /// <summary>A checkable item toggles its check before Clicked is raised.</summary>
        public MenuItem(string text) : base(new WF.ToolStripMenuItem(text))
        {
            Item.Click += (s, e) => Clicked?.Invoke(this, new MenuItemClickEventArgs());
        }

        public event MenuItemClickEventDelegate Clicked;
        public object Tag { get; set; }
        public string Text { set => UIThread.Do(() => Item.Text = value); }
        public bool Enabled { get => Item.Enabled; set => UIThread.Do(() => Item.Enabled = value); }
        public bool IsCheckable { set => UIThread.Do(() => Item.CheckOnClick = value); }
        public bool IsChecked { get => Item.Checked; set => UIThread.Do(() => Item.Checked = value); }

        public void SetShortcut(Keys keys) => UIThread.Do(() =>
        {
            try
            {
                Item.ShortcutKeys = (WF.Keys)keys;
                // Mono names the digit keys D0 to D9 in the shortcut text.
                Item.ShortcutKeyDisplayString = Regex.Replace(new WF.KeysConverter().ConvertToString(Item.ShortcutKeys), @"\bD(\d)$", "$1");
            }
            catch (System.ComponentModel.InvalidEnumArgumentException) { }
        });

        public void PerformClick() => UIThread.Do(() =>
        {
            if (Item.CheckOnClick) Item.Checked = !Item.Checked;
            Clicked?.Invoke(this, new MenuItemClickEventArgs());
        });
    }

    public class MenuBar
    {
        internal MenuBar(WF.MenuStrip strip) { Items = new NativeList<MenuEntity>(strip.Items); }
        public NativeList<MenuEntity> Items { get; }
    }

    public class ContextMenu : NativeWrapper
    {
        WF.ContextMenuStrip Strip => (WF.ContextMenuStrip)NativeObject;

        public ContextMenu() : base(new WF.ContextMenuStrip()) { Items = new NativeList<MenuEntity>(Strip.Items); }

        public NativeList<MenuEntity> Items { get; }

        /// <summary>Shows the menu at a point on the screen.</summary>
        public void Show(Point location) => UIThread.Do(() => Strip.Show(location.Native));
        public void Dispose() => UIThread.Post(Strip.Dispose);
    }

    public class ToolBar : Control
    {
        internal ToolBar() : base(new WF.ToolStrip { GripStyle = WF.ToolStripGripStyle.Hidden, Dock = WF.DockStyle.None })
        {
            Items = new NativeList<ToolBarItem>(((WF.ToolStrip)Native).Items);
        }

        public NativeList<ToolBarItem> Items { get; }
    }

    public abstract class ToolBarItem : NativeWrapper
    {
        internal readonly WF.ToolStripItem Item;
        internal ToolBarItem(WF.ToolStripItem item) : base(item) { Item = item; }
    }

    public enum ToolBarButtonStyle { Normal, PushButton }
    public class ToolBarButtonClickEventArgs : EventArgs { }
    public delegate void ToolBarButtonClickEventDelegate(object sender, ToolBarButtonClickEventArgs args);

    /// <summary>Shows its image, or its text when it has no image.</summary>
    public class ToolBarButton : ToolBarItem
    {
        public ToolBarButton(Image image) : this(new WF.ToolStripButton(image?.Native) { DisplayStyle = WF.ToolStripItemDisplayStyle.Image }) { }
        public ToolBarButton(string text) : this(new WF.ToolStripButton(text)) { }

        ToolBarButton(WF.ToolStripButton button) : base(button)
        {
            button.Click += (s, e) => ToolBarButtonClick?.Invoke(this, new ToolBarButtonClickEventArgs());
        }

        public event ToolBarButtonClickEventDelegate ToolBarButtonClick;
        public object Tag { get; set; }
        public ToolBarButtonStyle ButtonStyle { get; set; }
        public bool Enabled { set => UIThread.Do(() => Item.Enabled = value); }
        public string ToolTipText { set => UIThread.Do(() => Item.ToolTipText = value); }
    }

    public class ComboBoxEditTextFinalizedEventArgs : EventArgs
    {
        internal ComboBoxEditTextFinalizedEventArgs(bool comboBoxFocus) { ComboBoxFocus = comboBoxFocus; }
        public bool ComboBoxFocus { get; }
    }

    public delegate void ComboBoxEditTextFinalizedEventDelegate(object sender, ComboBoxEditTextFinalizedEventArgs args);
    public class ComboBoxSelectionChangedEventArgs : EventArgs { }
    public delegate void ComboBoxSelectionChangedEventDelegate(object sender, ComboBoxSelectionChangedEventArgs args);

    /// <summary>
    /// Editing ends with Enter (ComboBoxFocus true) or when the focus leaves (false); SelectedText
    /// is the text in the edit field.
    /// </summary>
    public class ToolBarComboBox : ToolBarItem
    {
        WF.ToolStripComboBox Combo => (WF.ToolStripComboBox)Item;

        public ToolBarComboBox() : base(new WF.ToolStripComboBox { DropDownStyle = WF.ComboBoxStyle.DropDownList })
        {
            Combo.KeyDown += (s, e) =>
            {
                if (e.KeyCode == WF.Keys.Enter) EditTextFinalized?.Invoke(this, new ComboBoxEditTextFinalizedEventArgs(true));
            };
            Combo.Leave += (s, e) => EditTextFinalized?.Invoke(this, new ComboBoxEditTextFinalizedEventArgs(false));
            // The user's picks only: Mono selects the item matching the text as the list opens.
            Combo.ComboBox.SelectionChangeCommitted += (s, e) => SelectionChanged?.Invoke(this, new ComboBoxSelectionChangedEventArgs());
        }

        public event ComboBoxEditTextFinalizedEventDelegate EditTextFinalized;
        public event ComboBoxSelectionChangedEventDelegate SelectionChanged;
        public bool IsTextEditable { set => UIThread.Do(() => Combo.DropDownStyle = value ? WF.ComboBoxStyle.DropDown : WF.ComboBoxStyle.DropDownList); }
        public string SelectedText => Combo.Text;
        public int Count => Combo.Items.Count;

        public void AddItem(string text) => UIThread.Do(() => Combo.Items.Add(text));
        public void InsertItem(int index, string text) => UIThread.Do(() => Combo.Items.Insert(index, text));
        public void DeleteItemAt(int index) => UIThread.Do(() => Combo.Items.RemoveAt(index));
    }
}
