/*
 * TcpServer variant that accepts only connections whose remote address is a loopback address or
 * one of the local host's own addresses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ToolsCommonLibrary.Logging;

namespace ToolsCommonLibrary.Communication
{
    public class LocalTcpServer : TcpServer
    {
        public LocalTcpServer(int startPort, int endPort,
            IMessageServerProcessor processor, bool shutdownOnAllClientDisconnect = false,
            ILogger logger = null)
            : base(startPort, endPort, processor, shutdownOnAllClientDisconnect, logger)
        { }

        protected override bool IsValidClient(TcpClient tcpClient)
        {
            var ip = tcpClient.Client.RemoteEndPoint as IPEndPoint;

            // The local host's addresses are resolved through DNS on each connection. A remote
            // endpoint that is not an IPEndPoint is rejected.
            if (ip != null && (Dns.GetHostAddresses(Dns.GetHostName()).Contains(ip.Address) || IPAddress.IsLoopback(ip.Address)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
