/*
 * Stores table rows as SOAP-serialized hashtables, one XML file per row named <table>_<ID>.xml in
 * one shared directory, and answers the same IDBAccess calls as the MySQL class without a server.
 * Rows are found by listing matching file names, narrowed to a single file when the filter holds
 * an ID. Each candidate file is then deserialized and tested against the remaining filter keys in
 * memory. New IDs come from the largest number in the existing file names; inserts write a new
 * file, updates rewrite the matched file and deletes remove it. SetConnection chooses the
 * directory, while transactions, raw queries and ErrorMsg throw.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Linq;

namespace ToolsCommonLibrary
{
    /// <summary>
    /// Record type the prototype creates; [Serializable] lets SoapFormatter write it to the row
    /// files, and the Hashtable serialization constructor below restores it.
    /// </summary>
    [Serializable()]
    public class DBAccessRecordHash : Hashtable, IDBAccessRecord
    {
        public DBAccessRecordHash()
            : base()
        {
        }

		/// <summary>
		/// Needed by Hashtable's serialization so SoapFormatter can rebuild the record when a row
		/// file is read.
		/// </summary>
		public DBAccessRecordHash( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

        /// <summary>
        /// Upper-cases every key, so record["id"] and record["ID"] reach the same entry; because
        /// this hides rather than overrides the Hashtable indexer, code holding the object as a
        /// plain Hashtable, or calling Add and ContainsKey, sees keys unchanged.
        /// </summary>
        new public object this[String index]
        {
            get
            {
                return base[index.ToUpper()];
            }

            set
            {
                base[index.ToUpper()] = value;
            }
        }
    }

    /// <summary>
    /// Same upper-casing indexer as DBAccessRecordHash; the MySQL class returns this type and fills
    /// it with upper-cased column names.
    /// </summary>
    public class DBAccessRecordDataRow : Hashtable, IDBAccessRecord
    {
        public DBAccessRecordDataRow()
            : base()
        {
        }

        new public object this[String index]
        {
            get
            {
                return base[index.ToUpper()];
            }

            set
            {
                base[index.ToUpper()] = value;
            }
        }
    }

    [Serializable]
    public class DBAccessPrototype : IDBAccess, IDisposable, ISerializable
    {
        public static readonly DBAccessPrototype Instance = new DBAccessPrototype();
        /// <summary>
        /// Static, so the directory set by SetConnection or by deserializing any instance applies
        /// to every DBAccessPrototype in the process, including Instance.
        /// </summary>
        protected static string recordpath = "D:/TEMP/";

        public string RecordPath
        {
            get
            {
                return recordpath;
            }
        }

        public DBAccessPrototype()
        {
        }

		/// <summary>
        /// Constructor used when the object is deserialized.  You should NEVER call this.
		/// </summary>
		public DBAccessPrototype( SerializationInfo info, StreamingContext ctxt )
		{
            // Overwrites the shared static path, not a per-object field.
            recordpath = (string)info.GetValue("recordpath", typeof(string));
		}

		/// <summary>
		/// Used when serializing the object
		/// </summary>
		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( "recordpath", recordpath );
		}

        public bool TransactionStarted{ get; private set; }

        public IDBAccessRecord NewTableRow(string tableName)
        {
            return new DBAccessRecordHash();
        }

        /// <summary>
        /// Deletes each row file of the table whose fields match every where entry; an empty filter
        /// deletes every file of the table. A string holding * is an anchored wildcard, so "A*"
        /// matches "Apple" but not "Bat", with a missing field tested as an empty string; other
        /// values must pass Equals, so a boxed 1 and 1L do not match.
        /// </summary>
        public void DeleteTableRow(string tableName, Hashtable whereClause)
        {
            SoapFormatter soapFormatter = new SoapFormatter();
            Hashtable htdatarec;

            // Cloned so removing ID below never changes the caller's hashtable.
            whereClause = (Hashtable)whereClause.Clone();
            foreach (string s in GenerateListOfRecords(tableName, whereClause))
            {
                // ID was already applied through the file name in GenerateListOfRecords, so only
                // the other keys are compared.
                whereClause.Remove("ID");
                FileStream fileStream = File.OpenRead(s);
                htdatarec = (Hashtable)soapFormatter.Deserialize(fileStream);
                fileStream.Close();
                
                bool deleterec = true;

                foreach (string key in whereClause.Keys)
                {
                    string sVal = whereClause[key] as string;
                    if (sVal != null && sVal.Contains("*"))
                    {
                        // Regex.Escape turns * into \*, which is replaced by [^\n]*; the ^ and $
                        // anchors make the pattern cover the whole value.
                        Regex r = new Regex("^" + Regex.Escape(sVal).Replace("\\*", "[^\\n]*") + "$");
                        if (!r.IsMatch((string)htdatarec[key.ToUpper()] ?? ""))
                        {
                            deleterec = false;
                            break;
                        }
                    }
                    else if (!Equals(htdatarec[key.ToUpper()], whereClause[key]))
                    {
                        deleterec = false;
                        break;
                    }
                }
                if (deleterec)
                    File.Delete(s);
            }
        }

        public IDBAccessRecord InsertTableRow(string tableName, IDBAccessRecord dataRow)
        {
            // Every file of the table; their numeric suffixes are the IDs in use.
            List<string> tableFiles = Directory.GetFiles(recordpath, tableName.ToLower() + "_*.xml").ToList();

            if (tableFiles.Count > 0)
            {
                // Full paths share the same directory prefix, so a longer path has more digits:
                // for orders_2, orders_9 and orders_10 the length order puts orders_10 first, and
                // the descending name order breaks ties such as 9 against 8.
                var orderedByNameLengthFiles = tableFiles.OrderByDescending(s => s.Length).ThenByDescending(s => s);
                string latestFile = orderedByNameLengthFiles.First();

                //This is a full path, so we'll pull out the file now
                Regex r = new Regex(tableName.ToLower() + "_(\\d*)\\.xml$");
                int id;
                if (r.IsMatch(latestFile))
                {
                    Match m = r.Match(latestFile);
                    id = int.Parse(m.Groups[1].Value);
                }
                else
                    throw new Exception("Could not calculate the next id");
                // Next ID is one above the largest, 11 in the example above; with no files the
                // first ID is 1.
                id++;
                // The caller's record itself receives the ID and is the object returned.
                dataRow["ID"] = id;
            }
            else
                dataRow["ID"] = 1;

            FileStream fileStream;
            // File.Create overwrites any file already holding this ID.
            fileStream = File.Create( Path.Combine( recordpath, tableName.ToLower() + "_" + dataRow["ID"] + ".xml" ) );
            
            SoapFormatter soapFormatter = new SoapFormatter();
            soapFormatter.Serialize(fileStream, dataRow);
            fileStream.Close();

            return dataRow;
        }

        /// <summary>
        /// Finds the first record matching the filter through Select, then locates its file again
        /// by ID; when nothing matches, the row is inserted with a new ID instead, as the MySQL
        /// class does.
        /// </summary>
        public IDBAccessRecord UpdateTableRow(string tableName, IDBAccessRecord dataRow, Hashtable whereClause)
        {
            var match = Select(tableName, whereClause).FirstOrDefault();
            var rows = match == null ? new string[0] : GenerateListOfRecords(tableName, new Hashtable { { "ID", match["ID"] } });
            if (rows.Length == 0)
            {
                return InsertTableRow(tableName, dataRow);
            }
            else
            {
                // The new data keeps the matched row's ID so the rewritten file keeps its name.
                dataRow["ID"] = match["ID"];

                // The file is replaced whole, so fields left out of dataRow are dropped rather
                // than kept from the old record.
                File.Delete(rows[0]);

                FileStream fileStream;
                fileStream = File.Create(rows[0]);

                SoapFormatter soapFormatter = new SoapFormatter();
                soapFormatter.Serialize(fileStream, dataRow);
                fileStream.Close();

                return dataRow;
            }
        }

        /// <summary>
        /// Yields each candidate file's record that passes every filter entry; as an iterator,
        /// nothing runs, not even the clone of the filter, until the result is first enumerated.
        /// </summary>
        public IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause)
        {
            SoapFormatter soapFormatter = new SoapFormatter();

            Hashtable hTable;
            whereClause = (Hashtable)whereClause.Clone();
            foreach (string file in GenerateListOfRecords(tableName, whereClause))
            {
                whereClause.Remove("ID");
                FileStream fileStream = File.OpenRead(file);
                hTable = (Hashtable)soapFormatter.Deserialize(fileStream);
                fileStream.Close();

                bool match = true;

                foreach (string key in whereClause.Keys)
                {
                    // An object[] entry is {operator, value}; for example {">", 5} keeps records
                    // whose int field is above 5, and an array of any other length throws
                    // ArgumentException.
                    if (whereClause[key] is object[])
                    {
                        object[] compArray = whereClause[key] as object[];
                        if (compArray.Length == 2)
                        {
                            switch (compArray[0] as string)
                            {
                                case "LIKE":
                                    // LIKE uses the same anchored * wildcard as plain string
                                    // entries, with the stored field cast to string.
                                    Regex r = new Regex("^" + Regex.Escape(compArray[1].ToString()).Replace("\\*", "[^\\n]*") + "$");
                                    if (!r.IsMatch((string)hTable[key.ToUpper()]))
                                    {
                                        match = false;
                                        break;
                                    }
                                    break;
                                case "=":
                                case "==":
                                    if (!Equals(hTable[key.ToUpper()], compArray[1]))
                                        match = false;
                                    break;
                                case "!=":
                                    if (Equals(hTable[key.ToUpper()], compArray[1]))
                                        match = false;
                                    break;
                                // Ordered comparisons follow the stored field's type: DateTime,
                                // int and double are compared directly after casting the filter
                                // value to that type, so {">", 5.0} against an int field throws
                                // InvalidCastException.
                                case ">":
                                    if (hTable[key.ToUpper()] is DateTime)
                                    {
                                        if ((DateTime)hTable[key.ToUpper()] <= (DateTime)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is int)
                                    {
                                        if ((int)hTable[key.ToUpper()] <= (int)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is double)
                                    {
                                        if ((double)hTable[key.ToUpper()] <= (double)compArray[1])
                                            match = false;
                                    }
                                    else
                                    {
                                        // Other types fall back to comparing their text forms, so
                                        // "10" sorts below "9".
                                        if( hTable[key.ToUpper()].ToString().CompareTo(compArray[1].ToString()) != 1)
                                            match = false;
                                    }
                                    break;
                                case ">=":
                                    if (hTable[key.ToUpper()] is DateTime)
                                    {
                                        if ((DateTime)hTable[key.ToUpper()] < (DateTime)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is int)
                                    {
                                        if ((int)hTable[key.ToUpper()] < (int)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is double)
                                    {
                                        if ((double)hTable[key.ToUpper()] < (double)compArray[1])
                                            match = false;
                                    }
                                    else
                                    {
                                        if (hTable[key.ToUpper()].ToString().CompareTo(compArray[1].ToString()) == -1)
                                            match = false;
                                    }
                                    break;
                                case "<":
                                    if (hTable[key.ToUpper()] is DateTime)
                                    {
                                        if ((DateTime)hTable[key.ToUpper()] >= (DateTime)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is int)
                                    {
                                        if ((int)hTable[key.ToUpper()] >= (int)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is double)
                                    {
                                        if ((double)hTable[key.ToUpper()] >= (double)compArray[1])
                                            match = false;
                                    }
                                    else
                                    {
                                        if (hTable[key.ToUpper()].ToString().CompareTo(compArray[1].ToString()) != -1)
                                            match = false;
                                    }
                                    break;
                                case "<=":
                                    if (hTable[key.ToUpper()] is DateTime)
                                    {
                                        if ((DateTime)hTable[key.ToUpper()] > (DateTime)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is int)
                                    {
                                        if ((int)hTable[key.ToUpper()] > (int)compArray[1])
                                            match = false;
                                    }
                                    else if (hTable[key.ToUpper()] is double)
                                    {
                                        if ((double)hTable[key.ToUpper()] > (double)compArray[1])
                                            match = false;
                                    }
                                    else
                                    {
                                        if (hTable[key.ToUpper()].ToString().CompareTo(compArray[1].ToString()) == 1)
                                            match = false;
                                    }
                                    break;

                            }
                        }
                        else
                            throw new ArgumentException("Object array is not of size 2");
                    }
                    else
                    {
                        string s = whereClause[key] as string;
                        object val = hTable[key.ToUpper()];
                        // A record lacking the field is not excluded by this entry.
                        if (val == null)
                        {
                            continue;
                        }
                        else if (s != null && s.Contains("*"))
                        {
                            Regex r = new Regex("^" + Regex.Escape(s).Replace("\\*", "[^\\n]*") + "$");
                            if (!r.IsMatch((string)val))
                            {
                                match = false;
                                break;
                            }
                        }
                        else if (!val.Equals(whereClause[key]))
                        {
                            match = false;
                            break;
                        }
                    }
                }
                if (match)
                    yield return hTable as DBAccessRecordHash;
            }
        }

        /// <summary>
        /// These three calls always throw NotSupportedException, and SelectForUpdate and
        /// UpdateTableRowInTransaction below do the same.
        /// </summary>
        public void StartTransaction()
        {
            throw new NotSupportedException("StartTransaction is not supported for DBAccessPrototype");
        }

        public void CommitTransaction()
        {
            throw new NotSupportedException("CommitTransaction is not supported for DBAccessPrototype");
        }

        public void RollbackTransaction()
        {
            throw new NotSupportedException("RollbackTransaction is not supported for DBAccessPrototype");
        }

        /// <summary>
        /// Scans every row file of the table and returns the distinct text forms of the field,
        /// sorted as strings, so numbers sort as text.
        /// </summary>
        public string[] SelectDistinct(string tableName, string field)
        {
            SoapFormatter soapFormatter = new SoapFormatter();

            Hashtable hTable;
            Hashtable whereClause = new Hashtable();
            List<string> result = new List<string>();
            foreach (string file in GenerateListOfRecords(tableName, whereClause))
            {
                FileStream fileStream = File.OpenRead(file);
                hTable = (Hashtable)soapFormatter.Deserialize(fileStream);
                fileStream.Close();
                if(!result.Contains(hTable[field.ToUpper()].ToString()))
                    result.Add(hTable[field.ToUpper()].ToString());
            }
            result.Sort();
            return result.ToArray();
        }

        public void SetConnection(string server, string directory, string user)
        {
            SetConnection(server, directory, user, string.Empty);
        }
        
        /// <summary>
        /// Only directory is used; server, user and password are ignored. A relative directory is
        /// placed under the system temp path, so "db" becomes &lt;temp&gt;/db, and the directory is
        /// created if missing.
        /// </summary>
        public void SetConnection(string server, string directory, string user, string password)
        {
            recordpath = directory;
            if( !Path.IsPathRooted(recordpath) )
                recordpath = Path.Combine( Path.GetTempPath(), directory);

            if (!Directory.Exists(recordpath))
                Directory.CreateDirectory(recordpath);
        }

        /// <summary>
        /// Returns the full paths of the table's row files, only the one named by the filter's ID
        /// when it has one, or an empty array when the directory does not exist; names use the
        /// lower-cased table name, so table names are case-insensitive here.
        /// </summary>
        private string[] GenerateListOfRecords(string tableName, Hashtable whereClause)
        {
            string[] recordPaths;

            if (Directory.Exists(recordpath))
            {
                // The ID goes into the search pattern as text, so an ID of 7 looks for exactly
                // orders_7.xml; the key must be spelled "ID", since Hashtable keys are
                // case-sensitive.
                if (whereClause["ID"] != null)
                {
                    recordPaths = Directory.GetFiles(recordpath, tableName.ToLower() + "_" + whereClause["ID"] + ".xml");
                }
                else
                {
                    recordPaths = Directory.GetFiles(recordpath, tableName.ToLower() + "_*.xml");
                }
            }
            else
            {
                recordPaths = new string[0];
            }
            return recordPaths;
        }


        /// <summary>
        /// Raw SQL calls and DataSet updates always throw here.
        /// </summary>
        public DataSet Query(string theQuery)
        {
            throw new Exception("Query is not supported for DBAccessPrototype");
        }

        public DataTable QueryTable(string theQuery)
        {
            throw new Exception("Query is not supported for DBAccessPrototype");
        }

        public bool UpdateTable(DataSet data)
        {
            throw new Exception("UpdateTable is not supported for DBAccessPrototype");
        }

        public string ErrorMsg
        {
            get { throw new NotSupportedException("ErrorMsg is not supported for DBAccessPrototype"); }
        }

        public IEnumerable<IDBAccessRecord> SelectForUpdate(string tableName, Hashtable whereClause)
        {
            throw new NotSupportedException("SelectForUpdate is not supported for DBAccessPrototype");
        }

        public bool UpdateTableRowInTransaction(string tableName, IDBAccessRecord dataRow, Hashtable whereClause)
        {
            throw new NotSupportedException("UpdateTableRowInTransaction is not supported for DBAccessPrototype");
        }

        /// <summary>
        /// Joins in memory: for each main-table row passing the undotted filter keys, the join
        /// table is searched for rows whose join field equals that row's main field, and each pair
        /// becomes one combined record; the whole list is built before returning.
        /// </summary>
        public IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause, Join joinStatement)
        {
            List<IDBAccessRecord> finalResult = new List<IDBAccessRecord>();
            Hashtable mainWhereClause = new Hashtable();
            Hashtable joinWhereClause = new Hashtable();
            foreach (object fieldObject in whereClause.Keys)
            {
                string fieldName = (string)fieldObject;
                // Keys with a dot belong to the join table; the table name is stripped after
                // upper-casing, so "customers.NAME" with join table customers becomes "NAME".
                if (!fieldName.Contains("."))
                    mainWhereClause[fieldName]=whereClause[fieldName];
                else
                    joinWhereClause[fieldName.ToUpper().Replace( joinStatement.JoinTable.ToUpper() + ".", "" )]=whereClause[fieldName];//Remove the table name since we know it is correct
            }

            foreach (IDBAccessRecord hTable in Select(tableName, mainWhereClause))
            {
                // One filter is reused, this key being overwritten for each main row; with
                // Join("orders","customers","CUSTID","ID") the key is "ID", so
                // GenerateListOfRecords opens just customers_<CUSTID>.xml.
                joinWhereClause[joinStatement.JoinField] = hTable[joinStatement.MainField.ToUpper()];
                foreach (IDBAccessRecord joinTable in Select(joinStatement.JoinTable, joinWhereClause))
                {
                    IDBAccessRecord combinedRow = new DBAccessRecordHash();
                    foreach (object fieldObject in hTable.Keys)
                    {
                        string fieldName = (string)fieldObject;
                        combinedRow[fieldName] = hTable[fieldName];
                    }

                    foreach (object fieldObject in joinTable.Keys)
                    {
                        string fieldName = (string)fieldObject;
                        // Join fields get the upper-cased join table as prefix, such as
                        // CUSTOMERS.NAME, so they do not overwrite main-table fields of the same
                        // name.
                        combinedRow[joinStatement.JoinTable.ToUpper() + "." + fieldName] = joinTable[fieldName];
                    }
                    finalResult.Add(combinedRow);
                }
            }

            return finalResult;
        }

        /// <summary>
        /// Nothing is held open between calls, so there is nothing to release; the row files remain
        /// on disk.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
