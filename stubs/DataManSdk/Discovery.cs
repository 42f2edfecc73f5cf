/*
 * Stand-in for the network discovery of the Cognex DataMan SDK: Discovery.EthSystemDiscoverer with
 * its SystemInfo, with only the members the 012 DataMan plug-in calls.
 *
 * Discover sends the UDP datagram "DISCOVER" to 127.0.0.1 on the discovery port (the environment
 * variable DATAMAN_DISCOVERY_PORT, else 41069). Every reader listening there answers with a datagram
 * "DATAMAN <tcp port>"; each answer raises SystemDiscovered with the answering address and that
 * port, until the discoverer is disposed. With no reader listening nothing is raised.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cognex.DataMan.SDK.Discovery
{
    public class EthSystemDiscoverer : IDisposable
    {
        private const int DEFAULT_DISCOVERY_PORT = 41069;

        public class SystemInfo
        {
            public SystemInfo(IPAddress address, int port)
            {
                IPAddress = address;
                Port = port;
            }

            public IPAddress IPAddress { get; private set; }
            public int Port { get; private set; }
        }

        public delegate void SystemDiscoveredHandler(SystemInfo systemInfo);

        public event SystemDiscoveredHandler SystemDiscovered;

        private UdpClient _udp;
        private volatile bool _disposed;

        public void Discover()
        {
            if (_udp == null)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                new Thread(receiveLoop) { IsBackground = true }.Start();
            }
            string setting = Environment.GetEnvironmentVariable("DATAMAN_DISCOVERY_PORT");
            int port = string.IsNullOrEmpty(setting) ? DEFAULT_DISCOVERY_PORT : int.Parse(setting);
            byte[] probe = Encoding.ASCII.GetBytes("DISCOVER");
            _udp.Send(probe, probe.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        private void receiveLoop()
        {
            while (!_disposed)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string[] answer = Encoding.ASCII.GetString(_udp.Receive(ref from)).Trim().Split(' ');
                    int port;
                    if (answer.Length == 2 && answer[0] == "DATAMAN" && int.TryParse(answer[1], out port))
                        SystemDiscovered?.Invoke(new SystemInfo(from.Address, port));
                }
                catch (SocketException)
                {
                    // An unreachable probe target is reported here on some systems; keep listening.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        public void Dispose()
        {
            _disposed = true;
            if (_udp != null)
                _udp.Close();
        }
    }
}
