/*
 * Builds the JavaScript and graphics folder paths from the running executable's directory and
 * exposes them as read-only properties, filled on construction and again on each RefreshSettings
 * call.
 */
using HelpViewer.Lib;
using System;
using System.IO;
using System.Windows.Forms;

namespace NewGenViewerMVC.Models
{
    public class DynamicSettings
    {
        public string JavaScriptRoot { get; private set; }
        public string GraphicsPath { get; private set; }

        public DynamicSettings()
        {
            RefreshSettings();
        }

        public void RefreshSettings()
        {
            string exePath = Path.GetDirectoryName(Application.ExecutablePath);
            JavaScriptRoot = exePath + Path.DirectorySeparatorChar + @"/js";
            // The graphics path ends with a separator and has every backslash turned into a
            // forward slash; both paths then go through HelpViewerPath.SetFilePath.
            GraphicsPath = (exePath + Path.DirectorySeparatorChar + "Graphics" + Path.DirectorySeparatorChar).Replace("\\", "/");
            JavaScriptRoot = HelpViewerPath.SetFilePath(JavaScriptRoot);
            GraphicsPath = HelpViewerPath.SetFilePath(GraphicsPath);
        }
    }
}
