/*
 * Base for settings stores that keep a Hashtable of values in a SOAP-serialized file under the
 * user's application-data folder. Each subclass constructor sets fileName and version before
 * calling LoadSettings, because SettingsFileLocation is built from both. Property accessors read
 * and write the Settings table, and SaveSettings writes the whole table back. Static helpers scan
 * the settings folder for version directories whose names start with "v" to list the other
 * versions and find the latest.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Linq;
using System.Collections.Generic;
using ToolsCommonLibrary;


namespace NewGenViewerMVC.Models.Settings
{

    public abstract class SettingsModel
    {

        public static string SettingsDirectoryLocation;

        protected string DefaultSaveDirectory;
        protected Hashtable Settings;
        protected IFileSystemTools FileSystem = FileSystemToolsImpl.Instance;

        /// <summary>
        /// Starts with one element so the first GetAvailableVersions call scans the disk. The
        /// folder is scanned again on each call while scans find versions, but once a scan finds
        /// none, the empty array is kept and returned without scanning.
        /// </summary>
        private static string[] availableVersions = new string[] { "" };

        protected string fileName;
        protected string version;

        static SettingsModel()
        {
            SettingsDirectoryLocation = $"{ApplicationDataPath}{Path.DirectorySeparatorChar}Melmedex";
        }

        public SettingsModel()
        {
            this.Settings = new Hashtable();
        }

        protected string SettingsFileLocation
        {
            get
            {
                // Resolves to the settings root, then the version folder, then a fixed subfolder,
                // then the file name; version and fileName must be set first or the path lacks
                // those parts.
                return SettingsDirectoryLocation + Path.DirectorySeparatorChar + version + Path.DirectorySeparatorChar + "anshelp" + Path.DirectorySeparatorChar + fileName;
            }
        }

        private static string ApplicationDataPath
        {
            get
            {
                string aplDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!Directory.Exists(aplDataPath))
                {
                    Directory.CreateDirectory(aplDataPath);
                }
                return $"{aplDataPath}{Path.DirectorySeparatorChar}";
            }
        }

        public static string[] GetAvailableVersions(string currentVersion, IFileSystemTools fileSystem = null)
        {
            if(fileSystem == null)
            {
                fileSystem = FileSystemToolsImpl.Instance;
            }

            if (availableVersions != null && availableVersions.Length != 0)
            {
                // Only the name after the last separator is compared. For example, with folders
                // v231, v232 and logs and a current version of v232, the result is just v231.
                string[] allDirectories = fileSystem.DirectoryGetDirectories(SettingsDirectoryLocation, "*", SearchOption.TopDirectoryOnly);

                List<string> allVersionDirectories = new List<string>();

                //Get only the directories that start with "v" and don't add if it's the current version
                allVersionDirectories = allDirectories.Where(directory => directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1).StartsWith("v"))
                    .Select(directory => (directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1))).ToList();

                if(allVersionDirectories.Contains(currentVersion))
                {
                    allVersionDirectories.Remove(currentVersion);
                }

                availableVersions = allVersionDirectories.ToArray();
            }
            return availableVersions;
        }

        public static string GetLatestVersion(string currentVersion)
        {
            int latestVersion = 0;

            foreach(string av in GetAvailableVersions(currentVersion))
            {
                int versionAsInt = 0;
                if(av.StartsWith("v"))
                {
                    // Names whose text after "v" is not an integer parse as zero and are skipped.
                    // For v231 and v222 the result is "v231", and with no valid names it is "v0".
                    int.TryParse(av.Substring(1), out versionAsInt);
                }
                if(versionAsInt != 0)
                {
                    if(versionAsInt > latestVersion)
                    {
                        latestVersion = versionAsInt;
                    }
                }
            }
            return $"v{latestVersion.ToString()}";
        }

        protected bool LoadSettings()
        {
            if(!FileSystem.FileExists(SettingsFileLocation))
            {
                this.Settings = new Hashtable();
                return false;
            }

            Stream stream = File.OpenRead(SettingsFileLocation);

            // An empty file is deleted and treated like a missing one, so the method returns
            // false.
            if(stream.Length == 0)
            {
                this.Settings = new Hashtable();
                stream.Close();
                File.Delete(SettingsFileLocation);
                return false;
            }

            try
            {
                SoapFormatter soapFormatter = new SoapFormatter();
                this.Settings = (Hashtable)soapFormatter.Deserialize(stream);
            }
            catch (Exception)
            {
                // A file that cannot be deserialized leaves an empty table, and the method still
                // returns true.
                this.Settings = new Hashtable();
            }
            finally
            {
                stream.Close();
            }
            return true;
        }

        public virtual bool SaveSettings()
        {
            try
            {
                // Creates the folder chain if needed and then overwrites the file with the whole
                // table; any exception gives false instead of propagating.
                Directory.CreateDirectory(Directory.GetParent(SettingsFileLocation).FullName);
                FileStream stream = File.Create(SettingsFileLocation);
                SoapFormatter soapFormatter = new SoapFormatter();
                soapFormatter.Serialize(stream, Settings);
                stream.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
