/*
 * Opens a server and a client UdpLink on the same loopback port and sends a small struct from
 * client to server. It then checks that the server stages the data, decodes the same field values,
 * and that both links report being connected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using TeldaLin;
using Xunit;

namespace Tests
{
    // The UdpLink example: a server on loopback receives what a client sends.
    public class UdpLinkTests
    {
        /// <summary>
        /// Sequential layout keeps the fields in their declared order, id then throttle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Packet
        {
            public int id;
            public float throttle;
        }

        /// <summary>
        /// Polls every 5 ms and returns true once done holds, or false after 5 seconds.
        /// </summary>
        static bool Within5s(Func<bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(5); DateTime.UtcNow < end; Thread.Sleep(5))
                if (done()) return true;
            return false;
        }

        [Fact]
        public void ServerReceivesWhatClientSends()
        {
            int port;
            // Binding to port 0 lets the OS pick a free port, and the probe socket is released so
            // the server can bind that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var server = new UdpLink();
            var client = new UdpLink();
            server.Server("127.0.0.1", port);
            client.Client("127.0.0.1", port);
            try
            {
                Assert.True(client.SendAsync(new Packet { id = 7, throttle = 0.25f }));
                Assert.True(Within5s(server.StageNextData));
                Packet got = server.GetPacketFromStagedData<Packet>();
                Assert.Equal(7, got.id);
                Assert.Equal(0.25f, got.throttle);
                // Connection state is checked only after data has arrived, with its own 5-second
                // wait.
                Assert.True(Within5s(() => server.isConnected() && client.isConnected()));
            }
            finally
            {
                // Both links are disconnected even when an assertion fails.
                client.Disconnect();
                server.Disconnect();
            }
        }
    }
}
