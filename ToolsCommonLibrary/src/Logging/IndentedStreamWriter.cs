/*
 * Adds an indent prefix to StreamWriter. The unit string repeated CurrentIndentInCurrentDepthUnits
 * times is cached whenever either property changes, and the formatted WriteLine overload puts that
 * cache in front of each line.
 */
namespace ToolsCommonLibrary.Logging
{
    using System;
    using System.Linq;
    using System.IO;

    /// <summary>
    /// Stream writer that prefixes each formatted line with the current indent.
    /// </summary>
    public class IndentedStreamWriter : StreamWriter
    {
        private int currentIndentCount;
        private string currentIndent = string.Empty;
        private string currentDepthUnits;

        public IndentedStreamWriter(Stream stream)
            : base(stream)
        {
            this.CurrentDepthUnits = " ";
        }

        public string CurrentDepthUnits
        {
            get
            {
                return currentDepthUnits;
            }
            set
            {
                currentDepthUnits = value;
                UpdateCurrentIndent();
            }
        }

        public int CurrentIndentInCurrentDepthUnits
        {
            get
            {
                return currentIndentCount;
            }
            set
            {
                currentIndentCount = value;
                UpdateCurrentIndent();
            }
        }

        private void UpdateCurrentIndent()
        {
            // Example: units of two spaces and a count of 3 give six spaces. A negative count
            // makes Enumerable.Repeat throw ArgumentOutOfRangeException.
            currentIndent = String.Concat(Enumerable.Repeat(this.CurrentDepthUnits, currentIndentCount));
        }

        public override void WriteLine(string format, params object[] arg)
        {
            // Only this overload is indented; the other WriteLine overloads go straight to
            // StreamWriter. The indent becomes part of the format string, so braces in the units
            // would be read as format items.
            base.WriteLine(currentIndent + format, arg);
        }
    }
}
