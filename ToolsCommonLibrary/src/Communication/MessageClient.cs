/*
 * Named-pipe client that sends request messages to a server and returns each whole reply. The
 * constructor connects immediately and switches to message read mode. Each SendMessage or
 * SendMessageGetBytes overload converts its input to bytes, either as UTF-8 text or by
 * BinaryFormatter serialization, and funnels into SendMessageGetBytes(byte[]). That method writes
 * the request and reads the reply until the pipe reports the message complete. On an IOException
 * it reconnects and sends the same message again.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ToolsCommonLibrary.Logging;

namespace ToolsCommonLibrary.Communication
{
    public class MessageClient : IDisposable
    {
        private string serverName;
        private string host;
        private ILogger logger;
        private System.IO.Pipes.NamedPipeClientStream pipeClient;
        private int bufferSize = 1024;
        /// <summary>
        /// Connect timeout in milliseconds. The constructor connects using this default before any
        /// Timeout value can be set, so a changed Timeout only affects reconnects.
        /// </summary>
        private int timeout = 30000;

        public MessageClient(string serverName, string host = "localhost", ILogger logger = null)
        {
            this.serverName = serverName;
            this.host = host;
            this.logger = logger;

            pipeClient = new System.IO.Pipes.NamedPipeClientStream(host, 
                serverName, System.IO.Pipes.PipeDirection.InOut);
            Log(string.Format("Connecting to pipe \"{0}\" on \"{1}\"...", serverName, host));
            // Throws TimeoutException if the server pipe is not available within the timeout, so a
            // failed connection leaves no usable instance.
            pipeClient.Connect(timeout);
            Log("Connected.");
            // Message mode lets the read loop use IsMessageComplete to find where one reply ends.
            pipeClient.ReadMode = System.IO.Pipes.PipeTransmissionMode.Message;
        }

        public byte[] SendMessageGetBytes(byte[] message)
        {
            try
            {
                Log(string.Format("Sending message \"{0}\"", Encoding.UTF8.GetString(message)));
                pipeClient.Write(message, 0, message.Length);
                Log("Waiting for repsonse...");
                // Waits until the server has read the request before reading its reply.
                pipeClient.WaitForPipeDrain();

                using (var r = new MemoryStream())
                {
                    // Reads in 1024-byte chunks and appends them until the reply message is
                    // complete. For example, a 2500-byte reply arrives as reads of 1024, 1024 and
                    // 452 bytes.
                    do
                    {
                        var response = new byte[1024];
                        var read = pipeClient.Read(response, 0, response.Length);
                        if (read > 0)
                            r.Write(response, 0, read);
                    } while (!pipeClient.IsMessageComplete);
                    Log(string.Format("Got response \"{0}\"", Encoding.UTF8.GetString(r.ToArray())));
                    return r.ToArray();
                }
            }
            catch (IOException ex)
            {
                //server could go down in between messages, persist and attempt reconnect
                Log("Server not available, attempting reconnect");
                // If Connect fails, it throws out of this method. Otherwise the same message is
                // sent again through a recursive call, which again reconnects on any further
                // IOException.
                pipeClient.Connect(timeout);
                Log("Reconnected!");
                return SendMessageGetBytes(message);
            }
        }

        public string SendMessage(byte[] message)
        {
            return Encoding.UTF8.GetString(SendMessageGetBytes(message));
        }

        public string SendMessage(string message)
        {
            return this.SendMessage(Encoding.UTF8.GetBytes(message));
        }

        public byte[] SendMessageGetBytes(string message)
        {
            return SendMessageGetBytes(Encoding.UTF8.GetBytes(message));
        }

        public string SendMessage(ISerializable message)
        {
            if (message == null)
            {
                throw new Exception("Message cannot be null");
            }

            // The object is serialized with BinaryFormatter, so the server must deserialize with a
            // matching formatter and have the type available.
            var formatter = new BinaryFormatter();
            using (var temp = new MemoryStream())
            {
                formatter.Serialize(temp, message);
                return SendMessage(temp.ToArray());
            }
        }

        public byte[] SendMessageGetBytes(ISerializable message)
        {
            if (message == null)
            {
                throw new Exception("Message cannot be null");
            }

            var formatter = new BinaryFormatter();
            using (var temp = new MemoryStream())
            {
                formatter.Serialize(temp, message);
                return SendMessageGetBytes(temp.ToArray());
            }
        }

        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        //milliseconds to timeout when attempting to connect
        public int Timeout
        {
            get { return timeout; }
            set
            {
                // Negative values are stored as 0.
                if (value < 0) timeout = 0;
                else timeout = value;
            }
        }

        private void Log(string line)
        {
            if (logger != null)
            {
                logger.WriteLine(string.Format("MessageClient: {0}", line));
            }
        }
        /// <summary>
        /// Disposes the pipe; calls made after this fail on the disposed stream.
        /// </summary>
        public void Dispose()
        {
            pipeClient.Dispose();
            return;
        }
    }
}
