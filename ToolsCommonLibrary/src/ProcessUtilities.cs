using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.IO;

namespace ToolsCommonLibrary
{
	/// <summary>
	/// Contains information about a process.
	/// </summary>
	public class ProcessInfo : IEquatable<ProcessInfo>
	{
		private string processName;
		/// <summary>
		/// MinValue doubles as "never read"; StartTimeHasBeenInitialized is what tells a real value
		/// apart, because the setter flips it even when MinValue is assigned.
		/// </summary>
		private DateTime _startTime = DateTime.MinValue;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ProcessInfo()
		{
			Message = string.Empty;
			// int.MinValue marks an unknown parent, since 0 can itself be a real process id on
			// Windows.
			PPID = int.MinValue;
		}

		/// <summary>
		/// Reads information about an existing process into
		/// a ProcessInfo object.
		/// </summary>
		/// <param name="newProcess"></param>
		public ProcessInfo(Process newProcess)
		{
			if (null != newProcess)
			{
				// Each property is read in its own try so that one failing read (exited process,
				// access denied) leaves the others filled in rather than losing the whole record.
				try { this.PID = newProcess.Id; }
				catch (Exception) { }
				try { this.ProcessName = newProcess.ProcessName; }
				catch (Exception) { }
				try { this.StartTime = newProcess.StartTime; }
				catch (Exception) { }
				try
				{
					// StartInfo only holds values for processes started through this Process
					// object; for processes found by enumeration these usually come back empty.
					this.FileName = newProcess.StartInfo.FileName;
					this.Arguments = newProcess.StartInfo.Arguments;
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Returns the run arguments for the created instance.
		/// </summary>
		public string Arguments { get; protected set; }
		/// <summary>
		/// Returns the file name for the created instance.
		/// </summary>
		public string FileName { get; protected set; }
		/// <summary>
		/// Returns the owner of the process.
		/// </summary>
		public string Owner { get; set; }
		/// <summary>
		/// A helper string value one can use to notify the user of certain events.
		/// </summary>
		public string Message { get; set; }
		/// <summary>
		/// Returns the current Process ID.
		/// </summary>
		public int PID { get; set; }
		/// <summary>
		/// Returns the known Parent Process ID (if any).
		/// </summary>
		public int PPID { get; set; }
		/// <summary>
		/// Returns the ProcessName with Path and File
		/// keywords removed for quick reading.
		/// </summary>
		public string ProcessName
		{
			get { return this.processName; }
			set
			{
				this.ProcessNameTrue = value;
				// The full name is kept in ProcessNameTrue and the short form derived from it. For
				// example, "C:/bin/Debug/ProcessID.exe" gives "ProcessID", and null stays null.
				this.processName = ShortenProcessName(this.ProcessNameTrue);
			}
		}
		/// <summary>
		/// Returns the fully qualified ProcessName as it
		/// was provided.
		/// </summary>
		public string ProcessNameTrue { get; private set; }
		/// <summary>
		/// Returns the time that the process started, as
		/// known to the System.Diagnostic.Process Class.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return this._startTime;
			}
			set
			{
				this._startTime = value;
				this.StartTimeHasBeenInitialized = true;
			}
		}
		/// <summary>
		/// Returns TRUE if the StartTime property value has previously
		/// been initialized.
		/// </summary>
		public bool StartTimeHasBeenInitialized { get; private set; }

		/// <summary>
		/// Obtains the file name without the extention. Typically used
		/// to shorten process names for quick reading.
		/// </summary>
		/// <param name="processNameFull">
		/// Should be a value like "C:/bin/Debug/ProcessID.exe"
		/// which would translate to a result of "ProcessID"
		/// </param>
		/// <returns></returns>
		public static string ShortenProcessName(string processNameFull)
		{
			return System.IO.Path.GetFileNameWithoutExtension(processNameFull);
		}

		/// <summary>
		/// Performs an equality comparison of a Provided ProcessInfo object with the current instance of ProcessInfo.
		/// </summary>
		/// <param name="other">The ojbect provided to validate</param>
		/// <returns>True if they are equal and false if they are not equal</returns>
		public bool Equals(ProcessInfo other)
		{
			// If this instance's ProcessName is null, this throws NullReferenceException instead
			// of returning false. Equals(object) and GetHashCode are not overridden, so
			// dictionaries and sets still compare by reference.
			return other != null
				 && this.ProcessName.Equals(other.ProcessName)
				 && this.PID.Equals(other.PID)
				 && this.StartTime.Equals(other.StartTime);
		}
	}

