/*
 * Writes, reads and deletes rows of the ToolsTracker table through DBAccess, one row per recorded
 * use of a tool with its name, version, user, description and date. The static methods build a new
 * DBAccess on each call, while the instance methods share the one made in the constructor. Text
 * values pass through QueryOps.Format before being put between single quotes. The insert methods
 * swallow query failures, while GetAllByDate and RemoveAllTasksWithName let them reach the caller.
 * GenerateQuery only builds a SELECT string and does not run it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using MySql.Data.MySqlClient;
using MySql;

/// <summary>
/// Keep track of how many times a person uses the application.
/// </summary>
namespace ToolsCommonLibrary
{
    public class ToolsTracker
    {
        /// <summary>
        /// These four fields carry values from LogUsage to LogUsageThread, and they hold whatever
        /// the most recent LogUsage call stored.
        /// </summary>
        private string m_toolName;
        private string m_version;
        private string m_username;
        private string m_operationDescription;

        // The TOOLS_TRACKER_DB_HOST environment variable points the tracker at another server.
        static readonly string dbHostName = Environment.GetEnvironmentVariable("TOOLS_TRACKER_DB_HOST") ?? "tracker-db.example";
        const string dbName = "MELMEDEXToolsMonitor";
        const string dbUserName = "user";
        const string dbPassword = "<db-password>";

        DBAccess dba;

        /// <summary>
        /// Connection settings come from the static fields; the host is read from the environment
        /// once, when the type is first initialized.
        /// </summary>
        public ToolsTracker()
        {
            dba = new DBAccess(dbHostName, dbName, dbUserName, dbPassword);
        }

        /// <summary>
        /// Runs on the calling thread, stamps the row with DateTime.Now, and ignores any failure,
        /// including failures in formatting or connecting.
        /// </summary>
        public static void StaticLogUsage(string toolName, string version, string username, string operationDescription)
        {
            try
            {
                string currentDate = QueryOps.GetDateFromDateTime(DateTime.Now);
                string query = "INSERT INTO ToolsTracker (toolName,version,username,operationDescription,date) VALUES('" +
                    QueryOps.Format(toolName) + "','" +
                    QueryOps.Format(version) + "','" +
                    QueryOps.Format(username) + "','" +
                    QueryOps.Format(operationDescription) + "','" +
                    currentDate + "')";
                DBAccess dba = new DBAccess(dbHostName, dbName, dbUserName, dbPassword);
                dba.Query(query);
            }
            catch { }
        }

        /// <summary>
        /// Returns at once. The insert runs on a new thread that reads the fields when it starts,
        /// and that thread also takes the date at that moment, not at this call.
        /// </summary>
        public void LogUsage(string toolName, string version, string username, string operationDescription)
        {
            m_toolName = QueryOps.Format(toolName);
            m_version = QueryOps.Format(version);
            m_username = QueryOps.Format(username);
            m_operationDescription = QueryOps.Format(operationDescription);

            System.Threading.ThreadStart method = new System.Threading.ThreadStart(LogUsageThread);
            System.Threading.Thread thread = new System.Threading.Thread(method);
            thread.Start();
        }

        public DataSet GetAllByDate(DateTime date)
        {
            DataSet result;
            // For the 10th the bounds are the short dates of the 9th and the 11th, compared with
            // strict > and <.
            string shortMinDate = QueryOps.GetShortDateFromDateTime(date.AddDays(-1.0));
            string shortMaxDate = QueryOps.GetShortDateFromDateTime(date.AddDays(1.0));
            string query = "SELECT * FROM ToolsTracker WHERE date > '" + shortMinDate + "' and date < '" + shortMaxDate + "'";
            result = dba.Query(query);
            return result;
        }
        public void RemoveAllTasksWithName(string name)
        {
            // Deletes every row with that tool name, for all users and versions; errors reach the
            // caller.
            string query = "DELETE FROM ToolsTracker WHERE toolName = '" + QueryOps.Format(name) + "'";
            dba.Query(query);
        }
        public static void InsertRow(DataRow row)
        {
            // The column reads and the DateTime cast happen outside the try, so a missing column
            // or a non-DateTime date throws to the caller; only a query failure is swallowed.
            DBAccess dba = new DBAccess(dbHostName, dbName, dbUserName, dbPassword);

            string toolName = row["toolName"].ToString();
            string version = row["version"].ToString();
            string username = row["username"].ToString();
            DateTime date = (DateTime)row["date"];
            string operationDescription = row["operationDescription"].ToString();

            string query = "INSERT INTO ToolsTracker (toolName,version,username,operationDescription,date) VALUES('" +
                QueryOps.Format(toolName) + "','" +
                QueryOps.Format(version) + "','" +
                QueryOps.Format(username) + "','" +
                QueryOps.Format(operationDescription) + "','" +
                QueryOps.GetDateFromDateTime(date) + "')";

            try
            {
                dba.Query(query);
            }
            catch { }
        }
        /// <summary>
        /// Builds the same insert as the DataRow overload from the values passed in; failures of
        /// the query are ignored.
        /// </summary>
        public static void InsertRow(string toolName, string version, string username, DateTime date, string operationDescription)
        {
            DBAccess dba = new DBAccess(dbHostName, dbName, dbUserName, dbPassword);

            string query = "INSERT INTO ToolsTracker (toolName,version,username,operationDescription,date) VALUES('" +
                QueryOps.Format(toolName) + "','" +
                QueryOps.Format(version) + "','" +
                QueryOps.Format(username) + "','" +
                QueryOps.Format(operationDescription) + "','" +
                QueryOps.GetDateFromDateTime(date) + "')";

            try
            {
                dba.Query(query);
            }
            catch { }
        }

        /// <summary>
        /// An empty or null argument drops its filter, and toolName "ALL" also drops it. The method
        /// uses no instance state.
        /// </summary>
        public string GenerateQuery(string username, string toolName, string version, string description, DateTime start, DateTime end)
        {
            string query = "";
            string usernameQuery = ""; if (username == "") { usernameQuery = ""; } else if (username == null) { usernameQuery = ""; }
            else
            {
                // Split() with no arguments splits on whitespace, so "u1 u2" gives (username =
                // 'u1' or username = 'u2').
                string[] usernameTokens = username.Split();
                for (int i = 0; i < usernameTokens.Length; i++)
                {
                    if (i == 0) { usernameQuery += "(username = '" + QueryOps.Format(usernameTokens[i]) + "'"; }
                    else { usernameQuery += " or username = '" + QueryOps.Format(usernameTokens[i]) + "'"; }
                }
                usernameQuery += ")";
            }

            string toolNameQuery = ""; if (toolName == "" || toolName == "ALL") toolNameQuery = ""; else if (toolName == null || toolName == "ALL") toolNameQuery = ""; else { toolNameQuery = "toolName = '" + QueryOps.Format(toolName) + "'"; }

            string versionQuery = ""; if (version == "") versionQuery = ""; else if (version == null) versionQuery = ""; else { versionQuery = "version = '" + QueryOps.Format(version) + "'"; }

            // The date filter applies only when both ends are set; a default DateTime on either
            // side turns it off.
            string dateQuery = ""; if (start == new DateTime() || end == new DateTime()) { dateQuery = ""; }
            else
            {
                string shortMinDate = QueryOps.GetShortDateFromDateTime(start);
                // Adding a day to end lets rows later on the end day fall inside the between
                // range: start on the 1st and end on the 5th give the short dates of the 1st and
                // the 6th.
                string shortMaxDate = QueryOps.GetShortDateFromDateTime(end.AddDays(1));
                dateQuery = "date between '" + shortMinDate + "' and '" + shortMaxDate + "'";
            }

            string descriptionQuery = ""; if (description == "") descriptionQuery = ""; else if (description == null) descriptionQuery = ""; else { descriptionQuery = "operationDescription like '%" + QueryOps.Format(description) + "%'"; }

            // Each non-empty condition is joined with "and". If every filter is empty, no where
            // clause is added.
            query += usernameQuery;
            // Username "u1" and version "2", with the rest empty, give select * from ToolsTracker
            // where (username = 'u1') and version = '2'.
            if (query != "" && toolNameQuery != "") { query += " and " + toolNameQuery; }
            else { query += toolNameQuery; }
            if (query != "" && versionQuery != "") { query += " and " + versionQuery; }
            else { query += versionQuery; }
            if (query != "" && dateQuery != "") { query += " and " + dateQuery; }
            else { query += dateQuery; }
            if (query != "" && descriptionQuery != "") { query += " and " + descriptionQuery; }
            else { query += descriptionQuery; }

            string result = "select * from ToolsTracker" + (query != "" ? " where " + query : "");
            return result;
        }


        //Private
        private void LogUsageThread()
        {
            DateTime date = DateTime.Now;
            string currentDate = QueryOps.GetDateFromDateTime(date);

            string query = "INSERT INTO ToolsTracker (toolName,version,username,operationDescription,date) VALUES('" +
                QueryOps.Format(m_toolName) + "','" +
                QueryOps.Format(m_version) + "','" +
                QueryOps.Format(m_username) + "','" +
                QueryOps.Format(m_operationDescription) + "','" +
                currentDate + "')";
            // Failures are ignored, and nothing is reported back to the LogUsage caller.
            try
            {
                dba.Query(query);

            }
            catch { }
        }

    }
}
