/*
 * Wraps one TcpClient and DNS lookup behind INetworkConnection, letting callers resolve a host
 * name, connect to its addresses on a port, then close; Close and Dispose both act on that same
 * client.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Pritelio.Application.Security
{
    public class NetworkConnection : INetworkConnection, IDisposable
    {
        private readonly TcpClient client = new TcpClient();

        public IPHostEntry GetHostEntry(string hostName)
        {
            return Dns.GetHostEntry(hostName);
        }

        public void Connect(IPAddress[] ipAddresses, int port)
        {
            // TcpClient tries each address in turn until one connects.
            client.Connect(ipAddresses, port);
        }

        public void Close()
        {
            client.Close();
        }

        ~NetworkConnection()
        {
            Dispose(false);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false, so the client is closed only through Dispose.
            if (disposing)
            {
                client.Close();
            }
        }
        #endregion
    }
}
