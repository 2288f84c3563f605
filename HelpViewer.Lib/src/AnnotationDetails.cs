/*
 * Plain holder pairing an annotation's text with its page location, title and breadcrumb.
 */
namespace HelpViewer.Lib
{
    public class AnnotationDetails
    {
        #region variables
        public string PageLocation { get; set; }
        public string PageTitle { get; set; }
        public string PageBreadcrumb { get; set; }
        public string Annotation { get; set; }

        #endregion variables
    }
}
