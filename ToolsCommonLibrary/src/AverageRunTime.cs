/*
 * Sums the average run times declared for one test suite, using suite definition files on a
 * network share. getAverageRunTime asks getSuiteFile to locate the product's TestSuiteList.xml,
 * follow the named suite's SETFILE entry, and load that set file. It then adds up the AVG
 * attribute of each TIMEOUT element whose OSTYPE is WINNT. ensureAbsolutePath collapses ".."
 * segments in the set-file path before the file is loaded.
 */
using System;
using System.IO;
using System.Xml;

namespace ToolsCommonLibrary
{
    public class AverageRunTime
    {
        public static int getAverageRunTime(string strApp, string strSet, string version)
        {
            XmlDocument xdoc = new XmlDocument();
            String filename = "";
            int u32Total = 0;
            bool result = getSuiteFile(strApp, strSet, ref xdoc, ref filename, version);
            if (result)
            {
                XmlNodeList timeOutNodes = xdoc.SelectNodes("//TIMEOUT[@OSTYPE=\"WINNT\"]");
                foreach (XmlNode node in timeOutNodes)
                {
                    if (node.Attributes["AVG"] != null)
                    {
                        // The total stays 0 when getSuiteFile fails or no WINNT TIMEOUT has an AVG
                        // attribute. int.Parse throws on AVG text that is not an integer.
                        u32Total += int.Parse(node.Attributes["AVG"].InnerText);
                    }
                }
            }
            return u32Total;
        }

        public static bool getSuiteFile(string strProduct, string strSuite, ref XmlDocument xdoc, ref string filename, string version)
        {
            String path;
            // For version "121" the folder is testsetlib and the version number is not used. Any
            // other version string becomes a "v" + version folder, so "130" gives
            // ...\v130\Products\<product>\suite.
            if (version == "121")
                path = String.Format("\\\\testbench-server.example\\testbench\\testsetlib\\Products\\{1}\\suite", version, strProduct);
            else
                path = String.Format("\\\\testbench-server.example\\testbench\\v{0}\\Products\\{1}\\suite", version, strProduct);
            if (File.Exists(path + "\\TestSuiteList.xml"))
            {
                xdoc = new XmlDocument();
                // This load is outside the try, so a malformed TestSuiteList.xml throws to the
                // caller instead of returning false.
                xdoc.Load(Path.Combine(path, "TestSuiteList.xml"));
                //Get the path to the set file, to extract the timeout value
               
                try
                {
                    // If no TESTSUITE has this NAME, the node is null and reading InnerText
                    // throws. The catch then returns false, with xdoc left holding the suite list
                    // rather than a set file.
                    XmlNode xpathSetfile = xdoc.SelectSingleNode(String.Format("//TESTSUITE[@NAME=\"{0}\"]/SETFILE",
                                         strSuite));
                    // SETFILE text may use forward slashes and the %TB_DIR% placeholder. Once
                    // expanded it is a rooted UNC path, and Path.Combine returns a rooted second
                    // argument unchanged, so the suite folder only prefixes relative entries.
                    String setfile = ensureAbsolutePath(Path.Combine(path, xpathSetfile.InnerText.Replace("/", "\\").Replace("%TB_DIR%", "\\\\testbench-server.example")));

                    xdoc = new XmlDocument();
                    xdoc.Load(setfile);
                    filename = setfile;
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                } 
            }
            return false;
        }

        /// <summary>
        /// Removes each "\.." together with the path segment before it, repeating until none is
        /// left. For example, \\srv\a\b\..\c: "\.." is found at index 9, the backslash before it at
        /// index 7, and the result is \\srv\a\c. A "\.." at index 0 is left alone because the loop
        /// requires a positive index.
        /// </summary>
        public static string ensureAbsolutePath(String strPath)
        {
            int startindex = strPath.IndexOf("\\..");
            char[] str = strPath.ToCharArray();
            while (startindex > 0)
            {
                // Searches backward from the character just before "\..", over startindex - 1
                // characters, so index 0 is never examined.
                int newbeginning = strPath.LastIndexOf("\\", startindex - 1, startindex - 1);
                strPath = strPath.Substring(0, newbeginning) + strPath.Substring(startindex + 3);
                startindex = strPath.IndexOf("\\..");
            }

            return strPath;
        }

    }
}
