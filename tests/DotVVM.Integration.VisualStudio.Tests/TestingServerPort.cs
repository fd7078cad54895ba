using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// The UI-testing server's address (localhost:64023) is fixed in its code, and two test assemblies listen there: the
    /// testing channel's tests and the package's (its start opens the server). A test process holds this lock while it
    /// may listen there. The lock is a socket listening on the next port, which the system frees when the process ends.
    /// </summary>
    internal static class TestingServerPort
    {
        public static TcpListener Lock()
        {
            var deadline = DateTime.UtcNow.AddMinutes(10);
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 64024);
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
