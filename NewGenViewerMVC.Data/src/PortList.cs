using System;
using System.Collections.Generic;
using System.IO;
using ToolsCommonLibrary;

namespace NewGenViewerMVC.Data
{
	/// <summary>
	/// Manages a single application's port list file <Windows>%APPDATA%\Ansys\v{version}\anshelp\port.list</Windows>
  /// <Unix>~/.melmedex/v{version}/anshelp/port.list</Unix>
  /// </summary>
  public class PortList
	{
		string portFileName;

		/// <summary>
		/// Constructs the port list manager for a versioned port list
		/// </summary>
		/// <param name="version">The version number of the port list</param>
		public PortList(string version)
		{
			// The folder for the application is created here, but the versioned subfolders only
			// when a port is first added.
			portFileName = GetAppData("Melmedex") + Path.DirectorySeparatorChar + "v" + version + Path.DirectorySeparatorChar + "anshelp" + Path.DirectorySeparatorChar + "port.list";
		}

		/// <summary>
		/// Adds a port to the port list
		/// </summary>
		/// <param name="port">The port number</param>
		/// <param name="serverID">The server process ID</param>
		public void AddPort(int port, string serverID)
		{
			if (!FileExists)
				CreateDirectory();
			using (StreamWriter sw = new StreamWriter(portFileName, true))
			{
				// Each line has the form "port: serverID", which FindPort and ListPorts parse
				// back.
				sw.WriteLine(port + ": " + serverID);
				sw.Flush();
			}
		}

		/// <summary>
		/// Removes a port from the port list
		/// </summary>
		/// <param name="port">The port number</param>
		public void RemovePort(int port)
		{
			if (!FileExists)
				return;
			List<string> list = new List<string>();
			using (StreamReader sr = new StreamReader(portFileName))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// The colon stops port 80 from also removing lines for port 8080.
					if (!line.StartsWith(port + ":"))
						list.Add(line);
				}
			}
			// The whole file is rewritten without the removed lines, so concurrent writers can
			// lose entries.
			using (StreamWriter sw = new StreamWriter(portFileName, false))
			{
				foreach (string line in list)
					sw.WriteLine(line);
			}
		}

		/// <summary>
		/// Finds all the ports a server had used
		/// </summary>
		/// <param name="serverID">The server to look for</param>
		/// <returns>A list of ports the server has been using</returns>
		public IEnumerable<int> FindPort(string serverID)
		{
			if (!FileExists)
				yield break;
			using (StreamReader sr = new StreamReader(portFileName))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					if (line.EndsWith(": " + serverID))
					{
						// Parsing throws if a line ending with this server ID starts with
						// something other than a number.
						int port = int.Parse(line.Split(':')[0]);
						yield return port;
					}
				}
			}
		}

		/// <summary>
		/// Lists all the ports and their servers
		/// </summary>
		/// <returns>An enumeration of port/pid pairs</returns>
		public IEnumerable<KeyValuePair<int, string>> ListPorts()
		{
			// Like the other readers this yields nothing when the file does not exist.
			if (!FileExists)
				yield break;
			using (StreamReader sr = new StreamReader(portFileName))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					string[] parts = line.Split(':');
					// The value keeps the leading space written by AddPort.
					if ((parts.Length == 2) && int.TryParse(parts[0], out int port))
						yield return new KeyValuePair<int, string>(port, parts[1]);
				}
			}
		}

		private bool FileExists
		{
			get { return File.Exists(portFileName); }
		}


    
    static string GetAppData(string application)
    {
      string s;
      if (SystemOps.IsUnix())
      {
				// On Unix the folder is a hidden, lower-case directory under HOME.
				s = Environment.GetEnvironmentVariable("HOME") + Path.DirectorySeparatorChar + "." + application.ToLower();
      }
      else
      {
				s = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar  + application;
			}
			if (!Directory.Exists(s))
        Directory.CreateDirectory(s);
      return s;
    }

    void CreateDirectory()
		{
			if (FileExists)
				return;
			string pa=Path.GetDirectoryName(portFileName);
			if (pa == null)
				return;
			if (!Directory.Exists(pa))
				Directory.CreateDirectory(pa);
		}
	}
	
}
