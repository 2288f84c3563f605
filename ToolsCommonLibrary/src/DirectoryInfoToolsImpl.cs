/*
 * Wraps a DirectoryInfo built from one path behind the IDirectoryInfo interface; the wrapper holds
 * that object but offers no members of its own.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.IO;

    [Obsolete("Please use ToolsMocks.Lib instead.")]
    public class DirectoryInfoToolsImpl : IDirectoryInfo
    {
        #region IDirectoryInfo Members

        DirectoryInfo m_dirInfo;

        public DirectoryInfoToolsImpl(string path)
        {
            this.m_dirInfo = new DirectoryInfo(path);
        }


        #endregion
    }
}