	/// <summary>
	/// A Static Class of convinence methods to help with
	/// System Operations like killing running processes.
	/// </summary>
	public class ProcessUtilities
	{
		public static string spacing = "\t";
		/// <summary>
		/// Nothing in this class reads this limit; recursion depth in GetProcessAndChildren is
		/// bounded only by the real tree.
		/// </summary>
		public static int DEPTH_LIMIT = 100;

		/// <summary>
		/// Returns a list of all objects of type ProcessInfo for all current
		/// running processes on the system.
		/// </summary>
		/// <returns></returns>
		public static Dictionary<int, ProcessInfo> RefreshSystemProcesses()
		{
			Dictionary<int, ProcessInfo> SystemProcesses = new Dictionary<int, ProcessInfo>();
			Process[] processes = null;
			try
			{
				processes = Process.GetProcesses();
			}
			catch (Exception ex) {
				Console.WriteLine("RefreshSystemProcesses Exception was handled during GetProcesses(): {0}", ex.Message);
				// If enumeration fails, the caller gets an empty dictionary instead of an
				// exception.
				return SystemProcesses;
			}
			foreach (Process proc in processes)
			{
				try
				{
					// Entries with id 0 or below are skipped; on Windows the System Idle Process
					// reports id 0.
					if (proc.Id <= 0)
					{
						try
						{
							proc.Close();
							proc.Dispose();
						}
						catch (Exception ex) { Console.WriteLine("RefreshSystemProcess Dispose Threw Exception: " + ex.Message); }
						continue;
					}
					ProcessInfo pi = new ProcessInfo(proc);
					// Add throws ArgumentException on a duplicate PID, and the catch below
					// swallows it, so the first entry seen wins.
					SystemProcesses.Add(pi.PID, pi);
				}
				catch (ArgumentException)
				{
					// Process for whatever reason has exited.
				}
				catch (InvalidOperationException)
				{
					// An Invalid Process,do not handle exception
				}
				catch (Exception ex)
				{
					Console.WriteLine("RefreshSystemProcesses Exception was handled: {0}", ex.Message);
				}
				finally
				{
					// Every Process handle is released here whether it was kept, skipped or
					// failed. The early Close in the skip branch above means this is a second
					// Close on that handle.
					try
					{
						proc.Close();
						proc.Dispose();
					}
					catch (Exception ex) { Console.WriteLine("RefreshSystemProcess Dispose Threw Exception: " + ex.Message); }
				}
			} // End foreach
			return SystemProcesses;
		}

