/*
 * Captures a child process's standard output and standard error as they arrive, keeping each
 * stream on its own and both together in arrival order. The constructor changes the process's
 * StartInfo, so it must run before Process.Start; MonitorProcess must run after Start to begin the
 * asynchronous reads. The data events fire on other threads, so every append to the buffers and
 * every read of them goes through one lock. Exited turns true shortly after the process ends.
 */
namespace ToolsCommonLibrary.Logging
{
    using System;
    using System.Text;
    using System.Diagnostics;
    using System.Threading;

    public class ProcessOutputReader
    {

        public bool Exited { get; private set; }

        private readonly StringBuilder _procOutput;
        private readonly StringBuilder _procError;
        private readonly StringBuilder _procOutputAndError;
        private readonly Process _process;
        private readonly object _lockObject;

        public ProcessOutputReader(System.Diagnostics.Process p)
        {
            this._procOutput = new StringBuilder();
            this._procError = new StringBuilder();
            this._procOutputAndError = new StringBuilder();
            this._lockObject = new object();
            this._process = p;

            // Redirection needs UseShellExecute false; without these settings the asynchronous
            // reads in MonitorProcess throw InvalidOperationException.
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.RedirectStandardOutput = true;
            // Without this the Process class never raises Exited.
            p.EnableRaisingEvents = true;
            this.Exited = false;
            _process.ErrorDataReceived += new DataReceivedEventHandler(_process_ErrorDataReceived);
            _process.OutputDataReceived += new DataReceivedEventHandler(_process_OutputDataReceived);
            _process.Exited += new EventHandler(_process_Exited);
        }

        public void MonitorProcess()
        {
            // Calling this before the process has started, or calling it a second time, makes
            // these calls throw InvalidOperationException.
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
        }

        private void SaveOutput(string line)
        {
            lock (_lockObject)
            {
                _procOutput.AppendLine(line);
                // Both streams go into the combined buffer under the same lock, so its line order
                // is the order in which the handlers ran.
                _procOutputAndError.AppendLine(line);
            }
        }

        private void SaveError(string line)
        {
            lock (_lockObject)
            {
                _procError.AppendLine(line);
                _procOutputAndError.AppendLine(line);
            }
        }

        public string AllMessages
        {
            get
            {
                lock (_lockObject)
                {
                    // Each property returns a snapshot string; text that arrives later needs
                    // another read.
                    return _procOutputAndError.ToString();
                }
            }
        }

        public string Output
        {
            get
            {
                lock (_lockObject)
                {
                    return _procOutput.ToString();
                }
            }
        }

        public string Error
        {
            get
            {
                lock (_lockObject)
                {
                    return _procError.ToString();
                }
            }
        }

        private void _process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Null marks the end of the stream and is skipped. Blank lines are skipped as well, so
            // they never reach any buffer.
            if (!String.IsNullOrEmpty(e.Data))
            {
                SaveOutput(e.Data);
            }
        }

        private void _process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                SaveError(e.Data);
            }
        }

        private void _process_Exited(object sender, EventArgs e)
        {
            // The short sleep does not guarantee that all asynchronous output has been received.
            // The handlers stay attached, so lines still in flight are stored when they arrive.
            Thread.Sleep(50);

            this.Exited = true;
        }
    }
}
