namespace ToolsCommonLibrary
{
    using System;
    using System.IO;

    /// <summary>
    /// What FileSystemToolsImpl.FileInfo hands out about one file (FileInfoToolsImpl).
    /// </summary>
    public interface IFileInfoTools
    {
        FileStream OpenRead();

        StreamReader OpenText();

        void Close();

        long Length { get; }

        string Name { get; }

        string FullName { get; }

        string Extension { get; }

        DateTime LastWriteTime { get; }
    }
}
