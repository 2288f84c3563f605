namespace ToolsCommonLibrary
{
    using System;

    /// <summary>
    /// A running process (ProcessHelper).
    /// </summary>
    public interface IProcessHelper : IDisposable
    {
        void WaitForExit();

        DateTime StartTime { get; }
    }
}
