/*
 * Wraps a Process to wait for it, read its start time and dispose it, and treats a null process as
 * one that is gone. ProcessHelperUtils looks a process up by id and returns null instead of
 * throwing when the lookup fails.
 */
namespace ToolsCommonLibrary
{
    using System;
    using System.Diagnostics;

    public class ProcessHelper : IProcessHelper
    {
        Process _proc;

        public ProcessHelper(Process proc)
        {
            _proc = proc;
        }

        /// <summary>
        /// Unlike ProcessHelperUtils.GetProcessById, this constructor throws when no process has
        /// the id.
        /// </summary>
        public ProcessHelper(int pid)
        {
            _proc = Process.GetProcessById(pid);
        }

        public void WaitForExit()
        {
            if (_proc != null)
                _proc.WaitForExit();
        }

        public DateTime StartTime
        {
            // DateTime.MinValue stands for a missing process.
            get { return _proc != null ? _proc.StartTime : DateTime.MinValue; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_proc != null)
                _proc.Dispose();
        }

        #endregion
    }

    public class ProcessHelperUtils : IProcessUtils
    {
        #region IProcessUtils Members

        public IProcessHelper GetProcessById(int pid)
        {
            try
            {
                Process proc = Process.GetProcessById(pid);
                return new ProcessHelper(proc);
            }
            catch (Exception) //can't find process -- probably killed already
            {
                // Any failure, not only a missing process, gives null, so callers must check the
                // result before use.
                return null;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {            
        }

        #endregion
    }
}
