using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace ToolsCommonLibrary
{
	/// <summary>
	/// MySQL implementation of IDBAccess interface.
	/// </summary>
	[Serializable]
	public class DBAccess : IDBAccess, IDisposable, ISerializable {

		// Singlton style access, for those who like to use it.
		public static readonly DBAccess Instance = new DBAccess();
		
		private string theDataBase, theServer, theUser, thePassword, m_connectionString;
		public string ConnectionString {
			get { return m_connectionString; }
		}

		private MySqlConnection m_currConnection;
		public bool TransactionStarted {
			get { return transactionStarted; }
		}

		private string m_ERROR = null;
		public string ErrorMsg {
			get { return m_ERROR; }
		}

		private bool disposed = false;
		private bool transactionStarted = false;
		/// <summary>
		/// Create with no initialization of server, database, etc.  Use
		/// SetConnection() to initialize after the object is created.
		/// </summary>
		public DBAccess() {
		}

		public DBAccess(string server, string userName) {
			if ( server == null )
				throw new System.Data.NoNullAllowedException();
			this.theDataBase = "";
			this.theServer = server;
			this.theUser = userName;
			SetConnection(this.theServer, this.theDataBase, this.theUser, null);
		}

		public DBAccess( string server, string dataBase, string userName ) {
			if ( dataBase == null)
				throw new System.Data.NoNullAllowedException();
			if ( server == null )
				throw new System.Data.NoNullAllowedException();
			this.theDataBase = dataBase;
			this.theServer = server;
			this.theUser = userName;
			this.SetConnection(server, dataBase, userName);
		}
		public DBAccess(string server, string dataBase, string userName, string password) {
			if ( dataBase == null )
				throw new System.Data.NoNullAllowedException();
			if ( server == null )
				throw new System.Data.NoNullAllowedException();
			this.theDataBase = dataBase;
			this.theServer = server;
			this.theUser = userName;
			this.thePassword = password;
			SetConnection(server, dataBase, userName, password);
		}

		public DBAccess(SerializationInfo info, StreamingContext ctxt) {
			this.theDataBase = (String)info.GetValue("theDataBase", typeof(String));
			this.theServer = (String)info.GetValue("theServer", typeof(String));
			this.theUser = (String)info.GetValue("theUser", typeof(String));
			this.thePassword = (String)info.GetValue("thePassword", typeof(String));
			this.m_connectionString = (String)info.GetValue("connectionString", typeof(String));
			this.m_ERROR = (String)info.GetValue("ERROR", typeof(String));
			this.disposed = (Boolean)info.GetValue("disposed", typeof(Boolean));
			this.SetConnection(this.theServer, this.theDataBase, this.theUser, this.thePassword);
		}

		public void GetObjectData( SerializationInfo info, StreamingContext context ){
			info.AddValue( "theDataBase", this.theDataBase);
			info.AddValue( "theServer", this.theServer );
			info.AddValue( "theUser", this.theUser );
			info.AddValue( "thePassword", this.thePassword );
			info.AddValue( "connectionString", this.m_connectionString );
			info.AddValue( "ERROR", this.m_ERROR );
			info.AddValue( "disposed", this.disposed );
		}
		#region Connection
		public void SetConnection(String server, String dataBase, String userName) {
			SetConnection(server, dataBase, userName, string.Empty);
		}

		public void SetConnection(String server, String dataBase, String userName,
			string password) {
			if (dataBase == null)
				throw new System.Data.NoNullAllowedException();
			if (server == null)
				throw new System.Data.NoNullAllowedException();
			this.theDataBase = dataBase;
			this.theServer = server;
			this.theUser = userName;
			this.thePassword = password;

			MySqlConnectionStringBuilder cb = new MySqlConnectionStringBuilder();
			cb.Pooling = true;
			cb.Server = this.theServer;
			cb.Database = this.theDataBase;
			cb.UserID = this.theUser;
			if (!string.IsNullOrEmpty(password))
				cb.Password = password;
			cb.MaximumPoolSize = 100;
			cb.MinimumPoolSize = 0;
			cb.RespectBinaryFlags = false;

			this.m_connectionString = cb.ToString();
		}
		#endregion

		#region Query
		public DataTable QueryTable(string theQuery) {
			DataSet data = this.Query(theQuery);
			return data.Tables[0];
		}

		public DataSet Query(string theQuery) {
			return MySqlHelper.ExecuteDataset(m_connectionString, theQuery);
		}

		public bool UpdateTable(DataSet dataSet) {
			this.m_ERROR = null;
			
			string command = "select * from " + dataSet.Tables[0].TableName + " limit 1";
			MySqlConnection conn = new MySqlConnection(m_connectionString);

			MySqlDataAdapter adapter = new MySqlDataAdapter(new MySqlCommand(command, conn));
			MySqlCommandBuilder cb = new MySqlCommandBuilder(adapter);
			adapter.RowUpdated += new MySqlRowUpdatedEventHandler(adapter_RowUpdated);

			try
			{
				int result = adapter.Update(dataSet, dataSet.Tables[0].TableName);
				if (result == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("EXCEPTION HANDLED in DBAccess.InsertNewRow(): " + e);
				m_ERROR = e.ToString();
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

		private void adapter_RowUpdated(object sender, MySqlRowUpdatedEventArgs e) 
		{
			if ((e.Status == UpdateStatus.Continue) 
				&& (e.StatementType == StatementType.Insert)
				&& ((e.Row.Table.Columns.Contains("ID") && e.Row["ID"] == DBNull.Value)
				|| (e.Row.Table.Columns.Contains("_Id") && e.Row["_Id"] == DBNull.Value))
				|| (e.Row.Table.Columns[0].ColumnName.EndsWith("ID") && e.Row[0] == DBNull.Value)
				|| (e.Row.Table.Columns[0].ColumnName.EndsWith("_Id") && e.Row[0] == DBNull.Value)) {

				e.Row[0] = e.Command.LastInsertedId;
				e.Row.AcceptChanges();
			} 
		}

		public string DataBase {
			get {
				return this.theDataBase;
			}
			set {
				if (value == null)
					throw new System.Data.NoNullAllowedException();
				this.theDataBase = value;
				this.SetConnection(theServer, theDataBase, theUser, thePassword);
			}
		}
		#endregion

		#region "ORM functions"
		
		public IDBAccessRecord NewTableRow(string tableName) {
			// The tablename parameter is not used in this implementation.  However, the signature
			// will need to be retained to permit the ORM replacement in the future.
			return new DBAccessRecordDataRow();
		}

		/// <summary>
		/// Deletes one or more rows from the database.
		/// </summary>
		/// <param name="tableName">Table name containing row to delete.</param>
		/// <param name="whereClause">Filtered values to use for the delete.  Note
		/// that it is imperative that at last one value is included in the whereClause
		/// to avoid deleting an entire table's worth of rows.</param>
		public void DeleteTableRow(string tableName, Hashtable whereClause) {
			List<MySqlParameter> parameters = new List<MySqlParameter>();
			string where = GenerateWhereClause(whereClause, parameters);
			if (String.IsNullOrEmpty(where))
				throw new Exception("Invalid use of DeleteTableRow function, the result would delete all records in table");
			DataSet deleter = MySqlHelper.ExecuteDataset(m_connectionString, "delete from " + tableName + " "  + where, parameters.ToArray());
		}

		/// <summary>
		/// Insert a row into the database.
		/// </summary>
		/// <param name="tableName">Table name that will contain row upon return, 
		/// id passed in as IDBAccessRecord will be converted into a DBAccessDataRow record
		/// when dataRow is return with the "ID" column set to whatever ID is created
		/// upon insertion.</param>
		/// <param name="dataRow">IDBAccessRecord interface that will allow non-ORM classes to be written without
		/// actually requiring an ORM-based class to be created.  The IDBAccessRecord will
		/// be populated at the conclusion of this function with the appropriate field,
		/// including the newly assigned ID value.</param>
		public IDBAccessRecord InsertTableRow(string tableName, IDBAccessRecord dataRow) {
			DataSet ds = this.Query("select * from " + tableName + " limit 1");
			ds.Tables[0].TableName = tableName;

			DataRow row = ds.Tables[0].NewRow();
			foreach ( string key in dataRow.Keys )
				row[key] = (dataRow[key] == null) ? DBNull.Value : dataRow[key];

			ds.Tables[0].Rows.Add(row);
			if (!UpdateTable(ds)) 
				return null;
			DBAccessRecordDataRow returnObj = dataRow as DBAccessRecordDataRow;
			foreach (DataColumn column in ds.Tables[0].Columns){
				if (returnObj.ContainsKey(column.ColumnName.ToUpper())) {
					returnObj[column.ColumnName.ToUpper()] = ds.Tables[0].Rows[ds.Tables[0].Rows.Count-1][column];
				}
				else {
					returnObj.Add(column.ColumnName.ToUpper(), ds.Tables[0].Rows[ds.Tables[0].Rows.Count-1][column]);
				}
			}
			return returnObj;
		}

		/// <summary>
		/// Updates a row with the new data.
		/// </summary>
		/// <param name="tableName">Table containing row to be updated</param>
		/// <param name="dataRow">Updated data values</param>
		/// <param name="whereClause">Where clause for updating (e.g. select ID (whereClause Key #1) from name (whereClause Key #2) where ID=3 and name like 'roger' (whereClause Value list)</param>
		/// <returns>Return the updated rows.</returns>
		public IDBAccessRecord UpdateTableRow(string tableName, IDBAccessRecord dataRow, Hashtable whereClause) {
			List<MySqlParameter> parameters = new List<MySqlParameter>();
			string where = GenerateWhereClause(whereClause, parameters);
			DataSet ds = MySqlHelper.ExecuteDataset(m_connectionString, "select * from " + tableName + " " + where, parameters.ToArray());
			if (ds.Tables[0].Rows.Count == 0)
				return this.InsertTableRow(tableName, dataRow);
			else
				ds.Tables[0].TableName = tableName;
			DataRow row = ds.Tables[0].Rows[0];
			foreach ( string key in dataRow.Keys ) {
				if ( dataRow[key] == null )
					row[key] = DBNull.Value;
				else
					row[key] = dataRow[key];
			}
			if (!UpdateTable(ds)) {
				return null;
			}
			DBAccessRecordDataRow returnObj = dataRow as DBAccessRecordDataRow;
			foreach (DataColumn column in ds.Tables[0].Columns){
				returnObj[column.ColumnName] = ds.Tables[0].Rows[ds.Tables[0].Rows.Count-1][column]==DBNull.Value?null:ds.Tables[0].Rows[ds.Tables[0].Rows.Count-1][column];
			}
			return returnObj;
		}

		// Not thread-safe! (but then again, none of them are...)
		public bool UpdateTableRowInTransaction(string tableName, IDBAccessRecord dataRow, Hashtable whereClause) {
			if ( ! this.transactionStarted )
				throw new Exception("Transaction must be started prior to updating in a transaction!");
			StringBuilder command = new StringBuilder();
			command.Append("update " + tableName + " set ");
			List<MySqlParameter> parameters = new List<MySqlParameter>();

			bool comma = false;
			foreach ( string key in dataRow.Keys ) {
				if ( comma ) command.Append(", ");
				command.Append(key + " = ");
				if ( dataRow[key] == null )
					command.Append("null");
				else {
					string paramName = "@p" + parameters.Count;
					command.Append(paramName);
					if ( dataRow[key].GetType().Name == "Boolean" )
						parameters.Add(new MySqlParameter(paramName, (object)Convert.ToInt32(dataRow[key]).ToString()));
					else if ( dataRow[key] is DateTime || dataRow[key] is decimal || dataRow[key] is double || dataRow[key] is float )
						parameters.Add(new MySqlParameter(paramName, dataRow[key]));
					else
						parameters.Add(new MySqlParameter(paramName, (object)dataRow[key].ToString()));
				}
				comma = true;
			}
			command.Append(" " + GenerateWhereClause(whereClause, parameters));
			MySqlCommand cmd = new MySqlCommand(command.ToString(), this.m_currConnection);
			cmd.Parameters.AddRange(parameters.ToArray());
			return ( cmd.ExecuteNonQuery() > 0 );
		}

		public IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause) {
			List<MySqlParameter> parameters = new List<MySqlParameter>();
			string where = GenerateWhereClause(whereClause, parameters);
			DataSet res = MySqlHelper.ExecuteDataset(m_connectionString, "select * from " + tableName + " " + where, parameters.ToArray());
			foreach ( DataRow row in res.Tables[0].Rows ) {
				DBAccessRecordDataRow record = new DBAccessRecordDataRow();
				foreach ( DataColumn col in res.Tables[0].Columns )
					record.Add(col.ColumnName.ToUpper(), (row[col] == DBNull.Value) ? null : row[col] );
				yield return record;
			}
		}

		public IEnumerable<IDBAccessRecord> SelectForUpdate(string tableName, Hashtable whereClause) {
			if ( ! this.transactionStarted )
				throw new Exception("Transaction must be started prior to selecting for update!");

			List<MySqlParameter> parameters = new List<MySqlParameter>();
			string where = GenerateWhereClause(whereClause, parameters);
			DataSet res = MySqlHelper.ExecuteDataset(this.m_currConnection, "select * from " + tableName + " " + where +" for update", parameters.ToArray());
			foreach ( DataRow row in res.Tables[0].Rows ) {
				DBAccessRecordDataRow record = new DBAccessRecordDataRow();
				foreach ( DataColumn col in res.Tables[0].Columns ){
					record.Add(col.ColumnName.ToUpper(), (row[col] == DBNull.Value) ? null : row[col] );
				}
				yield return record;
			}
		}

		public IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause, Join joinStatement) {
			List<MySqlParameter> parameters = new List<MySqlParameter>();
			string where = GenerateWhereClause(whereClause, parameters);
			DataSet res = MySqlHelper.ExecuteDataset(m_connectionString, "select * from " + tableName + " " + joinStatement.SQLStatement() + " " + where, parameters.ToArray());
			foreach ( DataRow row in res.Tables[0].Rows ) {
				DBAccessRecordDataRow record = new DBAccessRecordDataRow();
				foreach ( DataColumn col in res.Tables[0].Columns ){
					record.Add(col.ColumnName.ToUpper(), ( row[col] == DBNull.Value ) ? null : row[col] );

				}
				yield return record;
			}
		}

		public void StartTransaction() {
			if ( transactionStarted )
				throw new Exception("Transaction already started!");

			this.m_currConnection = new MySqlConnection( this.m_connectionString );
			this.m_currConnection.Open();
			MySqlHelper.ExecuteNonQuery(m_currConnection, "START TRANSACTION");
			this.transactionStarted = true;
		}

		public void CommitTransaction() {
			if ( ! this.transactionStarted )
				throw new Exception("Transaction must be started prior to commit!");

			MySqlHelper.ExecuteNonQuery(m_currConnection, "COMMIT");
			this.m_currConnection.Close();
			this.transactionStarted = false;
		}

		public void RollbackTransaction() {
			if ( ! this.transactionStarted )
				throw new Exception("Transaction must be started before rollback!");
			
			MySqlHelper.ExecuteNonQuery(m_currConnection, "ROLLBACK");
			this.m_currConnection.Close();
			this.transactionStarted = false;
		}

		/// <summary>
		/// Returns a sorted collection of distinct data from the specified table
		/// and field name.
		/// </summary>
		/// <param name="tableName">Table to search</param>
		/// <param name="field">Field or column to search</param>
		/// <returns>Array of results(string) sorted in alphabetical & numeric order.</returns>
		public string[] SelectDistinct(string tableName, string field) {
			List<string> results = new List<string>();
			DataSet res = this.Query(string.Format("SELECT DISTINCT {0} FROM {1}", field, tableName));
			foreach(DataRow row in res.Tables[0].Rows) {
				results.Add(row[0].ToString());
			}
			results.Sort();
			return results.ToArray();
		}
		#endregion

		/// <summary>
		/// Takes a hashtable and returns a where clause in the usual MySQL form, "where <keys>=@param" as
		/// expected by the MySQL commands above, adding the compared values to the parameter list.
		/// </summary>
		/// <param name="whereClause">HashTable object containing a series of variables and the value they are to be compared to.</param>
		/// <param name="parameters">List receiving the parameters referenced by the returned clause.</param>
		/// <returns>A string of desired type.</returns>
		private string GenerateWhereClause(Hashtable whereClause, List<MySqlParameter> parameters){
			object[] ops;
			StringBuilder str = new StringBuilder();
			StringBuilder w = new StringBuilder();
			foreach ( string key in whereClause.Keys ) {
				if ( w.Length > 0 )
					w.Append( " AND " );
				string paramName = "@w" + parameters.Count;
				if (whereClause[key] is object[]){
					ops = whereClause[key] as object[];
					w.Append(key).AppendFormat(" {0} ", ops[0].ToString());
					w.Append(paramName);
					if (ops[1] is string || ops[1] is System.Enum) {
						parameters.Add(new MySqlParameter(paramName, (object)ops[1].ToString()));
					} else if ( ops[1] is System.DateTime ) {
						parameters.Add(new MySqlParameter(paramName, (object)QueryOps.GetDateFromDateTime((DateTime)ops[1])));
					} else {
						parameters.Add(new MySqlParameter(paramName, ops[1]));
					}
				} else if (whereClause[key].ToString().Contains("*")) {
					w.Append(key).Append(" LIKE ");
					w.Append(paramName);
					if (whereClause[key] is string || whereClause[key] is System.Enum) {
						parameters.Add(new MySqlParameter(paramName, (object)whereClause[key].ToString().Replace('*', '%')));
					} else {
						parameters.Add(new MySqlParameter(paramName, (object)whereClause[key].ToString()));
					}
				} else {
					w.Append(key).Append(" = ");
					w.Append(paramName);
					if (whereClause[key] is string || whereClause[key] is System.Enum) {
						parameters.Add(new MySqlParameter(paramName, (object)whereClause[key].ToString()));
					}else if ( whereClause[key] is System.DateTime ) {
						parameters.Add(new MySqlParameter(paramName, (object)QueryOps.GetDateFromDateTime((DateTime)whereClause[key])));
					} else {
						parameters.Add(new MySqlParameter(paramName, whereClause[key]));
					}
				}
			}
			if (w.Length > 0) {
				str.Append(" where " + w);
			}
			return str.ToString();
		}
		#region "IDisposable interface"
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if ( !this.disposed ) {
				if (disposing) {
					MySqlConnection.ClearAllPools();
				}
			}
			this.disposed = true;
		}
		#endregion
	}

	/// <summary>
	/// Encapsulates the idea of an SQL JOIN statement.
	/// </summary>
	public class Join {

		protected string m_MainTable = string.Empty;
		public string MainTable {
			get { return m_MainTable; }
		}

		protected string m_JoinTable = string.Empty;
		public string JoinTable {
			get { return m_JoinTable; }
		}

		protected string m_MainField = string.Empty;
		public string MainField {
			get { return m_MainField; }
		}

		protected string m_JoinField = string.Empty;
		public string JoinField {
			get { return m_JoinField; }
		}

		/// <summary>
		/// Creates an SQL JOIN statement that will look like:
		/// JOIN <jointable> ON <maintable>.<mainfield>=<jointable>.<joinfield>
		/// 
		/// Join statments typically look like:
		/// SELECT mainTable.field1, mainTable.field2, joinTable.field3
		/// FROM mainTable
		/// JOIN joinTable ON mainTable.field2=joinTable.field4;
		/// </summary>
		/// <param name="mainTable"></param>
		/// <param name="joinTable"></param>
		/// <param name="mainField"></param>
		/// <param name="joinField"></param>
		public Join( string mainTable, string joinTable, string mainField, string joinField ) {
			this.m_MainTable = mainTable;
			this.m_JoinTable = joinTable;
			this.m_MainField = mainField;
			this.m_JoinField = joinField;
		}

		public string SQLStatement() {
			return string.Format( "JOIN {0} ON {3}.{1} = {0}.{2}", this.m_JoinTable, this.m_MainField, this.m_JoinField, this.m_MainTable);
		}
	}
}
