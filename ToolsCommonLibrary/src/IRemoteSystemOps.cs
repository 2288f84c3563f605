namespace ToolsCommonLibrary
{
    /// <summary>
    /// Operations on another machine (RemoteSystemOps). No caller goes through the interface.
    /// </summary>
    public interface IRemoteSystemOps
    {
    }
}
