/*
 * Pairs a SocketClient with the device end of a loopback TCP connection so that tests can act as
 * the device. Read and Write work on the accepted socket, while Client goes to the code under
 * test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IO;

namespace Tests
{
    /// <summary>
    /// A device end on 127.0.0.1 and a SocketClient connected to it.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor reads back from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpClient device;
        public readonly SocketClient Client;

        public Loopback()
        {
            listener.Start();
            Client = new SocketClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // SocketClient drops what it is sent until its connect has completed.
            using var connected = new System.Threading.ManualResetEventSlim();
            Client.onConnect += connected.Set;
            Client.connect();
            device = listener.AcceptTcpClient();
            connected.Wait(5000);
            Client.onConnect -= connected.Set;
            device.ReceiveTimeout = 5000;
        }

        /// <summary>
        /// Returns the ASCII of a single read of up to 4096 bytes, which may hold part of a message
        /// or several messages. An empty string means the client closed, and a read that gets no
        /// data within 5 s throws.
        /// </summary>
        public string Read()
        {
            var buffer = new byte[4096];
            return Encoding.ASCII.GetString(buffer, 0, device.GetStream().Read(buffer));
        }

        public void Write(byte[] bytes) => device.GetStream().Write(bytes);

        public void Write(string text) => Write(Encoding.ASCII.GetBytes(text));

        public void Dispose()
        {
            device.Dispose();
            listener.Stop();
        }
    }
}
