/*
 * Loads a toolkit image from a file opened read-only, which other handles may still write to, and
 * closes the file stream afterwards.
 */
using System.IO;

namespace HelpViewer.ToolkitExtensions
{
    public class ImageReader
    {
        public static Melmedex.UI.Toolkit.Image GetImage(string imagePath)
        {
            using (Stream imageStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Melmedex.UI.Toolkit.Image.FromStream(imageStream);
            }
        }
    }
}
