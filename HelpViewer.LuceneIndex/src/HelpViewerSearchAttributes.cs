/*
 * Options for one help search: case and whole-word matching, title-only scope, and filters; null
 * or empty filters add no restriction.
 */
using System.Collections.Generic;

namespace HelpViewer.LuceneIndex
{
    public class HelpViewerSearchAttributes
    {
        public bool CaseSensitive { get; set; }
        public bool WholeWordsOnly { get; set; }
        public bool TitlesOnly { get; set; }

        public IEnumerable<string> PhysicsFilter { get; set; }
        public IEnumerable<string> TopicsFilter { get; set; }
        public Dictionary<string, List<string>> BooksFilter { get; set; }
    }
}
