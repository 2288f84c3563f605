/*
 * One annotation as stored in JSON: its id, note text, quoted text and covered ranges.
 */
namespace HelpViewer.Lib
{
    public class Annotation
    {
        #region variables
        public int id { get; set; }
        public string text { get; set; }
        public Range[] ranges { get; set; }
        public string quote { get; set; }

        #endregion variables
    }
}
