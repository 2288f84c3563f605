namespace ToolsCommonLibrary.DB
{
    /// <summary>
    /// One cell of a SimpleDB row.
    /// </summary>
    public interface ISimpleDBColumn
    {
        object Value();

        string Name();

        string AsString();

        int AsInt();

        double AsDouble();

        bool AsBool();

        System.DateTime AsDateTime();
    }
}
