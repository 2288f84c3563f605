/*
 * Appends time-stamped lines to a log file that several processes may write at once, and echoes
 * each line to the console when verbose is set. Each WriteLine formats the line, makes sure the
 * log folder exists, then opens the file exclusively, retrying while another writer holds it,
 * writes the line and closes the file again. A null or empty filename leaves only the console
 * echo.
 */
namespace ToolsCommonLibrary.Logging
{
    using System;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// This class can be used when several concurrent processes share one log file.
    /// </summary>
    public class FileSafeLogger : ILogger
    {
        private string filename;
        private bool verbose;
        private FileMode fileMode;

        public FileSafeLogger(bool verbose = false, string filename = null, bool append = true)
        {
            this.filename = filename;
            this.verbose = verbose;
            // With append false, the first write truncates the file and later writes append.
            this.fileMode = append ? System.IO.FileMode.Append : System.IO.FileMode.Create;
        }

        public void WriteLine(string line)
        {
            string lineToWrite = ConstructLineToWrite(line);

            if (verbose)
                Console.WriteLine(lineToWrite);

            CreateDirectoryForLogFile();
            WriteLineToFile(lineToWrite);
        }

        private void CreateDirectoryForLogFile()
        {
            // An existing file means its folder exists. A null filename makes File.Exists false
            // and GetDirectoryName null, so nothing is created.
            if (File.Exists(this.filename))
                return;
            string dirName = Path.GetDirectoryName(this.filename);
            if (string.IsNullOrEmpty(dirName))
                return;
            Directory.CreateDirectory(dirName);
        }

        private void WriteLineToFile(string lineToWrite)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                FileStream fileStream = null;
                // Counting starts at 1 and the loop stops at 15, so there are at most 14 open
                // attempts with a one-second pause after each failure, about 14 seconds before the
                // exception below.
                int numberOfTriesAttempted = 1;

                while (fileStream == null && numberOfTriesAttempted < 15) // try 15 times
                {
                    try
                    {
                        // FileShare.None makes the open exclusive, so a file held by another
                        // process raises the IOException handled below; other exceptions, such as
                        // access denied, are not caught and end the call at once.
                        fileStream = File.Open(filename, fileMode, FileAccess.Write, FileShare.None);
                    }
                    catch (IOException) // we expect when the file is in use that we'll get an IOException. No big deal, sleep a bit and try again.
                    {
                        fileStream = null;
                        Thread.Sleep(1000);
                        numberOfTriesAttempted++;
                    }
                }

                if(fileStream == null)
                    throw new Exception("Could not access log file " + filename + ".");
                try
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        sw.WriteLine(lineToWrite);
                    }
                    // Reached only after a line has been written, so a first call that fails keeps
                    // the truncating mode for the next call.
                    fileMode = FileMode.Append;
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }

        private string ConstructLineToWrite(string line)
        {
            StringBuilder builder = new StringBuilder();
            // Local time as month/day/year with a 24-hour clock, then " -" and a tab before the
            // message.
            builder.Append(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"))
                .Append(" -\t")
                .Append(line);
            return builder.ToString();
        }
    }
}
