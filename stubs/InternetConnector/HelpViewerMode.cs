// Stand-in for InternetConnector, a library of the product's maker that cannot be had. Written
// from its callers (007 Program.cs and HelpServerProcessor.cs, 003 WindowView.cs, 004
// SearchResultBrowser.2.cs): whether help goes to the online documentation, and where that is.
using System;
using NewGenViewerMVC.Models.Settings;

namespace InternetConnector
{
    public static class HelpViewerMode
    {
        /// <summary>
        /// The environment variable that holds the online documentation root, for example
        /// https://docs.example/help or file:///opt/inst/commonfiles/help.
        /// </summary>
        public const string DocRootVariable = "MELMEDEX_HELP_DOC_ROOT";

        /// <summary>
        /// True when help is shown on the online documentation site instead of the local viewer:
        /// the useInternet help setting of the version (v261 when none is given).
        /// </summary>
        public static bool IsInternetModeEnabled(string version = null)
        {
            return new HelpLocationSettingsModel(version ?? $"v{AppSettings.Globals.Version}").useInternet;
        }

        /// <summary>
        /// The root address of the online documentation; "" when it is not set.
        /// </summary>
        public static string GetInternetDocRoot(string version)
        {
            return (Environment.GetEnvironmentVariable(DocRootVariable) ?? string.Empty).TrimEnd('/');
        }
    }
}
