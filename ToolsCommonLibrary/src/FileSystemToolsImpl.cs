/*
 * Implements the file-system helper interfaces by passing each call straight to System.IO's File,
 * Directory, Path, FileStream and StreamReader, so exceptions from those calls reach the caller
 * unchanged. The class holds no state, so the shared Instance and any new instance behave alike.
 * FileInfo and CreateDirectory return wrapper objects built from the same path, and DirectoryCopy
 * hands its work to SystemOps.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.Text;
    using System.IO;

    [Serializable]
    [Obsolete("Please use ToolsMocks.Lib instead.")]
    public class FileSystemToolsImpl : IFileSystemTools
    {
        /// <summary>
        /// Shared instance for callers that do not create their own.
        /// </summary>
        public static readonly FileSystemToolsImpl Instance = new FileSystemToolsImpl();

        #region IFileHelper Members

        public bool FileExists(string fn)
        {
            return File.Exists(fn);
        }

        public void FileMove(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        public bool DirectoryExists(string fn)
        {
            return Directory.Exists(fn);
        }

        public void DirectoryMove(string sourceDirName, string destDirName)
        {
            Directory.Move(sourceDirName, destDirName);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder already exists.
        /// </summary>
        public IDirectoryInfo CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);

            return new DirectoryInfoToolsImpl(path);
        }

        public void DeleteDirectory(string path)
        {
            // The true flag deletes the folder together with every file and subfolder in it;
            // without it, a folder that is not empty would make the call throw.
            Directory.Delete(path, true);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Lists only the top level of the folder, and each returned path starts with dirPath as
        /// given.
        /// </summary>
        public string[] DirectoryGetFiles(string dirPath)
        {
            return Directory.GetFiles(dirPath);
        }

        public string[] DirectoryGetFiles(string dirPath, string searchPattern, SearchOption opt)
        {
            return Directory.GetFiles(dirPath, searchPattern, opt);
        }

        public string[] DirectoryGetDirectories(string dirPath)
        {
            return Directory.GetDirectories(dirPath);
        }

        public string[] DirectoryGetDirectories(string dirPath, string searchPattern, SearchOption opt)
        {
            return Directory.GetDirectories(dirPath, searchPattern, opt);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        /// <summary>
        /// A StreamReader given no encoding reads UTF-8 unless the file starts with a byte order
        /// mark; the using block closes the file before the text is returned.
        /// </summary>
        public string ReadToEnd(string path)
        {
            using(StreamReader reader = new StreamReader(path))
            {
                return reader.ReadToEnd();
            }
        }

        public string[] ReadAllLines(string path, Encoding encoding)
        {
            return File.ReadAllLines(path, encoding);
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            File.SetAttributes(path, fileAttributes);
        }

        /// <summary>
        /// With overwrite false, an existing destination file makes File.Copy throw an IOException.
        /// </summary>
        public void Copy(string source, string dest, bool overwrite)
        {
            File.Copy(source, dest, overwrite);
        }

        #endregion

        #region IFileInfo Members

        public IFileInfoTools FileInfo(string path)
        {
            return new FileInfoToolsImpl(path);
        }

        #endregion

        #region IFile Members

        /// <summary>
        /// The caller owns the returned stream and must dispose it, as with the reader from
        /// OpenText.
        /// </summary>
        public Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }

        public StreamReader OpenText(string path)
        {
            return new StreamReader(path);
        }

        #endregion

        #region IPath Members

        public string PathCombine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }

        #endregion

        #region IDirectory Members

        /// <summary>
        /// All copying rules live in SystemOps.CopyDirectory; this method forwards overwrite and a
        /// fixed true.
        /// </summary>
        public void DirectoryCopy(string source, string dest, bool overwrite)
        {
            SystemOps.CopyDirectory(source, dest, true, overwrite);
        }
        #endregion
    }
}
