/*
 * Integration tests that run the database helpers, the usage tracker and the mailers against a
 * live local database and a local SMTP listener. The constructor points the tracker and mail
 * server settings at this machine before each test. The database tests drop and recreate their
 * tables, so every run starts from empty tables. SmtpListener serves one client at a time on a
 * background thread and records each message with its envelope lines, and the mail test disposes
 * it to stop the accept loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolsCommonLibrary;
using ToolsCommonLibrary.DB;
using Xunit;

namespace NewGenViewer.Tests
{
    /// <summary>
    /// Needs the MariaDB that .ci/run starts on 127.0.0.1 (databases ToolsTests and
    /// MELMEDEXToolsMonitor, user "user"), and port 25 on 127.0.0.1 free for the tests' own SMTP
    /// listener (root). The settings below point the tracker and the mailers at this machine.
    /// </summary>
    public class ToolsDbMailTests
    {
        /// <summary>
        /// Connection details shared by every test.
        /// </summary>
        const string Host = "127.0.0.1", User = "user", Password = "<db-password>";

        /// <summary>
        /// xUnit builds a new instance for each test, so these process-wide variables are set again
        /// before every test runs.
        /// </summary>
        public ToolsDbMailTests()
        {
            Environment.SetEnvironmentVariable("TOOLS_TRACKER_DB_HOST", Host);
            Environment.SetEnvironmentVariable("TOOLS_MAIL_SERVER", Host);
        }

        [Fact]
        public void SimpleDBRunsStatementsAndQueries()
        {
            using (var db = new SimpleDB(Host, "ToolsTests", User, Password))
            {
                // Dropping the table first makes a rerun start empty, so the row counts checked
                // below hold.
                db.ExecuteNonQuery("DROP TABLE IF EXISTS Note");
                db.ExecuteNonQuery("CREATE TABLE Note (ID INT AUTO_INCREMENT PRIMARY KEY, Text VARCHAR(50), Size INT)");
                // The argument contains an apostrophe and is read back unchanged below, so Format
                // must escape it for the SQL literal.
                Assert.Equal(1, db.ExecuteNonQuery(SimpleDB.Format("INSERT INTO Note (Text, Size) VALUES ('{0}', 3)", "o'brien")));
                int id = db.GetLastInsertID();
                // Selecting by the ID from GetLastInsertID must give exactly one row, or Single
                // throws.
                ISimpleDBRow row = db.ExecuteQuery("SELECT * FROM Note WHERE ID = " + id).Rows.Single();
                // Column lookup ignores case: "text" and "SIZE" match the columns Text and Size.
                Assert.Equal("o'brien", row["text"].AsString());
                Assert.Equal(3, row["SIZE"].AsInt());
                // An unknown column name gives a null value and does not throw.
                Assert.Null(row["missing"].Value());

                // A value that cannot be converted fails the query but leaves the connection usable.
                Assert.ThrowsAny<Exception>(() => db.ExecuteQuery("SELECT CAST('0000-00-00' AS DATE)"));
                // The alias "One" is found as "one" on the same connection, after the failed
                // query.
                Assert.Equal(1, db.ExecuteQuery("SELECT 1 AS One").Rows.Single()["one"].AsInt());
            }
        }

        [Fact]
        public void DBAccessInsertsSelectsJoinsUpdatesAndDeletesInTransactions()
        {
            // The tables are set up through SimpleDB, which is disposed before DBAccess is used.
            using (var setup = new SimpleDB(Host, "ToolsTests", User, Password))
            {
                setup.ExecuteNonQuery("DROP TABLE IF EXISTS Tool");
                setup.ExecuteNonQuery("DROP TABLE IF EXISTS Owner");
                setup.ExecuteNonQuery("CREATE TABLE Owner (ID INT AUTO_INCREMENT PRIMARY KEY, OwnerName VARCHAR(50))");
                setup.ExecuteNonQuery("CREATE TABLE Tool (ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), OwnerId INT)");
            }
            var db = new DBAccess(Host, "ToolsTests", User, Password);
            db.DataBase = "ToolsTests"; // rebuilds the connection string, password kept
            IDBAccessRecord owner = db.NewTableRow("Owner");
            owner["OwnerName"] = "ann";
            // InsertTableRow returns the stored record with its generated ID, which becomes the
            // OwnerId of both tools.
            object ownerId = db.InsertTableRow("Owner", owner)["ID"];
            Assert.NotNull(ownerId);
            foreach (string name in new[] { "viewer", "indexer" })
            {
                IDBAccessRecord tool = db.NewTableRow("Tool");
                tool["Name"] = name;
                tool["OwnerId"] = ownerId;
                Assert.NotNull(db.InsertTableRow("Tool", tool)["ID"]);
            }

            // The join links Tool.OwnerId to Owner.ID, and the returned record carries the owner's
            // columns, read here in upper case.
            var joined = db.Select("Tool", new Hashtable { { "Tool.Name", "viewer" } }, new Join("Tool", "Owner", "OwnerId", "ID")).Single();
            Assert.Equal("ann", joined["OWNERNAME"]);

            IDBAccessRecord indexer = db.Select("Tool", new Hashtable { { "Name", "indexer" } }).Single();
            indexer["Name"] = "indexer2";
            // Filtering the update on the row's ID changes only the indexer row.
            db.UpdateTableRow("Tool", indexer, new Hashtable { { "ID", indexer["ID"] } });
            // The distinct names are expected in alphabetical order.
            Assert.Equal(new[] { "indexer2", "viewer" }, db.SelectDistinct("Tool", "Name"));

            db.StartTransaction();
            // The row is locked inside the open transaction before it is changed.
            IDBAccessRecord locked = db.SelectForUpdate("Tool", new Hashtable { { "Name", "viewer" } }).Single();
            var change = db.NewTableRow("Tool");
            change["Name"] = "viewer2";
            Assert.True(db.UpdateTableRowInTransaction("Tool", change, new Hashtable { { "ID", locked["ID"] } }));
            // Rolling back discards the change, so "viewer" is still found once.
            db.RollbackTransaction();
            Assert.Single(db.Select("Tool", new Hashtable { { "Name", "viewer" } }));
            db.StartTransaction();
            // The same change record is used again, and this time the commit makes it stick.
            db.UpdateTableRowInTransaction("Tool", change, new Hashtable { { "ID", locked["ID"] } });
            db.CommitTransaction();
            Assert.Single(db.Select("Tool", new Hashtable { { "Name", "viewer2" } }));

            // The asterisk acts as a wildcard: "view*" removes the "viewer2" row.
            db.DeleteTableRow("Tool", new Hashtable { { "Name", "view*" } });
            Assert.Equal(new[] { "indexer2" }, db.SelectDistinct("Tool", "Name"));
        }

        [Fact]
        public void ToolsTrackerWritesAUsageRow()
        {
            // A GUID in the tool name keeps rows from earlier or parallel runs from matching.
            string tool = "ToolsTests_" + Guid.NewGuid().ToString("N");
            // The static call writes through the host set in the constructor, and the apostrophe
            // in the description must come back unchanged.
            ToolsTracker.StaticLogUsage(tool, "2.6.1", "ann", "it's opened");
            var tracker = new ToolsTracker();
            // The tracker's rows for today are filtered with a DataTable expression on the tool
            // name.
            DataRow row = tracker.GetAllByDate(DateTime.Now).Tables[0].Select("toolName = '" + tool + "'").Single();
            Assert.Equal("it's opened", row["operationDescription"]);
            // The test relies on this query, with empty filters and default dates, returning
            // today's row for the tool.
            var all = new DBAccess(Host, "MELMEDEXToolsMonitor", User, Password).QueryTable(tracker.GenerateQuery("", "", "", "", new DateTime(), new DateTime()));
            Assert.Single(all.Select("toolName = '" + tool + "'"));
            // Removing by name cleans up, and the next check confirms that no row is left.
            tracker.RemoveAllTasksWithName(tool);
            Assert.Empty(tracker.GetAllByDate(DateTime.Now).Tables[0].Select("toolName = '" + tool + "'"));
        }

        /// <summary>
        /// Takes mail on 127.0.0.1:25 and keeps each message with its envelope lines.
        /// </summary>
        private sealed class SmtpListener : IDisposable
        {
            /// <summary>
            /// Start in the constructor throws if another process already holds port 25.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            /// <summary>
            /// The server thread adds to this list under its lock, and the test reads it.
            /// </summary>
            public readonly List<string> Messages = new List<string>();

            public SmtpListener()
            {
                listener.Start();
                // As a background thread it does not keep the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                try
                {
                    // Clients are served one after another, and the loop ends when Stop makes
                    // AcceptTcpClient throw, which the handlers below catch.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // With AutoFlush each reply reaches the client at once, and NewLine
                            // gives the CRLF line endings SMTP uses.
                            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                            var message = new StringBuilder();
                            writer.WriteLine("220 localhost");
                            for (string line; (line = reader.ReadLine()) != null;)
                            {
                                // The first four characters, in upper case, are taken as the verb:
                                // "rcpt TO:<x>" becomes "RCPT", and "EHLO host" gets a plain "250
                                // ok".
                                string command = line.Length < 4 ? line : line.Substring(0, 4).ToUpperInvariant();
                                if (command == "DATA")
                                {
                                    writer.WriteLine("354 end with .");
                                    // The body is collected up to the lone "." line that ends
                                    // DATA.
                                    while ((line = reader.ReadLine()) != ".")
                                        message.AppendLine(line);
                                    lock (Messages)
                                        Messages.Add(message.ToString());
                                    // Clearing lets a later message on the same connection start
                                    // with only its own envelope lines.
                                    message.Clear();
                                }
                                else if (command == "MAIL" || command == "RCPT")
                                    message.AppendLine(line);
                                // Every command gets a reply, including DATA once its body is
                                // stored.
                                writer.WriteLine(command == "DATA" ? "250 queued" : command == "QUIT" ? "221 bye" : "250 ok");
                                if (command == "QUIT")
                                    break;
                            }
                        }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }

            public void Dispose()
            {
                // Stopping the listener ends the accept loop on the server thread.
                listener.Stop();
            }
        }

        [Fact]
        public void MailersSendThroughTheMailServerSetting()
        {
            // A temporary file serves as the attachment, and it is deleted at the end.
            string attachment = Path.GetTempFileName();
            File.WriteAllText(attachment, "attached text");
            using (var smtp = new SmtpListener())
            {
                var emailer = new EmailerImpl();
                // The test treats a null return as a sent message.
                Assert.Null(emailer.SendHTMLMail(new List<string> { "ann@example.org" }, "bob@example.org",
                    new List<string> { "cy@example.org" }, new List<string> { "dee@example.org" }, "Report", "<b>done</b>",
                    new List<string> { attachment }));
                // A single string with recipients separated by a semicolon must give a RCPT line
                // for each address.
                Assert.Null(emailer.SendStandardMail("ann@example.org; eve@example.org", "bob@example.org", null, null, "Plain", "just text"));
#pragma warning disable 618
                // Warning 618 is suppressed only around this call to the obsolete Email API.
                Assert.Null(Email.SendHTMLMail("ann@example.org", "bob@example.org", "", "", "Old", "<i>old</i>"));
#pragma warning restore 618

                // Three sends give three messages, in the order in which they were sent.
                Assert.Equal(3, smtp.Messages.Count);
                string html = smtp.Messages[0];
                // The address from the fourth list appears as a RCPT line in the envelope.
                Assert.Contains("RCPT TO:<dee@example.org>", html);
                Assert.Contains("Subject: Report", html);
                Assert.Contains("text/html", html);
                Assert.Contains(Path.GetFileName(attachment), html);
                // The attachment's content travels Base64-encoded in the body.
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), html);
                Assert.Contains("RCPT TO:<eve@example.org>", smtp.Messages[1]);
                Assert.Contains("text/plain", smtp.Messages[1]);
                Assert.Contains("Subject: Old", smtp.Messages[2]);
            }
            File.Delete(attachment);
        }
    }
}
