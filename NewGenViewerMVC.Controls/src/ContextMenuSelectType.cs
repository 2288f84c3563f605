/*
 * Holds a two-value enum, Text or WhiteSpace, nested in a static class.
 */
namespace NewGenViewerMVC.Controls
{
    public static class ContextMenuSelectType
    {
        public enum SelectType
        {
            Text = 0,
            WhiteSpace = 1
        }
    }
}
