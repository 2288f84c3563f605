namespace HelpViewer.Lib
{
    public class HelpViewerPath
    {
        /// <summary>
        /// This will set the file path to the format needed by the Help Viewer.
        /// </summary>
        /// <param name="filePath">FilePath to be formatted</param>
        /// <returns></returns>
        public static string SetFilePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return filePath;
            if (filePath.StartsWith("file://")) return filePath;
            // A UNC directory already starts with "\\", so it needs only two slashes. A local path
            // gets three.
            if (System.IO.Path.GetDirectoryName(filePath).StartsWith("\\\\")) return "file://" + filePath;

            return "file:///" + filePath;
        }
    }
}
