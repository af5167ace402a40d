/*
 * Disposable network connection that resolves a host name, connects to one of its addresses on a
 * port, and closes.
 */
using System;
using System.Net;

namespace Pritelio.Application.Security
{
    public interface INetworkConnection : IDisposable
    {
         IPHostEntry GetHostEntry(string hostName);
         void Connect(IPAddress[] ipAddresses, int port);
         void Close();
    }
}
