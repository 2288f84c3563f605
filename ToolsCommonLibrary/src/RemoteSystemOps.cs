using System;
using System.Diagnostics;
using System.IO;
using ToolsCommonLibrary.Logging;

namespace ToolsCommonLibrary
{
    /// <summary>
    /// Provides Remote system operations
    /// </summary>
    [Obsolete("Please use ToolsMocks.Lib instead.")]
    public class RemoteSystemOps : IRemoteSystemOps
    {
        /// <summary>
        /// Converts second counts into the millisecond values that Process.WaitForExit expects, for
        /// example 2 seconds gives 2000.
        /// </summary>
        private const int MILLISECONDS_IN_SECOND = 1000;

        private string m_HostName;
        private string m_Username;

        /// <summary>
        /// Holds the cached probe result, which is only meaningful while m_SupportsRSHHasBeenCalled
        /// is true.
        /// </summary>
        private bool m_SupportsRSH;
        private bool m_SupportsRSHHasBeenCalled;

        protected ProcessOutputReader _outputReader;

        public string STDOUT { get; set; }

        public string STDERROR { get; set; }

        #region contructors
        public RemoteSystemOps() : this("localhost") { }

        public RemoteSystemOps(string hostName) : this(hostName, Environment.UserName) { }

        string m_ErrorMessage = String.Empty;

        public RemoteSystemOps(string hostName, string username)
        {
            m_SupportsRSHHasBeenCalled = false;
            m_HostName = hostName;
            m_Username = username;
        }

        #endregion contructors


        #region properties
        public string HostName
        {
            get { return m_HostName; }
            set
            {
                m_HostName = value;
                // Reset the bool flag so we to contact the new host to be sure its running rsh
                m_SupportsRSHHasBeenCalled = false;
            }
        }

        public string Username
        {
            get { return m_Username; }
            set
            {
                m_Username = value;
                // Reset the bool flag so we to contact the host to be sure it is running rsh for this new user
                m_SupportsRSHHasBeenCalled = false;
            }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
        }