		private static Dictionary<int, string> GetChildProcessesUnix(int parentProcessId, List<string> noKillProcessNames)
		{
			Dictionary<int, string> processInfoList = new Dictionary<int, string>();

			List<string> childProcStrings = new List<string>();
			using (Process CmdProcessWrapper = new Process())
			{
				CmdProcessWrapper.StartInfo.FileName = "pgrep";
				// pgrep -l prints one "pid name" line for each direct child of the given pid;
				// deeper descendants come from the recursion below.
				CmdProcessWrapper.StartInfo.Arguments = string.Format("-l -P {0}", parentProcessId);
				CmdProcessWrapper.StartInfo.UseShellExecute = false;
				CmdProcessWrapper.StartInfo.RedirectStandardOutput = true;
				CmdProcessWrapper.Start();
				// Waiting for exit before reading redirected output can block if pgrep fills the
				// pipe buffer; only large child lists are at risk.
				CmdProcessWrapper.WaitForExit();
				string line;
				while (!CmdProcessWrapper.StandardOutput.EndOfStream)
				{
					line = CmdProcessWrapper.StandardOutput.ReadLine();
					if( !string.IsNullOrEmpty(line.Trim()) )
						childProcStrings.Add(line.Trim());
				}
				CmdProcessWrapper.Close();
				CmdProcessWrapper.Dispose();
			}

			List<int> recursiveCheck = new List<int>();
			foreach (string procStr in childProcStrings)
			{
				string[] elements = procStr.Split();
				if (elements.Length < 2) continue;

				// Convert.ToInt32 throws FormatException on a non-numeric first field, and nothing
				// here catches it.
				int procId = Convert.ToInt32(elements[0]);
				string procName = Path.GetFileNameWithoutExtension(elements[1]);
				Process proc = null;
				try
				{
					proc = Process.GetProcessById(procId);
					// The name from pgrep is replaced with the .NET ProcessName, so
					// noKillProcessNames must hold names in that form. A child that has already
					// exited is dropped by the continue.
					procName = proc.ProcessName;
				}
				catch { continue; }
				finally
				{
					if (proc != null)
					{
						proc.Close();
						proc.Dispose();
					}
				}
				// recursiveCheck only guards against the same pid appearing twice among this
				// call's direct children; it is not shared across recursion levels.
				if (!recursiveCheck.Contains(procId) && !noKillProcessNames.Contains(procName))
				{
					recursiveCheck.Add(procId);
					// Descendants are added before their parent, so the dictionary holds
					// grandchildren ahead of children. An excluded name also stops the walk below
					// it.
					Dictionary<int, string> childProcesses = GetChildProcessesUnix(procId, noKillProcessNames);
					foreach (KeyValuePair<int, string> item in childProcesses)
						if (!processInfoList.ContainsKey(item.Key))
							processInfoList.Add(item.Key, item.Value);

					// Any duplicate pid keeps its first name.
					if (!processInfoList.ContainsKey(procId))
						processInfoList.Add(procId, procName);
				}
			}

			return processInfoList;
		}

		/// <summary>
		/// Returns all running and child process ids associated with the specified parent Process Id to this method call.
		/// This operation can take quite some time and should probably be done ASYNCHRONOUSLY!!!
		/// </summary>
		/// <param name="parentProcessId">The process Id of the parent process</param>
		/// <returns>A dictionary of the process ids and process names.</returns>
		public static Dictionary<int, string> GetChildProcesses(int parentProcessId, List<string> noKillProcessNames = null)
		{
			if (noKillProcessNames == null) noKillProcessNames = new List<string>();
			// Unix walks the tree through pgrep; Windows queries WMI. Both leave out
			// parentProcessId itself.
			if (SystemOps.IsUnix())
				return GetChildProcessesUnix(parentProcessId, noKillProcessNames);
			return GetChildProcessesWindows(parentProcessId, noKillProcessNames);
		}

		private static Dictionary<int, string> GetChildProcessesWindows(int parentProcessId, List<string> noKillProcessNames)
		{
			Dictionary<int, string> processInfoList = new Dictionary<int, string>();

			int thisProcessId;
			// GetProcessAndChildren returns descendants depth-first with each pid placed after its
			// own children, and the root last.
			int[] childPids = GetProcessAndChildren(parentProcessId);
			for (int i = 0; i < childPids.Length; i++)
			{
				thisProcessId = childPids[i];

				// The root is skipped here because KillProcessTree kills it separately and last.
				if (thisProcessId.Equals(parentProcessId))
					continue;

				try
				{
					using (Process proc = Process.GetProcessById(thisProcessId))
					{
						if (noKillProcessNames.Contains(proc.ProcessName))
						{
							// continue skips only this entry; later pids in the list are still
							// considered.
							continue;
						}
						else if (!processInfoList.ContainsKey(thisProcessId))
							processInfoList.Add(thisProcessId, proc.ProcessName);
					}
				}
				catch (Exception) { } // Could not find process due to permissions or something
			}

			return processInfoList;
		}

