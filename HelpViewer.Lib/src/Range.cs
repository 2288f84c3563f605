/*
 * One span of an annotation: start and end strings, each paired with an integer offset.
 */
namespace HelpViewer.Lib
{
    public class Range
    {
        #region variables
        public string start { get; set; }
        public string end { get; set; }
        public int startOffset { get; set; }
        public int endOffset { get; set; }

        #endregion variables
    }
}
