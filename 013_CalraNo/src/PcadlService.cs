/*
 * Serves PCADL requests by talking to a radio in command mode, and a timer pushes the radio's
 * signal strength and data age to a hub. Every radio exchange goes through InCommandMode, which
 * holds a lock, so the timer thread and request handling never open overlapping sessions. A
 * message event from the manager refreshes the last-data time, and the installed flag is shared
 * between status polling and the install-state requests.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using IO.Exceptions;
using MessageQueue;
using MessageQueue.Messages;
using MessageQueue.SignalR;
using Models;
using CalraNo.Messages;

namespace CalraNo
{
    /// <summary>
    /// Answers PCADLQueue from the radio in command mode and pushes the radio status to the
    /// MfInfo hub.
    /// </summary>
    public class PcadlService : IDisposable
    {
        private const int MaxChannels = 16;
        private readonly PCADLMessageManager _manager;
        private readonly IHubClient _mfInfoHubClient;
        /// <summary>
        /// Lock object that serializes command-mode sessions between the timer callback and
        /// OnMessage.
        /// </summary>
        private readonly object radio = new object();
        private readonly Timer timer;
        private DateTime lastData = DateTime.UtcNow;
        /// <summary>
        /// 0 means the radio is not installed. Status polling sets it to 1 after a successful poll
        /// and back to 0 when a send fails.
        /// </summary>
        private int installed;

        public PcadlService(PCADLMessageManager manager, IHubClient mfInfoHubClient, int updateRate)
        {
            _manager = manager;
            _mfInfoHubClient = mfInfoHubClient;
            _manager.OnMessage += _ => lastData = DateTime.UtcNow;
            // The first status push happens after updateRate seconds, and later pushes repeat at
            // that same interval.
            timer = new Timer(_ => SendStatus(), null, TimeSpan.FromSeconds(updateRate), TimeSpan.FromSeconds(updateRate));
        }

        /// <summary>
        /// Runs the steps in one command-mode session; the radio leaves command mode when it ends.
        /// </summary>
        private T InCommandMode<T>(Func<PCADLMessageManager.CommandMode, T> steps, bool save = false, ResetMessage.ControlValue reset = ResetMessage.ControlValue.WARM)
        {
            // The save flag and reset type are set before the steps run, so they apply when the
            // session is disposed.
            lock (radio)
            {
                using (var mode = _manager.ToCommandMode())
                {
                    mode.DoSave = save;
                    mode.ResetType = reset;
                    return steps(mode);
                }
            }
        }

        private void SendStatus()
        {
            try
            {
                var strength = InCommandMode(mode => mode.Send(new GetSignalStrengthMessage()).Strength);
                // LastData is the whole number of seconds since the last manager message. For
                // example, 12.7 seconds ago is sent as 12.
                _mfInfoHubClient.Send("UpdateUhfInfo", new UHFStatus { Strength = strength, LastData = (int)(DateTime.UtcNow - lastData).TotalSeconds });
                // Only a 0 is promoted to 1, so a nonzero value set through HW_INSTALLSTATE_SET is
                // kept.
                if (installed == 0)
                    installed = 1;
            }
            catch (SendMessageException)
            {
                installed = 0;
            }
        }

        private List<UHFChannel> GetChannels() => InCommandMode(mode =>
        {
            var channels = new List<UHFChannel>();
            // All sixteen channels are queried inside one session. Channels whose frequency query
            // reports failure are left out of the list.
            for (byte channel = 1; channel <= MaxChannels; channel++)
            {
                var frequency = mode.Send(new GetRxFrequencyMessage(channel));
                if (frequency.Response.success)
                    channels.Add(new UHFChannel(channel, frequency.Frequency));
            }
            return channels;
        });

        /// <summary>
        /// The four queries share one session. The protocol is converted to UHFProtocol by its
        /// numeric value.
        /// </summary>
        private UHFParameters GetParameters() => InCommandMode(mode => new UHFParameters
        {
            Protocol = (UHFProtocol)(int)mode.Send(new GetProtocolMessage()).Protocol,
            FEC = mode.Send(new GetFECMessage()).Enabled,
            Rate = mode.Send(new GetLinkRateMessage()).Rate,
            Bandwidth = mode.Send(new GetChannelBandwidthMessage()).Bandwidth,
        });

        private CommandResponse Response(IPCADLMessage message) =>
            message.Response.success ? CommandResponse.Succeeded() : CommandResponse.Failed(message.Response.response);

        public object OnMessage(byte[] message, bool expectsReply)
        {
            try
            {
                var request = new Message(message);
                switch (request.Type)
                {
                    case MessageType.UHF_CHANNEL_GET:
                        return GetChannels();
                    case MessageType.UHF_PARAMETERS_GET:
                        return GetParameters();
                    case MessageType.UHF_TUNE_GET when request.Direction == MessageDirection.WRITE:
                        // The channel is parsed from the raw JSON of the request data. A number
                        // outside 0–255 throws, and the catch below returns that as a failed
                        // response.
                        var channel = JsonSerializer.Deserialize<byte>(((JsonElement)request.Data).GetRawText());
                        // save: true makes the new channel persist when the session ends.
                        return InCommandMode(mode => Response(mode.Send(new SetChannelMessage(channel))), save: true);
                    // This case must stay after the WRITE case, or a write request would be
                    // answered as a read.
                    case MessageType.UHF_TUNE_GET:
                        return (int)InCommandMode(mode => mode.Send(new GetChannelMessage()).Channel);
                    case MessageType.HW_INSTALLSTATE_SET:
                        installed = JsonSerializer.Deserialize<int>(((JsonElement)request.Data).GetRawText());
                        return CommandResponse.Succeeded();
                    case MessageType.HW_INSTALLSTATE_GET:
                    case MessageType.GetMOXAInstalled:
                        return installed;
                    case MessageType.LinuxFReset:
                        // The firmware query opens a session that ends with a cold reset instead
                        // of the default warm one.
                        return InCommandMode(mode => Response(mode.Send(new GetFirmwareMessage())), reset: ResetMessage.ControlValue.COLD);
                }
                return CommandResponse.Failed($"{request.Type} is not handled by the PCADL service");
            }
            catch (Exception e)
            {
                // Every exception becomes a failed response carrying its message, so callers never
                // see it thrown.
                return CommandResponse.Failed(e.Message);
            }
        }

        public void Dispose() => timer.Dispose();
    }
}
