namespace HelpViewer.Lib
{
    /// <summary>
    /// Class that represents the details of an inline annotation.
    /// </summary>
    public class InlineAnnotationDetails : AnnotationDetails
    {
        /// <summary>
        /// The text allocated to a given text section.
        /// </summary>
        public string AnnotatedText { get; private set; }
    }
}
