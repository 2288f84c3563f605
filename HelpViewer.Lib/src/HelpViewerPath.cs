using System;
using System.IO;



namespace HelpViewer.Lib
{
    /// <summary>
    /// utility functions to return a relative path off the root url
    /// </summary>
    public class HelpViewerPath
    {
        /// <summary>
        /// Adds File Prefix to Help Root
        /// </summary>
        /// <param name="filePath">File Path to Root</param>
        /// <returns>File path with File Prefix</returns>
        public static string SetFilePath(string filePath)
        {
            // check if file path is empty
            if (string.IsNullOrEmpty(filePath))
                return filePath;
            // check if file path is already contains file prefix
            if (filePath.StartsWith("file://"))
                return filePath;
            // check for UNC file paths
            if (Path.GetDirectoryName(filePath).StartsWith(@"\\"))
            {
                // UNC paths get forward slashes and a file: prefix, so \\host\share\a.htm becomes
                // file://host/share/a.htm. Other paths are prefixed without slash conversion.
                return "file:" + filePath.Replace(@"\", "/");
            }
            // standard filepath
            return "file:///" + filePath;
        }
    }
}
