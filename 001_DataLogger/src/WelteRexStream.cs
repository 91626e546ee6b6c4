/*
 * Routes a WelteRex card's decoded messages to disk. Each message from the data socket's
 * WelteRexMessageManager is sorted: version, receiver-config and info messages are appended to a
 * separate config file, and time-tagged and status messages go to FileManager. Each time the data
 * socket connects, a second, short-lived connection to the control port asks the card once for
 * those three config logs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IO;
using WelteRex;

namespace DataLogger
{
	public class WelteRexStream : IDisposable
	{
		private readonly string _configHost;
		private readonly string _portName;
		private readonly int _configPort;
		private readonly WelteRexMessageManager _manager;
		private readonly FileManager _output;
		private readonly FileStream _configFile;
		private readonly ILogger _logger;

        public WelteRexStream(
			SocketClient client,
			FileManager output,
			Configuration.StreamConfiguration streamConfig,
			string configPath,
            ILogger logger
		)
        {
			_configHost = streamConfig.IP;
			_configPort = streamConfig.CtrlPort;
			_portName = streamConfig.PortName;

            _output = output;
            _logger = logger;
            // Append keeps earlier config records across restarts, and the file stays open until
            // Dispose.
            _configFile = File.Open(configPath, FileMode.Append, FileAccess.Write, FileShare.Read);
            _manager = new WelteRexMessageManager(client);
            _manager.OnMessage += OnMessage;
            client.onConnect += OnConnect;
        }

		private void OnConnect()
		{
            _logger?.LogInformation("Start connecting to WelteRex...");
            // This is a separate connection to CtrlPort on the same host, and it is closed when
            // the method returns after the requests finish.
            using var client = new SocketClient(_configHost, _configPort);
			using var manager = new WelteRexMessageManager(client);

			// SocketClient drops what it is sent until it is connected, so the requests wait for it.
			using var connected = new System.Threading.ManualResetEventSlim();
			client.onConnect += connected.Set;
			client.connect();
			// Waits at most 20 seconds for the control connection before sending.
			connected.Wait(TimeSpan.FromSeconds(20));
            _logger?.LogInformation("Start sending msg to WelteRex card");
            try
            {
                // The three requests run at the same time and WaitAll returns once all have
                // finished; a failed one surfaces as an exception that is logged and not rethrown.
                Task.WaitAll(
                    manager.Send("LOG " + _portName + " VERSIONB ONCE", TimeSpan.FromSeconds(20)),
                    manager.Send("LOG " + _portName + " RXCONFIGB ONCE", TimeSpan.FromSeconds(20)),
                    manager.Send("LOG " + _portName + " LORLERIXINFOB ONCE", TimeSpan.FromSeconds(20))    
                );
            }
            catch (Exception e)
            {
                _logger?.LogError("Exception during sending msg to card: " + e.Message);
            }
            
            _logger?.LogInformation("Finish sending msgs to WelteRex card.");
		}

        private void OnMessage(NBFMessage message)
        {
			// A config message still goes through the checks below, so it can also end up in the
			// data file.
			if (IsConfigMessage(message))
			{
				_configFile.Write(message.FullMessage);
				_configFile.Flush();
			}

			// handling GPS epoch
			// time status from 100 to 199
			if (message.timeStatus >= TimeStatus.Coarse
			    && message.timeStatus < TimeStatus.SatTime)
			{
				// Only these messages carry a usable timestamp, so only they can start a new file
				// or trigger the deletion of old ones.
				_output.AddData(GetDateTime(message, 0), message.FullMessage);
			}

			// handling GLONASS epoch
			// GLONASS time is always parsed with 200 timestatus
			else if (message.timeStatus == TimeStatus.SatTime)
			{
				// There is no usable time here, so the bytes join the current file, or are dropped
				// if no file is open yet.
				_output.AddData(message.FullMessage);
			}

			else if (message.messageID == MessageID.SKPRNStatus || message.messageID == MessageID.SKCompleteCalibrateStatus || message.messageID == MessageID.SKPowerStatus)
			{
				_output.AddData(message.FullMessage);
			}
		}

        public void Dispose()
		{
            _logger?.LogInformation($"Dispose manager");
			_manager.Dispose();
			_configFile?.Dispose();
		}

		private static DateTime GetDateTime(NBFMessage nbf, int utcOffset)
		{
			// Week 2 with 3,600,000 milliseconds gives the epoch plus 14 days plus one hour; with
			// a utcOffset of 0, as passed above, no seconds are subtracted.
			var gpsEpoch = new DateTime(1980, 1, 6, 0, 0, 0);
			var week = TimeSpan.FromDays(nbf.week * 7);
			var gnssTime = TimeSpan.FromMilliseconds(nbf.milliseconds);
			// This calculation uses mutable offset from GNSS to UTC time
			var utcTime = gnssTime - TimeSpan.FromSeconds(utcOffset);
			return gpsEpoch + week + utcTime;
		}

		private static bool IsConfigMessage(NBFMessage nbf)
		{
			return nbf.messageID == MessageID.Version || nbf.messageID == MessageID.LorlerixInfo || nbf.messageID == MessageID.RxConfig;
		}
	}
}
