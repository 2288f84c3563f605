using System.IO;
using System.Linq;

namespace LuceneIndex
{
    public abstract class Index
    {
        public string IndexDirectory { get; protected set; }

        /// <summary>
        /// Returns true/false depending on whether the Lucene Index is valid for use.
        /// </summary>
        /// <returns></returns>
        protected bool IsIndexValid(string indexDir = null)
        {
            if (indexDir == null)
                indexDir = IndexDirectory;
            // Any file at the top level counts, and the files are not checked to be a Lucene
            // index. A null argument checks IndexDirectory.
            return Directory.Exists(indexDir) && Directory.EnumerateFiles(indexDir).Any();
        }
    }
}
