/*
 * Lists three search box modes: AutoComplete, DidYouMean and Hidden.
 */
namespace NewGenViewerMVC.Controls
{
    public enum SearchBoxModes
    {
        AutoComplete,
        DidYouMean,
        Hidden
    }
}
