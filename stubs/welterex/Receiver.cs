// Stand-in for a WelteRex GNSS receiver card (shared/PROTOCOLS.md). It listens on a command port and
// a data port, answers ASCII commands with <OK / <ERROR: followed by the connection's port name,
// keeps the settings it is sent, and answers LOG requests with binary frames built from that state:
// its configuration, and a position and satellite set that tests may change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelteRex;
using WelteRex.Messages;

namespace WelteRexReceiver
{
    public class Receiver : IDisposable
    {
        private readonly object mutex = new object();
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly Dictionary<string, NetworkStream> connections = new Dictionary<string, NetworkStream>();
        private readonly Dictionary<string, Timer> timers = new Dictionary<string, Timer>();
        // The logs asked for ONTIME, ONNEW or ONCHANGED, by port and name: what LOGLIST reports.
        private readonly Dictionary<string, (PortType Port, string Name, LogTrigger Trigger, double Period)> logs = new Dictionary<string, (PortType, string, LogTrigger, double)>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly string defaultModel;
        private string authCode;
        private uint status;
        private ushort sequence;
        private string firmware = "OM7MR0810RN0000", lua = "1.0", module;
        private int softload = 1;
        private NetworkStream softloadListener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public readonly uint Serial;

        public (double Latitude, double Longitude, double Height) Position { get; set; } = (51.05, -114.07, 1048.5);

        /// <summary>
        /// The satellites tracked and used, as (constellation, SVID).
        /// </summary>
        public List<(LorlerixTrackStat.Constellation, int)> Satellites { get; set; } = Enumerable.Range(1, 8).Select(n => (LorlerixTrackStat.Constellation.GPS, n))
            .Concat(Enumerable.Range(1, 5).Select(n => (LorlerixTrackStat.Constellation.GALILEO, n)))
            .Concat(Enumerable.Range(17, 6).Select(n => (LorlerixTrackStat.Constellation.BEIDOU, n))).ToList();

        /// <summary>
        /// The attitude and heave its INS reports.
        /// </summary>
        public (double Roll, double Pitch, double Heave) Motion { get; set; } = (1.5, -0.5, 0.2);

        /// <summary>
        /// Interferences in view as (RF path, centre frequency MHz, severity 0-3), reported while
        /// interference detection is on; Spoofed is reported while spoofing detection is on.
        /// </summary>
        public List<(Models.InterferenceStatus.RFPath, float, int)> Interferences { get; set; } = new List<(Models.InterferenceStatus.RFPath, float, int)>();

        public bool Spoofed { get; set; }

        private DateTime insReset = DateTime.MinValue, calibrated = DateTime.MinValue;
        private int calibrations;

        /// <summary>
        /// The binary form of each setting RXCONFIG reports: its id and, for each argument, the
        /// enum of 012's decoder or d/f (double/float), n (uint), u (microseconds, sent as ns),
        /// b (ENABLE or ON = 1), s4/s8 (fixed string), z (null-ended string padded to 4 bytes) or 0 (four
        /// zero bytes, no argument). Missing trailing arguments are 0 or empty.
        /// </summary>
        private static readonly Dictionary<string, (MessageID Id, object[] Args)> encodings = new Dictionary<string, (MessageID, object[])>
        {
            ["PPSCONTROL"] = (MessageID.PPSControl, new object[] { typeof(PPSControl.State), typeof(PPSControl.Polarity), 'd', 'u' }),
            ["ELEVATIONCUTOFF"] = (MessageID.ElevationCutoff, new object[] { typeof(ElevationCutoff.Constellation), 'f' }),
            ["TRACKSIGNAL"] = (MessageID.TrackSignal, new object[] { typeof(TrackSignal.SINGLESIGNAL), typeof(TrackSignal.TRACK), '0', '0', '0', '0', '0', '0', '0', '0' }),
            ["SETTIMEBASE"] = (MessageID.SetTimeBase, new object[] { typeof(SetTimeBase.TimingSystem), '0', '0', '0' }),
            ["HEADINGOFFSET"] = (MessageID.HeadingOffset, new object[] { 'f', 'f' }),
            ["MOVINGBASESTATION"] = (MessageID.MovingBaseStation, new object[] { 'b' }),
            ["RAIMMODE"] = (MessageID.RAIMMODE, new object[] { typeof(RaimMode.RAIMMODE) }),
            ["PTPMODE"] = (MessageID.PTPMode, new object[] { typeof(PtpModeEnum) }),
            ["PTPPROFILE"] = (MessageID.PTPProfile, new object[] { typeof(PtpProfileEnum) }),
            ["PTPTIMESCALE"] = (MessageID.PTPTimeScale, new object[] { typeof(TimeScaleEnum) }),
            ["PPPSOURCE"] = (MessageID.PPPSource, new object[] { typeof(PPPSource.SourceID) }),
            ["FIX"] = (MessageID.Fix, new object[] { typeof(Fix.Type), 'd', 'd', 'd' }),
            ["RTKSOURCE"] = (MessageID.RTKSource, new object[] { typeof(RTKSource.Type), "s4" }),
            ["SBASCONTROL"] = (MessageID.SBASControl, new object[] { 'b', typeof(SBASControl.System), 'n', typeof(SBASControl.TestMode) }),
            ["NTRIPCONFIG"] = (MessageID.NTRIPConfig, new object[] { typeof(PhysicalPort), typeof(NTRIPConfig.Type), typeof(NTRIPConfig.Protocol), 'z', 'z', 'z', 'z', typeof(NTRIPConfig.Bind) }),
            ["ASSIGNLBANDBEAM"] = (MessageID.AssignLBandBeam, new object[] { typeof(AssignLBandBeam.BeamMode), "s8", 'n', 'n', 'n' }),
            ["ITFRONTENDMODE"] = (MessageID.ITFrontEndMode, new object[] { typeof(ITFrontEndMode.FrequencyBand), typeof(ITFrontEndMode.FrontEndMode) }),
            ["SETHEAVEWINDOW"] = (MessageID.SetHeaveWindow, new object[] { 'n' }),
            ["ITDETECTCONFIG"] = (MessageID.ITDetectConfig, new object[] { typeof(ITDetectConfig.RFPathEnum) }),
            ["NMEATALKER"] = (MessageID.NMEATalker, new object[] { typeof(Models.NmeaTalker.NmeaTalkerID) }),
            ["GGAQUALITY"] = (MessageID.GGAQuality, new object[] { 'n', typeof(GGAQuality.PositionType), 'n' }),
            ["NMEAFORMAT"] = (MessageID.NMEAFormat, new object[] { typeof(NMEAFormat.Field), "s8" }),
            ["SERIALCONFIG"] = (MessageID.SerialConfig, new object[] { typeof(PhysicalPort), 'n', typeof(SerialConfig.Parity), 'n', 'n', typeof(SerialConfig.Handshake), 'b' }),
            ["ICOMCONFIG"] = (MessageID.ICOMConfig, new object[] { typeof(PhysicalPort), typeof(ICOMConfig.NetProtocol), 'z' }),
            ["LORLERIXTRINAVVERSION"] = (MessageID.LorlerixTriNavVersion, new object[] { typeof(LorlerixTriNavVersion.Version), 'n' }),
            ["INTERFACEMODE"] = (MessageID.InterfaceMode, new object[] { typeof(PhysicalPort), typeof(InterfaceMode.Type), typeof(InterfaceMode.Type), 'b' }),
            ["CONNECTIMU"] = (MessageID.ConnectIMU, new object[] { typeof(ConnectIMU.Port), typeof(IMU) }),
            ["IPCONFIG"] = (MessageID.IPConfig, new object[] { typeof(IPConfig.Interface), typeof(IPConfig.Mode), 'z', 'z', 'z' }),
            ["ITPROGFILTCONFIG"] = (MessageID.ITProgFiltConfig, new object[] { typeof(Models.InterferenceConfig.FrequencyTypes), typeof(Models.FILTERID), typeof(SWITCHFILTER), typeof(Models.FILTERMODE), 'f', 'f' }),
        };