		/// <summary>
		/// Returns the process ID and all of its children processes in an int[] array.
		/// </summary>
		/// <param name="pid">Process ID for the process you wish to obatin a list of all known child processes for.</param>
		/// <returns>Returns an int[] list of all child processes for this process, including the ID provided.</returns>
		public static int[] GetProcessAndChildren(int pid) { return GetProcessAndChildren(pid, ""); }
		/// <summary>
		/// Returns the process ID and all of its children processes in an int[] array.
		/// </summary>
		/// <param name="pid">Process ID for the process you wish to obatin a list of all known child processes for.</param>
		/// <param name="indent">Used Internally, do not provide a value</param>
		/// <returns>Returns an int[] list of all child processes for this process, including the ID provided.</returns>
		public static int[] GetProcessAndChildren(int pid, string indent)
		{
			List<int> children = new List<int>();
			try
			{
				// *** Obtain init list of child processes (which may be a subset of all child procs) ***
				string cmd = string.Format("Select * From Win32_Process Where ParentProcessID={0}", pid);
				using (ManagementObjectSearcher mosChildSearcher = new ManagementObjectSearcher(cmd))
				{
					using (ManagementObjectCollection moc = mosChildSearcher.Get())
					{
						// indent is only passed down and never printed; it tracks depth for
						// debugging.
						indent += "\t";
						foreach (ManagementObject mo in moc)
							children.AddRange(GetProcessAndChildren(Convert.ToInt32(mo["ProcessID"]), indent));
					}
				}
				// Previous call got the subset of procs, now add pid as the last element.
				children.Add(pid);
			}
			catch (ManagementException e)
			{
				// On a WMI failure, this level returns whatever was collected before the failure,
				// without its own pid.
				Console.WriteLine("$$$$$$$ ERROR $$$$$$$ GetProcessAndChildren({0}): {1}", pid, e.Message);
			}
			return children.ToArray();
		}

		/// <summary>
		/// Kills a running process and returns all known information
		/// about it in the form of a ProcessInfo. The process is only killed
		/// when its name matches the provided process name, since the
		/// operating system can (and does) recycle process id numbers.
		/// </summary>
		/// <param name="processId">The system process ID for the target process you wish to kill</param>
		/// <param name="processName">The process name for the target process you wish to kill.</param>
		public static ProcessInfo KillProcess(int processId, string processName)
		{
			Process tmp = null;
			ProcessInfo pinfo = new ProcessInfo();
			pinfo.PID = processId;
			pinfo.ProcessName = processName;

			try
			{
				tmp = Process.GetProcessById(processId);
				// The name check guards against pid reuse. An empty or null name never kills
				// anything and falls through to the message branch.
				if (String.IsNullOrEmpty(processName) == false && tmp.ProcessName == processName)
					tmp.Kill();
				else
					pinfo.Message = string.Format("Found an other process with the same ID({0}) but the ProcessName({1}) was different.", tmp.Id, tmp.ProcessName);
			}
			catch (ArgumentException)
			{
				// Returns null when the pid does not exist or the process has exited. Callers must
				// check for null; KillProcessTree skips these entries.
				return null;
			}
			catch (InvalidOperationException)
			{
				return null;
			}
			catch (NotSupportedException nse)
			{
				// Kill throws NotSupportedException for processes on a remote machine.
				pinfo.Message = "System.NotSupportedException occurred while cleaning up this process - " + nse.Message;
			}
			catch (Exception ex)
			{
				pinfo.Message = string.Format("Unhandled Exception ({0} occurred while cleaning up this process - {1}", ex.GetType(), ex.Message);
			}
			finally
			{
				if (tmp != null)
				{
					try
					{
						tmp.Close();
						tmp.Dispose();
					}
					catch (Exception ex)
					{
						Console.WriteLine("KillProcess Dispose Threw Exception: " + ex.Message);
					}
				}
			}

			// A non-null result does not prove a kill happened; check Message, which is empty on
			// success.
			return pinfo;
		}

