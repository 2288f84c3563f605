// Stands in for the Melmedex UI toolkit, which can't be had: its controls, each a wrapper around a
// Windows Forms control whose events reach the toolkit's handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.UI.Toolkit.Base;
using Melmedex.UI.Toolkit.Drawing;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Melmedex.UI.Toolkit
{
    public class Control : NativeWrapper
    {
        static readonly WF.ToolTip toolTips = new WF.ToolTip();
        internal readonly WF.Control Native;

        internal Control(WF.Control native) : base(native)
        {
            Native = native;
            native.KeyDown += (s, e) => KeyDown?.Invoke(this, new KeyEventArgs(e));
            // Key-ups also reach the toolkit controls that hold the one under the focus, as the code
            // listens for them on its panels; Mono passes wheel turns to each parent itself.
            native.KeyUp += (s, e) => Bubble(new KeyEventArgs(e), (c, a) => c.KeyUp?.Invoke(c, a));
            native.MouseWheel += (s, e) => MouseWheel?.Invoke(this, new MouseEventArgs(native, e));
            native.MouseUp += (s, e) => OnMouseUp(new MouseEventArgs(native, e));
            native.FontChanged += (s, e) => FontChanged?.Invoke(this, new EventArgs());
            // Raised once the native change is over: a tab being removed shows and hides pages
            // while its tab control is still half updated.
            native.VisibleChanged += (s, e) => UIThread.Post(() => VisibilityChanged?.Invoke(this, new EventArgs()));
        }

        public event KeyEventDelegate KeyDown;
        public event KeyEventDelegate KeyUp;
        public event MouseEventDelegate MouseUp;
        public event MouseEventDelegate MouseWheel;
        public event EventDelegate FontChanged;
        /// <summary>
        /// GotFocus is raised here only when Focus is called on a control that can't be selected;
        /// the native control receiving the focus does not raise it, unlike the Windows Forms event
        /// of that name.
        /// </summary>
        public event EventDelegate GotFocus;
        public event EventDelegate VisibilityChanged;

        public object Tag { get; set; }
        public string Text { get => Native.Text; set => UIThread.Do(() => Native.Text = value); }
        public bool Enabled { get => Native.Enabled; set => UIThread.Do(() => Native.Enabled = value); }
        public bool Visible { get => Native.Visible; set => UIThread.Do(() => Native.Visible = value); }
        public Font Font { get => new Font(Native.Font); set => UIThread.Do(() => Native.Font = value.Native); }
        public Size Size { get => new Size(Native.Width, Native.Height); set => UIThread.Do(() => Native.Size = value.Native); }
        public Size MinimumSize { get => new Size(Native.MinimumSize.Width, Native.MinimumSize.Height); set => UIThread.Do(() => Native.MinimumSize = value.Native); }
        public Size MaximumSize { set => UIThread.Do(() => Native.MaximumSize = value.Native); }
        public Point Location { get => new Point(Native.Left, Native.Top); set => UIThread.Do(() => Native.Location = value.Native); }
        public int Width => Native.Width;
        public int Height => Native.Height;
        public string ToolTipText { set => UIThread.Do(() => toolTips.SetToolTip(Native, value)); }
        public bool InvokeRequired => UIThread.Required;

        public object Invoke(Delegate method, params object[] args) => UIThread.Invoke(method, args);
        public void Show() => UIThread.Do(Native.Show);
        public void Hide() => UIThread.Do(Native.Hide);
        public void BringToFront() => UIThread.Do(Native.BringToFront);
        public void Refresh() => UIThread.Do(Native.Refresh);
        public void SuspendLayout() => UIThread.Do(Native.SuspendLayout);
        public void ResumeLayout() => UIThread.Do(Native.ResumeLayout);
        public Window FindParentWindow() => Of<Window>(Native.FindForm());

        /// <summary>Deferred, as the code disposes a dialog from inside its own click handler.</summary>
        public void Dispose() => UIThread.Post(Native.Dispose);

        /// <summary>
        /// A panel can't hold the focus itself (Mono would give it the focus): it raises GotFocus,
        /// whose handlers pass it on.
        /// </summary>
        public virtual void Focus() => UIThread.Do(() =>
        {
            if (Native.CanSelect) Native.Focus(); else OnGotFocus(new EventArgs());
        });

        protected virtual void OnGotFocus(EventArgs args) => GotFocus?.Invoke(this, args);
        protected virtual void OnMouseUp(MouseEventArgs args) => MouseUp?.Invoke(this, args);

        internal static WF.Control Filled(Control control)
        {
            control.Native.Dock = WF.DockStyle.Fill;
            return control.Native;
        }

        void Bubble<T>(T args, Action<Control, T> raise)
        {
            for (WF.Control n = Native; n != null; n = n.Parent)
            {
                Control c = Of<Control>(n);
                if (c != null) raise(c, args);
            }
        }
    }

    public enum Alignment { Left, TopLeft }

    public class Label : Control
    {
        public Label() : this("") { }

        public Label(string text) : base(new WrappingLabel { Text = text, AutoSize = true })
        {
            Native.SizeChanged += (s, e) => SizeChanged?.Invoke(this, new SizeChangedEventArgs(Native.Height));
        }

        public event SizeChangedEventDelegate SizeChanged;
        public Alignment Alignment { set => UIThread.Do(() => ((WF.Label)Native).TextAlign = value == Alignment.Left ? SD.ContentAlignment.MiddleLeft : SD.ContentAlignment.TopLeft); }
        public Melmedex.Utilities.Color ForeColor { set => UIThread.Do(() => Native.ForeColor = value.Native); }

        /// <summary>Wraps to the width it is laid out in, asking for none where it spans columns.</summary>
        class WrappingLabel : WF.Label
        {
            public override SD.Size GetPreferredSize(SD.Size proposedSize) => TableLayoutPanel.Spanning(this, proposedSize, base.GetPreferredSize(proposedSize));
        }
    }

    public class Button : Control
    {
        public Button(string text) : base(new WF.Button { Text = text, AutoSize = true })
        {
            Native.Click += (s, e) => Click?.Invoke(this, new EventArgs());
        }

        public event EventDelegate Click;
        public void PerformClick() => UIThread.Do(((WF.Button)Native).PerformClick);
    }

    public class CheckBox : Control
    {
        WF.CheckBox Box => (WF.CheckBox)Native;

        public CheckBox(string text) : base(new WF.CheckBox { Text = text, AutoSize = true })
        {
            Box.CheckedChanged += (s, e) => CheckStateChanged?.Invoke(this, new EventArgs());
        }

        public event EventDelegate CheckStateChanged;
        public bool IsChecked { get => Box.Checked; set => UIThread.Do(() => Box.Checked = value); }
    }

    public class TextBoxTextChangedEventArgs : EventArgs { }
    public delegate void TextBoxTextChangedEventDelegate(object sender, TextBoxTextChangedEventArgs args);

    public class TextBox : Control
    {
        public TextBox() : this("") { }

        public TextBox(string text) : base(new WF.TextBox { Text = text })
        {
            Native.TextChanged += (s, e) => TextChanged?.Invoke(this, new TextBoxTextChangedEventArgs());
        }

        public event TextBoxTextChangedEventDelegate TextChanged;
        public void SelectAll() => UIThread.Do(((WF.TextBox)Native).SelectAll);
    }

    public class RichTextBox : Control
    {
        public RichTextBox() : base(new WF.RichTextBox())
        {
            Native.TextChanged += (s, e) => TextChanged?.Invoke(this, new EventArgs());
        }

        public event EventDelegate TextChanged;
        public bool IsTabAnInputKey { set => UIThread.Do(() => ((WF.RichTextBox)Native).AcceptsTab = value); }
    }

    public class ListBoxItem
    {
        public ListBoxItem() { }
        public ListBoxItem(string text) { Text = text; }

        public string Text { get; set; }
        public override string ToString() => Text;
    }

    public class ListBoxItemCollection : NativeList<ListBoxItem>
    {
        internal ListBoxItemCollection(WF.ListBox.ObjectCollection native) : base(native) { }

        public void Add(string text) => Add(new ListBoxItem(text));

        public void AddRange(IEnumerable<string> texts)
        {
            foreach (string text in texts) Add(text);
        }
    }

    public class ListBoxSelectionChangedEventArgs : EventArgs
    {
        internal ListBoxSelectionChangedEventArgs(IList<int> selectedIndices) { SelectedIndices = selectedIndices; }
        public IList<int> SelectedIndices { get; }
    }

    public delegate void ListBoxSelectionChangedEventDelegate(object sender, ListBoxSelectionChangedEventArgs args);

    public class ListBox : Control
    {
        WF.ListBox List => (WF.ListBox)Native;
        bool selecting;

        public ListBox() : base(new WF.ListBox { IntegralHeight = false })
        {
            Items = new ListBoxItemCollection(List.Items);
            List.SelectedIndexChanged += (s, e) =>
            {
                if (!selecting) SelectionChanged?.Invoke(this, new ListBoxSelectionChangedEventArgs(SelectedIndices));
            };
        }

        public event ListBoxSelectionChangedEventDelegate SelectionChanged;
        public ListBoxItemCollection Items { get; }
        public bool IsMultiSelectable { set => UIThread.Do(() => List.SelectionMode = value ? WF.SelectionMode.MultiExtended : WF.SelectionMode.One); }
        public IList<int> SelectedIndices => List.SelectedIndices.Cast<int>().ToList();
        public IList<ListBoxItem> SelectedItems => List.SelectedItems.Cast<ListBoxItem>().ToList();
        public IEnumerable<string> SelectedItemTexts => SelectedItems.Select(i => i.Text).ToList();

        /// <summary>Selects exactly these rows and raises SelectionChanged once.</summary>
        public void SelectIndices(int[] indices) => UIThread.Do(() =>
        {
            selecting = true;
            List.ClearSelected();
            foreach (int i in indices) List.SetSelected(i, true);
            selecting = false;
            SelectionChanged?.Invoke(this, new ListBoxSelectionChangedEventArgs(SelectedIndices));
        });
    }

    public enum TableLayoutSizeType { Absolute, Custom, AutoSize, Autosize, Auto, PreferredSize, Percent, Stretch, StretchRatio, Distribute, Fill, Scale }

    public struct Padding
    {
        internal readonly WF.Padding Native;
        public Padding(int left, int top, int right, int bottom) { Native = new WF.Padding(left, top, right, bottom); }
    }

    public class TableLayoutStyleCollection
    {
        readonly TableLayoutPanel panel;
        internal readonly List<KeyValuePair<TableLayoutSizeType, float>> Styles = new List<KeyValuePair<TableLayoutSizeType, float>>();

        internal TableLayoutStyleCollection(TableLayoutPanel panel) { this.panel = panel; }

        public void Add(TableLayoutSizeType type, float value)
        {
            Styles.Add(new KeyValuePair<TableLayoutSizeType, float>(type, value));
            panel.ApplyStyles();
        }
    }

    public class TableLayoutControlCollection
    {
        readonly TableLayoutPanel panel;

        internal TableLayoutControlCollection(TableLayoutPanel panel) { this.panel = panel; }

        public void Add(Control control, int row, int column) => Add(control, row, column, 1, 1);
        public void Add(Control control, int row, int column, int rowSpan, int columnSpan) => UIThread.Do(() => panel.Place(control, row, column, rowSpan, columnSpan));
    }

    /// <summary>
    /// A grid that grows to the rows and columns it is given; a control put into a taken cell
    /// replaces the one there. "Absolute" rows and columns that hold a control size to it, as the
    /// code gives them ordinals, not pixels.
    /// </summary>
    public class TableLayoutPanel : Control
    {
        WF.TableLayoutPanel Table => (WF.TableLayoutPanel)Native;
        readonly Dictionary<int, WF.Control> cells = new Dictionary<int, WF.Control>();
        WF.Padding cellPadding = new WF.Padding(3);

        public TableLayoutPanel() : base(new Grid())
        {
            Rows = new TableLayoutStyleCollection(this);
            Columns = new TableLayoutStyleCollection(this);
            Controls = new TableLayoutControlCollection(this);
        }

        public TableLayoutStyleCollection Rows { get; }
        public TableLayoutStyleCollection Columns { get; }
        public TableLayoutControlCollection Controls { get; }

        public Padding CellPadding
        {
            set
            {
                cellPadding = value.Native;
                UIThread.Do(() => { foreach (WF.Control c in Table.Controls) c.Margin = cellPadding; });
            }
        }

        /// <summary>The size a window needs to show the whole table, with room for its frame.</summary>
        public Size PreferredSize => UIThread.Get(() =>
        {
            SD.Size size = Measure(Table);
            return new Size(size.Width + 16, size.Height + 40);
        });

        public Size GetPreferredSize() => PreferredSize;

        /// <summary>
        /// Each column as wide and each row as high as the widest and highest control in it
        /// (Windows Forms leaves percent columns out of its measure); scrolling views ask for
        /// room to show some lines.
        /// </summary>
        internal static SD.Size Measure(WF.Control native)
        {
            TableLayoutPanel panel = Of<TableLayoutPanel>(native);
            if (panel == null)
            {
                SD.Size size = native.GetPreferredSize(SD.Size.Empty);
                bool view = native is WF.TreeView || native is WF.TextBoxBase && ((WF.TextBoxBase)native).Multiline || native is WF.ListBox || native is WF.DataGridView;
                return view ? new SD.Size(Math.Max(size.Width, 200), Math.Max(size.Height, 100)) : size;
            }
            var widths = new int[panel.Table.ColumnCount];
            var heights = new int[panel.Table.RowCount];
            foreach (KeyValuePair<int, WF.Control> cell in panel.cells)
            {
                SD.Size size = Measure(cell.Value) + cell.Value.Margin.Size;
                int rows = panel.Table.GetRowSpan(cell.Value), columns = panel.Table.GetColumnSpan(cell.Value);
                for (int r = cell.Key / 1000; r < Math.Min(cell.Key / 1000 + rows, heights.Length); r++) heights[r] = Math.Max(heights[r], size.Height / rows);
                for (int c = cell.Key % 1000; c < Math.Min(cell.Key % 1000 + columns, widths.Length); c++) widths[c] = Math.Max(widths[c], size.Width / columns);
            }
            for (int r = 0; r < heights.Length; r++) if (panel.Table.RowStyles[r].SizeType == WF.SizeType.Absolute) heights[r] = (int)panel.Table.RowStyles[r].Height;
            for (int c = 0; c < widths.Length; c++) if (panel.Table.ColumnStyles[c].SizeType == WF.SizeType.Absolute) widths[c] = (int)panel.Table.ColumnStyles[c].Width;
            return new SD.Size(widths.Sum(), heights.Sum()) + native.Padding.Size;
        }

        /// <summary>
        /// A label or table spanning columns asks for no width of its own when not bounded, so the
        /// columns (and the window's first size) keep the widths of the controls beside it, a
        /// percent column takes the rest and a long label wraps instead of widening the window.
        /// </summary>
        internal static SD.Size Spanning(WF.Control native, SD.Size proposedSize, SD.Size size) =>
            proposedSize.Width <= 1 && native.Parent is WF.TableLayoutPanel table && table.GetColumnSpan(native) > 1 ? new SD.Size(0, size.Height) : size;

        class Grid : WF.TableLayoutPanel
        {
            public override SD.Size GetPreferredSize(SD.Size proposedSize) => Spanning(this, proposedSize, base.GetPreferredSize(proposedSize));

            /// <summary>
            /// Lays out again once the change is over: Mono drops a layout asked for while the table
            /// lays out, as when a label it sizes raises SizeChanged and the code resizes the window.
            /// </summary>
            protected override void OnSizeChanged(System.EventArgs e)
            {
                base.OnSizeChanged(e);
                UIThread.Post(PerformLayout);
            }
        }

        internal void Place(Control control, int row, int column, int rowSpan, int columnSpan)
        {
            int cell = row * 1000 + column;
            if (cells.TryGetValue(cell, out WF.Control old) && old != control.Native) Table.Controls.Remove(old);
            cells[cell] = control.Native;
            WF.Control native = control.Native;
            native.Margin = cellPadding;
            if (control is Label || control is Button || control is CheckBox) native.Anchor = WF.AnchorStyles.Top | WF.AnchorStyles.Left;
            else native.Dock = WF.DockStyle.Fill;
            // A table in a table takes the size its own cells need.
            if (control is TableLayoutPanel) native.AutoSize = true;
            Table.Controls.Add(native, column, row);
            Table.SetRowSpan(native, rowSpan);
            Table.SetColumnSpan(native, columnSpan);
            ApplyStyles();
        }

        internal void ApplyStyles() => UIThread.Do(() =>
        {
            Table.RowCount = Math.Max(Rows.Styles.Count, cells.Keys.Select(k => k / 1000 + 1).DefaultIfEmpty().Max());
            Table.ColumnCount = Math.Max(Columns.Styles.Count, cells.Keys.Select(k => k % 1000 + 1).DefaultIfEmpty().Max());
            Table.RowStyles.Clear();
            Table.ColumnStyles.Clear();
            for (int i = 0; i < Table.RowCount; i++)
            {
                Table.RowStyles.Add(new WF.RowStyle(Style(Rows.Styles, i, cells.Keys.Any(k => k / 1000 == i), out float height), height));
            }
            for (int i = 0; i < Table.ColumnCount; i++)
            {
                Table.ColumnStyles.Add(new WF.ColumnStyle(Style(Columns.Styles, i, cells.Keys.Any(k => k % 1000 == i), out float width), width));
            }
        });

        static WF.SizeType Style(List<KeyValuePair<TableLayoutSizeType, float>> styles, int index, bool used, out float value)
        {
            TableLayoutSizeType type = index < styles.Count ? styles[index].Key : TableLayoutSizeType.AutoSize;
            value = index < styles.Count ? styles[index].Value : 0;
            // Windows Forms has only absolute, auto and percent sizes, so the toolkit kinds
            // collapse by their order in the enum. Percent and every kind after it become percent,
            // and AutoSize through PreferredSize become auto. Absolute and Custom stay absolute,
            // except that Absolute turns auto once a control sits in that row or column. A row or
            // column past the given styles is auto with value 0.
            if (type >= TableLayoutSizeType.Percent) return WF.SizeType.Percent;
            if (type >= TableLayoutSizeType.AutoSize || (type == TableLayoutSizeType.Absolute && used)) return WF.SizeType.AutoSize;
            return WF.SizeType.Absolute;
        }
    }

    public enum TextWrap { CharacterWrap }
    public enum GridViewAutoSizeMode { DataWidth }

    public class GridViewColumn
    {
        readonly WF.DataGridViewColumn native;
        internal GridViewColumn(WF.DataGridViewColumn native) { this.native = native; }
        /// <summary>
        /// The value given is ignored in this stub: every column sizes to fit all its cells.
        /// </summary>
        public GridViewAutoSizeMode AutoSizeMode { set => UIThread.Do(() => native.AutoSizeMode = WF.DataGridViewAutoSizeColumnMode.AllCells); }
    }

    public class GridViewColumnCollection
    {
        readonly WF.DataGridView grid;
        internal GridViewColumnCollection(WF.DataGridView grid) { this.grid = grid; }
        public GridViewColumn this[int index] => new GridViewColumn(grid.Columns[index]);
    }

    public class GridViewCell
    {
        internal readonly WF.DataGridViewTextBoxCell Native = new WF.DataGridViewTextBoxCell();
        public string Text { set => UIThread.Do(() => Native.Value = value); }
    }

    public class GridViewTextCell : GridViewCell
    {
        public GridViewTextCell(string text) { Native.Value = text; }

        public Alignment TextAlignment { set => Native.Style.Alignment = value == Alignment.Left ? WF.DataGridViewContentAlignment.MiddleLeft : WF.DataGridViewContentAlignment.TopLeft; }
        public bool ReadOnly { set => Native.ReadOnly = value; }
        public string ToolTipText { set => Native.ToolTipText = value; }
        /// <summary>
        /// The value given is ignored in this stub; setting it only switches wrapping on.
        /// </summary>
        public TextWrap TextWrap { set => Native.Style.WrapMode = WF.DataGridViewTriState.True; }
    }

    public class GridViewCellCollection
    {
        readonly WF.DataGridView grid;
        readonly Dictionary<int, GridViewCell> cells = new Dictionary<int, GridViewCell>();

        internal GridViewCellCollection(WF.DataGridView grid) { this.grid = grid; }

        /// <summary>
        /// Only cells put in with SetCell are found here, and any other position gives null in this
        /// stub, while a Windows Forms grid holds a cell object at every row and column within its
        /// counts.
        /// </summary>
        public GridViewCell this[int row, int column] => cells.TryGetValue(row * 1000 + column, out GridViewCell cell) ? cell : null;

        public void SetCell(int row, int column, GridViewCell cell) => UIThread.Do(() =>
        {
            cells[row * 1000 + column] = cell;
            grid.Rows[row].Cells[column] = cell.Native;
        });
    }

    /// <summary>A read-only grid with no headers.</summary>
    public class GridView : Control
    {
        WF.DataGridView Grid => (WF.DataGridView)Native;

        public GridView() : base(new WF.DataGridView
        {
            RowHeadersVisible = false, ColumnHeadersVisible = false, ReadOnly = true, AllowUserToAddRows = false
        })
        {
            Columns = new GridViewColumnCollection(Grid);
            Cells = new GridViewCellCollection(Grid);
        }

        public int ColumnCount { set => UIThread.Do(() => Grid.ColumnCount = value); }
        public int RowCount { set => UIThread.Do(() => Grid.RowCount = value); }
        public GridViewColumnCollection Columns { get; }
        public GridViewCellCollection Cells { get; }
    }

    public enum Themes { Light }

    public class Tab2 : NativeWrapper
    {
        WF.TabPage Page => (WF.TabPage)NativeObject;
        Control control;

        public Tab2() : this("") { }
        public Tab2(string text) : base(new WF.TabPage(text)) { }

        public string Text { set => UIThread.Do(() => Page.Text = value); }
        public string ToolTipText { set => UIThread.Do(() => Page.ToolTipText = value); }
        /// <summary>
        /// ShowCloseButton, and AllowTabReorder and Theme below, are only stored in this stub;
        /// nothing here acts on them, so tabs get no close button, can't be dragged and keep the
        /// default look.
        /// </summary>
        public bool ShowCloseButton { get; set; }
        public bool Selected => (Page.Parent as WF.TabControl)?.SelectedTab == Page;

        public Control Control
        {
            get => control;
            set
            {
                control = value;
                UIThread.Do(() =>
                {
                    Page.Controls.Clear();
                    Page.Controls.Add(Control.Filled(value));
                });
            }
        }

        /// <summary>The header's place in the tab control's client area.</summary>
        public Rectangle HeaderBounds
        {
            get
            {
                var tabs = (WF.TabControl)Page.Parent;
                SD.Rectangle r = tabs.GetTabRect(tabs.TabPages.IndexOf(Page));
                return new Rectangle(r.X, r.Y, r.Width, r.Height);
            }
        }
    }

    public class TabControlTabClosedEventArgs : EventArgs
    {
        public Tab2 Tab { get; internal set; }
        public bool Cancel { get; set; }
    }

    public delegate void TabControlTabClosedEventDelegate(object sender, TabControlTabClosedEventArgs args);
    public class SelectedTabChangedEventArgs : EventArgs { }
    public delegate void SelectedTabChangedEventDelegate(object sender, SelectedTabChangedEventArgs args);

    /// <summary>Tabs without close buttons (Windows Forms has none): TabClosed is never raised.</summary>
    public class TabControl2 : Control
    {
        WF.TabControl TabControl => (WF.TabControl)Native;

        public TabControl2() : base(new Notebook { ShowToolTips = true })
        {
            Tabs = new NativeList<Tab2>(TabControl.TabPages);
            TabControl.SelectedIndexChanged += (s, e) => OnSelectedTabChanged(new SelectedTabChangedEventArgs());
        }

        public event SelectedTabChangedEventDelegate SelectedTabChanged;
        public event TabControlTabClosedEventDelegate TabClosed;
        public NativeList<Tab2> Tabs { get; }
        public bool AllowTabReorder { get; set; }
        public Themes Theme { get; set; }
        public Tab2 SelectedTab { get => SelectedIndex >= 0 && SelectedIndex < Tabs.Count ? Tabs[SelectedIndex] : null; set => UIThread.Do(() => TabControl.SelectedTab = (WF.TabPage)value?.NativeObject); }
        public int SelectedIndex { get => TabControl.SelectedIndex; set => UIThread.Do(() => TabControl.SelectedIndex = value); }

        public Tab2 GetTabAtPoint(Point point) => Tabs.FirstOrDefault(t => t.HeaderBounds.Contains(point));

        protected virtual void OnSelectedTabChanged(SelectedTabChangedEventArgs args) => SelectedTabChanged?.Invoke(this, args);

        class Notebook : WF.TabControl
        {
            /// <summary>
            /// Mono removes a selected last page before it moves the selected index, and passing on
            /// the focus that was in that page enters the tab control, which reads the page that is gone.
            /// </summary>
            protected override void OnEnter(System.EventArgs e)
            {
                if (SelectedIndex < TabCount) base.OnEnter(e);
            }

            protected override WF.Control.ControlCollection CreateControlsInstance() => new Pages(this);

            /// <summary>
            /// Mono keeps the index of a removed selected page that was not the last one, so the
            /// page that takes its place stays hidden and no selection change is raised.
            /// </summary>
            class Pages : ControlCollection
            {
                Notebook tabs => (Notebook)Owner;

                public Pages(Notebook tabs) : base(tabs) { }

                public override void Remove(WF.Control value)
                {
                    bool replaced = IndexOf(value) == tabs.SelectedIndex && tabs.SelectedIndex < Count - 1;
                    base.Remove(value);
                    if (!replaced) return;
                    ((WF.Control)tabs.SelectedTab).Visible = true;
                    tabs.OnSelectedIndexChanged(System.EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>A borderless window with a picture and a line of text.</summary>
    public class SplashScreen : Control
    {
        readonly WF.PictureBox picture = new WF.PictureBox { Dock = WF.DockStyle.Fill, SizeMode = WF.PictureBoxSizeMode.Zoom };
        readonly WF.Label message = new WF.Label { Dock = WF.DockStyle.Bottom, TextAlign = SD.ContentAlignment.MiddleCenter };

        public SplashScreen() : base(new WF.Form
        {
            FormBorderStyle = WF.FormBorderStyle.None, StartPosition = WF.FormStartPosition.CenterScreen, TopMost = true, ShowInTaskbar = false
        })
        {
            Native.Controls.Add(picture);
            Native.Controls.Add(message);
        }

        public Image Image { set => UIThread.Do(() => picture.Image = value.Native); }
        public string Message { set => UIThread.Do(() => message.Text = value); }

        /// <summary>Paints at once, as it is shown before the message loop runs.</summary>
        public new void Refresh() => UIThread.Do(() =>
        {
            Native.Refresh();
            WF.Application.DoEvents();
        });
    }
}
