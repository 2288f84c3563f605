/*
 * Runs a help viewer in one of three modes: record a remote help path, run standalone, or run as a
 * per-session local help server. In server mode the parent process relaunches itself with
 * --doNotLaunchChildProcess and, unless --quiet, echoes the child's output until it sees a port
 * number, then exits. The child first probes for a live server with the same session ID and reuses
 * its port, otherwise starts a LocalTcpServer and runs the viewer. The static constructor
 * registers a resolver that loads missing assemblies from a platform-specific framework bin
 * directory under the install root. The shared processor field ties the server to the viewer's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NewGenViewerMVC.Controls;
using NewGenViewerMVC.Data;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using NewGenViewerMVC.Models;
using System.Threading;
using System.Net.Sockets;
using ToolsCommonLibrary.Controls;
using ToolsCommonLibrary.CommandLine;
using ToolsCommonLibrary.Logging;
using ToolsCommonLibrary.Communication;


namespace NewGenViewerMVC.App
{
    internal class Program
    {
        /// <summary>
        /// Feeds the server ID prefix, the AWP_ROOT variable name, PortList, HelpServerProcessor
        /// and the remote help path tag, e.g. "v182".
        /// </summary>
        private const String Version = "182";
        /// <summary>
        /// Bounds of the port range handed to LocalTcpServer when this process becomes the server.
        /// </summary>
        private const int startPort = 50000;
        private const int endPort = 50019;

        private const String FrameworkWindows32Dir = "Win32";
        private const String FrameworkWindows64Dir = "Win64";
        private const String FrameworkLinux32Dir = "Linux32";
        private const String FrameworkLinux64Dir = "Linux64";

        /// <summary>
        /// Stays null unless this process is the server child; Start checks it to print the port
        /// and to toggle ViewerStarted.
        /// </summary>
        private static HelpServerProcessor processor = null;

        /// <summary>
        /// Runs before Main, so the variables and the resolver are in place before any framework
        /// assembly is needed. Because GetFrameworkBinDirectory reads FrameworkPlatform, an
        /// unmatched OS or pointer size throws here and the program stops before Main.
        /// </summary>
        static Program()
        {
            // Set on this process's environment, so the child process launched from Main inherits
            // them too.
            System.Environment.SetEnvironmentVariable("MELMEDEX_USE_QT", "1");
            System.Environment.SetEnvironmentVariable("MELMEDEX_DISABLE_X11_THREADINIT", "1");
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // validate that the framework path is correct.  if the path is not correct stop execution now...
            String frameworkDirectory = GetFrameworkBinDirectory();
        }

        [STAThread]
        public static void Main(String[] args)
        {
            CLI cli = new CLI(args);
            cli.AddOption("--language", "Default language that should be used when launching the help viewer", false, 1, false, false);
            cli.AddOption("--sessionID", "This option is required to run in server mode. It is used to distiguish multiple servers/viewers.", false, 1, false, false);
            cli.AddOption("--logFile", "This option is used to create a debug log file.", false, 1, false, false);
            cli.AddOption("--doNotLaunchChildProcess", "This option is used to determine if a child process should be launched.  This is done to remove the parent process from the server instance.", false, 0, false, true);
            cli.AddOption("--quiet", "This option is used to bock the printing of the port to console.out.", false, 0, false, false);
            cli.AddOption("--setRemoteHelpPath", "This option is used to specify the location of the help files.  When used the help system will not be launched.", false, 1, false, false);

            cli.Parse();

            // This option wins over every other mode: no server or viewer is started.
            if (cli.OptionExists("--setRemoteHelpPath")) App.SetRemoteHelpPath(cli.GetOptionArg("--setRemoteHelpPath"), "v" + Version);
            else
            {
                String language = "en-us";
                if (cli.OptionExists("--language")) language = cli.GetOptionArg("--language");

                // A session ID selects server mode; without one the viewer runs standalone.
                if (cli.OptionExists("--sessionID"))
                {
                    String installDirectory = Program.GetInstallDirectory();
                    if (cli.OptionExists("--doNotLaunchChildProcess"))
                    {
                        
                        // For an install root of /opt/x this gives /opt/x/commonfiles/help.
                        String docRoot = installDirectory + Path.DirectorySeparatorChar + "commonfiles" + Path.DirectorySeparatorChar + "help";
                        String sessionID = cli.GetOptionArg("--sessionID");
                        ILogger logger = null;
                        // --logFile takes priority; otherwise ANS_HELP_DEBUG turns logging on,
                        // writing into that directory if it exists, else to a relative file name
                        // in the working directory.
                        if (cli.OptionExists("--logFile"))
                        {
                            logger = new Logger(false, cli.GetOptionArg("--logFile"), true);
                            logger.WriteLine("INSTALL ROOT: " + installDirectory);

                        }
                        else if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANS_HELP_DEBUG")))
                        {
                            
                            String dir = Environment.GetEnvironmentVariable("ANS_HELP_DEBUG");
                            if (dir != null && Directory.Exists(dir))
                                logger = new Logger(false, Path.Combine(dir, "melmedexHelpDebug.log"), true);
                            else
                                logger = new Logger(false, "melmedexHelpDebug.log", true);

                            logger.WriteLine("MELMEDEX Help Debug enabled via ANS_HELP_DEBUG environment variable");
                        }
                        // If a server for this session already answers, its port is printed for
                        // the parent to read and no second server is started.
                        int port = Program.CheckForCurrentSession(sessionID, logger);

                        if (port != -1)
                        {
                            if (!cli.OptionExists("--quiet")) Console.WriteLine(port);
                            Environment.Exit(0);
                        }

                        processor = new HelpServerProcessor(docRoot, Version, sessionID);
                        // The port range and processor go to the server; Start returns -1 when no
                        // port could be used.
                        LocalTcpServer server = new LocalTcpServer(startPort, endPort, processor, true, logger);
                        port = server.Start();

                        if (port == -1)
                        {
                            // The -1 is printed even with --quiet, and the exit code is 1.
                            Console.WriteLine(port);
                            Environment.Exit(1);
                        }

                        // Must come before Start, which prints processor.Port once the viewer is
                        // initialised.
                        processor.AddPort(port);
                        Start(language, false, cli.OptionExists("--quiet"), logger);
                    }
                    else
                    {

                        // Intialize the process.
                        Assembly assembly = Assembly.GetEntryAssembly();
                        // Empty arguments become a literal pair of quotes so they survive the
                        // space-joined command line; QuoteArgument leaves that pair untouched
                        // because it has no whitespace.
                        List<String> arguements = new List<string>(args);
                        while (arguements.IndexOf("") != -1)
                            arguements[arguements.IndexOf("")] = "\"\"";
                        // Marks the child so it takes the server branch instead of relaunching
                        // again.
                        arguements.Add("--doNotLaunchChildProcess");
                        Process process = new Process();

                        // Launch server process and check for port on console.out.
                        if (Environment.OSVersion.Platform == PlatformID.Unix)
                        {
                            // When the entry module's name contains "mono" the assembly is
                            // launched directly; otherwise a mono runtime is located under the
                            // install directory.
                            if (assembly.ManifestModule.Name.Contains("mono"))
                            {
                                // this is mono...
                                process.StartInfo.FileName = assembly.Location;
                            }
                            else
                            {
                                String frameworkPath = installDirectory + "/Tools/mono/Linux64/bin/mono";
                                // Falls back to the first Tools/mono subdirectory that has
                                // bin/mono; if none does, the default path is kept unchecked.
                                if (!File.Exists(frameworkPath))
                                {
                                    if (Directory.Exists(installDirectory + "/Tools/mono"))
                                    {
                                        foreach (String path in Directory.GetDirectories(installDirectory + "/Tools/mono"))
                                        {
                                            if (File.Exists(path + "/bin/mono"))
                                            {
                                                frameworkPath = path + "/bin/mono";
                                                break;
                                            }
                                        }
                                    }
                                }

                                String environmentVariablePath = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
                                // With no existing value the variable becomes just frameworkPath
                                // plus "lib".
                                if (string.IsNullOrEmpty(environmentVariablePath)) environmentVariablePath = Path.Combine(frameworkPath, "lib");
                                else
                                {
                                    List<String> envlist = new List<string>(environmentVariablePath.Split(':'));
                                    List<String> list = new List<string>();
                                    list.Add(Path.Combine(frameworkPath, "lib"));

                                    foreach (String path in envlist)
                                    {
                                        // Entries containing "qt" or "kde" are dropped and the lib
                                        // path goes first, so "/usr/lib:/opt/qt/lib" becomes
                                        // "<frameworkPath>/lib:/usr/lib".
                                        if (!path.Contains("qt") && !path.Contains("kde")) list.Add(path);    
                                    }
                                    environmentVariablePath = String.Join(":", list);
                                }

                                process.StartInfo.FileName = frameworkPath;
                                // The framework bin directory is placed ahead of the rest of the
                                // library path for the child.
                                process.StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = String.Format("{0}:{1}", GetFrameworkBinDirectory(), environmentVariablePath);
                                process.StartInfo.EnvironmentVariables["PKG_CONFIG_PATH"] = Path.Combine(frameworkPath, "lib/pkgconfig");
                                // The runtime is the executable here, so the assembly path becomes
                                // its first argument.
                                arguements.Insert(0, assembly.Location);
                            }
                       }
                        else process.StartInfo.FileName = assembly.Location;

                        // Each argument is quoted as needed and joined with spaces into one
                        // command line.
                        process.StartInfo.Arguments = String.Join(" ", arguements.ConvertAll<String>(QuoteArgument).ToArray());
                        // Redirected so the parent can read the port the child prints; shell
                        // execution must be off for redirection.
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.UseShellExecute = false;

                        try
                        {
                            process.Start();
                        }
                        catch (Win32Exception ex)
                        {
                            // A launch failure prints diagnostics and exits with code 1.
                            System.Console.WriteLine("ASSEMBLY LOCATION: " + assembly.Location);
                            System.Console.WriteLine(ex.Message);
                            System.Console.WriteLine(ex.ErrorCode.ToString());
                            System.Console.WriteLine(ex.NativeErrorCode.ToString());
                            System.Console.WriteLine(ex.StackTrace);
                            System.Console.WriteLine(ex.Source);
                            Exception baseException = ex.GetBaseException();
                            System.Console.WriteLine(baseException.Message);
                            Environment.Exit(1);
                        }

                        // With --quiet the parent does not wait for the child's output and exits
                        // at once.
                        if (!cli.OptionExists("--quiet"))
                        {
                            Boolean found = false;
                            using (StreamReader stream = process.StandardOutput)
                            {
                                while (true)
                                {
                                    // Each line is echoed, including the port. The loop stops at
                                    // the first line that parses as an integer or at end of
                                    // stream; at end, ReadLine yields null, which fails TryParse.
                                    String str = stream.ReadLine();
                                    Console.WriteLine(str);

                                    int portID = -1;
                                    if (Int32.TryParse(str, out portID))
                                    {
                                        found = true;
                                        break;
                                    }
                                    if (stream.EndOfStream) break;
                                }
                            }

                            // The exit code is 0 whether or not a port was seen.
                            Console.WriteLine(found ? "Found port and closing" : "Error launching help server");
                            Environment.Exit(0);
                        }
                        else Environment.Exit(0);
                    }
                }
                else
                {
                    Start(language, true, false, null);
                }

            }

        }

        public static int CheckForCurrentSession(String sessionID, ILogger logger = null)
        {
            Program.Log(logger, String.Format("Check for Current Session"));
            // With user "u1" and session "abc" this gives "182_u1_abc", so sessions from different
            // users or versions never match.
            String serverID = Version + "_" + Environment.UserName + "_" + sessionID;
            PortList portList = new PortList(Version);
            // Candidate ports come from PortList; the first one that answers the handshake is
            // returned, else -1.
            foreach (int port in portList.FindPort(serverID))
            {
                if (Program.tryPort(port, serverID, logger)) return port;
            }
            return -1;
        }

        /// <summary>
        /// Connects on loopback, sends the request line with the server ID and expects exactly "ITS
        /// ME" back; QUIT is sent either way. Any exception, such as a refused connection, is
        /// swallowed and yields false.
        /// </summary>
        public static Boolean tryPort(int port, String serverID, ILogger logger = null)
        {
            Program.Log(logger, String.Format("Trying port: {0}", port));
            Boolean found = false;
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    client.Connect("127.0.0.1", port);

                    using (NetworkStream stream = client.GetStream())
                    using (StreamWriter sw = new StreamWriter(stream))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        sw.WriteLine("MELMEDEX HELP SYSTEM REQUEST " + serverID);
                        sw.Flush();

                        String str = reader.ReadLine();
                        // The comparison is exact and case-sensitive; a closed connection gives
                        // null and counts as no match.
                        if (str != null && str.Equals("ITS ME"))
                        {
                            found = true;
                            Program.Log(logger, String.Format("Found port: {0}", port));
                        }

                        sw.WriteLine("QUIT");
                        sw.Flush();
                    }

                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        private static void Log(ILogger logger, String message)
        {
            // A null logger makes logging a no-op; the thread ID prefix tells concurrent callers
            // apart.
            if (logger != null) logger.WriteLine(string.Format("ThreadId {0}: {1}", Thread.CurrentThread.ManagedThreadId, message));
        }

        private static String QuoteArgument(String arg)
        {
            // Arguments with whitespace are wrapped in quotes so the child receives them whole;
            // backslashes before a quote are doubled and embedded quotes are escaped.
            if (arg.IndexOfAny(new char[] { ' ', '\t' }) == -1) return arg;
            System.Text.StringBuilder sb = new System.Text.StringBuilder("\"");
            int slashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { slashes++; continue; }
                // A quote gets its preceding backslashes doubled plus one more, so `say "hi"`
                // becomes "say \"hi\"" with outer quotes added.
                if (c == '"') sb.Append('\\', slashes * 2 + 1);
                else sb.Append('\\', slashes);
                sb.Append(c);
                slashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote: `C:\a b\`
            // becomes "C:\a b\\".
            sb.Append('\\', slashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Never inlined into Main, so the code referring to App is compiled only when Start is
        /// first called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Start(String language, Boolean standaloneMode = false, Boolean quiet = false, ILogger logger = null)
        {
            // App.Init runs before ViewerStarted is set and the port is printed, so a parent
            // reading the port sees a server whose viewer is initialised.
            App.Init(Version, standaloneMode, language);
            if (processor != null)
            {
                processor.ViewerStarted = true;
                if (!quiet) Console.Out.WriteLine(processor.Port);
            }
            // ViewerStarted is reset only after App.Run returns.
            App.Run();
            if (processor != null)
            {
                processor.ViewerStarted = false;
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            string frameworkDirectory = GetFrameworkBinDirectory();
            string name = new AssemblyName(args.Name).Name;
            string path = frameworkDirectory + Path.DirectorySeparatorChar + name + ".dll";
            if (File.Exists(path))
            {
                Assembly assembly = Assembly.LoadFrom(path);
                return assembly;
            }
            else
                return null;
        }

        private static String GetInstallDirectory()
        {
            // With Version "182" the variable read is AWP_ROOT182; an empty value counts as unset.
            string dir = Environment.GetEnvironmentVariable(
                "AWP_ROOT" + Version);
            if (String.IsNullOrEmpty(dir))
            {
                // The assembly is at <installdir>/commonfiles/helpviewer/win64
                dir = AppDomain.CurrentDomain.BaseDirectory;
                // From /x/commonfiles/helpviewer/win64/ this climbs to /x after GetFullPath
                // normalises the dots.
                dir = Path.Combine(Path.Combine(Path.Combine(dir, ".."), ".."), "..");
                dir = Path.GetFullPath(dir);
            }

            return dir;
        }

        private static String GetToolkitDirectory()
        {
            String dir = AppDomain.CurrentDomain.BaseDirectory;
            dir = Path.Combine(Path.Combine(dir, ".."), "Toolkit");     // Go up from the WP_Enabled folder to Toolkit

            return dir;
        }

        private static string GetFrameworkBinDirectory()
        {
            String dir = GetInstallDirectory();
            String frameworkFolder = Path.Combine(dir, "Framework");    // directory relative installed path
            // Falls back to the Toolkit folder when no Framework folder exists; the fallback's
            // existence is not checked.
            if (!Directory.Exists(frameworkFolder))
            {
                frameworkFolder = GetToolkitDirectory();
            }
            frameworkFolder = Path.Combine(frameworkFolder, "bin");     // Assume platform specific WP
            // For example /x/Framework/bin/Linux64 on a 64-bit Unix process.
            frameworkFolder = Path.Combine(frameworkFolder, FrameworkPlatform);

            return frameworkFolder;
        }

        private static string FrameworkPlatform
        {
            get
            {
                // IntPtr.Size tells a 32-bit process (4) from a 64-bit one (8); any other platform
                // or size reaches the throw below.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    if (IntPtr.Size == 4) return FrameworkWindows32Dir;
                    if (IntPtr.Size == 8) return FrameworkWindows64Dir;
                }
                else if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    if (IntPtr.Size == 4) return FrameworkLinux32Dir;
                    if (IntPtr.Size == 8) return FrameworkLinux64Dir;
                }

                throw new NotSupportedException("The current OS is not supported!");
            }
        }
    }
}
