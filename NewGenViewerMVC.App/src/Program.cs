/*
 * Entry point of a help viewer that runs in one of several roles chosen from the command line:
 * writing a remote help path, printing the URL or file path for a help call, serving a numbered
 * session over a local TCP port, or opening the viewer standalone. Before Main runs, the static
 * constructor sets environment variables and hooks assembly resolution, so dependent DLLs load
 * from a platform-specific framework bin directory. In session mode, a launcher process first
 * probes the ports recorded for the session and reuses a live server. Otherwise it starts itself
 * again, directly or through runwb2 on Unix, and relays the child's port line from stdout. The
 * child starts the TCP server, records the port in the shared processor, prints it, and blocks in
 * the viewer's run loop until the user closes it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using NewGenViewerMVC.Data;

using ToolsCommonLibrary.CommandLine;
using ToolsCommonLibrary.Communication;
using ToolsCommonLibrary.Logging;

namespace NewGenViewerMVC.App
{
    class Program
    {
        //revision number
        private const string  Version = "261";

        /// <summary>
        /// Subdirectory names under the framework's bin folder, selected by FrameworkPlatform from
        /// the OS and pointer size.
        /// </summary>
        private const string FrameworkWindows32Dir = "Win32";
        private const string FrameworkWindows64Dir = "Win64";
        private const string FrameworkLinux32Dir = "Linux32";
        private const string FrameworkLinux64Dir = "Linux64";

        // The range of ports the message server is listening on.
        // Melmedex Help Viewer range: 50000-50019
        // AIM: 50000-50019
        // Remote Solve Manager: 49000-50000

        private const int startPort = 50000;
        /// <summary>
        /// Passed with startPort to LocalTcpServer as the bounds of the ports it may use.
        /// </summary>
        private const int endPort = 50019;

        /// <summary>
        /// Shared between Main and Start. It is set in the returnUrl path and in the session child,
        /// and left null in standalone mode, so Start only reports a port and toggles ViewerStarted
        /// when a server exists.
        /// </summary>
        private static HelpServerProcessor processor;

        /// <summary>
        /// Runs before Main, so the variables and the resolve handler are in place before any
        /// dependent assembly is loaded.
        /// </summary>
        static Program()
        {
            // Explicitly set the env variable for using Qt instead of Gtk.
            Environment.SetEnvironmentVariable("MELMEDEX_USE_QT", "1");
            // Both variables are set in this process's environment, so processes started from it
            // inherit them.
            Environment.SetEnvironmentVariable("MELMEDEX_DISABLE_X11_THREADINIT", "1");

            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // The returned path is discarded. The call only walks the install directory lookup and
            // FrameworkPlatform, so an unsupported OS or pointer size throws here, during type
            // initialization, before Main starts.
            GetFrameworkBinDirectory(); // Forces setQtEnvVariables to be called
        }

        /// <summary>
        /// Used in standalone mode on Unix. The process started through runwb2 takes over the
        /// viewer, and this process exits with code 0 as soon as the start succeeds.
        /// </summary>
        private static void LaunchWithRunWB2AndExit(List<string> args)
        {
            LaunchWithRunWB2(args);
            Environment.Exit(0);
        }

        /// <summary>
        /// Restarts this executable under mono through the runwb2 launcher at Framework/bin/Linux64
        /// in the install directory. The appended --usingRunWB2 and --doNotLaunchChildProcess flags
        /// make the relaunched instance skip the relaunch branches in Main and go straight to the
        /// server or viewer role, so the chain stops after one hop.
        /// </summary>
        private static Process LaunchWithRunWB2(List<string> args)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string path = entry.Location;

            List<string> newArgs = new List<string>();
            newArgs.Add("-cmd");
            newArgs.Add("mono");
            newArgs.Add(path);
            newArgs.AddRange(args);
            newArgs.Add("--usingRunWB2");
            newArgs.Add("--doNotLaunchChildProcess");

            Process runwb2Process = new Process();
            runwb2Process.StartInfo.FileName = GetInstallDirectory() + "/Framework/bin/Linux64/runwb2";
            // LD_LIBRARY_PATH is emptied for the launched process only; this process's own
            // environment is untouched.
            runwb2Process.StartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = "";
            // Each argument goes through QuoteArg, so values containing spaces stay single
            // arguments once joined into one command line.
            runwb2Process.StartInfo.Arguments = string.Join(" ", newArgs.ConvertAll(QuoteArg));
            // Stdout is redirected so ReadForPort can pick the port line out of the child's
            // output; redirection requires UseShellExecute to be false.
            runwb2Process.StartInfo.RedirectStandardOutput = true;
            runwb2Process.StartInfo.UseShellExecute = false;
            try
            {
                runwb2Process.Start();
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.ErrorCode);
                Console.WriteLine(e.NativeErrorCode);
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Source);
                Exception baseEx = e.GetBaseException();
                Console.WriteLine(baseEx.Message);

                // On failure the details go to stdout and the process exits with code 1, so a
                // caller never receives a process that failed to start.
                Environment.Exit(1);
            }
            return runwb2Process;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            // Options are declared here and parsed once; all later branching reads only
            // cli.OptionExists and cli.GetOptionArg.
            CLI cli = new CLI(args);
            cli.AddOption("--language", "Default language that should be used when launching the help viewer", false, 1);
            cli.AddOption("--sessionID", "This option is required to run in server mode. It is used to distiguish multiple servers/viewers.", false, 1);
            cli.AddOption("--logFile", "This option is used to create a debug log file.", false, 1);
            cli.AddOption("--doNotLaunchChildProcess", "This option is used to determine if a child process should be launched.  This is done to remove the parent process from the server instance.", false, 0, false, true);
            cli.AddOption("--quiet", "This option is used to bock the printing of the port to console.out.", false, 0);
            cli.AddOption("--setRemoteHelpPath", "This option is used to specify the location of the help files.  When used the help system will not be launched.", false, 1);
            cli.AddOption("--usingRunWB2", "Run the child process through runwb2 in order to let that set the environment for QT.", false, 0, false, true);
            cli.AddOption("--returnUrl", "Return the URL/relative path of the help page corresponding to a help call.", false, 1);
            cli.Parse();

            Logger logger = null;
            // --logFile takes precedence over the ANS_HELP_DEBUG variable. With neither, logger
            // stays null, and every later logging call is either guarded or goes through Log,
            // which ignores null.
            if (cli.OptionExists("--logFile"))
            {
                logger = new Logger(false, cli.GetOptionArg("--logFile"), true);
                logger.WriteLine("INSTALL ROOT: " + GetInstallDirectory());
            }
            else if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANS_HELP_DEBUG")))
            {
                string debugPath = Environment.GetEnvironmentVariable("ANS_HELP_DEBUG");
                if (debugPath != null)
                {
                    // The debug directory is created first so the logger can open its file there;
                    // CreateDirectory does nothing if the directory already exists.
                    Directory.CreateDirectory(debugPath);
                    logger = new Logger(false, Path.Combine(debugPath, "melmedexHelpDebug.log"), true);
                }
                else logger = new Logger(false, "melmedexHelpDebug.log", true);
                logger.WriteLine("Melmedex Help Debug enabled via ANS_HELP_DEBUG environment variable");
            }
            if (logger != null)
            {
                logger.WriteLine("Viewer Started with args: " + string.Join(" ", args));
                logger.WriteLine("QT_PLUGIN_PATH=" + Environment.GetEnvironmentVariable("QT_PLUGIN_PATH"));
                logger.WriteLine("LD_LIBRARY_PATH=" + Environment.GetEnvironmentVariable("LD_LIBRARY_PATH"));
                logger.WriteLine("FW_QT_LIBRARY_PATH=" + Environment.GetEnvironmentVariable("FW_QT_LIBRARY_PATH"));
            }

            // Writing the remote help path is a one-shot action: it returns before any language,
            // server or viewer setup.
            if (cli.OptionExists("--setRemoteHelpPath"))
            {
                App.SetRemoteHelpPath(cli.GetOptionArg("--setRemoteHelpPath"), $"v{Version}");
                return;
            }

            // Parse language option.
            string lang = null;
            if (cli.OptionExists("--language"))
            {
                lang = cli.GetOptionArg("--language");
            }

            // Check that we have the actual language code, with zh-Hans and zh-Hant or zh-CN.
            string currentLanguageCode = CultureInfo.CurrentCulture.Name;
            // Maps OS culture names to the two Chinese codes the viewer uses. "zh-TW", "zh-HK",
            // "zh-MO" or any name ending in "Hant" become "zh-Hant", and every other "zh" name,
            // such as "zh-CN" or "zh-SG", becomes "zh-Hans". Non-Chinese names such as "de-DE"
            // pass through unchanged.
            if (currentLanguageCode.StartsWith("zh-") && (currentLanguageCode.EndsWith("Hant") || currentLanguageCode.EndsWith("HK") || currentLanguageCode.EndsWith("MO") || currentLanguageCode.EndsWith("TW")))
            {
                currentLanguageCode = "zh-Hant";
            }
            else if (currentLanguageCode.StartsWith("zh"))
            {
                currentLanguageCode = "zh-Hans";
            }

            // Stored after the mapping, so OSLanguageCode holds "zh-Hans" rather than "zh-CN".
            AppSettings.Globals.OSLanguageCode = currentLanguageCode;
            if (logger != null)
            {
                logger.WriteLine("CurrentUICulture=" + CultureInfo.CurrentUICulture.Name);
                logger.WriteLine("CurrentCulture=" + CultureInfo.CurrentCulture.Name);
            }
            // Take into consideration the default language set by the user via Viewer Settings page
            var settingsModel = new NewGenViewerMVC.Models.Settings.HelpLocationSettingsModel($"v{Version}");
            // Settings are keyed by "v" plus the revision, e.g. "v261", the same key used by the
            // internet-mode checks below.
            String viewerSettingsLanguage = settingsModel.LanguageCode;

            // The order in which global application language is set is:
            // 1. Language set by user settings file.
            // 2. Language passed in via the command line (from HelpControllerStub).
            // 3. On Linux, set it to American English as default. On Windows, use the OS language.
            if (!string.IsNullOrEmpty(viewerSettingsLanguage))
            {
                AppSettings.Globals.setCurrentLanguageByCode(viewerSettingsLanguage);
            }
            else if (!string.IsNullOrEmpty(lang))
            {
                AppSettings.Globals.setCurrentLanguageByCode(lang);                
                
            }
            else 
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    AppSettings.Globals.setCurrentLanguageByCode("en-us");
                }
                else
                {                    
                    if (logger != null)
                    {
                        logger.WriteLine("Setting Language to OS Culture=" + currentLanguageCode);
                    }
                    AppSettings.Globals.setCurrentLanguageByCode(currentLanguageCode);
                }

            }
            // The chosen code becomes a specific culture for this thread, so "en-us" yields en-US
            // formatting and resource lookup. An empty code leaves the OS culture in place.
            if (!string.IsNullOrEmpty(AppSettings.Globals.getCurrentLanguageCode()))
            {
                // Set the app main thread to use the proper culture.
                CultureInfo culture = CultureInfo.CreateSpecificCulture(AppSettings.Globals.getCurrentLanguageCode());
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            // The returnUrl, sessionID and standalone branches are mutually exclusive and tried in
            // that order. returnUrl only prints a result and ends, without starting a server or
            // viewer.
            if (cli.OptionExists("--returnUrl"))
            {
                string helpCall = cli.GetOptionArg("--returnUrl");
                
                string installPath = GetInstallDirectory();
                // With install root "/opt/app" on Linux this is "/opt/app/commonfiles/help"; the
                // session server below uses the same layout.
                string helpPath = installPath + Path.DirectorySeparatorChar + "commonfiles" + Path.DirectorySeparatorChar + "help";
                processor = new HelpServerProcessor(helpPath, Version,"returnUrlSessionID");
                // An empty string from GetRelativePath is the failure signal checked next.
                string relPath = processor.GetRelativePath(helpCall);

                if (relPath == string.Empty)
                {
                    Console.WriteLine($"Error: Help call \"{helpCall}\" is invalid. Could not retrieve a URL or relative path.");
                }
                else
                {
                    // Determine the URL based on the settings
                    if (InternetConnector.HelpViewerMode.IsInternetModeEnabled($"v{Version}"))
                    {
                        var url = App.GetURL(Version,relPath);
                        Console.WriteLine(url);
                    }
                    else
                    {
                        // Local mode builds a filesystem path from the help root, the current
                        // language and the relative path, e.g.
                        // "/opt/app/commonfiles/help/en-us/help/" followed by relPath.
                        var url = $"{helpPath}{Path.DirectorySeparatorChar}" +
                            $"{AppSettings.Globals.getCurrentLanguageCode()}{Path.DirectorySeparatorChar}help{Path.DirectorySeparatorChar}{relPath}";
                        Console.WriteLine(url);
                    }
                }
            }
            else if (cli.OptionExists("--sessionID"))
            {
                string serverID = cli.GetOptionArg("--sessionID");
                // If a server for this user and session already answers, its port is printed
                // (unless --quiet) and the process exits, so a repeated request reuses the running
                // viewer instead of starting another.
                int activeSessionPort = CheckForCurrentSession(serverID, logger);
                if (activeSessionPort != -1)
                {
                    if (!cli.OptionExists("--quiet")) Console.WriteLine(activeSessionPort);
                    Environment.Exit(0);
                }

                string installPath = GetInstallDirectory();

                // On Unix the first launch goes through runwb2 instead of starting itself
                // directly. The relaunched process carries --usingRunWB2 and
                // --doNotLaunchChildProcess, so it lands in the server branch below.
                if (Environment.OSVersion.Platform == PlatformID.Unix && !cli.OptionExists("--usingRunWB2"))
                {
                    if (logger != null)
                    {
                        logger.WriteLine("Starting with RUNWB2");
                    }
                    List<string> newArgs = new List<string>(args);
                    // Empty arguments become a literal pair of quote characters so they keep their
                    // position when the list is joined with spaces. QuoteArg leaves them as they
                    // are because they contain no whitespace.
                    while (newArgs.IndexOf("") != -1)
                    {
                        newArgs[newArgs.IndexOf("")] = @""""""; //add double quotes accept empty args
                    }
                    Process childProcess = LaunchWithRunWB2(newArgs);
                    if (childProcess == null)
                    {
                        Environment.Exit(1);
                    }
                    // Without --quiet, the launcher waits for the child's port line and echoes it
                    // before exiting. With --quiet it exits at once, and the child keeps running
                    // on its own.
                    if (!cli.OptionExists("--quiet"))
                    {
                        ReadForPort(childProcess);
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }

                }
                else if (!cli.OptionExists("--doNotLaunchChildProcess"))
                {
                    // The parent process launches a child process as a server.
                    // This parent process then reads the stdout of the child process until it finds an int value and returns that.
                    // This gets the actual port the message server is using back to the caller.

                    Assembly entry = Assembly.GetEntryAssembly();
                    string path = entry.Location;

                    List<string> newArgs = new List<string>(args);
                    while (newArgs.IndexOf("") != -1)
                    {
                        newArgs[newArgs.IndexOf("")] = @""""""; //add double quotes accept empty args
                    }
                    // Marks the child as the server role so it does not spawn yet another process.
                    newArgs.Add("--doNotLaunchChildProcess");

                    Process childProcess = new Process();
                    childProcess.StartInfo.FileName = path;
                    childProcess.StartInfo.Arguments = string.Join(" ", newArgs.ConvertAll(QuoteArg).ToArray());
                    childProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                    childProcess.StartInfo.RedirectStandardOutput = true;
                    childProcess.StartInfo.UseShellExecute = false;
                    try
                    {
                        childProcess.Start();
                    }
                    catch (System.ComponentModel.Win32Exception e)
                    {
                        Console.WriteLine("ASSEMBLY LOCATION: " + path);
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.ErrorCode);
                        Console.WriteLine(e.NativeErrorCode);
                        Console.WriteLine(e.StackTrace);
                        Console.WriteLine(e.Source);
                        Exception baseEx = e.GetBaseException();
                        Console.WriteLine(baseEx.Message);
                        Environment.Exit(1);
                    }
                    if (!cli.OptionExists("--quiet"))
                    {
                        ReadForPort(childProcess);
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // The child process, started with --doNotLaunchChildProcess, runs the server and the viewer here.

                    string helpPath = installPath + Path.DirectorySeparatorChar + "commonfiles" + Path.DirectorySeparatorChar + "help";
                    // Kept in the static field so that Start can report the port and flag the
                    // viewer as running.
                    processor = new HelpServerProcessor(helpPath, Version, serverID);
                    // Start returns the port in use, or -1 on failure, as checked next.
                    LocalTcpServer server = new LocalTcpServer(startPort, endPort, processor, true, logger);
                    activeSessionPort = server.Start();
                    // The -1 is printed before exiting with code 1. It parses as an integer, so a
                    // parent waiting in ReadForPort stops on it and relays it to its own caller.
                    if (activeSessionPort == -1)
                    {
                        Console.WriteLine(activeSessionPort);
                        Environment.Exit(1);
                    }

                    //This method launches the help viewer application and will run as the child process until the viewer ends.
                    processor.AddPort(activeSessionPort);
                    // Start blocks until the viewer is closed, so this child process lives as long
                    // as the viewer.
                    Start(AppSettings.Globals.getCurrentLanguageCode(), false, cli.OptionExists("--quiet"), logger);
                }
            }
            else
            {
                // Determine the URL for the local help
                if (InternetConnector.HelpViewerMode.IsInternetModeEnabled($"v{Version}"))
                {
                    var launchBrowser = new InternetConnector.LaunchBrowser();
                    try
                    {
                        // The string returned by OpenURL is printed to stdout, or the exception is
                        // printed instead. In both cases the finally block exits with code 0, so
                        // the local viewer is never started in internet mode.
                        System.Console.Out.WriteLine(InternetConnector.LaunchBrowser.OpenURL(Version, string.Empty));
                        
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.Out.WriteLine($"{ex.Message} {ex.StackTrace}");
                    }
                    finally
                    {
                        System.Environment.Exit(0);
                    }
                }
                else
                {
                    // For "remote" launching of the help viewer, we start a new runwb2, but DO NOT look for a port to return.
                    // We just fire-and-forget in this case.  This then starts the help viewer as a child process in this
                    // run that goes until the help viewer is exited by the user.
                    if (Environment.OSVersion.Platform == PlatformID.Unix && !cli.OptionExists("--usingRunWB2"))
                    {
                        if (logger != null)
                        {
                            logger.WriteLine("Starting with RUNWB2");
                        }
                        List<string> newArgs = new List<string>(args);
                        while (newArgs.IndexOf("") != -1)
                        {
                            newArgs[newArgs.IndexOf("")] = @""""""; //add double quotes accept empty args
                        }
                        // LaunchWithRunWB2AndExit ends this process, so nothing after this call
                        // runs.
                        LaunchWithRunWB2AndExit(newArgs);
                    }
                    else
                    {
                        // Standalone mode has no server and processor stays null, so Start prints
                        // no port.
                        Start(AppSettings.Globals.getCurrentLanguageCode(), standaloneMode: true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the child's stdout line by line, echoing every line so the caller sees everything
        /// up to and including the port. It stops at the first line that parses as an integer or at
        /// end of stream, then prints a status line. For child output "Loading" then "50003", the
        /// caller sees "Loading", "50003" and "Found port and closing". Disposing the reader does
        /// not stop the child process.
        /// </summary>
        private static void ReadForPort(Process childProcess)
        {
            bool foundPort = false;
            using (StreamReader sr = childProcess.StandardOutput)
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    Console.Out.WriteLine(line);
                    int port;
                    // int.TryParse returns false for the null line read at end of stream, so the
                    // EndOfStream check ends the loop in that case.
                    if (int.TryParse(line, out port))
                    {
                        foundPort = true;
                        break;
                    }
                    else if (sr.EndOfStream)
                    {
                        break;
                    }
                }
            }
            Console.WriteLine(foundPort ? "Found port and closing" : "Error launching help server");
        }

        // Finds all ports that match the given sessionID.  There should typically only be one entry returned.
        public static int CheckForCurrentSession(string sessionID, ILogger logger = null)
        {
            // Builds the session key from the revision, the OS user name and the session ID, e.g.
            // "261_user1_abc". It asks PortList for ports registered under that key and returns
            // the first one whose server confirms the key. It returns -1 when none does, including
            // when no ports are listed.
            Log(logger, $"Check for Current Session");
            string checkServerId = $"{Version}_{Environment.UserName}_{sessionID}";
            PortList portList = new PortList(Version);
            List<int> foundPorts = new List<int>(portList.FindPort(checkServerId));

            foreach (int port in foundPorts)
            {
                if (tryPort(port, checkServerId, logger) == true)
                {
                    return port;
                }
            }
            return -1;
        }

        /// <summary>
        /// Asks the server on a loopback port whether it owns serverID. It sends one request line,
        /// treats exactly "ITS ME" as a match, then sends QUIT to end the exchange. Any exception,
        /// such as a refused connection or a dropped stream, yields false, so a dead port simply
        /// counts as no match.
        /// </summary>
        public static bool tryPort(int port, string serverID, ILogger logger = null)
        {
            Log(logger, $"Trying port: {port}");

            bool foundPort = false;
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    client.Connect("127.0.0.1", port);
                    using (NetworkStream networkStream = client.GetStream())
                    using (StreamWriter writer = new StreamWriter(networkStream))
                    using (StreamReader reader = new StreamReader(networkStream))
                    {
                        // The request must be flushed before ReadLine; otherwise it stays in the
                        // writer's buffer and the read waits for a reply to a request never sent.
                        writer.WriteLine($"MELMEDEX HELP SYSTEM REQUEST {serverID}");
                        writer.Flush();
                        string response = reader.ReadLine();

                        if (response != null && (response.Equals("ITS ME")))
                        {
                            foundPort = true;
                            Log(logger, $"Found port: {port}");
                        }
                        writer.WriteLine("QUIT");
                        writer.Flush();
                    }
                }
                catch (Exception)
                {
                    //could not make the connection probably, does not mean there is no active session
                }
            }

            return foundPort;
        }

        /// <summary>
        /// Quotes an argument only when it contains a space or tab; other arguments, even ones
        /// holding quotes, pass through unchanged. Inside quotes, each quote is escaped and the
        /// backslashes before it are doubled. So a "b" becomes "a \"b\"", and C:\x y\ becomes "C:\x
        /// y\\", with the trailing backslash doubled while the one in C:\x stays single.
        /// </summary>
        private static string QuoteArg(string arg)
        {
            if (arg.IndexOfAny(new[] { ' ', '\t' }) == -1) return arg;
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                // Backslashes are counted rather than written at once, because how they are
                // escaped depends on the character that follows them.
                if (c == '\\') { backslashes++; continue; }
                if (c == '"') sb.Append('\\', backslashes * 2 + 1);
                else sb.Append('\\', backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Logging helper that ignores a null logger and prefixes the managed thread ID, so lines
        /// written from different threads can be told apart.
        /// </summary>
        private static void Log(ILogger logger, string message)
        {
            if (logger != null)
            {
                logger.WriteLine($"ThreadId {Thread.CurrentThread.ManagedThreadId}: {message}");
            }
        }

        /* Starts the main application window with given settings.
         * Pass in the current culture to display the right languages. */
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Start(string language, bool standaloneMode = false, bool quiet = false, ILogger logger = null)
        {
            // App.Init runs before the port is printed, so the launcher only receives the port
            // once the app is initialized.
            App.Init(Version, standaloneMode, language);

            if (processor != null)
            {
                processor.ViewerStarted = true;
                // This is the integer line that ReadForPort in the launching process waits for.
                if (!quiet) Console.Out.WriteLine(processor.Port); //sends port number to the parent process
            }

            App.Run(); //this line does not return until the app is terminated

            if (processor != null)
            {
                // Reset once Run returns, marking the viewer as closed for the processor.
                processor.ViewerStarted = false;
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string frameworkDir = GetFrameworkBinDirectory();
            string assemblyName = new AssemblyName(args.Name).Name;
            string assemblyPath = frameworkDir + Path.DirectorySeparatorChar + assemblyName + ".dll";
            if (File.Exists(assemblyPath))
            {
                Assembly assembly = Assembly.LoadFrom(assemblyPath);
                return assembly;
            }
            return null;
        }

        /// <summary>
        /// The AWP_ROOT261 variable is used when it is set and non-empty. Otherwise the root is
        /// three levels above the application base directory, so a base of "/x/y/p/q/r/" gives
        /// "/x/y".
        /// </summary>
        private static string GetInstallDirectory()
        {
            string installDir = Environment.GetEnvironmentVariable("AWP_ROOT261");
            if (string.IsNullOrEmpty(installDir))
            {
                installDir = AppDomain.CurrentDomain.BaseDirectory;
                installDir = Path.Combine(Path.Combine(Path.Combine(installDir, ".."), ".."), "..");
                installDir = Path.GetFullPath(installDir);
            }
            return installDir;
        }

        /// <summary>
        /// Fallback used when the install root has no Framework folder: a Toolkit folder one level
        /// above the base directory, e.g. "/x/y/p/q/r/" gives "/x/y/p/q/r/../Toolkit", left
        /// unnormalized.
        /// </summary>
        private static string GetToolkitDirectory()
        {
            string installDir = AppDomain.CurrentDomain.BaseDirectory;
            installDir = Path.Combine(Path.Combine(installDir, ".."), "Toolkit");
            return installDir;
        }

        /// <summary>
        /// Result is root/bin/platform, where root is install/Framework if it exists and the
        /// Toolkit folder otherwise; e.g. "/opt/app/Framework/bin/Linux64" on 64-bit Linux.
        /// </summary>
        private static string GetFrameworkBinDirectory()
        {
            string installDir = GetInstallDirectory();
            string frameworkDir = Path.Combine(installDir, "Framework");
            if (!Directory.Exists(frameworkDir))
            {
                frameworkDir = GetToolkitDirectory();
            }
            frameworkDir = Path.Combine(frameworkDir, "bin");
            frameworkDir = Path.Combine(frameworkDir, FrameworkPlatform);
            return frameworkDir;
        }

        /// <summary>
        /// Picks the bin subfolder from the OS family and the pointer size (4 bytes for 32-bit, 8
        /// for 64-bit). Any other OS, such as PlatformID.MacOSX, throws NotSupportedException.
        /// </summary>
        private static string FrameworkPlatform
        {
            get
            {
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
                throw new System.NotSupportedException("The current OS is not supported!");
            }
        }
    }
}
