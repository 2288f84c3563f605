namespace ToolsCommonLibrary
{
    /// <summary>
    /// Status values of TeamCity service messages; TeamCityOps writes the member's name as it
    /// stands.
    /// </summary>
    public enum TeamCityStatus
    {
        NORMAL,
        WARNING,
        FAILURE,
        ERROR,
        SUCCESS
    }
}
