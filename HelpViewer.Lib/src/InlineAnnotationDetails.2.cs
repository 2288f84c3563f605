/*
 * Adds to AnnotationDetails an AnnotatedText string that only this class can set.
 */
namespace HelpViewer.Lib
{
    public class InlineAnnotationDetails:AnnotationDetails
    {
        public string AnnotatedText { get; private set; }
    }
}
