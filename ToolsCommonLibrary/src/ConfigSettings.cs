/*
 * Keeps per-application user settings in a Hashtable, which it loads from and saves to a
 * SOAP-serialized settings.xml in the user's application data folder. The constructor stores the
 * application name, detects Unix and loads the cache. Each property reads its key from the map and
 * falls back to a default when the key is missing, and for some properties also when it is empty.
 * Setters change only the in-memory map; nothing reaches disk until WriteSettingsToCache
 * overwrites the file with the whole map.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml;

namespace ToolsCommonLibrary
{
	public class ConfigSettings
	{
		private string m_sCacheFilePath;
		private string m_Application;
        private bool m_isUnix;
        /// <summary>
        /// Supplies the email and full-name fallbacks from the OS user name; the results are not
        /// stored in the map.
        /// </summary>
        private UserFinder userFinder = new UserFinder();

		public ConfigSettings(string Application)
		{
			m_Application = Application;
            m_isUnix = SystemOps.IsUnix();
			// Loading sets m_sCacheFilePath, which ConfigFilePath, ClearSettingsCache and
			// WriteSettingsToCache rely on, and replaces settingsMap.
			LoadSettingsFromCache();
		}

		/// <summary>
		/// Returns the full path of the application settings file, including the file name.
		/// </summary>
		public string ConfigFilePath
		{
			get
			{
				return m_sCacheFilePath;
			}
		}

		public string ApplicationDataPath
		{
			get
			{
                //System.Windows.Forms.Application.UserAppDataPath directory has version number in it, so it loses settings if the version upgrades
                string path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                // For application "Foo" this gives "<AppData>/Foo"; every read of this property
                // creates the folder if it is absent.
                path = path + Path.DirectorySeparatorChar + m_Application;
                if( ! Directory.Exists( path ) )
                {
                    Directory.CreateDirectory( path );
                }
                return path;
			}
		}

		public string Application
		{
			get
			{
				return m_Application;
			}
		}

		public string DiffApplicationPath
		{
			get
			{
				object data = settingsMap["DiffApplicationPath"];
				// A missing or empty value falls back to the fixed KDiff3 path only on non-Unix
				// systems when that file exists; otherwise the result is null.
				if (data == null || (string) data == "")
				{
                    if( !m_isUnix )
                    { 
                        if (File.Exists(@"C:\Program Files\KDiff3\kdiff3.exe"))
                            return @"C:\Program Files\KDiff3\kdiff3.exe";
                    }
					return null;
				}
				else
					return (string) data;
			}
			set
			{
				settingsMap["DiffApplicationPath"] = value;
			}
		}

		public string WorkingDirectory
		{
			get
			{
				object data = settingsMap["WorkingDirectory"];
				// Only a missing key falls back to the temp path; a stored empty string is
				// returned unchanged.
				if ( null != data )
					return (string) data;
				else
					return Path.GetTempPath();
			}
			set
			{
				settingsMap["WorkingDirectory"] = value;
			}
		}

		public bool CVSSupport
		{
			get
			{
				object data = settingsMap["CVSSupport"];
				// A missing key means enabled; a non-bool value stored under this key makes the
				// cast throw InvalidCastException.
				if (null != data)
					return (bool) data;
				else
					return true;
			}
			set
			{
				settingsMap["CVSSupport"] = value;
			}
		}

		public bool SVNSupport
		{
			get
			{
				object data = settingsMap["SVNSupport"];
				if (null != data)
					return (bool) data;
				else
					return true;
			}
			set
			{
				settingsMap["SVNSupport"] = value;
			}
		}

		public string EmailAddress
		{
			get
			{
				object data = settingsMap["EmailAddress"];
				if (null == data || (string) data == "")
				{
                    return userFinder.GetEmailFromUserName(Environment.UserName);
				}
				else
					return (string) data;
			}
			set
			{
				settingsMap["EmailAddress"] = value;
			}
		}

		public string Username
		{
			get
			{
				object data = settingsMap["Username"];
				// Both the stored value and the fallback are lowercased, and the setter lowercases
				// too, so setting null throws NullReferenceException.
				if (data == null || (string) data == "")
					if (Environment.UserName != null)
						return Environment.UserName.ToLower();
					else
						return "";
				else
					return ((string)data).ToLower();
			}
			set
			{
				settingsMap["Username"] = value.ToLower();
			}
		}

		public string FullName
		{
			get
			{
				object data = settingsMap["FullName"];
				if (data == null || (string) data == "")
				{
                    return userFinder.GetFullNameFromUserName(Environment.UserName);
				}
				else
					return (string) data;
			}
			set
			{
				settingsMap["FullName"] = value;
			}
		}

		public string Domain
		{
			get
			{
				object data = settingsMap["Domain"];
				if (null != data && ((string) data != ""))
				{
					return (string)data;
				}
				else
					return "EXAMPLEDOMAIN";
			}
			set
			{
				settingsMap["Domain"] = value;
			}
		}

		public string AccountName
		{
			get
			{
				return FullName + " (" + Domain + @"\" + Username + @")";
			}
		}

		public string DomainUsername
		{
			get
			{
				return Domain + @"\" + Username;
			}
		}

		public string SVNPath
		{
			get
			{
				object data = settingsMap["SVNPath"];
				if (null == data || (string) data == "")
					return "";
				else
					return (string) data;
			}
			set
			{
				settingsMap["SVNPath"] = value;
			}
		}

		public string SVNServer
		{
			get
			{
				object data = settingsMap["SVNServer"];
				if (null != data)
					return (string) data;
				else
					return "";
			}
			set
			{
				settingsMap["SVNServer"] = value;
			}
		}

		public bool SVNStoreAuthData
		{
			get
			{
				// The key is "StoreAuthData", not the property name, so existing settings files
				// depend on that spelling.
				object data = settingsMap["StoreAuthData"];
				if( null != data )
					return (bool)data;
				else
					return true;
			}
			set
			{
				settingsMap["StoreAuthData"] = value;
			}
		}

		public string SVNSandboxDirectory
		{
			get
			{
				object data = settingsMap["SVNSandboxDirectory"];
				if (null != data)
					return (string) data;
				else
					return Path.GetTempPath();
			}
			set
			{
				settingsMap["SVNSandboxDirectory"] = value;
			}
		}

		public bool LogFileEnabled
		{
			get
			{
				object data = settingsMap["LogFileEnabled"];
				if( null != data )
					return (bool) data;
				else
					return true;
			}
			set
			{
				settingsMap["LogFileEnabled"] = value;
			}
		}

		public string LogPath
		{
			get
			{
				// With WorkingDirectory "/tmp/" and application "Foo", this gives
				// "/tmp/Foo/output.log"; the folder is not created here.
				if( string.IsNullOrEmpty( m_Application ) )
				{
					return Path.Combine( WorkingDirectory, "output.log" );
				}
				else
					return Path.Combine( Path.Combine( WorkingDirectory, m_Application ), "output.log" );
			}
		}

        public void ClearSettingsCache()
        {
			if (File.Exists(m_sCacheFilePath))
				File.Delete(m_sCacheFilePath);
        }

		public bool LoadSettingsFromCache()
		{
			// The path is rebuilt on each load, and reading ApplicationDataPath creates the folder
			// first.
			m_sCacheFilePath = ApplicationDataPath + Path.DirectorySeparatorChar + "settings.xml";
			if (File.Exists(m_sCacheFilePath))
			{
				FileStream fileStream;
				fileStream = File.OpenRead(m_sCacheFilePath);

				// An empty file is treated as having no settings: it is deleted, the map is reset
				// and the method returns false.
				if (fileStream.Length == 0)
				{
					settingsMap = new Hashtable();
					fileStream.Close();
					File.Delete(m_sCacheFilePath);
					return false;
				}

                // Malformed XML leaves an empty map but still returns true; other exceptions
                // propagate after the stream is closed.
                try
                {
				    SoapFormatter soapFormatter = new SoapFormatter();

				    settingsMap = (Hashtable) soapFormatter.Deserialize(fileStream);
                }
                catch( XmlException )
                {
                    settingsMap = new Hashtable();
                }
                finally
				{
					fileStream.Close();
                }
				return true;
			}
			else
			{
				settingsMap = new Hashtable();
				return false;
			}
		}

		public bool WriteSettingsToCache()
		{

			FileStream fileStream; 
			// File.Create truncates any existing file, so the serialized map replaces the previous
			// contents entirely.
			fileStream = File.Create(m_sCacheFilePath);

			SoapFormatter soapFormatter = new SoapFormatter();
			
			soapFormatter.Serialize(fileStream, settingsMap);
			fileStream.Close();
			return true;
		}

		public void SetString(string varName, string varValue)
		{
			settingsMap[varName] = varValue;
		}

		public string GetString(string varName)
		{
			object data = settingsMap[varName];
			// The cast throws InvalidCastException if the key holds a non-string, such as the bool
			// stored under "CVSSupport".
			if (data != null)
				return (string) data;
			else
				return null;
		}

		public void RemoveString(string varName)
		{
			if (settingsMap.Contains(varName))
				settingsMap.Remove(varName);
		}
		/// <summary>
		/// This initializer runs before the constructor body, and LoadSettingsFromCache then
		/// replaces the map.
		/// </summary>
		protected Hashtable settingsMap = new Hashtable();
	}
}
