namespace ToolsCommonLibrary.Communication
{
    using ToolsCommonLibrary.Logging;

    /// <summary>
    /// Answers the messages a TcpServer or MessageServer receives, and is told when the server
    /// shuts down.
    /// </summary>
    public interface IMessageServerProcessor
    {
        byte[] ProcessMessage(byte[] message, ILogger logger = null);

        void Shutdown();
    }
}
