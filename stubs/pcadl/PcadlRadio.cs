// Stand-in for the PCADL UHF radio (shared/PROTOCOLS.md). "+++" enters command mode; requests
// 01 cmd args.. cs get replies 01 cmd|80 payload.. cs (byte sum 0 mod 256). Outside command mode it
// sends radio data once a second. Changes are kept by "program"; a warm reset leaves command mode
// and drops unprogrammed changes, a cold reset restores the factory settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PcadlRadio
{
    public class PcadlRadio : IDisposable
    {
        public class Settings
        {
            public byte Channel = 1, Protocol = 0x07, Fec, LinkRate = 0x03, Bandwidth = 0x01;
            public Dictionary<byte, int> Frequencies = Enumerable.Range(1, 8).ToDictionary(c => (byte)c, c => 450000000 + c * 125000);
            public Settings Copy() => new Settings { Channel = Channel, Protocol = Protocol, Fec = Fec, LinkRate = LinkRate, Bandwidth = Bandwidth, Frequencies = new Dictionary<byte, int>(Frequencies) };
        }

        // Argument bytes that follow the command byte of each request.
        private static readonly Dictionary<byte, int> argumentLength = new Dictionary<byte, int>
        {
            [0x03] = 1, [0x04] = 0, [0x06] = 0, [0x07] = 1, [0x08] = 0, [0x09] = 1, [0x0A] = 0, [0x1D] = 1, [0x1E] = 0,
            [0x33] = 0, [0x34] = 0, [0x36] = 0, [0x39] = 5, [0x3A] = 1, [0x3C] = 0, [0x46] = 0,
        };

        private readonly TcpListener listener;
        private readonly object mutex = new object();
        public Settings Saved = new Settings();
        public Settings Current = new Settings();
        private bool commandMode;

        public PcadlRadio(int port)
        {
            // This stub listens on loopback only, so only clients on the same machine can connect,
            // while a real radio link is reached over its own network interface.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static byte Checksum(IEnumerable<byte> bytes) => (byte)(-bytes.Sum(b => b) & 0xFF);

        /// <summary>
        /// The reply payload to one request, from the current settings.
        /// </summary>
        public byte[] Answer(byte command, byte[] args)
        {
            lock (mutex)
            {
                var s = Current;
                switch (command)
                {
                    case 0x03:
                        if (!s.Frequencies.ContainsKey(args[0])) return new byte[] { 0x01 };
                        s.Channel = args[0];
                        return new byte[] { 0x00 };
                    case 0x04: return new[] { s.Channel };
                    case 0x06: return new[] { s.LinkRate };
                    case 0x07: s.Protocol = args[0]; return new byte[] { 0x00 };
                    case 0x08: return new[] { s.Protocol };
                    case 0x09: s.Fec = args[0]; return new byte[] { 0x00 };
                    case 0x0A: return new[] { s.Fec };
                    case 0x1E: Saved = s.Copy(); return new byte[] { 0x00 };
                    case 0x1D:
                        if (args[0] == 0x00) Saved = new Settings();
                        Current = Saved.Copy();
                        commandMode = false;
                        return new byte[] { 0x00 };
                    case 0x33: return new byte[] { 0, 2, 0, 7, 0, 31 };
                    case 0x34: return new byte[] { 0x09 };
                    case 0x36: return new[] { s.Bandwidth };
                    case 0x39:
                        s.Frequencies[args[0]] = args[1] << 24 | args[2] << 16 | args[3] << 8 | args[4];
                        return new byte[] { 0x00 };
                    case 0x3A:
                    case 0x3C:
                        var channel = command == 0x3C ? s.Channel : args[0];
                        if (!s.Frequencies.TryGetValue(channel, out var f)) return new byte[] { 0x02, 0, 0, 0, 0 };
                        return new byte[] { 0x00, (byte)(f >> 24), (byte)(f >> 16), (byte)(f >> 8), (byte)f };
                    case 0x46:
                        // Signal strength falls with the channel's frequency: -70 dBm and 1 dB less per channel.
                        var rssi = (short)(-70 - s.Channel);
                        return new[] { (byte)(rssi >> 8), (byte)rssi };
                    default: return null;
                }
            }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            void Write(byte[] bytes) { lock (stream) stream.Write(bytes); }
            using var data = new Timer(_ =>
            {
                bool send;
                lock (mutex) send = !commandMode;
                if (send) try { Write(Encoding.ASCII.GetBytes("RTCM data block\r\n")); } catch (Exception) { }
            }, null, 1000, 1000);
            var buffer = new List<byte>();
            var read = new byte[1024];
            try
            {
                int count;
                while ((count = stream.Read(read)) > 0)
                {
                    buffer.AddRange(read.Take(count));
                    if (Encoding.ASCII.GetString(buffer.ToArray()).Contains("+++"))
                    {
                        lock (mutex) commandMode = true;
                        buffer.Clear();
                        continue;
                    }
                    while (buffer.Count >= 2 && buffer[0] == 0x01 && argumentLength.TryGetValue(buffer[1], out var length) && buffer.Count >= 3 + length)
                    {
                        var request = buffer.Take(3 + length).ToArray();
                        buffer.RemoveRange(0, request.Length);
                        bool inCommandMode;
                        lock (mutex) inCommandMode = commandMode;
                        var payload = inCommandMode && Checksum(request) == 0 ? Answer(request[1], request.Skip(2).Take(length).ToArray()) : null;
                        if (payload == null) continue;
                        var reply = new List<byte> { 0x01, (byte)(request[1] | 0x80) };
                        reply.AddRange(payload);
                        reply.Add(Checksum(reply));
                        Write(reply.ToArray());
                    }
                    if (buffer.Count > 0 && (buffer[0] != 0x01 || (buffer.Count >= 2 && !argumentLength.ContainsKey(buffer[1]))))
                        buffer.Clear();
                }
            }
            catch (Exception) { }
            client.Dispose();
        }

        public void Dispose() => listener.Stop();

        /// <summary>
        /// Argument: the port to listen on.
        /// </summary>
        public static void Main(string[] args)
        {
            using var radio = new PcadlRadio(int.Parse(args[0]));
            Console.WriteLine($"PCADL radio stand-in on port {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
