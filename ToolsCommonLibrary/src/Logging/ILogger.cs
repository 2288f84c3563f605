namespace ToolsCommonLibrary.Logging
{
    /// <summary>
    /// A log that takes one line at a time (Logger, FileSafeLogger).
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string line);
    }
}
