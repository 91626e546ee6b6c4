/*
 * Wraps WelteRexMessageManager to send text commands to the receiver with retries and timeouts,
 * then persist a successful configuration with a save command. A single command stops at its own
 * failure, while a batch sends every command before reporting, and saving happens only after full
 * success. Failures are logged and returned as a failed CommandResponse.
 */
namespace WelteRexOemService.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using IO;
    using Microsoft.Extensions.Logging;
    using WelteRex;
    using Models;

    public class MessageSender
    {
        private readonly WelteRexMessageManager _welteRexMessageManager;
        private readonly ILogger _logger;

        public MessageSender(WelteRexMessageManager welteRexMessageManager, ILogger logger)
        {
            _welteRexMessageManager = welteRexMessageManager;
            _logger = logger;
        }

        public async Task<CommandResponse> SendMessage(string command, bool save = true)
        {
            return await SendMessage(command, 5000, save);
        }

        public async Task<CommandResponse> SendMessage(string command, int timeout, bool save = true)
        {
            const int attempts = 3;
            var resp = await SendCommand(command, attempts, timeout);
            // A failed send returns before saving, so nothing is persisted for it.
            if (!resp.success)
            {
                var msg = $"Error sending {command}: {resp.response}";
                _logger?.LogError(msg);
                return CommandResponse.Failed(msg);
            }

            if (save)
            {
                // Commands starting with "IPCONFIG ETHA" are saved with the Ethernet save command;
                // all others use SAVECONFIG.
                await Save(IsEthConfig(command));
            }

            return CommandResponse.Succeeded();
        }

        public async Task<CommandResponse> SendMessage(IEnumerable<string> commands, int timeout = 5000)
        {
            var maxLogCountError = "Maximum number of logs exceeded";
            var finalLogReq = "Final log request must use";
            string failure = null;
            var maxLogReached = false;

            // Every command is sent even after a failure; failure keeps only the last error, and
            // maxLogReached stays set once any response contains either log-limit phrase.
            foreach (var command in commands)
            {
                var resp = await SendCommand(command, 3, timeout);
                if (!resp.success)
                {
                    if (resp.response.Contains(maxLogCountError) || resp.response.Contains(finalLogReq))
                    {
                        _logger?.LogError("ERROR sending: " + maxLogCountError);
                        maxLogReached = true;
                    }

                    failure = $"Error sending {command}: {resp.response}";
                    _logger?.LogError(failure);
                }
            }

            // The batch save always uses SAVECONFIG, even when the batch holds IPCONFIG ETHA
            // commands.
            if (string.IsNullOrEmpty(failure))
            {
                await Save();
                return CommandResponse.Succeeded();
            }

            if (maxLogReached)
            {
                // The log-limit case replaces the last error text with this generic message.
                failure = "Maximum output messages exceeded";
            }

            return CommandResponse.Failed(failure);
        }

        public async Task<ManagerCommandResponse> SendLogMessage(string command)
        {
            return await SendCommand(command, 3);
        }

        public async Task<ManagerCommandResponse> SendLogMessage(string command, int timeout)
        {
            return await SendCommand(command, 3, timeout);
        }

        public async Task<bool> WaitForAlive()
        {
            return await _welteRexMessageManager.WaitForAlive(500);
        }

        private Task<ManagerCommandResponse> SendCommand(string command, int attempts = 0, int timeout = 5000)
        {
            return _welteRexMessageManager.Send(command, TimeSpan.FromMilliseconds(timeout), attempts);
        }

        private async Task Save(bool isEthCfg = false)
        {
            var cmd = isEthCfg ? "SAVEETHERNETDATA ETHA" : "SAVECONFIG";
            // Saving gets five attempts with a 3000 ms timeout; a failed save is only logged and
            // does not change the result the caller receives.
            var resp = await SendCommand(cmd, 5, 3000);
            if (!resp.success)
            {
                _logger?.LogWarning($"Could not save configuration by '{cmd}'");
            }
        }

        private bool IsEthConfig(string command)
        {
            // The pattern is anchored and case-sensitive, so only commands beginning with
            // "IPCONFIG ETHA" in capitals match.
            return Regex.IsMatch(command, "^IPCONFIG ETHA");
        }
    }
}
