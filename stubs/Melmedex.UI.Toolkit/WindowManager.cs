// Stands in for the Melmedex UI toolkit, which can't be had: its docking window manager, reduced
// to the one split the viewer builds, a pane on the left and one on the right.
using Melmedex.UI.Toolkit.Base;
using WF = System.Windows.Forms;

namespace Melmedex.UI.Toolkit.WindowManager
{
    public enum WindowDockLocation { Left, Right }

    public class WindowManager : Control
    {
        internal WF.SplitContainer Split => (WF.SplitContainer)Native;

        public WindowManager() : base(new WF.SplitContainer()) { }

        public Layout CreateNewLayout(string name) => new Layout(this);

        /// <summary>The layout is live as soon as its panes are added.</summary>
        public void ActivateLayout(string name) { }

        public void Hide(Pane pane) => UIThread.Do(() => SetCollapsed(pane, true));
        public void Show(Pane pane) => UIThread.Do(() => SetCollapsed(pane, false));
        public void Unfloat(Pane pane) => Show(pane);
        public void UpdateAll() => UIThread.Do(Native.PerformLayout);

        void SetCollapsed(Pane pane, bool collapsed)
        {
            if (pane.Panel == Split.Panel1) Split.Panel1Collapsed = collapsed; else Split.Panel2Collapsed = collapsed;
        }
    }

    public class Pane
    {
        internal Control Control;
        internal WF.SplitterPanel Panel;

        public Pane(string name, WindowManager manager) { }

        public bool HorizontalScaleOnResize { get; set; } = true;
        public bool ShowHeader { get; set; }

        public void AddControl(Control control, Image icon) { Control = control; }
    }

    public class Layout
    {
        readonly WindowManager manager;

        internal Layout(WindowManager manager) { this.manager = manager; }

        /// <summary>The left pane keeps its width when the window is resized, unless it scales.</summary>
        public void Add(Pane pane, Pane relativeTo, WindowDockLocation location) => UIThread.Do(() =>
        {
            WF.SplitContainer split = manager.Split;
            pane.Panel = location == WindowDockLocation.Left ? split.Panel1 : split.Panel2;
            pane.Panel.Controls.Add(Control.Filled(pane.Control));
            if (location == WindowDockLocation.Left)
            {
                if (!pane.HorizontalScaleOnResize) split.FixedPanel = WF.FixedPanel.Panel1;
                split.SplitterDistance = System.Math.Max(pane.Control.MinimumSize.Width, split.SplitterDistance);
            }
        });
    }
}
