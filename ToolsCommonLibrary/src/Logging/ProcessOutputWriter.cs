/*
 * Writes one of a ProcessOutputReader's captured texts to a file. It appends to an existing file,
 * creates the file otherwise, and lets other handles read and write the file meanwhile.
 */
namespace ToolsCommonLibrary.Logging
{
    using System.Linq;
    using System.IO;

    public class ProcessOutputWriter
    {
        public static void WriteAllMessages(ProcessOutputReader reader, string outputFilePath)
        {
            string messages = reader.AllMessages;
            WriteMessages(outputFilePath, messages);
        }

        public static void WriteStandardError(ProcessOutputReader reader, string outputFilePath)
        {
            string errors = reader.Error;
            WriteMessages(outputFilePath, errors);
        }

        public static void WriteStandardOut(ProcessOutputReader reader, string outputFilePath)
        {
            string output = reader.Output;
            WriteMessages(outputFilePath, output);
        }

        private static void WriteMessages(string outputFilePath, string output)
        {
            StreamWriter writer = null;
            // Append opens an existing file at its end, and OpenOrCreate starts a new file. A
            // missing folder makes either call throw DirectoryNotFoundException.
            if (File.Exists(outputFilePath))
            {
                writer = new StreamWriter(new FileStream(outputFilePath, FileMode.Append, FileAccess.Write,
                                                         FileShare.ReadWrite));
            }
            else
            {
                writer = new StreamWriter(new FileStream(outputFilePath, FileMode.OpenOrCreate, FileAccess.Write,
                                                         FileShare.ReadWrite));
            }
            try
            {
                // The captured text already ends each line with a newline, so WriteLine leaves an
                // empty line after a block that is not empty.
                writer.WriteLine(output);
            }
            finally
            {
                // Disposing the writer also closes the FileStream it wraps.
                writer.Dispose();
            }
        }
    }
}
