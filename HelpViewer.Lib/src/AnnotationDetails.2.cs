/*
 * Plain data holder for listing one annotation with its page location, title and breadcrumb.
 */
namespace HelpViewer.Lib
{
    public class AnnotationDetails
    {
        public string PageLocation { get; set; }
        public string PageTitle { get; set; }
        public string PageBreadcrumb { get; set; }
        public string Annotation { get; set; }
    }
}
