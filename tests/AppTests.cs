/*
 * Runs the viewer's Program entry points without a window. Main is called in-process with
 * command-line arguments and its console output is captured. Server mode is checked by starting a
 * help server and sending it lines over TCP. The constructor points the static settings folder at
 * a fresh temp folder and sets the install and online-root environment variables, and Dispose
 * undoes each change. So a test has no settings file unless it copies one in. Joining the
 * "TOCModel" collection keeps these tests from running alongside the other class that shares this
 * static state.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using InternetConnector;
using NewGenViewerMVC.App;
using NewGenViewerMVC.Data;
using NewGenViewerMVC.Models.Settings;
using ToolsCommonLibrary.Communication;
using Xunit;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// The viewer program's modes that need no window, run through Program on the stub install.
    /// </summary>
    [Collection("TOCModel")]
    public class AppTests : IDisposable
    {
        static readonly string StubInstall = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        static readonly string HelpRoot = Path.Combine(StubInstall, "commonfiles", "help");
        /// <summary>
        /// A new folder name per test instance, so settings one test writes are not read by
        /// another; Dispose deletes it.
        /// </summary>
        readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "appTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the static location, so Dispose can put back the
        /// value other test classes rely on.
        /// </summary>
        readonly string savedSettingsFolder = SettingsModel.SettingsDirectoryLocation;

        public AppTests()
        {
            SettingsModel.SettingsDirectoryLocation = settingsFolder;
            Environment.SetEnvironmentVariable("AWP_ROOT261", StubInstall);
            Environment.SetEnvironmentVariable(HelpViewerMode.DocRootVariable, null);
        }

        public void Dispose()
        {
            SettingsModel.SettingsDirectoryLocation = savedSettingsFolder;
            Environment.SetEnvironmentVariable("AWP_ROOT261", null);
            Environment.SetEnvironmentVariable(HelpViewerMode.DocRootVariable, null);
            if (Directory.Exists(settingsFolder)) Directory.Delete(settingsFolder, true);
        }

        /// <summary>The settings file the stub install ships to choose local help.</summary>
        string InstallLocalHelpSettings()
        {
            string folder = Path.Combine(settingsFolder, "v261", "anshelp");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "HelpSettings.xml");
            // The copied file under v261/anshelp is what makes the calls that follow resolve
            // against the local help folder under HelpRoot.
            File.Copy(Path.Combine(StubInstall, "config", "Melmedex", "v261", "anshelp", "HelpSettings.xml"), file);
            return file;
        }

        static string Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is process-wide, so it is restored in finally even if Main throws;
            // TrimEnd drops the newline after the printed line.
            Console.SetOut(output);
            try { Program.Main(args); }
            finally { Console.SetOut(console); }
            return output.ToString().TrimEnd();
        }

        [Fact]
        public void ReturnUrl_PrintsTheLocalPageOrTheOnlineAddress()
        {
            string settingsFile = InstallLocalHelpSettings();
            // With local help, a valid call prints the absolute page path under HelpRoot with its
            // fragment, and an unknown prefix prints the error line instead.
            Assert.Equal(HelpRoot + "/en-us/help/book1/ch1.html#req", Run("--returnUrl", "sample:inst"));
            Assert.Equal("Error: Help call \"NOPE:x\" is invalid. Could not retrieve a URL or relative path.", Run("--returnUrl", "NOPE:x"));

            // Deleting the settings file switches to online mode, so pages are printed under the
            // root from the environment variable; the second call's part after the colon becomes
            // the path under en-us/help.
            File.Delete(settingsFile);
            Environment.SetEnvironmentVariable(HelpViewerMode.DocRootVariable, "file:///online/help/");
            Assert.Equal("file:///online/help/en-us/help/book1/ch1.html#req", Run("--returnUrl", "SAMPLE:INSTALL"));
            Assert.Equal("file:///online/help/en-us/help/book1/ch2.html", Run("--returnUrl", "MELMEDEX:book1/ch2.html"));
        }

        [Fact]
        public void SetRemoteHelpPath_StoresTheHelpLocationAndKeepsLocalHelp()
        {
            InstallLocalHelpSettings();
            // Prints nothing on success; the saved settings hold the new location while
            // useInternet stays false from the copied file.
            Assert.Equal("", Run("--setRemoteHelpPath", "/srv/help"));
            var settings = new HelpLocationSettingsModel("v261");
            Assert.Equal("/srv/help", settings.HelpLocation);
            Assert.False(settings.useInternet);
        }

        [Fact]
        public void ServerMode_SessionProbeFindsTheServerThatAnswersHelpCallsByLine()
        {
            string session = "appTests" + Guid.NewGuid().ToString("N");
            var processor = new HelpServerProcessor(HelpRoot, "261", session);
            var server = new LocalTcpServer(50120, 50139, processor);
            // Start returns the port that the client connects to below; registering that port with
            // the processor is what lets CheckForCurrentSession find it by session name.
            int port = server.Start();
            processor.AddPort(port);
            processor.ViewerStarted = true;
            try
            {
                Assert.Equal(port, Program.CheckForCurrentSession(session));
                using (var client = new TcpClient("127.0.0.1", port))
                {
                    // Online mode (no settings file) with no online root: nothing is opened.
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Both calls go out in one write, separated by newlines, and the server
                    // answers with one line per call in the same order.
                    byte[] calls = Encoding.UTF8.GetBytes("SAMPLE:INSTALL\nNOPE:x\n");
                    stream.Write(calls, 0, calls.Length);
                    Assert.Equal("Processed help call", reader.ReadLine());
                    Assert.Equal("Invalid Help Request: NOPE:x", reader.ReadLine());
                }
            }
            finally
            {
                // Runs even if an assertion fails, so the version 261 port list keeps no entry for
                // this session and the server stops.
                new PortList("261").RemovePort(port);
                server.Stop();
            }
        }
    }
}
