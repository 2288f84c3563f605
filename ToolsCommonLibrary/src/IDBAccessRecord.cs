namespace ToolsCommonLibrary
{
    using System.Collections;

    /// <summary>
    /// One table row as column name and value (DBAccessRecordHash, DBAccessRecordDataRow).
    /// </summary>
    public interface IDBAccessRecord
    {
        object this[string index] { get; set; }

        ICollection Keys { get; }
    }
}
