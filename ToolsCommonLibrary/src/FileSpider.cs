/*
 * Collects the paths of files that match a search pattern from a directory and all of its
 * subdirectories, going through an IFileSystemTools so the file system can be replaced.
 * SearchForExtension first lists the top directory's own files, then walks each subdirectory depth
 * first, and every match is appended to one shared list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ToolsCommonLibrary
{
    public interface IFileSpider
    {
        List<String> SearchForExtension(String searchPattern);
        String Directory { set; }
    }

    /// <summary>
    /// The true flag makes any use of this class a compile error, not a warning.
    /// </summary>
    [Obsolete("Please use Directory.GetFiles() instead, or mock your file system with IFileSystemTools.DirectoryGetFiles().", true)]
    public class FileSpider : IFileSpider
    {
        /// <summary>
        /// Both search helpers share this list and nothing clears it, so a second search on the
        /// same instance appends to the first results and returns that same list object.
        /// </summary>
        protected List<String> LstFilesFound = new List<String>();
        protected IFileSystemTools _fileSystem = FileSystemToolsImpl.Instance;
        public FileSpider() : this(String.Empty)
        {
        }

        public FileSpider(String directoryToSpider)
            : this(directoryToSpider, FileSystemToolsImpl.Instance)
        {
        }

        public FileSpider(String directoryToSpider, IFileSystemTools newFileSystem)
        {
            _fileSystem = newFileSystem;
            Directory = directoryToSpider;
        }

        private String _directory;
        public String Directory
        {
            protected get { return _directory; }
            set { _directory = value; }
        }

        public List<String> SearchForExtension(String searchPattern)
        {
            if (String.IsNullOrEmpty(Directory))
            {
                throw new ArgumentException("Directory is not set.");
            }

            var sDir = Directory;

            // Both branches list the top directory; the recursive walk is added only when
            // subdirectories exist.
            if (_fileSystem.DirectoryGetDirectories(sDir).Length == 0)
            {
                SingleDirSearch(sDir, searchPattern);
            }
            else
            {
                SingleDirSearch(sDir, searchPattern);
                DirSearch(sDir, searchPattern);
            }

            return LstFilesFound;
        }

        private void DirSearch(String sDir, String searchPattern)
        {
            // One try spans the whole loop, so an error in any subdirectory is written to the
            // console and skips its remaining siblings at that level, while matches already found
            // stay in the list.
            try
            {
                foreach (var dirName in _fileSystem.DirectoryGetDirectories(sDir))
                {
                    // Only this directory's own files are listed here; deeper levels come from the
                    // recursive call that follows.
                    foreach (var fileName in _fileSystem.DirectoryGetFiles(dirName, searchPattern, SearchOption.TopDirectoryOnly))
                    {
                        LstFilesFound.Add(fileName);
                    }
                    DirSearch(dirName, searchPattern);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void SingleDirSearch(String sDir, String searchPattern)
        {
            try
            {
                foreach (var fileName in _fileSystem.DirectoryGetFiles(sDir, searchPattern, SearchOption.TopDirectoryOnly))
                {
                    LstFilesFound.Add(fileName);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
