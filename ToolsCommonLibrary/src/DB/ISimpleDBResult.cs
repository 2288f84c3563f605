namespace ToolsCommonLibrary.DB
{
    using System.Collections.Generic;

    /// <summary>
    /// The rows a SimpleDB query returned.
    /// </summary>
    public interface ISimpleDBResult
    {
        IList<ISimpleDBRow> Rows { get; }
    }
}
