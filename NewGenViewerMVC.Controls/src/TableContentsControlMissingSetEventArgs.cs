/*
 * Event arguments carrying one TreeViewBinding, set in the constructor and read-only outside the
 * class.
 */
using Melmedex.UI.Toolkit;
using HelpViewer.Lib;

namespace NewGenViewerMVC.Controls
{
    public class TableContentsControlMissingSetEventArgs : EventArgs
    {
        public TreeViewBinding Binding { get; private set; }
        public TableContentsControlMissingSetEventArgs(TreeViewBinding binding)
        {
            Binding = binding;
        }
    }
}
