using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;

namespace ToolsCommonLibrary.DB
{

    public class SimpleDB : IDisposable
    {
        #region fields
            
        private string host;         // i.e. localhost
        private string database;     // i.e. TOOLS
        private string username;
        private string password;
        private MySqlConnection conn;

        /// <summary>
        /// a custom connection string
        /// </summary>
        private string ConnectionString
        {
            get
            {
                StringBuilder ConnectionString = new StringBuilder();
                ConnectionString.Append("SERVER=").Append(host).Append(";DATABASE=").Append(database).Append(";UID=").Append(username).Append(";PASSWORD=").Append(password).Append(";");
                return ConnectionString.ToString();
            }
        }

        /// <summary>
        /// the general time out value for query commands.
        /// the default is 300 seconds
        /// </summary>
        private int commandTimeout = 300; //in seconds

        #endregion

        #region constructors

        /// <summary>
        /// The Constructor does everything to set up the class.
        /// It throws an exception if it fails to connect to a database.
        /// </summary>
        /// <param name="host">the database host</param>
        /// <param name="database">the database to connect to</param>
        /// <param name="username">the username to access the database with</param>
        /// <param name="password">the password for the given account to access the database with</param>
        public SimpleDB(string host, string database, string username, string password)
        {
            this.host = host;
            this.database = database;
            this.username = username;
            this.password = password;

            conn = new MySqlConnection(ConnectionString);
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                throw new Exception("SimpleDatabase failed to connect!", e);
            }
        }

        /// <summary>
        /// checks the connection </summary>
        /// throws an exception if it fails to detect a valid connection
        /// <returns>true if conneciton is still open</returns>
        private bool CheckConnection()
        {
            if (conn.State != ConnectionState.Open)
            {
                throw new Exception("SimpleDatabase is no longer connected!");
            }
            return true;
        }

        #endregion

        #region method

        /// <summary>
        /// Sets the time out value for long queries only, this will not 
        /// change the default time out value for connecting or querying
        /// </summary>
        /// <param name="time">the time value in seconds</param>
        public void SetCommandTimeout(int time)
        {
            commandTimeout = time;
        }


        /// <summary>
        /// Sends SQL command to Database and returns the Results.
        /// </summary>
        /// <param name="query">sql command as a string</param>
        /// <returns> </returns>
        public ISimpleDBResult ExecuteQuery(string query)
        {
            CheckConnection();

            MySqlCommand command = conn.CreateCommand();
            command.CommandText = query;
            command.CommandTimeout = commandTimeout;
            MySqlDataReader reader = command.ExecuteReader();

            SimpleDBResult results = new SimpleDBResult();

            try
            {
                while (reader.Read())
                {
                    SimpleDBRow row = new SimpleDBRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.AddColumn(reader.GetName(i), reader.GetValue(i));
                    }
                    results.AddRow(row);
                }
            }
            finally
            {
                reader.Close();
            }