        /// <summary>
        /// The L-band beams in view: name, frequency (Hz), baud rate and signal strength (dB-Hz).
        /// </summary>
        private static readonly (string Name, uint Frequency, ushort Baud, float CNo)[] beams =
            { ("AORE", 1545865000, 1200, 44.5f), ("AORW", 1545845000, 1200, 41.0f), ("IOR", 1545905000, 1200, 39.5f), ("POR", 1545885000, 600, 37.0f) };

        public Receiver(string model, uint serial)
        {
            defaultModel = model;
            Serial = serial;
            FactorySettings();
        }

        /// <summary>
        /// The settings a new or factory-reset receiver reports: every signal tracked.
        /// </summary>
        private void FactorySettings()
        {
            settings.Clear();
            var defaults = new[] { "PPSCONTROL ENABLE POSITIVE 1.0 1000", "ELEVATIONCUTOFF ALL 5", "SETTIMEBASE GPS ON", "HEADINGOFFSET 0 0",
                "MOVINGBASESTATION DISABLE", "RAIMMODE DEFAULT", "PTPMODE DISABLE", "PTPPROFILE PTP_UDP", "PTPTIMESCALE PTP_TIME",
                "PPPSOURCE AUTO", "FIX NONE", "RTKSOURCE AUTO ANY", "SBASCONTROL DISABLE AUTO 0 NONE", "NTRIPCONFIG NCOM1 DISABLED", "ASSIGNLBANDBEAM AUTO",
                "ITFRONTENDMODE L1 CIC3", "ITFRONTENDMODE L2 CIC3", "ITFRONTENDMODE LBAND CIC3", "ITFRONTENDMODE L5 CIC3",
                "SETINSTRANSLATION ANT1 0 0 0", "SETINSTRANSLATION USER 0 0 0", "SETINSROTATION RBV 0 0 0", "SETHEAVEWINDOW 20", "SKDETECTCONFIG DISABLE",
                "ITDETECTCONFIG NONE", "ITPSDDETECT OFF GPSL1", "ITPROGFILTCONFIG GPSL1 PF0 DISABLE NONE 0 0", "ITPROGFILTCONFIG GPSL1 PF1 DISABLE NONE 0 0",
                "NMEATALKER GP", "NMEAFORMAT GGALATITUDE %lm.4", "NMEAFORMAT GGALONGITUDE %lm.4", "LORLERIXTRINAVVERSION V3 0", "IPCONFIG ETHA DHCP" };
            defaults = defaults.Concat(new[] { "COM1", "COM2", "COM3", "COM4", "COM5", "COM6" }.Select(port => $"SERIALCONFIG {port} 9600 N 8 1 N OFF"))
                .Concat(Enumerable.Range(1, 7).Select(n => $"ICOMCONFIG ICOM{n} TCP_SERVER :{3000 + n}")).ToArray();
            foreach (var command in defaults.Concat(Enum.GetNames<TrackSignal.SINGLESIGNAL>().Select(n => $"TRACKSIGNAL {n} ENABLE")))
                settings[Key(command.Split(' '))] = command;
        }

