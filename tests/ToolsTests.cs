/*
 * Exercises the shared tools library one piece per test: command-line parsing, file loggers, a
 * local TCP message server, file-system and settings helpers, XML and service-message escaping,
 * process-tree killing, a file-backed table store, and date, HTML and user-account helpers. Each
 * test instance gets its own temp folder, which the constructor creates and Dispose deletes
 * recursively, so file-writing tests never share output. Checks go through the public calls,
 * except where a socket, a shell process or /proc is driven directly to observe the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ToolsCommonLibrary;
using ToolsCommonLibrary.CommandLine;
using ToolsCommonLibrary.Communication;
using ToolsCommonLibrary.Logging;
using Xunit;

namespace NewGenViewer.Tests
{
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in N format (32 hex digits, no dashes) makes the folder unique per
        /// instance, and xUnit builds a new instance for each test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ToolsTests_" + Guid.NewGuid().ToString("N"));

        public ToolsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The recursive delete removes whatever a test left in the folder, subfolders
            // included.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CliParsesOptionsAndRefusesMissingOrUnknownOnes()
        {
            var cli = new CLI(new[] { "-inputDir", "a", "b", "-out", "x" });
            // The test expects captureAll to gather both 'a' and 'b' as -inputDir arguments, while
            // -out takes only its single 'x'.
            cli.AddOption("-inputDir", "folders", true, 1, captureAll: true);
            cli.AddOption("-out", "output", false, 1);
            cli.AddOption("-quiet", "no output");
            Assert.True(cli.Parse());
            Assert.Equal(new List<string> { "a", "b" }, cli.GetOptionArgs("-inputDir"));
            Assert.Equal("x", cli.GetOptionArg("-out"));
            // -quiet is declared but not passed, so OptionExists must report false: it tests
            // presence on the command line, not declaration.
            Assert.False(cli.OptionExists("-quiet"));

            // -inputDir is declared with true here and is absent from the arguments, so Parse must
            // fail.
            var missing = new CLI(new[] { "-out", "x" });
            missing.AddOption("-inputDir", "folders", true, 1);
            missing.AddOption("-out", "output", false, 1);
            Assert.False(missing.Parse());

            // -what is never declared on this parser, so Parse must return false.
            var unknown = new CLI(new[] { "-what" });
            Assert.False(unknown.Parse());
        }

        [Fact]
        public void LoggersAppendTimestampedLines()
        {
            // The logs subfolder does not exist yet, so the first logger has to create it before
            // its write can succeed.
            string file = Path.Combine(dir, "logs", "a.log");
            // Both loggers append to one file, so 'two' lands after 'one'; only each line's ending
            // (' -', a tab, the text) is checked, because the stamp before it varies.
            new Logger(false, file, true).WriteLine("one");
            new FileSafeLogger(false, file).WriteLine("two");
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" -\tone", lines[0]);
            Assert.EndsWith(" -\ttwo", lines[1]);

            // Without append a logger starts the file afresh, then keeps each line it writes.
            var logger = new Logger(false, file, false);
            logger.WriteLine("three");
            logger.WriteLine("four");
            // The safe logger writes to its own '.safe' file so its line count is not mixed with
            // the plain logger's.
            var safeLogger = new FileSafeLogger(false, file + ".safe", false);
            safeLogger.WriteLine("three");
            safeLogger.WriteLine("four");
            Assert.Equal(2, File.ReadAllLines(file).Length);
            Assert.Equal(2, File.ReadAllLines(file + ".safe").Length);
        }

        /// <summary>
        /// Replies to each request with its text upper-cased plus a newline, so the client can read
        /// the reply with ReadLine; Shutdown only sets the event, which lets the test see when the
        /// server calls it.
        /// </summary>
        private class UpperProcessor : IMessageServerProcessor
        {
            public readonly ManualResetEvent ShutDown = new ManualResetEvent(false);

            public byte[] ProcessMessage(byte[] message, ILogger logger = null)
            {
                return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(message).ToUpper() + "\n");
            }

            public void Shutdown()
            {
                ShutDown.Set();
            }
        }

        [Fact]
        public void LocalTcpServerAnswersLinesAndShutsDownWhenTheLastClientLeaves()
        {
            var processor = new UpperProcessor();
            // Start returns the port it actually bound, which must fall within the 50100–50119
            // range given here.
            var server = new LocalTcpServer(50100, 50119, processor, true);
            int port = server.Start();
            Assert.InRange(port, 50100, 50119);
            using (var client = new TcpClient("127.0.0.1", port))
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // The request ends in a newline; ReadLine strips the newline from the reply,
                // leaving "HELLO".
                byte[] request = Encoding.UTF8.GetBytes("hello\n");
                stream.Write(request, 0, request.Length);
                Assert.Equal("HELLO", reader.ReadLine());
                // WaitOne(0) polls without blocking: while this client is still connected,
                // Shutdown must not have been called yet.
                Assert.False(processor.ShutDown.WaitOne(0));
            }
            // Leaving the using block closes the client; the server then has up to five seconds to
            // call Shutdown on the processor.
            Assert.True(processor.ShutDown.WaitOne(5000));
            server.Stop();
        }

        [Fact]
        public void FileSystemToolsImplListsAndOpensFiles()
        {
            IFileSystemTools fs = FileSystemToolsImpl.Instance;
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "a.txt"), "abc");
            // The folder holds exactly one subfolder, so the top-level listing must be that one
            // full path.
            Assert.Equal(new[] { Path.Combine(dir, "sub") }, fs.DirectoryGetDirectories(dir, "*", SearchOption.TopDirectoryOnly));
            Assert.True(fs.FileExists(Path.Combine(dir, "sub", "a.txt")));
            Assert.False(fs.DirectoryExists(Path.Combine(dir, "none")));
            // FileShare.ReadWrite lets the open go ahead even while another handle has the file
            // open for writing.
            using (var reader = new StreamReader(fs.OpenFile(Path.Combine(dir, "sub", "a.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Equal("abc", reader.ReadToEnd());
        }

        [Fact]
        public void ConfigSettingsSavesAndLoads()
        {
            // A unique application name keeps this run's settings folder apart from any other
            // application's.
            string app = "ToolsTests_" + Guid.NewGuid().ToString("N");
            var settings = new ConfigSettings(app);
            try
            {
                settings.SetString("Color", "blue");
                settings.EmailAddress = "me@example.org";
                // The second instance can only see the values once WriteSettingsToCache has stored
                // them, and its constructor reads them back.
                settings.WriteSettingsToCache();
                var loaded = new ConfigSettings(app);
                Assert.Equal("blue", loaded.GetString("Color"));
                Assert.Equal("me@example.org", loaded.EmailAddress);
            }
            finally
            {
                // The settings folder is removed in finally, so a failed assert still leaves
                // nothing behind.
                Directory.Delete(settings.ApplicationDataPath, true);
            }
        }

        [Fact]
        public void XmlWriterImplWritesAttributesAsCharacterReferences()
        {
            var stream = new MemoryStream();
            using (var writer = new XmlWriterImpl())
            {
                // OmitXmlDeclaration keeps the expected output down to the element markup alone.
                writer.Create(stream, new XmlWriterSettings { OmitXmlDeclaration = true, CloseOutput = false });
                writer.WriteStartElement("a");
                writer.WriteAttributeString("b", "caf\u00e9 & \"co\"");
                writer.WriteElementString("c", "caf\u00e9");
                writer.WriteEndElement();
                writer.Flush();
            }
            // In the attribute, é becomes the numeric reference &#233; and & and quotes become
            // entities, while element text keeps é as raw UTF-8; a leading byte-order mark is
            // trimmed, if present, before comparing.
            Assert.Equal("<a b=\"caf&#233; &amp; &quot;co&quot;\"><c>caf\u00e9</c></a>", new UTF8Encoding(false).GetString(stream.ToArray()).TrimStart('\uFEFF'));
        }

        [Fact]
        public void TeamCityOpsEscapesServiceMessages()
        {
            // Service-message values escape with a leading bar: ' becomes |', [ and ] become |[
            // and |], and a newline becomes |n.
            Assert.Equal("##teamcity[buildStatus status='FAILURE' text='it|'s |[x|]|n']",
                TeamCityOps.ChangeBuildStatus(TeamCityStatus.FAILURE, "it's [x]\n"));
            // A bar inside a value is doubled, so t|1 becomes t||1; the second argument appears as
            // flowId.
            Assert.Equal("##teamcity[testStarted flowId='f1' name='t||1']", TeamCityOps.StartTest("t|1", "f1"));
        }

        [Fact]
        public void ProcessUtilitiesKillsATreeItStarted()
        {
            // The shell starts two background sleeps, then loops on wait so it stays alive as
            // their parent; this needs a Unix shell and /proc.
            var parent = Process.Start(new ProcessStartInfo("sh", "-c \"sleep 60 & sleep 60 & while :; do wait; done\"") { UseShellExecute = false });
            Dictionary<int, string> children = null;
            // Polls every 100 ms, up to 50 times (about five seconds), until both sleeps appear as
            // children.
            for (int i = 0; i < 50 && (children == null || children.Count < 2); i++)
            {
                Thread.Sleep(100);
                children = ProcessUtilities.GetChildProcesses(parent.Id);
            }
            Assert.Equal(2, children.Count);
            // The child map found above is handed in, and the returned map must include the
            // parent's own pid.
            var killed = ProcessUtilities.KillProcessTree(parent.Id, children);
            Assert.True(parent.WaitForExit(5000));
            Assert.Contains(parent.Id, killed.Keys);
            // A short pause lets the kills take effect before each child's /proc entry is read.
            Thread.Sleep(200);
            // A killed child nobody reaps stays a zombie ("Z") until the container's init takes it.
            Assert.All(children.Keys, pid => Assert.True(!File.Exists("/proc/" + pid + "/stat")
                || File.ReadAllText("/proc/" + pid + "/stat").Split(' ')[2] == "Z"));
        }

        [Fact]
        public void DBAccessPrototypeKeepsRecordsInFiles()
        {
            var db = new DBAccessPrototype();
            // Only the folder argument is given; the records are kept in files under the test
            // folder.
            db.SetConnection(null, dir, null);
            IDBAccessRecord row = db.NewTableRow("Tool");
            row["Name"] = "viewer";
            row["Owner"] = "ann";
            // Insert returns the stored row with its ID counting up from 1: the first insert gets
            // 1 and the second gets 2.
            Assert.Equal(1, db.InsertTableRow("Tool", row)["ID"]);
            row = db.NewTableRow("Tool");
            row["Name"] = "indexer";
            row["Owner"] = "bob";
            Assert.Equal(2, db.InsertTableRow("Tool", row)["ID"]);

            // The filter names 'Owner' but the row is read back as 'NAME', so column keys are
            // expected upper-case; a plain filter value is an equality match.
            Assert.Equal(new[] { "indexer" }, db.Select("Tool", new Hashtable { { "Owner", "bob" } }).Select(r => (string)r["NAME"]));
            // Distinct names come back sorted, with indexer before viewer even though viewer was
            // inserted first.
            Assert.Equal(new[] { "indexer", "viewer" }, db.SelectDistinct("Tool", "Name"));

            // row is still the object inserted second, so updating it where ID is 2 changes only
            // that record.
            row["Owner"] = "cy";
            db.UpdateTableRow("Tool", row, new Hashtable { { "ID", 2 } });
            Assert.Equal("cy", db.Select("Tool", new Hashtable { { "ID", 2 } }).Single()["OWNER"]);
            // A two-element array gives an operator and a value; '=' matches just as the plain
            // value does.
            Assert.Equal(new[] { "indexer" }, db.Select("Tool", new Hashtable { { "Owner", new object[] { "=", "cy" } } }).Select(r => (string)r["NAME"]));
            row["Owner"] = "dan";
            // The update returns the changed record: only row 2 has Owner 'cy', and row 1 keeps
            // its owner, as the next line checks.
            Assert.Equal(2, db.UpdateTableRow("Tool", row, new Hashtable { { "Owner", "cy" } })["ID"]);
            Assert.Equal("ann", db.Select("Tool", new Hashtable { { "ID", 1 } }).Single()["OWNER"]);

            // A star stands for any run of characters, none included; the rest matches as it is, whole.
            Assert.Single(db.Select("Tool", new Hashtable { { "Name", "viewer*" } }));
            // '*dex' would need the name to end in dex; indexer ends in 'er', so nothing matches.
            Assert.Empty(db.Select("Tool", new Hashtable { { "Name", "*dex" } }));
            // Under LIKE the dot is a plain character rather than any-character, so 'v.ew*' does
            // not match viewer.
            Assert.Empty(db.Select("Tool", new Hashtable { { "Name", new object[] { "LIKE", "v.ew*" } } }));
            // Delete uses the same star matching, so view* removes viewer and leaves only indexer.
            db.DeleteTableRow("Tool", new Hashtable { { "Name", "view*" } });
            Assert.Equal(new[] { "indexer" }, db.SelectDistinct("Tool", "Name"));
        }

        [Fact]
        public void DateTimeOpsCountsWeekDaysAcrossWeekends()
        {
            // 2024-01-05 is a Friday.
            Assert.Equal(2, DateTimeOps.NumberOfWeekDays(new DateTime(2024, 1, 5), new DateTime(2024, 1, 8)));
            // Both ends count when they fall on weekdays: Friday 5 to Monday 8 gives 2, Saturday
            // to Sunday gives 0, and Wednesday 3 to Tuesday 9 gives Wed, Thu, Fri, Mon, Tue = 5.
            Assert.Equal(0, DateTimeOps.NumberOfWeekDays(new DateTime(2024, 1, 6), new DateTime(2024, 1, 7)));
            Assert.Equal(5, DateTimeOps.NumberOfWeekDays(new DateTime(2024, 1, 3), new DateTime(2024, 1, 9)));
        }

        [Fact]
        public void HtmlOpsEscapesTagsButKeepsLinks()
        {
            // With false, the b tags are escaped to &lt; and &gt;, while the a element and its
            // href pass through as written.
            Assert.Equal("&lt;b&gt;x&lt;/b&gt; <a href=\"u\">l</a>", HtmlOps.ReplaceExistingHtml("<b>x</b> <a href=\"u\">l</a>", false));
        }

        [Fact]
        public void UserAccountsThatAreEqualHashAlike()
        {
            // The two accounts differ only in the case of the name, so a set keeping just one
            // shows they compare equal and hash alike.
            Assert.Single(new HashSet<UserAccount> { new UserAccount(@"OTHER\ann"), new UserAccount(@"OTHER\Ann") });
        }

        [Fact]
        public void UserFinderKeepsAddressesAndFindsNoDirectoryHere()
        {
            var finder = new UserFinder();
            // An input with @ comes back unchanged, while a bare user name gives null for both the
            // address and the full name.
            Assert.Equal("ann@example.org", finder.GetEmailAddress("ann@example.org"));
            Assert.Null(finder.GetEmailAddress("ann"));
            Assert.Null(finder.GetFullNameFromUserName("ann"));
        }
    }
}
