/*
 * TCP server that reads newline-terminated requests, passes each to an IMessageServerProcessor,
 * and writes its reply bytes back. Start binds the first free port in the configured range and
 * starts a listener thread. Each listener blocks in AcceptTcpClient and starts the next listener
 * as soon as a client arrives, so accepting continues while earlier clients are served. Subclasses
 * filter clients by overriding IsValidClient. When shutdownOnAllClientDisconnect is set, the
 * processor is shut down after the last accepted client disconnects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ToolsCommonLibrary.Logging;

namespace ToolsCommonLibrary.Communication
{
    public class TcpServer
    {
        private Thread curThread;
        private ILogger logger;
        private IMessageServerProcessor processor;
        private TcpListener tcpListener;
        private int startPort;
        private int endPort;
        private bool shutdownOnAllClientDisconnect;
        private int bufferSize = 1;
        private int numClients = 0;
        private bool started = false;

        public TcpServer(int startPort, int endPort,
            IMessageServerProcessor processor, bool shutdownOnAllClientDisconnect = false,
            ILogger logger = null)
        {
            this.startPort = startPort;
            this.endPort = endPort;
            this.logger = logger;
            this.processor = processor;
            this.shutdownOnAllClientDisconnect = shutdownOnAllClientDisconnect;
        }

        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        public int Start()
        {
            // Returns -1 without starting a thread when no port in the range could be bound, so
            // callers must check the result.
            var port = this.findPort();
            if (port == -1)
            {
                return port;
            }

            StartNewListenerThread();
            started = true;
            return port;
        }

        /// <summary>
        /// Aborts the most recently started listener and stops the TcpListener. Threads already
        /// serving clients run until their client disconnects.
        /// </summary>
        public void Stop()
        {
            started = false;
            if (curThread != null)
            {
                curThread.Abort();
            }

            tcpListener.Stop();
        }

        public void StartNewListenerThread()
        {
            this.curThread = new Thread(this.Listen);
            this.curThread.Start();
            this.Log("Listening for connection");
        }

        /// <summary>
        /// Hook for subclasses; the base class accepts every client.
        /// </summary>
        protected virtual bool IsValidClient(TcpClient tcpClient)
        {
            return true;
        }

        private void Listen()
        {
            using (var tcpClient = this.tcpListener.AcceptTcpClient())
            {
                // The next listener starts before validation, so a rejected client still leaves a
                // new listener waiting. A rejected client is closed when the using block ends.
                StartNewListenerThread();
                if (IsValidClient(tcpClient))
                {
                    numClients++;
                    using (var ns = tcpClient.GetStream())
                    {
                        using (var sr = new StreamReader(ns))
                        {
                            while (true)
                            {
                                string line;
                                try
                                {
                                    // A read error, or the client closing the stream (which makes
                                    // ReadLine return null), ends the session.
                                    line = sr.ReadLine();
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }

                                // An empty line also ends the session, so a request can never be
                                // an empty string.
                                if (string.IsNullOrEmpty(line))
                                {
                                    break;
                                }

                                // The line has its terminator removed and is passed as UTF-8
                                // bytes. The reply is written exactly as returned, with no
                                // terminator added.
                                var returnBytes = this.processor.ProcessMessage(Encoding.UTF8.GetBytes(line), logger);

                                try
                                {
                                    ns.Write(returnBytes, 0, returnBytes.Length);
                                }
                                catch (Exception ex)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Only clients that passed IsValidClient were counted, so rejected clients
                    // never change the count or trigger a shutdown.
                    numClients--;
                    if (this.shutdownOnAllClientDisconnect && this.numClients == 0)
                    {
                        this.processor.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// Tries each port from startPort to endPort inclusive, listening on every interface, and
        /// keeps the first one whose Start succeeds. For a range 5000–5002 with 5000 in use, it
        /// returns 5001. It returns -1 if every port fails.
        /// </summary>
        private int findPort()
        {
            var port = -1;
            for (var i = startPort; i <= endPort; i++)
            {
                try
                {
                    tcpListener = new TcpListener(IPAddress.Any, i);
                    tcpListener.Start();
                    port = i;
                    break;
                }
                catch (Exception ex)
                {
                    continue;
                }
            }

            return port;
        }

        private void Log(string message)
        {
            if (logger != null)
            {
                logger.WriteLine(string.Format("ThreadId {0}: {1}", Thread.CurrentThread.ManagedThreadId,
                    message));
            }
        }
    }
}