        /// <summary>
        /// A setting is kept under its keyword; each signal's tracking, each band's front end and
        /// each port's interface mode is a setting of its own.
        /// </summary>
        private static string Key(string[] words)
        {
            var keyword = words[0].ToUpperInvariant();
            if (keyword == "ITPROGFILTCONFIG" && words.Length > 2)
                return keyword + " " + words[2].ToUpperInvariant();
            return new[] { "TRACKSIGNAL", "ITFRONTENDMODE", "INTERFACEMODE", "SETINSTRANSLATION", "SETINSROTATION", "NMEAFORMAT", "SERIALCONFIG", "ICOMCONFIG" }.Contains(keyword) && words.Length > 1 ? keyword + " " + words[1].ToUpperInvariant() : keyword;
        }

        /// <summary>
        /// The model the auth code unlocks (its last field), else the model the card was built as.
        /// </summary>
        public string Model => authCode?.Split(',').Last() ?? defaultModel;

        public string Firmware { get { lock (mutex) return firmware; } }

        public IReadOnlyDictionary<string, string> Settings { get { lock (mutex) return new Dictionary<string, string>(settings); } }

        public void Listen(int port, string portName)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                    new Thread(() => Serve(client, portName)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client, string portName)
        {
            var stream = client.GetStream();
            lock (mutex) { connections[portName] = stream; clients.Add(client); }
            var line = new StringBuilder();
            var bytes = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = stream.Read(buffer)) > 0)
                {
                    bytes.AddRange(buffer.Take(read));
                    while (bytes.Count > 0)
                    {
                        // A binary command frame: sync, 28-byte header, body, CRC.
                        if (bytes[0] == 0xAA)
                        {
                            if (bytes.Count < 10) break;
                            var length = 28 + BitConverter.ToUInt16(bytes.ToArray(), 8) + 4;
                            if (bytes.Count < length) break;
                            var frame = bytes.Take(length).ToArray();
                            bytes.RemoveRange(0, length);
                            Reply(stream, portName, HandleBinary(frame));
                            continue;
                        }
                        var c = (char)bytes[0];
                        bytes.RemoveAt(0);
                        if (c != '\r' && c != '\n') { line.Append(c); continue; }
                        var command = line.ToString().Trim();
                        line.Clear();
                        if (command.Length > 0)
                            Reply(stream, portName, Handle(command, portName, stream));
                    }
                }
            }
            catch (Exception) { }
            client.Dispose();
        }

        /// <summary>
        /// SOFTLOADDATA (id 1218) is the one binary command taken; its CRC must check.
        /// </summary>
        private string HandleBinary(byte[] frame)
        {
            if (WelteRexCRC.CalculateBlockCRC32(frame) != 0)
                return "Invalid CRC";
            if (BitConverter.ToUInt16(frame, 4) != 1218)
                return "Invalid Message ID";
            SetSoftload(3);
            return null;
        }

        /// <summary>
        /// A new soft-load status goes to the connection that logged SOFTLOADSTATUSB ONCHANGED.
        /// </summary>
        private void SetSoftload(int value)
        {
            NetworkStream listener;
            lock (mutex)
            {
                if (softload == value) return;
                softload = value;
                listener = softloadListener;
            }
            if (listener != null)
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(20); Write(listener, SoftloadStatus()); });
        }

        private byte[] SoftloadStatus()
        {
            int value;
            lock (mutex) value = softload;
            return Frame(new BinaryCommand((ushort)MessageID.SoftloadStatus).Long(value));
        }

        private void Reply(NetworkStream stream, string portName, string error)
        {
            var ack = error == null ? "<OK\r\n" : "<ERROR:" + error + "\r\n";
            Write(stream, Encoding.ASCII.GetBytes(ack + "[" + portName + "]"));
        }

        private void Write(NetworkStream stream, byte[] bytes)
        {
            lock (mutex)
            {
                try { stream.Write(bytes); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Runs one ASCII command; returns null for OK or the error text.
        /// </summary>
        public string Handle(string command, string portName, NetworkStream from = null)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var keyword = words[0].ToUpperInvariant();
            switch (keyword)
            {
                case "LOG":
                    return Log(words.Skip(1).ToArray(), portName, from);
                case "UNLOGALL":
                    // UNLOGALL <port> stops that port's logs, UNLOGALL every log.
                    lock (mutex)
                        foreach (var key in logs.Keys.Concat(timers.Keys).Distinct().Where(k => words.Length == 1 || k.StartsWith(words[1].ToUpperInvariant() + " ")).ToList())
                        {
                            logs.Remove(key);
                            if (timers.Remove(key, out var timer)) timer.Dispose();
                        }
                    return null;
                case "SEND":
                case "SAVECONFIG":
                case "SAVEETHERNETDATA":
                    return null;
                case "INSCOMMAND":
                    lock (mutex) insReset = DateTime.UtcNow;
                    return null;
                case "SKCALIBRATE":
                    lock (mutex) calibrated = DateTime.UtcNow;
                    return null;
                case "INSCALIBRATE":
                    // A new or added calibration counts; a reset starts the count again.
                    var trigger = words.Length > 2 ? words[2].ToUpperInvariant() : "NEW";
                    lock (mutex)
                    {
                        calibrations = trigger == "RESET" ? 0 : trigger == "STOP" ? calibrations : calibrations + 1;
                        settings[keyword] = command;
                    }
                    return null;
                case "RESET":
                    // The receiver restarts: it answers, then drops every connection.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        Thread.Sleep(100);
                        lock (mutex) { clients.ForEach(c => c.Dispose()); clients.Clear(); softload = 1; softloadListener = null; }
                    });
                    return null;
                case "SOFTLOADRESET":
                    lock (mutex) module = null;
                    SetSoftload(2);
                    return null;
                case "SOFTLOADSREC":
                    var record = words.Length > 1 ? words[1].Trim('"') : "";
                    // The bytes after the type, checksum included, sum to 0xFF.
                    if (record.Length < 4 || Convert.FromHexString(record.Substring(2)).Sum(b => b) % 256 != 0xFF)
                        return "Invalid S-record";
                    if (record.StartsWith("S0") && record.Length > 10)
                        lock (mutex) module = Encoding.ASCII.GetString(Convert.FromHexString(record.Substring(8, record.Length - 10)));
                    return null;
                case "SOFTLOADCOMMIT":
                    lock (mutex)
                    {
                        if (module == null) return "No module loaded";
                        if (module.StartsWith("lua_")) lua = module.Substring(4); else firmware = module;
                    }
                    SetSoftload(8);
                    return null;
                case "AUTH":
                    if (words.Length < 3 || words[1].ToUpperInvariant() != "ADD" || words[2].Count(c => c == ',') < 4)
                        return "Invalid authorization code";
                    lock (mutex) authCode = words[2];
                    return null;
                case "FRESET":
                    lock (mutex)
                    {
                        // The auth code survives a factory reset.
                        FactorySettings();
                        // A factory reset clears the almanac (receiver status bit 18).
                        status |= 1u << 18;
                    }
                    return null;
                default:
                    try { Encode(command); } catch (Exception) { return "Invalid argument"; }
                    lock (mutex) settings[Key(words)] = command;
                    return null;
            }
        }

        private string Log(string[] words, string portName, NetworkStream from)
        {
            var target = portName;
            if (words.Length > 1 && lookupFrame(words[0]) == null && LogId(words[0]) == null)
            {
                target = words[0].ToUpperInvariant();
                words = words.Skip(1).ToArray();
            }
            if (words.Length == 0 || (lookupFrame(words[0]) == null && LogId(words[0]) == null))
                return "Invalid Message ID";
            var name = words[0];
            var trigger = words.Length > 1 ? words[1].ToUpperInvariant() : "ONCE";
            NetworkStream stream;
            // Without a port the logs go to the connection that asked for them.
            if (target == portName && from != null) stream = from;
            else lock (mutex) connections.TryGetValue(target, out stream);
            var key = target + " " + name.ToUpperInvariant();
            var period = words.Length > 2 && double.TryParse(words[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var given) ? given : 0;
            Enum.TryParse<LogTrigger>(trigger, out var listedTrigger);
            var listed = Enum.TryParse<PortType>(target, out var listedPort) && listedTrigger != LogTrigger.ONCE;
            // An ASCII log (an NMEA sentence) is kept on its port; this stand-in sends none.
            var ascii = lookupFrame(name) == null;
            if (ascii ? !listed : stream == null)
                return "Invalid port";
            if (listed)
                lock (mutex) logs[key] = (listedPort, name.ToUpperInvariant(), listedTrigger, period);
            if (ascii)
                return null;
            if (name.ToUpperInvariant() == "SOFTLOADSTATUSB")
                lock (mutex) softloadListener = stream;
            if (trigger == "ONTIME" && period > 0)
            {
                var ms = (int)(period * 1000);
                // A log asked for again on the same port replaces the earlier one.
                lock (mutex)
                {
                    if (timers.Remove(key, out var earlier)) earlier.Dispose();
                    timers.Add(key, new Timer(_ => Write(stream, lookupFrame(name)()), null, 0, ms));
                }
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(20); Write(stream, lookupFrame(name)()); });
            }
            return null;
        }

        /// <summary>
        /// The id of an ASCII log: its name (GPGGA) or the name of the log it is the ASCII form of
        /// (INSPVAA).
        /// </summary>
        private static MessageID? LogId(string name)
        {
            name = name.ToUpperInvariant();
            var id = Enum.GetNames<MessageID>().FirstOrDefault(n => n.ToUpperInvariant() == name || (name.EndsWith("A") && n.ToUpperInvariant() == name.Substring(0, name.Length - 1)));
            return id == null ? null : Enum.Parse<MessageID>(id);
        }

        /// <summary>
        /// The logs in effect: port, id, format (ASCII 0x20, else binary), trigger and period.
        /// </summary>
        private byte[] LogList()
        {
            List<(PortType Port, string Name, LogTrigger Trigger, double Period)> entries;
            lock (mutex) entries = logs.Values.ToList();
            var body = new BinaryCommand((ushort)MessageID.LogList).ULong((uint)entries.Count);
            foreach (var log in entries)
            {
                var id = LogId(log.Name) ?? LogId(log.Name.Substring(0, log.Name.Length - 1)) ?? 0;
                body.Long((int)log.Port).UShort((ushort)id).UChar((byte)(lookupFrame(log.Name) == null ? 0x20 : 0)).UChar(0)
                    .Long((int)log.Trigger).Double(log.Period).Double(0).Long(0);
            }
            return Frame(body);
        }

        /// <summary>
        /// The frame builder for a binary log name such as VERSIONB, or null when there is none.
        /// </summary>
        private Func<byte[]> lookupFrame(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "VERSIONB": return Version;
                case "LORLERIXINFOB": return LorlerixInfo;
                case "RXSTATUSB": return RxStatus;
                case "RXCONFIGB": return RxConfig;
                case "LOGLISTB": return LogList;
                case "SOFTLOADSTATUSB": return SoftloadStatus;
                case "LORLERIXBESTSOLUTIONB": return BestSolution;
                case "LORLERIXTRACKSTATB": return TrackStat;
                case "PTPDELTATIMEB": return PtpDeltaTime;
                case "LORLERIXSTATUSB": return LorlerixStatus;
                case "LBANDTRACKSTATB": return LBandTrackStat;
                case "LORLERIXDECODERSTATUSB": return DecoderStatus;
                case "INSCONFIGB": return InsConfig;
                case "INSATTXB": return InsAttX;
                case "SYNCHEAVEB": return () => Frame(new BinaryCommand((ushort)MessageID.SYNCHEAVE).Double(Motion.Heave));
                case "INSCALSTATUSB": return InsCalStatus;
                case "SKDETECTSTATUSB": return () => Frame(new BinaryCommand((ushort)MessageID.SKDetectStatus).Long(On("SKDETECTCONFIG") ? 1 : 0).Long(On("SKDETECTCONFIG") && Spoofed ? 1 : 0));
                case "SKCALIBRATESTATUSB": return SpoofingCalibration;
                case "ITDETECTSTATUSB": return InterferenceStatus;
                case "ITPSDFINALB": return PsdFinal;
                // A setting's own log (RTKSOURCEB) is its RXCONFIG entry.
                case string log when log.EndsWith("B") && encodings.ContainsKey(log.TrimEnd('B')) && Setting(log.TrimEnd('B')) != null:
                    return () => Frame(Encode(Setting(log.TrimEnd('B'))));
                default: return null;
            }
        }

        private byte[] Version()
        {
            string model, firmwareVersion, luaVersion;
            lock (mutex) { model = Model; firmwareVersion = firmware; luaVersion = lua; }
            var body = new BinaryCommand((ushort)MessageID.Version).Long(2);
            Component(body, 1, model, Serial.ToString(), firmwareVersion);
            Component(body, 0x3a7a000A, "LUA", "", luaVersion);
            return Frame(body);
        }

        private static void Component(BinaryCommand body, int type, string model, string serial, string firmware)
        {
            body.Long(type).FixedString(model, 16).FixedString(serial, 16).FixedString("OEM7-HW", 16)
                .FixedString(firmware, 16).FixedString("BOOT-1", 16).FixedString("2026/Dec/01", 12).FixedString("12:00:00", 12);
        }

        private byte[] LorlerixInfo()
        {
            var authorised = Authorised;
            // Subscriptions follow the authorisation: Standard always, Ultra and Apex once authorised.
            var body = new BinaryCommand((ushort)MessageID.LorlerixInfo).ULong(Serial).Long(authorised ? 7 : 0).ULong(authorised ? 0x0111u : 0x0001u).FixedString("SC01", 4);
            return Frame(body);
        }

        /// <summary>
        /// The header of an RXCONFIG entry, then one embedded frame per stored setting (its
        /// command text as the body, the frame's CRC and 4 spare bytes).
        /// </summary>
        private byte[] RxConfig()
        {
            var body = new BinaryCommand((ushort)MessageID.RxConfig);
            foreach (var b in new BinaryCommand((ushort)MessageID.RxConfig).Generate().Take(28))
                body.UChar(b);
            List<string> commands;
            lock (mutex) commands = settings.Values.ToList();
            foreach (var command in commands)
            {
                foreach (var b in Encode(command).Generate())
                    body.UChar(b);
                body.ULong(0);
            }
            return Frame(body);
        }

        /// <summary>
        /// A command as the frame RXCONFIG embeds: binary arguments for the settings in
        /// encodings, else the command text.
        /// </summary>
        private static BinaryCommand Encode(string command)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (!encodings.TryGetValue(words[0].ToUpperInvariant(), out var encoding))
                return new BinaryCommand(0).FixedString(command, (command.Length + 3) / 4 * 4);
            var body = new BinaryCommand((ushort)encoding.Id);
            var given = words.Skip(1).GetEnumerator();
            foreach (var arg in encoding.Args)
            {
                if (arg is '0') { body.Long(0); continue; }
                var present = given.MoveNext();
                var word = present ? given.Current : "0";
                var number = System.Globalization.CultureInfo.InvariantCulture;
                // An enum argument is its member's name, or the start of it (ENABLE for Enabled).
                if (arg is Type type)
                    body.Long(!present ? 0 : (int)(Enum.GetNames(type).FirstOrDefault(n => n.Replace("_", "").Equals(word.Replace("_", ""), StringComparison.OrdinalIgnoreCase))
                        is string name ? Enum.Parse(type, name) : Enum.Parse(type, Enum.GetNames(type).First(n => n.StartsWith(word, StringComparison.OrdinalIgnoreCase)))));
                else if (arg is 'd') body.Double(double.Parse(word, number));
                else if (arg is 'f') body.Float(float.Parse(word, number));
                else if (arg is 'n') body.ULong(uint.Parse(word, number));
                else if (arg is 'u') body.ULong(uint.Parse(word, number) * 1000);
                else if (arg is "s4" || arg is "s8") body.FixedString(present ? word : "", arg is "s4" ? 4 : 8);
                else if (arg is 'z') body.FixedString(present ? word : "", ((present ? word.Length : 0) / 4 + 1) * 4);
                else body.Long(word.Equals("ENABLE", StringComparison.OrdinalIgnoreCase) || word.Equals("ON", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            }
            return body;
        }

        private string Setting(string keyword)
        {
            lock (mutex) return settings.TryGetValue(keyword, out var command) ? command : null;
        }

        /// <summary>
        /// The held position with every satellite used; the heading is the set heading offset. The
        /// solution is PPP once authorised with a PPP source and a beam, else SBAS when enabled.
        /// </summary>
        private byte[] BestSolution()
        {
            var satellites = Satellites.ToList();
            var dop = Dop(satellites.Count);
            var offset = Setting("HEADINGOFFSET")?.Split(' ')[1] ?? "0";
            var ppp = Setting("PPPSOURCE")?.Split(' ')[1].ToUpperInvariant();
            var solution = Locked() && ppp == "ULTRA" ? LorlerixBestSolution.SolutionType.Ultra
                : Locked() && (ppp == "APEX" || ppp == "AUTO") ? LorlerixBestSolution.SolutionType.Apex
                : On("SBASCONTROL") ? LorlerixBestSolution.SolutionType.SBAS : LorlerixBestSolution.SolutionType.Standard;
            var body = new BinaryCommand((ushort)MessageID.LorlerixBestSolution).Long((int)solution).Long(0)
                .Double(Position.Latitude).Double(Position.Longitude).Double(Position.Height).Float(-17f).Float(0.03f).Float(0.04f).Float(0.08f);
            for (int i = 0; i < 9; i++) body.Float(0);
            body.Float(0).Float(1f).Float(dop.p).Float(dop.h).Float(dop.v).Float(5f)
                .Float(float.Parse(offset, System.Globalization.CultureInfo.InvariantCulture)).Float(0.2f).Float(0).Long(18).ULong(0);
            var constellations = satellites.GroupBy(s => s.Item1).ToList();
            body.ULong((uint)constellations.Count);
            foreach (var constellation in constellations)
            {
                ulong mask = constellation.Aggregate(0ul, (m, s) => m | 1ul << (s.Item2 - 1));
                body.Long((int)constellation.Key).ULong((uint)(mask >> 32)).ULong((uint)mask);
            }
            return Frame(body.ULong(0));
        }

        private bool On(string keyword) => Setting(keyword)?.Split(' ')[1].ToUpperInvariant() is string state && state != "DISABLE" && state != "NONE" && state != "OFF";

        private static float Number(string word) => float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The INS translations and rotations that were set.
        /// </summary>
        private byte[] InsConfig()
        {
            List<string> translations, rotations;
            lock (mutex)
            {
                translations = settings.Where(s => s.Key.StartsWith("SETINSTRANSLATION")).Select(s => s.Value).ToList();
                rotations = settings.Where(s => s.Key.StartsWith("SETINSROTATION")).Select(s => s.Value).ToList();
            }
            var body = new BinaryCommand((ushort)MessageID.INSConfig).Long(0).UChar(0).UChar(0).UShort(20).Long((int)INSConfig.INSProfile.Marine).Long(0)
                .Long((int)INSConfig.INSAlignment.Automatic).Long((int)INSConfig.INSFrame.Rover).Long(0).Long(0).UChar(0).UChar(0);
            for (int i = 0; i < 26; i++) body.UChar(0);
            foreach (var offsets in new[] { translations, rotations })
            {
                body.ULong((uint)offsets.Count);
                foreach (var words in offsets.Select(o => o.Split(' ')))
                {
                    body.Long((int)Enum.Parse<INSConfig.OffsetType>(words[1], true)).Long((int)INSConfig.OffsetFrame.IMUBody)
                        .Float(Number(words[2])).Float(Number(words[3])).Float(Number(words[4])).Float(0.05f).Float(0.05f).Float(0.05f).Long((int)SourceStatus.FROM_COMMAND);
                }
            }
            return Frame(body);
        }

        /// <summary>
        /// The INS aligns for 5 s after a reset, then reports a good solution.
        /// </summary>
        private byte[] InsAttX()
        {
            bool aligning;
            lock (mutex) aligning = DateTime.UtcNow - insReset < TimeSpan.FromSeconds(5);
            var heading = Number(Setting("HEADINGOFFSET")?.Split(' ')[1] ?? "0");
            return Frame(new BinaryCommand((ushort)MessageID.INSAttX).Long((int)(aligning ? Models.INSStatus.ALIGNING : Models.INSStatus.SOLUTION_GOOD)).Long(0)
                .Double(Motion.Roll).Double(Motion.Pitch).Double(heading).Double(0).Float(0.1f));
        }

        private byte[] InsCalStatus()
        {
            var words = (Setting("INSCALIBRATE") ?? "INSCALIBRATE ANT1 RESET").Split(' ');
            var translation = (Setting("SETINSTRANSLATION ANT1") ?? "SETINSTRANSLATION ANT1 0 0 0").Split(' ');
            int count;
            lock (mutex) count = calibrations;
            var status = count == 0 ? SOURCESTATUS.FROM_NVM : words.Length > 2 && words[2].ToUpperInvariant() == "STOP" ? SOURCESTATUS.FROM_COMMAND : SOURCESTATUS.CALIBRATED;
            return Frame(new BinaryCommand((ushort)MessageID.INSCalStatus).Long((int)Enum.Parse<OFFSETTYPE>(words[1], true))
                .Float(Number(translation[2])).Float(Number(translation[3])).Float(Number(translation[4])).Float(0.02f).Float(0.02f).Float(0.02f).Long((int)status).ULong((uint)count));
        }

        /// <summary>
        /// A calibration is in progress for 2 s after SKCALIBRATE, then passes.
        /// </summary>
        private byte[] SpoofingCalibration()
        {
            DateTime started;
            lock (mutex) started = calibrated;
            var result = started == DateTime.MinValue ? SKCalibrateStatus.CalibRes.NONE
                : DateTime.UtcNow - started < TimeSpan.FromSeconds(2) ? SKCalibrateStatus.CalibRes.INPROGRESS : SKCalibrateStatus.CalibRes.PASS;
            var body = new BinaryCommand((ushort)MessageID.SKCalibrateStatus).Long((int)result).Long(0).ULong(result == SKCalibrateStatus.CalibRes.NONE ? 0u : 1u);
            if (result != SKCalibrateStatus.CalibRes.NONE)
                body.Long(0).Long((int)SKCalibrateStatus.SpoofingCalibMode.START).Long(0).Long((int)result).ULong((uint)(started - new DateTime(1980, 1, 6)).TotalSeconds);
            return Frame(body);
        }

        /// <summary>
        /// The interferences in view, while detection is on, each as a narrow-band entry with its
        /// severity in its path's bits.
        /// </summary>
        private byte[] InterferenceStatus()
        {
            var detected = On("ITDETECTCONFIG") ? Interferences.ToList() : new List<(Models.InterferenceStatus.RFPath, float, int)>();
            var body = new BinaryCommand((ushort)MessageID.ITDetectStatus).ULong((uint)detected.Count);
            foreach (var (path, frequency, severity) in detected)
            {
                var shift = path == Models.InterferenceStatus.RFPath.L1 ? 0 : path == Models.InterferenceStatus.RFPath.L2 ? 2 : 6;
                body.Long((int)path).Long((int)Models.InterferenceStatus.InterferenceDetectionType.SpoofingNarrow).Float(frequency).ULong(0).ULong(0).ULong(0).ULong(0)
                    .ULong((uint)severity << shift).ULong(0);
            }
            return Frame(body);
        }

        /// <summary>
        /// The spectrum of the band ITPSDDETECT names: a -150 dB floor with a peak at each
        /// interference, none while off.
        /// </summary>
        private byte[] PsdFinal()
        {
            var words = (Setting("ITPSDDETECT") ?? "ITPSDDETECT OFF GPSL1").Split(' ');
            var mode = Enum.Parse<Models.InterferenceConfig.DataSourcePSDSamples>(words[1], true);
            var band = words.Length > 2 ? Enum.Parse<Models.InterferenceConfig.FrequencyTypes>(words[2], true) : Models.InterferenceConfig.FrequencyTypes.GPSL1;
            var start = 1565.42f;
            var count = mode == Models.InterferenceConfig.DataSourcePSDSamples.OFF ? 0 : 64;
            var mask = ((uint)band & 0x1F) | (uint)mode << 5 | 5u << 11 | 10u << 17;
            var body = new BinaryCommand((ushort)MessageID.ITPSDFinal).ULong(mask).Float(start).Float(0.5f).ULong((uint)count);
            for (int i = 0; i < count; i++)
            {
                var peak = Interferences.Any(it => Math.Abs(it.Item2 - (start + i * 0.5f)) < 0.5f);
                body.UShort((ushort)((peak ? -110 : -150) + 200 << 8));
            }
            return Frame(body);
        }

        private bool Authorised { get { lock (mutex) return authCode != null; } }

        /// <summary>
        /// The correction service is locked once authorised and a beam is assigned.
        /// </summary>
        private bool Locked()
        {
            return Authorised && Setting("ASSIGNLBANDBEAM")?.Split(' ')[1].ToUpperInvariant() != "IDLE";
        }

        /// <summary>
        /// All beams in view on AUTO, the named one on MANUAL, the user's frequency and baud rate on
        /// MANUAL User, none when idle.
        /// </summary>
        private List<(string Name, uint Frequency, ushort Baud, float CNo)> Beams()
        {
            var words = (Setting("ASSIGNLBANDBEAM") ?? "ASSIGNLBANDBEAM IDLE").Split(' ');
            var mode = words[1].ToUpperInvariant();
            if (mode == "AUTO") return beams.ToList();
            if (mode != "MANUAL" || words.Length < 3) return new List<(string, uint, ushort, float)>();
            if (words[2].Equals("USER", StringComparison.OrdinalIgnoreCase))
                return new List<(string, uint, ushort, float)> { ("User", words.Length > 3 ? uint.Parse(words[3]) : 0, (ushort)(words.Length > 4 ? uint.Parse(words[4]) : 1200), 35f) };
            return beams.Where(b => b.Name.Equals(words[2], StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private byte[] LorlerixStatus()
        {
            var authorised = Authorised;
            var sync = !authorised ? WelteRex.Messages.LorlerixStatus.Sync.NoSignal : Locked() && Beams().Count > 0 ? WelteRex.Messages.LorlerixStatus.Sync.Locked : WelteRex.Messages.LorlerixStatus.Sync.Searching;
            return Frame(new BinaryCommand((ushort)MessageID.LorlerixStatus).Long(authorised ? 1 : 0).Long((int)sync));
        }

        private byte[] LBandTrackStat()
        {
            var tracked = Beams();
            var body = new BinaryCommand((ushort)MessageID.LBandTrackStat).ULong((uint)tracked.Count);
            foreach (var beam in tracked)
            {
                body.FixedString(beam.Name, 8).ULong(beam.Frequency).UShort(beam.Baud).UShort(0).UShort(3 | 64 | 128).UShort(0)
                    .Float(0).Float(beam.CNo).Float(0.5f).Float(60).ULong(0).ULong(0).ULong(0).ULong(0).ULong(0).Float(0);
            }
            return Frame(body);
        }

        private byte[] DecoderStatus()
        {
            var authorised = Authorised;
            var tracked = Beams();
            var body = new BinaryCommand((ushort)MessageID.LorlerixDecoderStatus).ULong((uint)tracked.Count);
            foreach (var beam in tracked)
            {
                body.FixedString(beam.Name, 8).Long((int)(authorised ? LorlerixDecoderStatus.SyncState.LOCKED : LorlerixDecoderStatus.SyncState.SEARCH))
                    .ULong(0).Long((int)LorlerixDecoderStatus.CommPort.NOPORT).UShort(0).UShort(0);
            }
            return Frame(body);
        }

        private byte[] TrackStat()
        {
            var satellites = Satellites.ToList();
            // With SBAS on, the SBAS satellite set (or the first of the system) is tracked too.
            if (On("SBASCONTROL"))
            {
                var prn = Setting("SBASCONTROL").Split(' ').Skip(3).FirstOrDefault() ?? "0";
                satellites.Add((LorlerixTrackStat.Constellation.SBAS, prn == "0" ? 131 : int.Parse(prn)));
            }
            var dop = Dop(satellites.Count);
            var body = new BinaryCommand((ushort)MessageID.LorlerixTrackStat).Float(dop.p).Float(dop.h).Float(dop.v).ULong((uint)satellites.Count);
            foreach (var (constellation, svid) in satellites)
                body.Long((int)constellation).ULong((uint)svid).ULong(3).Float(svid * 11 % 360).Float(15 + svid % 60).ULong(1).Long(0).Float(45);
            return Frame(body);
        }

        /// <summary>
        /// Dilutions of precision shrink as more satellites are used.
        /// </summary>
        private static (float p, float h, float v) Dop(int satellites)
        {
            var h = satellites > 0 ? 4f / (float)Math.Sqrt(satellites) : 99f;
            return (h * 1.5f, h, h * 1.2f);
        }

        /// <summary>
        /// The PTP state follows the PTP mode: disabled, or the receiver is the time master.
        /// </summary>
        private byte[] PtpDeltaTime()
        {
            var mode = Setting("PTPMODE")?.Split(' ')[1].ToUpperInvariant() ?? "DISABLE";
            return Frame(new BinaryCommand((ushort)MessageID.PTPDeltatime).Long((int)(mode == "DISABLE" ? PtpStateEnum.DISABLED : PtpStateEnum.MASTER)));
        }

        private byte[] RxStatus()
        {
            uint word;
            lock (mutex) word = status;
            var body = new BinaryCommand((ushort)MessageID.RxStatus).ULong(word == 0 ? 0u : 1u).ULong(5);
            for (int i = 0; i < 5; i++)
                body.ULong(i == 0 ? word : 0).ULong(0).ULong(0).ULong(0);
            return Frame(body);
        }

        /// <summary>
        /// A log frame with GNSS time (time status 180) and the receiver status word in its header.
        /// </summary>
        private byte[] Frame(BinaryCommand body)
        {
            var frame = body.Generate();
            var gpsTime = DateTime.UtcNow - new DateTime(1980, 1, 6) + TimeSpan.FromSeconds(18);
            lock (mutex)
            {
                BitConverter.GetBytes(sequence++).CopyTo(frame, 10);
                BitConverter.GetBytes(status).CopyTo(frame, 20);
            }
            frame[13] = 180;
            BitConverter.GetBytes((ushort)(gpsTime.Days / 7)).CopyTo(frame, 14);
            BitConverter.GetBytes((int)(gpsTime - TimeSpan.FromDays(gpsTime.Days / 7 * 7)).TotalMilliseconds).CopyTo(frame, 16);
            BitConverter.GetBytes(WelteRexCRC.CalculateBlockCRC32(frame.AsSpan(0, frame.Length - 4))).CopyTo(frame, frame.Length - 4);
            return frame;
        }

        public void Dispose()
        {
            listeners.ForEach(l => l.Stop());
            lock (mutex) foreach (var t in timers.Values) t.Dispose();
        }

        /// <summary>
        /// Arguments: command port, data port, and optionally the model and serial number.
        /// The command connection is ICOM1 and the data connection ICOM2.
        /// </summary>
        public static void Main(string[] args)
        {
            var receiver = new Receiver(args.Length > 2 ? args[2] : "DDNRNNTBN", args.Length > 3 ? uint.Parse(args[3]) : 1000u + uint.Parse(args[0]));
            receiver.Listen(int.Parse(args[0]), "ICOM1");
            receiver.Listen(int.Parse(args[1]), "ICOM2");
            Console.WriteLine($"WelteRex receiver stand-in {receiver.Model} on ports {args[0]} (ICOM1) and {args[1]} (ICOM2)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
