namespace ToolsCommonLibrary.DB
{
    using System.Collections.Generic;

    /// <summary>
    /// One row of a SimpleDB result; columns are found by name, ignoring case.
    /// </summary>
    public interface ISimpleDBRow
    {
        IList<ISimpleDBColumn> Columns { get; }

        ISimpleDBColumn GetColumn(string key);

        ISimpleDBColumn this[string key] { get; }
    }
}
