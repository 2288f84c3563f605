/*
 * Shows and hides a single splash screen shared by the whole process. Show creates the screen on
 * its first call, with an image loaded from a Graphics folder next to the executable, and then
 * routes display through ShowIt. ShowIt moves the call onto the screen's own thread when needed.
 * Hide does nothing until Show has run once.
 */
namespace NewGenViewerMVC.Controls
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Melmedex.UI.Toolkit;
    using Melmedex.Utilities;
    using HelpViewer.ToolkitExtensions;

    public static class SplashControl
    {
        /// <summary>
        /// Whether the splash screen is loaded
        /// </summary>
        private static bool loaded;

        /// <summary>
        /// The ToolKit splash screen
        /// </summary>
        private static Melmedex.UI.Toolkit.SplashScreen splashScreen;

        /// <summary>
        /// Shows the splash screen.
        /// </summary>
        public static void Show()
        {
            // The screen is created only once, and later calls reuse it, so its image, message and
            // size are set only on the first call.
            if (splashScreen == null)
            {
                splashScreen = new Melmedex.UI.Toolkit.SplashScreen();
                // The path is built from the executable's directory, for example
                // C:\App\Graphics\splash.jpg when the executable is in C:\App.
                string imagePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar + "Graphics" + Path.DirectorySeparatorChar + "splash.jpg";
                splashScreen.Image = HelpViewer.ToolkitExtensions.ImageReader.GetImage(imagePath);
                splashScreen.Message = HelpViewerControlStrings.MELMEDEXHelpIsLoading;
                splashScreen.Size = new Melmedex.UI.Toolkit.Drawing.Size(800, 480);
            }
            
            ShowIt();
        }

        /// <summary>
        /// Delegate to ShowIt
        /// </summary>
        private delegate void ShowItHandler();

        /// <summary>
        /// Shows this instance.
        /// </summary>
        private static void ShowIt()
        {
            // When called from another thread, the call is sent back through Invoke to this same
            // method, so on that second pass the else branch runs on the screen's own thread.
            if (splashScreen.InvokeRequired)
            {
                splashScreen.Invoke(new ShowItHandler(ShowIt), null);
            }
            else
            {
                splashScreen.Show();
                splashScreen.Refresh();
            }
        }

        /// <summary>
        /// Hides the splash screen.
        /// </summary>
        public static void Hide()
        {
            // This null check lets Hide be called before any Show without failing.
            if (splashScreen != null)
            {
                splashScreen.Hide();
            }
        }
    }
}
