namespace ToolsCommonLibrary
{
    using System;

    /// <summary>
    /// Finds running processes (ProcessHelperUtils).
    /// </summary>
    public interface IProcessUtils : IDisposable
    {
        IProcessHelper GetProcessById(int pid);
    }
}
