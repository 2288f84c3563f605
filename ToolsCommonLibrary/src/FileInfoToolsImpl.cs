/*
 * Adapts a FileInfo for one path to IFileInfoTools by forwarding stream opens and metadata reads
 * to it; after Close drops the reference, every other member throws a NullReferenceException.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.IO;

    [Obsolete("Please use ToolsMocks.Lib instead.")]
    public class FileInfoToolsImpl : IFileInfoTools
    {
        /// <summary>
        /// Set by the constructor and cleared only by Close. Constructing a FileInfo does not
        /// require the file to exist, so a missing file shows up only when a member is used.
        /// </summary>
        private FileInfo m_fileInfo;

        public FileInfoToolsImpl(string path)
        {
            this.m_fileInfo = new FileInfo(path);
        }

        #region IFileInfo Members

        public FileStream OpenRead()
        {
            return m_fileInfo.OpenRead();
        }

        public StreamReader OpenText()
        {
            return m_fileInfo.OpenText();
        }

        public void Close()
        {
            // FileInfo has no Close method, so just release the reference
            this.m_fileInfo = null;
        }

        public long Length
        {
            get { return this.m_fileInfo.Length; }
        }

        public string Name
        {
            get { return this.m_fileInfo.Name; }
        }

        public string FullName
        {
            get { return this.m_fileInfo.FullName; }
        }

        public string Extension
        {
            get { return this.m_fileInfo.Extension; }
        }

        public DateTime LastWriteTime
        {
            get { return this.m_fileInfo.LastWriteTime; }
        }

        #endregion
    }
}
