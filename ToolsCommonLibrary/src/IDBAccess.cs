/*
 * Declares the database operations callers use without depending on one backend. It covers setting
 * up a connection with or without a password, running free-form queries that come back as a
 * DataSet or DataTable, and writing a changed DataSet back. It also covers creating, inserting,
 * updating, deleting and selecting rows by table name, with conditions passed as a Hashtable, and
 * explicit start, commit and rollback of transactions. Rows travel as IDBAccessRecord, so every
 * backend hands callers the same record shape.
 */
namespace ToolsCommonLibrary
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Table access shared by the MySQL DBAccess and the file-backed DBAccessPrototype.
    /// </summary>
    public interface IDBAccess
    {
        string ErrorMsg { get; }

        bool TransactionStarted { get; }

        void SetConnection(string server, string dataBase, string userName);

        void SetConnection(string server, string dataBase, string userName, string password);

        DataSet Query(string theQuery);

        DataTable QueryTable(string theQuery);

        bool UpdateTable(DataSet dataSet);

        IDBAccessRecord NewTableRow(string tableName);

        void DeleteTableRow(string tableName, Hashtable whereClause);

        IDBAccessRecord InsertTableRow(string tableName, IDBAccessRecord dataRow);

        IDBAccessRecord UpdateTableRow(string tableName, IDBAccessRecord dataRow, Hashtable whereClause);

        bool UpdateTableRowInTransaction(string tableName, IDBAccessRecord dataRow, Hashtable whereClause);

        IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause);

        IEnumerable<IDBAccessRecord> Select(string tableName, Hashtable whereClause, Join joinStatement);

        IEnumerable<IDBAccessRecord> SelectForUpdate(string tableName, Hashtable whereClause);

        string[] SelectDistinct(string tableName, string field);

        void StartTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
