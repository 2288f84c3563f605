namespace ToolsCommonLibrary
{
    /// <summary>
    /// A directory FileSystemToolsImpl.CreateDirectory made (DirectoryInfoToolsImpl). No caller
    /// reads anything from it.
    /// </summary>
    public interface IDirectoryInfo
    {
    }
}
