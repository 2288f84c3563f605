/*
 * Common shape of a viewable page: long title, location and breadcrumb text.
 */
namespace HelpViewer.Lib
{
    public abstract class PageBinding
    {
        public abstract string LongTitle { get; set; }
        public abstract string PageLocation { get; set; }
        public abstract string Breadcrumb { get; set; }
    }
}
