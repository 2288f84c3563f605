/*
 * Writes time-stamped lines to the console when verbose is set and to a file when a filename is
 * given. The file is written under a lock, one line per open.
 */
namespace ToolsCommonLibrary.Logging
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;

    public class Logger : ILogger
    {
        private string filename;
        private bool verbose;
        private bool append;
        /// <summary>
        /// Per-instance lock: it orders writes from threads that share this logger, but not writes
        /// from other Logger instances or other processes to the same file.
        /// </summary>
        private object fileLock = new object();

        public Logger(bool verbose = false, string filename = null, bool append = true)
        {
            this.filename = filename;
            this.verbose = verbose;
            this.append = append;
        }

        private void CreateDirectoryForLogFile()
        {
            if (File.Exists(this.filename))
                return;
            string dirName = Path.GetDirectoryName(this.filename);
            if (string.IsNullOrEmpty(dirName))
                return;
            Directory.CreateDirectory(dirName);
        }

        /// <summary>
        /// A null or empty filename skips the file step, so only the verbose console echo can
        /// happen.
        /// </summary>
        public void WriteLine(string line)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"))
                .Append(" -\t")
                .Append(line);
            line = builder.ToString();
            if (verbose)
                Console.WriteLine(line);
            if (!string.IsNullOrEmpty(filename))
            {
                lock (fileLock)
                {
                    CreateDirectoryForLogFile();
                    // The file is opened and closed for every line. With append false, the first
                    // call recreates it and later calls add to it.
                    using (StreamWriter sw = new StreamWriter(filename, append))
                    {
                        sw.WriteLine(line);
                    }
                    append = true;
                }
            }
        }
    }
}
