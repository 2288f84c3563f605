namespace ToolsCommonLibrary
{
    using System.IO;

    /// <summary>
    /// File-system calls behind an interface, so that callers can be handed another file system
    /// (FileSystemToolsImpl is the real one).
    /// </summary>
    public interface IFileSystemTools
    {
        bool FileExists(string fn);

        bool DirectoryExists(string fn);

        string[] DirectoryGetFiles(string dirPath, string searchPattern, SearchOption opt);

        string[] DirectoryGetDirectories(string dirPath);

        string[] DirectoryGetDirectories(string dirPath, string searchPattern, SearchOption opt);

        Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);
    }
}