            return results;
        }


        
        /// <summary>
        /// Sends SQL command to Database and returns the Results.
        /// </summary>
        /// <param name="query">sql command as a string</param>
        /// <returns>number of affected rows</returns>
        public int ExecuteNonQuery(string query)
        {
            CheckConnection();

            MySqlCommand command = conn.CreateCommand();
            command.CommandText = query;
            command.CommandTimeout = commandTimeout;
            int affectedRows = command.ExecuteNonQuery();


            return affectedRows;
        }


        /// <summary>
        /// gets the ID assigned to the last insertion, usually after some INSERT statement that
        /// set one column to AUTO INCREMENT 
        /// </summary>
        /// <returns> </returns>
        public int GetLastInsertID()
        {
            CheckConnection();

            MySqlCommand command = conn.CreateCommand();
            command.CommandText = "SELECT LAST_INSERT_ID()";
            MySqlDataReader reader = command.ExecuteReader();

            int results = 0;
            //get back only a single value
            try
            {
                if (reader.Read())
                {
                    results = reader.GetInt32(0);
                }
            }
            finally
            {
                reader.Close();
            }

            return results;
        }


        /// <summary>
        /// formats the string for proper use in MySql queries, this method escapes
        /// characters that could cause bad SQL or even SQL injection.  
        /// Use this method whenever a query string is user defined.
        /// Pass in the raw format as the first argument normally, then follow with an equal amount of "user entered" values.  
        /// Each place holder must stand inside single quotes: escaping keeps a value inside a quoted
        /// literal, and does not make an identifier or a bare number safe.
        /// For Example:
        /// SimpleDB.Format("SELECT * FROM Note WHERE Text = '{0}'", text)
        /// </summary>
        /// <param name="format">a standard c# string format, with {0} place holders</param>
        /// <param name="args">a list of strings to act as the arguments</param>
        /// <returns>a modified string that should not produce any bad SQL</returns>
        public static string Format(string format, params object[] args)
        {
            string[] escapedArgs = args.Select(a => MySqlHelper.EscapeString(a.ToString())).ToArray();
            return string.Format(format, escapedArgs);
        }



        /// <summary>
        /// Disposes the DB connection
        /// </summary>
        public void Dispose()
        {
            if (conn != null && CheckConnection())
            {
                try
                {
                    conn.Close();
                }
                catch (Exception)
                {
                    //do nothing...there is nothing we can do at this point.  The connection is there, but is broken somehow.
                }
            }
        }

        #endregion

        #region Private classes


        /// <summary>
        /// Simple Implementation of ISimpleDBResult.  Holds columns in a generic List
        /// </summary>
        private class SimpleDBResult : ISimpleDBResult
        {
            /// <summary>
            /// A collection of rows generated from the query
            /// </summary>
            private List<ISimpleDBRow> rows;

            /// <summary>
            /// Constructor
            /// </summary>
            public SimpleDBResult()
            {
                rows = new List<ISimpleDBRow>();
            }


            /// <summary>
            /// Adds a row from result set encoded as ISimpleDBRow
            /// </summary>
            /// <param name="row">the row to store</param>
            public void AddRow(ISimpleDBRow row)
            {
                rows.Add(row);
            }

            /// <summary>
            /// The readonly rows
            /// </summary>
            public IList<ISimpleDBRow> Rows { get { return rows.AsReadOnly(); } }


        }

        /// <summary>
        /// A simple implementation of ISimpleDBRow.  It stores the columns in a dictionary
        /// that uses the column name as the Key, This allows us to access the cells of 
        /// a row by column name.
        /// </summary>
        private class SimpleDBRow : ISimpleDBRow
        {
            /// <summary>
            /// Dictionary with column names as keys for a row 
            /// </summary>
            private Dictionary<string, ISimpleDBColumn> columns;

            /// <summary>
            /// Constructor
            /// </summary>
            public SimpleDBRow()
            {
                columns = new Dictionary<string, ISimpleDBColumn>();
            }

            /// <summary>
            /// Adds a column to the row
            /// </summary>
            /// <param name="key">The column name</param>
            /// <param name="value">The column value</param>
            public void AddColumn(string key, object value)
            {
                string cleanKey = key.ToLower();

                if (!columns.ContainsKey(cleanKey))
                {
                    SimpleDBColumn newColumn = new SimpleDBColumn(key, value);
                    columns.Add(cleanKey, newColumn);
                }
                else
                {
                    throw new Exception("Results cannot have 2 or more columns with the same name, please make column names unique");
                }
            }

            /// <summary>
            /// The readonly columns
            /// </summary>
            public IList<ISimpleDBColumn> Columns { get { return columns.Select(kvp => kvp.Value).ToList().AsReadOnly(); } }


            /// <summary>
            /// Get a column by name
            /// </summary>
            /// <param name="key">The column name</param>
            /// <returns></returns>
            public ISimpleDBColumn GetColumn(string key)
            {
                //be careful:  Note that the DB sometimes does NOT return identifiers in the correct case.  To avoid problems convert all strings to lowercase
                //and do lowercase string comparisons

                String cleanKey = key.ToLower();

                if (columns.ContainsKey(cleanKey))
                    return columns[cleanKey];
                else
                    return new SimpleDBColumn(String.Empty, null);
            }

            /// <summary>
            /// Get a column by name (indexed property)
            /// </summary>
            public ISimpleDBColumn this[string key]
            {
                get
                {
                    return GetColumn(key);
                }
            }
        }


        /// <summary>
        /// A simple implementation of ISimpleDBColumn, simply returns the value
        /// </summary>
        private class SimpleDBColumn : ISimpleDBColumn
        {
            /// <summary>
            /// The underlying value
            /// </summary>
            object value;

            /// <summary>
            /// The column name
            /// </summary>
            string colName;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="colName">the name of this column</param>
            /// <param name="value">the value of this column</param>
            public SimpleDBColumn(string colName, object value)
            {
                this.value = value;
                this.colName = colName;
            }

            /// <summary>
            /// Returns the value
            /// </summary>
            /// <returns>value as an object</returns>
            public object Value()
            {
                return value;
            }

            /// <summary>
            /// Returns the column name
            /// </summary>
            /// <returns></returns>
            public String Name()
            {
                return colName;
            }

            /// <summary>
            /// Returns the value as a String
            /// </summary>
            /// <returns>value as a String</returns>
            public string AsString()
            {
                return Convert.ToString(value);
            }

            /// <summary>
            /// Returns the value as an Integer
            /// </summary>
            /// <returns>value as an Integer</returns>
            public int AsInt()
            {
                return Convert.ToInt32(value);
            }

            /// <summary>
            /// Returns the value as a Double
            /// </summary>
            /// <returns>value as a Double</returns>
            public double AsDouble()
            {
                return Convert.ToDouble(value);
            }


            /// <summary>
            /// Returns the value as a Boolean
            /// </summary>
            /// <returns>value as a Boolean</returns>
            public bool AsBool()
            {
                return Convert.ToBoolean(value);
            }

            /// <summary>
            /// Returns the value as a DateTime
            /// </summary>
            /// <returns>value as a DateTime</returns>
            public DateTime AsDateTime()
            {
                return Convert.ToDateTime(value);
            }
        }

        #endregion


    }
}
