// Stand-in for the Moxa serial server's text console (shared/PROTOCOLS.md): login, the main,
// serial-settings and port menus, the setting screens and the port view that 007 MoxaParser reads.
// Port settings changed in a session are kept by a save and dropped by a quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MoxaConsole
{
    public class MoxaConsole : IDisposable
    {
        public class PortSettings
        {
            public string Baud = "9600", DataBits = "8", StopBits = "1", Parity = "None", Interface = "RS-232";
            public PortSettings Copy() => (PortSettings)MemberwiseClone();
        }

        private static readonly Dictionary<string, (string Title, Dictionary<string, string> Keys)> screens = new Dictionary<string, (string, Dictionary<string, string>)>
        {
            ["2"] = ("Baud rate", new Dictionary<string, string> { ["7"] = "1200", ["9"] = "2400", ["a"] = "4800", ["c"] = "9600", ["d"] = "19200", ["e"] = "38400", ["f"] = "57600", ["g"] = "115200", ["h"] = "230400", ["i"] = "460800" }),
            ["3"] = ("Data bits", new Dictionary<string, string> { ["0"] = "5", ["1"] = "6", ["2"] = "7", ["3"] = "8" }),
            ["4"] = ("Stop bits", new Dictionary<string, string> { ["0"] = "1", ["2"] = "2" }),
            ["5"] = ("Parity", new Dictionary<string, string> { ["0"] = "None", ["1"] = "Even", ["2"] = "Odd" }),
            ["8"] = ("Interface", new Dictionary<string, string> { ["0"] = "RS-232", ["1"] = "RS-485" }),
        };

        private readonly TcpListener listener;
        private readonly string user, password;
        private readonly object mutex = new object();
        public readonly PortSettings[] Saved;

        public MoxaConsole(int port, int ports, string user, string password)
        {
            this.user = user;
            this.password = password;
            Saved = Enumerable.Range(0, ports).Select(_ => new PortSettings()).ToArray();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Stop();

        /// <summary>
        /// One console login: the state of the menus and the port settings as edited so far.
        /// </summary>
        private class Session
        {
            private readonly MoxaConsole console;
            private readonly TcpClient client;
            private PortSettings[] edited;
            private string state = "user", login;
            private int port;

            public Session(MoxaConsole console, TcpClient client)
            {
                this.console = console;
                this.client = client;
            }

            private void Write(string text) => client.GetStream().Write(Encoding.ASCII.GetBytes(text));

            private void Main() { state = "main"; Write("\r\n<< Main menu >>\r\n(1) Basic settings\r\n(3) Serial settings\r\n(s) Save/Restart\r\n(q) Quit\r\nKey in your selection: "); }

            private void Serial() { state = "serial"; Write("\r\n<< Main menu->Serial settings >>\r\n" + string.Concat(edited.Select((_, i) => $"({i + 1}) Port {i + 1}\r\n")) + "Key in your selection: "); }

            private void PortMenu() { state = "port"; Write($"\r\n<< Main menu->Serial settings->Port {port} >>\r\n(2) Baud rate\r\n(3) Data bits\r\n(4) Stop bits\r\n(5) Parity\r\n(8) Interface\r\n(v) View settings\r\nKey in your selection: "); }

            public void Run()
            {
                Write("\r\nMoxa console\r\nusername: ");
                var line = new StringBuilder();
                var buffer = new byte[1024];
                try
                {
                    int read;
                    while ((read = client.GetStream().Read(buffer)) > 0)
                        foreach (var c in Encoding.ASCII.GetString(buffer, 0, read))
                        {
                            if (c == '\n') continue;
                            if (c != '\r') { line.Append(c); continue; }
                            Input(line.ToString().Trim());
                            line.Clear();
                        }
                }
                catch (Exception) { }
                client.Dispose();
            }

            private void Input(string key)
            {
                switch (state)
                {
                    case "user":
                        login = key;
                        state = "password";
                        Write("\r\npassword: ");
                        return;
                    case "password":
                        if (login == console.user && key == console.password)
                        {
                            lock (console.mutex) edited = console.Saved.Select(p => p.Copy()).ToArray();
                            Main();
                        }
                        else
                        {
                            state = "user";
                            Write("\r\nLogin incorrect\r\nusername: ");
                        }
                        return;
                    case "save":
                        if (key == "y")
                            lock (console.mutex) Array.Copy(edited, console.Saved, edited.Length);
                        state = "user";
                        Write("\r\nReady to restart\r\nusername: ");
                        return;
                    case "view":
                        PortMenu();
                        return;
                }
                if (key == "m") { Main(); return; }
                // Key 1 (Basic settings) has no screen in this stub: it falls through to the
                // redraw of the main menu near the end, whereas the console it imitates opens its
                // basic settings screen for that key.
                if (state == "main" && key == "3") Serial();
                else if (state == "main" && key == "s") { state = "save"; Write("\r\nSave change? (y/n)\r\nKey in your selection: "); }
                else if (state == "main" && key == "q") { state = "user"; Write("\r\nBye, disconnect\r\nPress any key to continue"); }
                else if (state == "serial" && int.TryParse(key, out var n) && n >= 1 && n <= edited.Length) { port = n; PortMenu(); }
                else if (state == "port" && key == "v") { state = "view"; View(edited[port - 1]); }
                else if (state == "port" && screens.TryGetValue(key, out var screen))
                {
                    state = "select" + key;
                    Write($"\r\n{screen.Title} ({Value(edited[port - 1], key)})\r\n" + string.Concat(screen.Keys.Select(k => $"({k.Key}) {k.Value}\r\n")) + "Key in your selection: ");
                }
                else if (state.StartsWith("select"))
                {
                    var item = state.Substring(6);
                    if (screens[item].Keys.TryGetValue(key, out var value))
                        Set(edited[port - 1], item, value);
                    PortMenu();
                }
                else if (state == "main") Main();
                else if (state == "serial") Serial();
                else PortMenu();
            }

            private void View(PortSettings p) =>
                Write($"\r\nPort {port}\r\nBaud rate: {p.Baud}\r\nData bits: {p.DataBits}\r\nStop bits: {p.StopBits}\r\nParity: {p.Parity}\r\nInterface: {p.Interface}\r\nPress any key to continue");

            private static string Value(PortSettings p, string item) =>
                item == "2" ? p.Baud : item == "3" ? p.DataBits : item == "4" ? p.StopBits : item == "5" ? p.Parity : p.Interface;

            private static void Set(PortSettings p, string item, string value)
            {
                switch (item)
                {
                    case "2": p.Baud = value; break;
                    case "3": p.DataBits = value; break;
                    case "4": p.StopBits = value; break;
                    case "5": p.Parity = value; break;
                    default: p.Interface = value; break;
                }
            }
        }

        /// <summary>
        /// Arguments: port, number of serial ports, user and password of the console login.
        /// </summary>
        public static void Main(string[] args)
        {
            using var console = new MoxaConsole(int.Parse(args[0]), int.Parse(args[1]), args[2], args[3]);
            Console.WriteLine($"Moxa console stand-in on port {args[0]} with {args[1]} serial ports");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
