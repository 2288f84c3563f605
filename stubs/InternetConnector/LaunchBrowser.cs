// Stand-in for InternetConnector, a library of the product's maker that cannot be had. Written
// from its callers (007 Program.cs and HelpServerProcessor.cs, 003 WindowView.cs, 004
// SearchResultBrowser.2.cs): online addresses of help pages, opened in the system's browser.
using System;
using System.Diagnostics;

namespace InternetConnector
{
    public class LaunchBrowser
    {
        /// <summary>
        /// The online address of a help page, laid out as the local help is:
        /// &lt;root&gt;/&lt;language&gt;/help/&lt;relPath&gt;, or the root itself when relPath is empty.
        /// With launch set the address is also opened in the browser.
        /// </summary>
        public static string GetURL(string version, string relPath, bool launch, string language)
        {
            string root = HelpViewerMode.GetInternetDocRoot(version);
            string url = string.IsNullOrEmpty(relPath) ? root : $"{root}/{language}/help/{relPath.Replace('\\', '/')}";
            if (launch) Open(url);
            return url;
        }

        /// <summary>
        /// Opens the online page of relPath (the root when empty) in the current language.
        /// Returns "" when the browser was started, otherwise the error text.
        /// </summary>
        public static string OpenURL(string version, string relPath)
        {
            if (string.IsNullOrEmpty(HelpViewerMode.GetInternetDocRoot(version)))
                return $"The online documentation root is not set ({HelpViewerMode.DocRootVariable}).";
            try
            {
                GetURL(version, relPath, true, AppSettings.Globals.getCurrentLanguageCode());
                return string.Empty;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        static void Open(string url)
        {
            // As the viewer's feedback link: xdg-open on Unix, the shell elsewhere.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = "";
                p.StartInfo.FileName = "xdg-open";
                p.StartInfo.Arguments = "\"" + url + "\"";
                p.Start();
            }
            else
            {
                Process.Start(url);
            }
        }
    }
}