		/// <summary>
		/// Kills the specified process' entire process tree, including all child processes in an orderly fashion
		/// to include killing the PARENT process (the process id provided to this method) as the LAST KILL OPERATION.
		/// </summary>
		/// <param name="processId">The parent process ID of the process tree to kill, this process will be killed LAST</param>
		/// <returns>Returns a Dictionary of ProcessInfo objects keyed by process ID.</returns>
		public static Dictionary<int, ProcessInfo> KillProcessTree(int processId)
		{
			return KillProcessTree(processId, new List<string>());
		}

		/// <summary>
		/// Kills the specified process' entire process tree, including all child processes in an orderly fashion
		/// to include killing the PARENT process (the process id provided to this method) as the LAST KILL OPERATION.
		/// </summary>
		/// <param name="processId">The parent process ID of the process tree to kill, this process will be killed LAST</param>
		/// <returns>Returns a list ProcessInfo objects which have PID and ProcessName both having values. ProcessInfo objects with
		/// a message containing an error may have a PID of 0 and ProcessName being Null.</returns>
		public static Dictionary<int, ProcessInfo> KillProcessTree(int processId, List<string> noKillProcessNames)
		{
			Dictionary<int, string> childProcessList = GetChildProcesses(processId, noKillProcessNames);

			return KillProcessTree(processId, childProcessList);
		}
		private static string ConvertIntToString(int intParameter)
		{
		  return intParameter.ToString();
		}
		public static Dictionary<int, ProcessInfo> KillProcessTreeUnix(int processId, Dictionary<int, string> childProcessList) {
			Dictionary<int, ProcessInfo> killedProcs = new Dictionary<int, ProcessInfo>();
			foreach (KeyValuePair<int, string> item in childProcessList)
			{
				ProcessInfo pInfo = new ProcessInfo();
				pInfo.PID = item.Key;
				pInfo.ProcessName = item.Value;
				killedProcs.Add(pInfo.PID, pInfo);
			}

			// Each pid is converted to a string so it can be joined into the kill argument list.
			string[] arr = Array.ConvertAll(childProcessList.Keys.ToArray(), new Converter<int, string>(ConvertIntToString));
			using (Process CmdProcessWrapper = new Process())
			{
				CmdProcessWrapper.StartInfo.FileName = "kill";
				if (arr.Count() == 0)
					return killedProcs;
				else
					CmdProcessWrapper.StartInfo.Arguments = string.Format("-9 {0}", String.Join(" ", arr.ToArray()));
				
				CmdProcessWrapper.StartInfo.UseShellExecute = false;
				CmdProcessWrapper.StartInfo.RedirectStandardOutput = true;
				CmdProcessWrapper.Start();
				// kill's exit code is ignored. killedProcs lists what was targeted, not confirmed
				// kills, and none of its entries carries a Message.
				CmdProcessWrapper.WaitForExit();
				CmdProcessWrapper.Close();
				CmdProcessWrapper.Dispose();
			}
			return killedProcs;
		}

