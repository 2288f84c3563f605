/*
 * Multi-client named-pipe server that hands each request message to an IMessageServerProcessor and
 * writes back its reply. Start launches one listener thread. Each listener creates its own pipe
 * instance, blocks until a client connects, and then starts the next listener, so one thread
 * always waits for a new client while others serve connected ones. numClients, started and
 * curThread are shared by every listener thread. curThread holds only the most recently started
 * listener, which is the one Stop aborts. When the client count reaches MaxClients, no new
 * listener is started until a client leaves.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using ToolsCommonLibrary.Logging;


namespace ToolsCommonLibrary.Communication
{
    public class MessageServer
    {
        private string serverName;
        private IMessageServerProcessor processor;
        private bool shutdownOnAllClientDisconnect;
        private Thread curThread;
        /// <summary>
        /// Serves as MaxClients and as the pipe's maximum instance count, so the operating system
        /// refuses instances beyond it.
        /// </summary>
        private int numThreads = 100;
        private int bufferSize = 1024;
        private ILogger logger = null;
        private int numClients = 0;
        /// <summary>
        /// Set by Start and cleared by Stop. A listener checks it after each reply to decide
        /// whether to end its session, and on exit to decide whether to restart listening.
        /// </summary>
        private bool started = false;

        public MessageServer(string serverName, IMessageServerProcessor processor, bool shutdownOnAllClientDisconnect = false,
            ILogger logger = null)
        {
            this.serverName = serverName;
            this.processor = processor;
            this.logger = logger;
            this.shutdownOnAllClientDisconnect = shutdownOnAllClientDisconnect;
        }

        // maximum number of connections that will be allowed for the server
        public int MaxClients
        {
            get { return numThreads; }
            set { numThreads = value; }
        }

        // length of arrays that will be sent/received between messages
        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        // Number of currently connected clients
        public int NumberOfClients
        {
            get { return numClients; }
        }
        
        // Start the server
        public void Start()
        {
            // The listener thread starts before started is set, but it only reads the flag after a
            // client has connected and sent a message.
            StartNewListenerThread();
            started = true;
        }

        // start a new thread to listen for a connection
        // necessary because the main thread will be blocked attempting to read/write
        // to the pipe, so we need another thread started for each pipe
        public void StartNewListenerThread()
        {
            this.curThread = new Thread(this.Listen);
            this.curThread.Start();
            this.Log(this.curThread.ManagedThreadId, "Listening for connection");
        }

        // Stops the server from listening for new connections, however a
        // listening thread might still be running and have a connection in progress
        public void Stop()
        {
            // Only the waiting listener is aborted. Threads already serving clients notice started
            // is false after their next reply and end that session.
            started = false;
            if (curThread != null)
            {
                curThread.Abort();
            }
        }

        private void Listen()
        {
            using (var pipe = new NamedPipeServerStream(serverName,
                System.IO.Pipes.PipeDirection.InOut, numThreads, System.IO.Pipes.PipeTransmissionMode.Message))
            {
                var threadId = Thread.CurrentThread.ManagedThreadId;

                Log(threadId, "Listening on pipe " + serverName);
                pipe.WaitForConnection();
                numClients++;
                Log(threadId, "Connection started - Number of clients: " + numClients);

                // Example with MaxClients 2: the first client raises the count to 1, which is
                // below 2, so a second listener starts. The second client raises it to 2, so no
                // third listener starts.
                if (numClients < numThreads)
                {
                    StartNewListenerThread();
                }

                while (pipe.IsConnected)
                {
                    try
                    {
                        using (var r = new MemoryStream())
                        {
                            // Reads bufferSize-sized chunks until the pipe marks the message
                            // complete, so requests longer than one buffer are joined.
                            do
                            {
                                var request = new byte[bufferSize];
                                var read = pipe.Read(request, 0, request.Length);
                                Log(threadId, string.Format("Recieved {0} bytes", read));
                                if (read > 0)
                                    r.Write(request, 0, read);
                            } while (!pipe.IsMessageComplete);

                            // A zero-length message is rejected through the catch below, which
                            // sends the client the exception text instead of calling the
                            // processor.
                            if (r.Length == 0)
                            {
                                throw new Exception("Empty request receieved");
                            }

                            Log(threadId, string.Format("Sending message to processor \"{0}\"", Encoding.UTF8.GetString(r.ToArray()).Trim('\0')));
                            var retVal = processor.ProcessMessage(r.ToArray(), logger);
                            Log(threadId, string.Format("Sending response to client \"{0}\"", Encoding.UTF8.GetString(retVal.ToArray()).Trim('\0')));
                            pipe.Write(retVal, 0, retVal.Length);
                            // The reply has been written, but the loop exits before waiting for
                            // the client to read it, so the pipe is disposed right after a
                            // stopping write.
                            if (!started)
                            {
                                break;
                            }
                            pipe.WaitForPipeDrain();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logger != null)
                        {
                            Log(threadId, ex.Message);
                        }

                        // Any failure, from reading or from the processor, is reported to the
                        // client as the exception message in UTF-8, and the connection stays open
                        // for further requests.
                        var error = Encoding.UTF8.GetBytes(ex.Message);
                        if (pipe.IsConnected)
                        {
                            try
                            {
                                Log(threadId, string.Format("Sending error to client \"{0}\"", ex.Message));
                                pipe.Write(error, 0, error.Length);
                                if (!started)
                                {
                                    break;
                                }
                                pipe.WaitForPipeDrain();
                            }
                            catch (IOException)
                            {
                                Log(threadId, "Client disconnected before the error could be sent");
                                break;
                            }
                        }
                    }
                }

                // When shutdownOnAllClientDisconnect is true, the last client leaving stops the
                // server and calls processor.Shutdown. That shutdown runs on this listener's own
                // thread.
                numClients--;
                if (shutdownOnAllClientDisconnect && numClients == 0)
                {
                    Log(threadId, "All client have disconnected, shutting down server");
                    Stop();
                    processor.Shutdown();
                }
                Log(threadId, "Client disconnected - Number of connections " + numClients);
            }

            // no listener was started while the server was full, so start one now
            if (started && numClients == numThreads - 1)
            {
                // A count of numThreads - 1 after a disconnect means the count had been at the
                // maximum, so no listener was left waiting. Continuing the MaxClients 2 example,
                // one client leaving drops the count from 2 to 1 and starts a fresh listener.
                StartNewListenerThread();
            }
        }

        private void Log(int threadId, string line)
        {
            if (logger != null)
            {
                logger.WriteLine(string.Format("ThreadId {0}: {1}", threadId, line));
            }
        }
    }
}
