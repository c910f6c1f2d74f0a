using System.Net;
using System.Net.Sockets;

namespace Bookshelf.Tests
{
    /// <summary>Starts the bookshelf service replacement, with fresh seed data, on a free loopback port.</summary>
    static class ServiceReplacement
    {
        public static string Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var prefix = "http://127.0.0.1:" + port + "/";
            BookshelfService.Program.Start(prefix);
            return prefix;
        }
    }
}