        /// <summary>
        /// Determines if rsh/rcp etc is running on the remote machine to which the machine is talking.
        /// </summary>
        public bool SupportsRSH
        {
            get
            {
                // The probe runs once per host and user pair. The HostName and Username setters
                // clear the flag, so a change of host or user triggers a new probe.
                if (!m_SupportsRSHHasBeenCalled)
                    m_SupportsRSH = SupportsRSHFromCurrentMachine();

                return m_SupportsRSH;
            }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Deletes the supplied file from the current machine with the RSH command
        /// </summary>
        /// <param name="filePath">The filepath of the file we are deleting</param>
        /// <returns>true if the operation suceeds</returns>
        public bool DeleteFile(string filePath)
        {
            // The -n flag stops rsh from reading local stdin, so the call cannot block waiting for
            // input. The path is single-quoted so the remote shell does not split it or expand
            // wildcards in it.
            string args = string.Format("{0} -n -l {1} \"rm -f {2}\"",
                                        HostName, Username, QuoteForRemoteShell(filePath));

            RunProcess("rsh", string.Empty, args);

            // Success is judged only by empty stderr, not by exit code. Any warning text on stderr
            // therefore counts as a failure.
            if (!string.IsNullOrEmpty(STDERROR))
            {
                Console.WriteLine("Error During rsh delete file: {0}", STDERROR);
                m_ErrorMessage = STDERROR;
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Deletes the supplied directory from the remote machine using RSH
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns>true if the operation had no errors</returns>
        public bool DeleteDirectory(string directoryPath)
        {
            // With rm -rf, a missing directory produces no stderr, so it reports success.
            string args = string.Format("{0} -n -l {1} \"rm -rf {2}\"",
                                        HostName, Username, QuoteForRemoteShell(directoryPath));
            RunProcess("rsh", string.Empty, args);

            if (!string.IsNullOrEmpty(STDERROR))
            {
                Console.WriteLine("Error During rsh delete directory: {0}", STDERROR);
                m_ErrorMessage = STDERROR;
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Copies a file from the remote machine to the current machine.
        /// </summary>
        /// <param name="source">The file we are copying from the remote maching</param>
        /// <param name="dest">The destination file on the local machine</param>
        public bool RCopyFrom(string source, string dest)
        {
            return RCopyFrom(source, dest, Username);
        }

        /// <summary>
        /// Copies a file from the remote machine to the current machine.
        /// </summary>
        /// <param name="source">The file on the remote machine to copy from</param>
        /// <param name="dest">The file on the local machine to copy to</param>
        /// <param name="username">Sets who we are using as the owner of the file</param>
        public bool RCopyFrom(string source, string dest, string username)
        {
            string args;
            string workingDir = String.Empty;
            // Create our hostname by grabbing off anything after the first . 
            string hostname = m_HostName.IndexOf('.') == -1 ? m_HostName : m_HostName.Substring(0, m_HostName.IndexOf('.', 0));

            String compressionFlag = String.Empty;
            // A .tgz source adds the -b flag. The check runs on the source extension only, and the
            // comparison uses the current culture.
            if (Path.GetExtension(source).Equals(".tgz", StringComparison.CurrentCultureIgnoreCase))
                compressionFlag = "-b";

            // We want to make sure we are talking to a specific User
            if (Path.IsPathRooted(dest))
            {

                // if the dest is a rooted path, we set our working directory to that path and run our copy to the non rooted path
                workingDir = Path.GetDirectoryName(dest);
                // A rooted local path is split into a working directory and a bare file name. The
                // process runs in that directory and rcp gets only the name, so no drive-letter
                // colon reaches rcp, which would read it as a host separator. The remote source is
                // quoted for the remote shell.
                args = string.Format("{4} -r \"{0}@{1}:{2}\" {3}", username, hostname, QuoteForRemoteShell(source), Path.GetFileName(dest), compressionFlag);
            }
            else
            {
                args = string.Format("{4} -r \"{0}@{1}:{2}\" {3}", username, hostname, QuoteForRemoteShell(source), dest, compressionFlag);
            }

            return RCopy(workingDir, args);
        }

        /// <summary>
        /// Copies a file from the current machine to the remote machine.
        /// </summary>
        /// <param name="source">The file we are copying to the remote machine</param>
        /// <param name="dest">The destination on the remote machine</param>
        public bool RCopyTo(string source, string dest)
        {
            return RCopyTo(source, dest, Username);
        }

        /// <summary>
        /// Copies a file from the current machine to the remote machine.
        /// </summary>
        /// <param name="source">The file we are copying to the remote machine</param>
        /// <param name="dest">The destination on the remote machine</param>
        /// <param name="username">Sets who we are using as the owner of the file</param>
        public bool RCopyTo(string source, string dest, string username)
        {
            string args;
            string workingDir = String.Empty;
            // Create our hostname by grabbing off anything after the first . 
            string hostname = m_HostName.IndexOf('.') == -1 ? m_HostName : m_HostName.Substring(0, m_HostName.IndexOf('.', 0));

            String compressionFlag = String.Empty;
            if (Path.GetExtension(source).Equals(".tgz", StringComparison.CurrentCultureIgnoreCase))
                compressionFlag = "-b";

            if (Path.IsPathRooted(source))
            {
                // Working Dir is the root path where our file we need to copy's directory is
                // we set this to come out of the method, and cd into it
                // we then use the filename. not a relative path to this location to the destination location.
                workingDir = Path.GetDirectoryName(source);
                // This mirrors RCopyFrom. Rcp sees only the bare local file name, and the local
                // directory becomes the working directory.
                args = string.Format("{4} -r \"{0}\" \"{1}@{2}:{3}\"", Path.GetFileName(source), username, hostname, QuoteForRemoteShell(dest), compressionFlag);
            }
            else
            {
                // These paths are relative, without a specific Drive etc listed, we blindly copy as ordered in the cmd line.
                args = string.Format("{4} -r \"{0}\" \"{1}@{2}:{3}\"", source, username, hostname, QuoteForRemoteShell(dest), compressionFlag);
            }

            return RCopy(workingDir, args);
        }

        /// <summary>
        /// Copies a file between the remote machine and the current machine.
        /// </summary>
        /// <param name="workingDir">We try to cd to this directory before copying</param>
        /// <param name="args">Passed to rcp at all times as our copy command string, handles either copying to or from the remoteMachine.</param>
        public bool RCopy(string workingDir, string args)
        {
            RunProcess("rcp", workingDir, args);

            // This overwrites m_ErrorMessage only on failure. After a success, ErrorMessage still
            // holds the previous error.
            if (!string.IsNullOrEmpty(STDERROR))
            {
                Console.WriteLine("Error During RCopy: {0}", STDERROR);
                m_ErrorMessage = STDERROR;
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs a command with rsh and sets stdout and stderr appropriately, always runs in the current directory. Assumes rsh is available on the remote host.
        /// </summary>
        /// <param name="args">The args to pass with rsh</param>
        public bool RunRSH(string args)
        {
            return RunRSH(String.Empty, args);
        }

        /// <summary>
        /// Runs a command with rsh and sets stdout and stderr appropriately. Assumes rsh is available on the remote host.
        /// </summary>
        /// <param name="workingDir">We try to cd to this directory before starting the RSH command</param>
        /// <param name="args">The args to pass with rsh</param>
        public bool RunRSH(string workingDir, string args)
        {
            // Int32.MaxValue milliseconds is about 24.8 days, which in practice means waiting
            // without a limit.
            return RunRSH(workingDir, args, Int32.MaxValue);
        }

        /// <summary>
        /// Runs a command with rsh and sets stdout and stderr appropriately. Assumes rsh is available on the remote host.
        /// </summary>
        /// <param name="workingDir">We try to cd to this directory before starting the RSH command</param>
        /// <param name="args">The args to pass with rsh</param>
        /// <param name="timeoutInMilliSeconds">Maximum amount of time in milli-seconds to let the RSH command run.</param>
        public bool RunRSH(string workingDir, string args, int timeoutInMilliSeconds)
        {
            RunProcess("rsh", workingDir, args, timeoutInMilliSeconds);

            if (!string.IsNullOrEmpty(STDERROR))
            {
                Console.WriteLine("Error During RSH command {1}: {0}", STDERROR, args);
                m_ErrorMessage = STDERROR;
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Runs a locally located process n the local box and sets stdout and stderr appropriately
        /// </summary>
        /// <param name="command">The path to the application to run</param>
        /// <param name="workingDir">We try to cd to this directory before starting the command</param>
        /// <param name="args">The args to pass</param>
        public void RunProcess(string command, string workingDir, string args)
        {
            RunProcess(command, workingDir, args, Int32.MaxValue);
        }

        /// <summary>
        /// Runs a locally located process n the local box and sets stdout and stderr appropriately
        /// </summary>
        /// <param name="command">The path to the application to run</param>
        /// <param name="workingDir">We try to cd to this directory before starting the command</param>
        /// <param name="args">The args to pass</param>
        /// <param name="timeoutInMilliseconds">Maximum amount of time in milli-seconds to let the command run.</param>
        public void RunProcess(string command, string workingDir, string args, int timeoutInMilliseconds)
        {
            using (Process process = new Process())
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = command;

                if (!string.IsNullOrEmpty(workingDir))
                    process.StartInfo.WorkingDirectory = workingDir;

                process.StartInfo.Arguments = args;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                // Both outputs are reset before the start. If Start throws, callers see empty
                // strings rather than output left over from the previous run.
                STDOUT = string.Empty;
                STDERROR = string.Empty;

                _outputReader = new ProcessOutputReader(process);

                // The reader has to begin draining the redirected streams right after Start. If a
                // pipe fills up, the child blocks and WaitForExit would time out.
                process.Start();
                this._outputReader.MonitorProcess();

                // On timeout the process is killed, and the output captured so far is still
                // collected below. Otherwise the parameterless wait lets the last lines arrive.
                if (!process.WaitForExit(timeoutInMilliseconds))
                    process.Kill();
                else
                    process.WaitForExit();

                STDERROR = _outputReader.Error;
                STDOUT = _outputReader.Output;
            }
        }

        private bool SupportsRSHFromCurrentMachine()
        {
            // The probe waits at most 2 seconds, so an unreachable host fails quickly instead of
            // hanging.
            int TimeOutDelay = 2000; // ms, we do not wait 100's of mili seconds pay attention to "seconds"

            // Probing "localhost" throws. The default constructor uses that host, so SupportsRSH
            // on a default instance throws unless HostName is set first.
            if (HostName.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                throw new Exception("RSH calls cannot be made to localhost");

            // We are going to run a dummy call with TimeOutDelay milliseconds to wait for a response.
            string testResult = "asdf";

            // This command omits -n, unlike the others.
            string args = string.Format("{0} -l {1} echo \"{2}\"",
                                        HostName, Username, testResult);

            // Run in the current directory
            string workingDir = string.Empty;

            RunRSH(workingDir, args, TimeOutDelay);

            // The flag is set even when the probe fails. A failed result is cached until the host
            // or user changes.
            m_SupportsRSHHasBeenCalled = true;

            // Assume we don't support it unless we get back our dummy result
            if (STDOUT.Trim().Equals(testResult)) return true;

            return false;
        }

        /// <summary>
        /// Just calls into grep and sets stdout, stderr to grep output, using executableName. Assumes the remote directory was setup with EE's
        /// </summary>
        /// <param name="processName">The name of the process to grep ps -ef for. Ex perforce, pcaServer.exe, etc</param>
        public void PSGrepForProcessName(string processName)
        {
            string quotedName = QuoteForRemoteShell(processName);

            // Results end up in STDOUT and STDERROR. The "grep -v grep" step drops the grep
            // process itself from the listing.
            RunRSH(
                string.Format("{0} -n -l {1} \"ps -ef | grep {2} | grep -v grep\"",
                               HostName, Username, quotedName));
        }

        /// <summary>
        /// Wraps a value in single quotes for the remote shell and escapes the double quotes used around the rsh command.
        /// </summary>
        private static string QuoteForRemoteShell(string value)
        {
            // A single quote becomes '\'' so that it closes, escapes and reopens the quoting.
            // Double quotes are backslash-escaped because the command sits inside "...". Null is
            // treated as empty, giving ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''").Replace("\"", "\\\"") + "'";
        }
        #endregion methods
    }
}