		/// <summary>
		/// Kills the specified process' entire process tree, including all child processes in an orderly fashion
		/// to include killing the PARENT process (the process id provided to this method) as the LAST KILL OPERATION.
		/// </summary>
		/// <param name="processId">The parent process ID of the process tree to kill, this process will be killed LAST</param>
		/// <param name="childProcessList">A dictionary which provides the child
		/// process IDs and their names, typically obtained via GetChildProcesses(int parentProcessId) or a similar method.</param>
		/// <returns>Returns a Dictionary objects which have PID and ProcessName both having values. (int, ProcessInfo) objects with
		/// a message containing an error may have a PID of 0 and ProcessName being Null.</returns>
		public static Dictionary<int, ProcessInfo> KillProcessTree(int processId, Dictionary<int, string> childProcessList)
		{
			Process parentProc = null;
			string parentProcName = string.Empty;
			try
			{
				parentProc = Process.GetProcessById(processId);
				// An empty name here, because the root was not found, makes the parent kill below
				// be skipped.
				parentProcName = parentProc.ProcessName;
			}
			catch (ArgumentException)
			{
			}
			catch (InvalidOperationException)
			{
				// An Invalid Process,do not handle exception
			}
			catch (Exception ex)
			{
				Console.WriteLine("KillProcessTree Exception was handled: {0}", ex.Message);
			}

			Dictionary<int, ProcessInfo> killedProcs = new Dictionary<int, ProcessInfo>();

			// Arguments are {1}({0}), so this prints name(pid).
			Console.WriteLine("Killing all child processes of parent process first: {1}({0}) ", processId, parentProcName);
			Console.WriteLine("\tFound {0} child process total for PID: {1}", childProcessList.Count, processId);
			if (SystemOps.IsUnix())
				killedProcs = KillProcessTreeUnix(processId, childProcessList);
			else
			{
				foreach (KeyValuePair<int, string> pair in childProcessList)
				{
					Console.WriteLine("\tChild Proc: {0} - {1}", pair.Key, pair.Value);
					ProcessInfo pInfo = KillProcess(pair.Key, pair.Value);
					if (pInfo != null)
						killedProcs.Add(pair.Key, pInfo);
				}
			}
			
			// Lastly kill the parent process
			try
			{
				if (!String.IsNullOrEmpty(parentProcName))
				{
					Console.WriteLine("\tKilling Parent Proc: {0} - {1}", processId, parentProcName);
					ProcessInfo pInfo = KillProcess(processId, parentProcName);
					if (pInfo != null)
						killedProcs.Add(processId, pInfo);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("KillProcessTree Exception was handled: {0}", ex.Message);
			}
			finally
			{
				if (parentProc != null)
				{
					try
					{
						parentProc.Close();
						parentProc.Dispose();
					}
					catch (Exception ex) { Console.WriteLine("KillProcessTree Dispose Threw Exception: " + ex.Message); }
				}
			}

			return killedProcs;
		}

		/// <summary>
		/// Tests the current process to see if the process start time was earlier than the
		/// time span specified by TimeoutInSeconds.
		/// </summary>
		/// <param name="proc">The target process to test</param>
		/// <param name="timeoutInSeconds">The number of seconds which determines if the aformentioned
		/// process had started longer ago than this time span.</param>
		/// <returns>True if the target process is older than the timespan of TimeoutInSeconds
		/// OR FALSE if the target process did not start earlier than the provided timespan.</returns>
		public static bool TestTimedOut(System.Diagnostics.Process proc, int timeoutInSeconds)
		{
			TimeSpan elapsedTime;
			try
			{
				// This compares local times. If StartTime cannot be read (exited process or access
				// denied), the elapsed time is set equal to the timeout, so the result is true.
				elapsedTime = DateTime.Now - proc.StartTime;
			}
			catch
			{
				elapsedTime = TimeSpan.FromSeconds(timeoutInSeconds);
			}
			return elapsedTime.TotalSeconds >= timeoutInSeconds;
		}

		/// <summary>
		/// Writes the current process list to a file.
		/// </summary>
		/// <param name="logPath">The log file path in string form.</param>
		public static void WriteCurrentRunningProcessesToFile(string logPath)
		{
			try
			{
				// Create truncates any existing file, so no older content remains after the new list.
				using (FileStream fs = new FileStream(logPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					using (StreamWriter sw = new StreamWriter(fs))
					{
						try
						{
							sw.WriteLine("Here is a list of processes currently running on the system:");
							foreach (KeyValuePair<int, ProcessInfo> pair in ProcessUtilities.RefreshSystemProcesses())
							{
								// Only the time of day is written, so processes started on
								// different days look alike; processes whose StartTime could not
								// be read show 00:00:00.
								sw.WriteLine("\tPID: {0} \tStart Time: {1} \tName: {2}", pair.Value.PID, pair.Value.StartTime.ToString("HH:mm:ss"), pair.Value.ProcessName);
								// Flushing after each line keeps the lines written so far if
								// enumeration fails midway.
								sw.Flush();
							}
							sw.WriteLine("End of Processes");
						}
						catch (Exception ex)
						{
							if (sw != null)
							{
								sw.WriteLine("Unhandled Exception: {0}", ex.Message);
								sw.Write(ex.StackTrace);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the ParentProcessId for a request to this method given a Process
		/// Id. Parent Process ID is the internal Windows ID of Currently running
		/// Parent Process to the specified Process ID Provided.
		/// </summary>
		/// <param name="childProcessID">
		/// The process ID of the process who's parent process you wish to obtain.
		/// </param>
		/// <returns>
		/// An INT value representing the Parent Process ID, or 0 if one did
		/// not exist or if something went wrong.
		/// </returns>
        public static int GetParentProcess(int childProcessID) {
            int parentID = 0;
            try {
                // The upper bound check can never be true for an int; only the lower bound
                // matters.
                if (childProcessID <= 0 || childProcessID > Int32.MaxValue) {
                    return parentID;
                }
                // Win32_Process is keyed by Handle, which is the pid as a string.
                using (System.Management.ManagementObject obj = new System.Management.ManagementObject("Win32_Process.Handle='" + childProcessID + "'")) {
                    try {
                        obj.Get();
                        // ParentProcessId is a uint32 in WMI, so it is unboxed as uint before
                        // being narrowed to int.
                        uint pIDStatic = (uint) obj["ParentProcessId"];
                        if (pIDStatic == 0) {
                            return parentID;
                        }
                        if (pIDStatic <= Int32.MaxValue) {
                            parentID = Convert.ToInt32(obj["ParentProcessId"]);
                        }
                        else {
                            Console.WriteLine("ParentProcessId {0} is greater than System.Int32.MaxValue {1}", pIDStatic, Int32.MaxValue);
                        }

                        if (obj["CreationDate"] == null) {
                            // 0 is returned when the child has no CreationDate, even if a parent
                            // id was found.
                            return 0;
                        }
                        DateTime thisObjCreationDate = DateTime.MinValue;
                        // WMI dates are in DMTF form, such as 20071019233300.000000-240, which
                        // DateTime.TryParse generally rejects. Both dates then fall back to
                        // MinValue, and the comparison below cannot fire.
                        if (!DateTime.TryParse(obj["CreationDate"].ToString(), out thisObjCreationDate)) {
                            thisObjCreationDate = DateTime.MinValue;
                        }
                        if (parentID > 0 && parentID <= Int32.MaxValue) {
                            using (System.Management.ManagementObject parentObj = new System.Management.ManagementObject("Win32_Process.Handle='" + parentID + "'")) {
                                try {
                                    parentObj.Get();
                                    DateTime parentObjCreationDate = DateTime.MinValue;
                                    if (parentObj["CreationDate"] == null) {
                                        return 0;
                                    }
                                    if (!DateTime.TryParse(parentObj["CreationDate"].ToString(), out parentObjCreationDate)) {
                                        parentObjCreationDate = DateTime.MinValue;
                                    }
                                    // A parent created after the child means the parent pid was
                                    // reused by an unrelated process, so the recorded parent is
                                    // gone.
                                    if (parentObjCreationDate > thisObjCreationDate) {
                                        Console.WriteLine("\tParentProcessId no longer running or invalid at this time.");
                                        return 0;
                                    }
                                }
                                catch (ManagementException) {
                                }
                            }
                        }
                    }
                    catch (ManagementException) {
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine("Something went wrong in the GetParentProcess({0}) Exception: {1}", childProcessID, ex.Message);
            }
            return parentID;
        }

		/// <summary>
		/// Writes a "Paragraph" of Process Properties out to the console. This
		/// method is used only for highly technical debugging and is used to help
		/// debug the GetParentProcess() calls.
		/// </summary>
		/// <param name="Id">The process Id of the process you wish to dump the properties of.</param>
		static void DumpProcessProperties(int Id)
		{
			// This throws if the pid does not exist; nothing here catches it.
			using (System.Management.ManagementObject obj = new System.Management.ManagementObject("win32_process.handle='" + Id + "'"))
			{
				obj.Get();

				foreach (PropertyData p in obj.Properties)
				{
					Console.WriteLine("Property: {0}, Value: [{1}]", p.Name, p.Value);
				}
			}
		}
	}
}
