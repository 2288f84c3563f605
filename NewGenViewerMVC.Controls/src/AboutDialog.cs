using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace NewGenViewerMVC.Controls
{
    /// <summary>
    /// Dialog containing information about the application.
    /// </summary>
    public class AboutDialog
    {       
        /// <summary>
        /// Filled only by the constructor and read by Show, so refreshing the text needs a new
        /// instance.
        /// </summary>
        System.Text.StringBuilder msg = new StringBuilder();

        /// <summary>
        /// Consrtructor
        /// </summary>
        public AboutDialog()
        {
            msg.AppendLine(HelpViewerControlStrings.MELMEDEXHelpViewerReigsteredSymbol);
            msg.AppendLine();
            string ver = GetVersion();
            msg.AppendFormat(HelpViewerControlStrings.Version, ver);
            // AppendFormat adds no line break, so each formatted section is followed by two
            // AppendLine calls: one ends the line and one leaves a blank line.
            msg.AppendLine();
            msg.AppendLine();
            DateTime buildDate = GetBuildDate();
            msg.AppendFormat(HelpViewerControlStrings.BuildDate, buildDate.ToLongDateString() + " " + buildDate.ToLongTimeString());
            msg.AppendLine();
            msg.AppendLine();

            msg.AppendLine(GetCopyright() + ". " + HelpViewerControlStrings.Copyright);
            msg.AppendLine();
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        /// <param name="parent"></param>
        public void Show(Window parent)
        {
            MessageBox.Show(parent, msg.ToString(), 
                HelpViewerControlStrings.AboutMELMEDEXHelpViewer,
                MessageBoxType.Information);
        }

        /// <summary>
        /// Build date, read from the linker timestamp of the entry assembly.
        /// </summary>
        /// <returns></returns>
        private DateTime GetBuildDate()
        {
            // This reads the entry assembly's file, not the executing one, so the date belongs to
            // the program that launched and can differ from the assembly whose version is shown.
            string filePath = Assembly.GetEntryAssembly().Location;
            byte[] buffer = new byte[2048];

            Stream stream = null;
            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // Only the first 2048 bytes are read, so the PE header pointer and the timestamp
                // must both fall inside them or the ToInt32 calls below go out of range.
                stream.Read(buffer, 0, 2048);
            }
            finally
            {
                if(stream != null) stream.Close();
            }

            // Offset 60 of the DOS header holds the file offset of the PE signature.
            int peHeaderPointer = BitConverter.ToInt32(buffer, 60);
            // Adding 8 skips the 4-byte signature and the 2-byte machine and section-count fields,
            // landing on the link timestamp in seconds since the Unix epoch.
            int secondsUntil1970 = BitConverter.ToInt32(buffer, peHeaderPointer + 8);

            DateTime buildDate = new DateTime(1970, 1, 1, 0, 0, 0);
            buildDate = buildDate.AddSeconds(secondsUntil1970);
            // Only the whole-hour part of the local UTC offset is added, so a +05:30 zone shifts
            // the time by 5 hours; the offset is taken for the build date itself, so daylight
            // saving at that date applies.
            buildDate = buildDate.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(buildDate).Hours);
            return buildDate;
        }

        /// <summary>
        /// Gets the version number.
        /// </summary>
        /// <returns></returns>
        private string GetVersion()
        {
            string ret = "";

            //get version from the assembly.
            var attributes = Assembly.GetExecutingAssembly()
                                                .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            // The informational version is preferred; the file version is the fallback, and an
            // empty string is returned when neither attribute exists.
            if (attributes != null && attributes.Length > 0)
            {
                ret = (attributes[0] as AssemblyInformationalVersionAttribute).InformationalVersion;
                return ret;
            }

            attributes = Assembly.GetExecutingAssembly()
                                     .GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                ret = (attributes[0] as AssemblyFileVersionAttribute).Version.ToString();
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Get the copyright information.
        /// </summary>
        /// <returns></returns>
        private string GetCopyright()
        {
            //get copyright from the assembly.
            var attributes = Assembly.GetExecutingAssembly()
                                                .GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            // Same lookup pattern as GetVersion, but there is no fallback: without the attribute
            // the result is empty.
            if (attributes != null && attributes.Length > 0)
            {
                return (attributes[0] as AssemblyCopyrightAttribute).Copyright;
            }

            return "";
        }
    }
}
