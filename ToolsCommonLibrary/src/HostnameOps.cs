namespace ToolsCommonLibrary
{
    using System;
    using System.Linq;
    using System.IO;

    public class HostnameOps
    {
        /// <summary>
        /// Example: "build01.corp.local" becomes "build01". Rooted paths such as "\\server.x\share"
        /// are returned unchanged. A null hostname throws.
        /// </summary>
        public static string GetUnqualifiedHostname(string hostname)
        {
            // Remove domain from hostname and get all before first . in server name
            if (hostname.Contains(".") && !Path.IsPathRooted(hostname))
                return hostname.Split('.')[0];
            else
                return hostname;
        }
    }
}
