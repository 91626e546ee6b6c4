// Stand-in for the Hemisphere beacon receiver (shared/PROTOCOLS.md). A TCP server on 127.0.0.1 that
// sends a $PCSI,CS0 status line at the set rate, following the last tuning it was sent, and acks
// the commands it knows with $PCSI,ACK; an unknown command gets no ack.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BeaconReceiver
{
    public class BeaconReceiver : IDisposable
    {
        // Beacon stations on the air here: frequency (kHz), station id, signal strength, SNR.
        private static readonly (double Frequency, int Station, int Strength, int Snr)[] stations =
            { (313.0, 411, 42, 18), (300.5, 384, 35, 12), (289.0, 462, 22, 5) };

        private readonly TcpListener listener;
        private readonly object mutex = new object();
        private double? manualFrequency;
        private int rate = 1;

        public BeaconReceiver(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The status line for the current tuning: in auto the strongest station, in manual the
        /// station on that frequency, or no signal when there is none.
        /// </summary>
        public string Status()
        {
            lock (mutex)
            {
                var station = manualFrequency == null
                    ? stations.OrderByDescending(s => s.Snr).First()
                    : stations.FirstOrDefault(s => s.Frequency == manualFrequency);
                var frequency = manualFrequency ?? station.Frequency;
                var mode = manualFrequency == null ? "A" : "M";
                return string.Format(CultureInfo.InvariantCulture, "$PCSI,CS0,3.1,SBX4-0815,{0:F1},{1},100,A,{2},{3},{4},{5},{6},0,{7},29\r\n",
                    frequency, mode, station.Strength, station.Snr, station.Snr > 0 ? 95 : 0, station.Snr > 0 ? 2 : 99, station.Station, rate);
            }
        }

        /// <summary>
        /// Applies one command line; returns the ack, or null when the command is unknown.
        /// </summary>
        public string Handle(string command)
        {
            var fields = command.Split(',');
            lock (mutex)
            {
                if (fields[0] == "$GPMSK" && fields.Length == 5 && fields[2] == "A")
                    manualFrequency = null;
                else if (fields[0] == "$GPMSK" && fields.Length == 5 && fields[2] == "M" && double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var frequency))
                    manualFrequency = frequency;
                else if (fields[0] == "$PCSI" && fields.Length == 4 && fields[1] == "1" && int.TryParse(fields[2], out var newRate) && newRate > 0)
                    rate = newRate;
                else if (!(fields[0] == "$PCSI" && fields.Length == 4 && fields[1] == "8" && fields[2] == "NITRAM"))
                    return null;
            }
            return "$PCSI,ACK," + command.TrimStart('$').Replace("PCSI,", "") + "\r\n";
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            void Send(string text) { lock (stream) stream.Write(Encoding.ASCII.GetBytes(text)); }
            using var timer = new Timer(_ => { try { Send(Status()); } catch (Exception) { } }, null, 0, 1000);
            var line = new StringBuilder();
            var buffer = new byte[1024];
            try
            {
                int read;
                while ((read = stream.Read(buffer)) > 0)
                {
                    foreach (var c in Encoding.ASCII.GetString(buffer, 0, read))
                    {
                        if (c != '\r' && c != '\n') { line.Append(c); continue; }
                        var ack = line.Length > 0 ? Handle(line.ToString().Trim()) : null;
                        line.Clear();
                        if (ack != null)
                            Send(ack);
                    }
                    int period;
                    lock (mutex) period = rate * 1000;
                    timer.Change(period, period);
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
            using var receiver = new BeaconReceiver(int.Parse(args[0]));
            Console.WriteLine($"Beacon receiver stand-in on port {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
