/*
 * Reads card definitions from appsettings.json and scans each card's directory for one firmware
 * file (name starting OM7) and one Lua file (name starting lua_). It then asks every usable card
 * for its current versions and upgrades the cards in parallel. Configuration problems, missing
 * files and failed upgrades all go into the shared foundErrors bag, and Main returns its count as
 * the exit code, so zero means no errors. The two task phases must run in order, because version
 * collection fills each Upgrade's CurrentVersion and the totalUpgrade count that the upgrade phase
 * reads for progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FirmwareManagerService.SoftLoad;
using IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MessageQueue;
using NLog.Extensions.Logging;
using WelteRex;

using ILogger = Microsoft.Extensions.Logging.ILogger;

using IMessage = MessageQueue.IMessage;
using Message = MessageQueue.Messages.Message;

namespace FirmwareManagerService
{

    /// <summary>
    /// Holds one card's connection settings and the firmware and Lua upgrades found for it; Main
    /// replaces the constructor defaults with values from configuration.
    /// </summary>
    public class RxSection
    {
        public enum UpgradeType
        {
            HEX,
            SLOAD
        }

        public RxSection() { RxName = "undefined"; IpAddress = "127.0.0.1"; Port = 80; Timeout = -1; }
        // Card identifier
        public string RxName { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public int Timeout { get; set; }
        // Firmware upgrade file info
        public Upgrade Firmware { get; set; }
        // Lua upgrade file info
        public Upgrade Lua { get; set; }
        /// <summary>
        /// One upgrade file for a card: UpgradeVersion comes from the file name and CurrentVersion
        /// from the card's reply.
        /// </summary>
        public class Upgrade
        {
            public string File { get; set; }
            public UpgradeType Type { get; set; }
            public string UpgradeVersion { get; set; }
            public string CurrentVersion { get; set; }
            /// <summary>
            /// Any difference counts and versions are not ordered, so a card reporting a newer
            /// version is still upgraded; a null CurrentVersion against a set UpgradeVersion also
            /// gives true.
            /// </summary>
            public bool NeedsUpgrade => UpgradeVersion != CurrentVersion;
        }
    }

    public class Program
    {
        /// <summary>
        /// Shared with the Utils tasks by ref: totalUpgrade counts upgrades found during version
        /// collection and totalDone counts upgrades attempted, both used for progress percentages.
        /// </summary>
        static int totalUpgrade = 0;
        static int totalDone = 0;

        /// <summary>
        /// Concurrent because the per-card tasks add errors from several threads at once.
        /// </summary>
        static ConcurrentBag<string> foundErrors = new ConcurrentBag<string>();

        public static int Main(string[] args)
        {
            ILogger fmsLogger;

            IConfigurationRoot configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .Build();

            NLog.LogManager.Configuration =
                new NLogLoggingConfiguration(configuration.GetSection("NLog"));

            var genericConfiguration = new GenericConfiguration();
            configuration.Bind(genericConfiguration);

            var loggerFactory = LoggerFactory.Create(config => config.AddNLog());

            try
            {
                fmsLogger = loggerFactory.CreateLogger("FMS Logger");
                fmsLogger?.LogInformation("Starting Firmware Manager v" + genericConfiguration.Version);

                // The queue stays open until the end of the try block, after both task phases have
                // been waited on.
                using var messageQueue = new MessageQueue.MessageQueue("FMS", configuration, null);

                Utils.SendFeedbackProgress(5, "Reading configuration", messageQueue);

                var availableCardList = new Dictionary<string, RxSection>();

                string error = string.Empty;

                // A card that fails any check is skipped with continue, so it never reaches
                // availableCardList.
                foreach (var cardService in genericConfiguration.Configuration.CardServices)
                {
                    var rx = new RxSection
                    {
                        RxName = cardService.RxName,
                        IpAddress = cardService.HostAddress,
                        Port = cardService.Port,
                        Timeout = cardService.ToutSecs
                    };

                    var path = cardService.Path;

                    // Validate the information with minimal acceptable set
                    if (rx.RxName == null || rx.IpAddress == null || path == null)
                    {
                        error = "Missing configuration item for " + (rx.RxName ?? "unknown") + ": rxName: " + rx.RxName +
                                ", ip: " + rx.IpAddress + ", path: " + path;
                        foundErrors.Add(error);
                        fmsLogger?.LogError(error);
                        continue;
                    }

                    // Check that the directory containing the update files exists
                    var dir = new DirectoryInfo(path);
                    if (!dir.Exists)
                    {
                        error = "Can not find directory specified for " + rx.RxName + ": " + path;
                        foundErrors.Add(error);
                        fmsLogger?.LogError(error);
                        continue;
                    }

                    // Set when a directory holds more than one firmware file or more than one Lua
                    // file; such a card is reported and left out entirely, although the later file
                    // still overwrites the earlier one in rx.
                    bool foundConflict = false;
                    // Read the directory for update files
                    foreach (var file in dir.GetFiles())
                    {
                        // .shex and .hex files get the HEX type, and only .sload files get the SLOAD
                        // type.
                        bool isHex = file.Extension == ".shex" || file.Extension == ".hex";
                        bool isSoftLoad = file.Extension == ".sload";

                        if (!(isHex || isSoftLoad))
                            continue;

                        // Is this a firmware file?
                        if (file.Name.StartsWith("OM7"))
                        {
                            if (rx.Firmware != null)
                            {
                                error = "Found multiple firmware files: " + rx.Firmware.File + " and " + file.FullName;
                                foundErrors.Add(error);
                                fmsLogger?.LogError(error);
                                foundConflict = true;
                            }

                            // UpgradeVersion is the file name without its extension and keeps the
                            // OM7 prefix, so OM7abc.hex gives OM7abc.
                            rx.Firmware = new RxSection.Upgrade
                            {
                                File = file.FullName,
                                Type = isHex ? RxSection.UpgradeType.HEX : RxSection.UpgradeType.SLOAD,
                                UpgradeVersion = file.Name.Substring(0, file.Name.Length - file.Extension.Length)
                            };
                        }

                        // Is this a Lua file?
                        if (file.Name.StartsWith("lua_"))
                        {
                            if (rx.Lua != null)
                            {
                                error = "Found multiple lua files: " + rx.Lua.File + " and " + file.FullName;
                                foundErrors.Add(error);
                                fmsLogger?.LogError(error);
                                foundConflict = true;
                            }

                            // The lua_ prefix is removed as well: lua_1.2.sload is 13 characters
                            // long, so Substring(4, 13 - 4 - 6) gives 1.2.
                            rx.Lua = new RxSection.Upgrade
                            {
                                File = file.FullName,
                                Type = isHex ? RxSection.UpgradeType.HEX : RxSection.UpgradeType.SLOAD,
                                UpgradeVersion = file.Name.Substring(4,
                                    file.Name.Length - 4 - file.Extension.Length)
                            };
                        }
                    }

                    // A missing file is reported but does not stop the card; it is still added if
                    // the other file was found.
                    if (rx.Firmware == null)
                    {
                        error = "No firmware upgrade file found for " + rx.RxName;
                        foundErrors.Add(error);
                        fmsLogger?.LogError(error);
                    }

                    if (rx.Lua == null)
                    {
                        error = "No Lua upgrade file found for " + rx.RxName;
                        foundErrors.Add(error);
                        fmsLogger?.LogError(error);
                    }

                    if (!foundConflict)
                    {
                        // Only cards with at least one upgrade file are added, which UpgradeCard
                        // relies on when it takes Firmware ?? Lua; TryAdd fails for a second card
                        // with the same RxName.
                        if ((rx.Firmware != null || rx.Lua != null) && !availableCardList.TryAdd(rx.RxName, rx))
                        {
                            error = "Found multiple cards named " + rx.RxName;
                            foundErrors.Add(error);
                            fmsLogger?.LogError(error);
                        }
                    }
                }

                Utils.SendFeedbackProgress(5, "Getting current firmware versions", messageQueue);

                // Keyed by RxName, as availableCardList is, so each card has one entry.
                var tasks = new Dictionary<string, Task<bool>>();

                // Ask all cards to report versions
                foreach (var card in availableCardList)
                {
                    // totalUpgrade can be passed by ref inside the lambda because it is a static
                    // field; Task.Run runs each synchronous collector on the thread pool, so the
                    // cards are queried concurrently.
                    tasks.TryAdd(card.Value.RxName, Task.Run(() => Utils.CollectCardInformation(messageQueue, card, foundErrors, fmsLogger, ref totalUpgrade)));
                }
                // Blocks until every card has answered or given up, so CurrentVersion values and
                // totalUpgrade are final before any upgrade starts.
                Task.WhenAll(tasks.Select(t => t.Value)).Wait();

                // Upgrade all cards in parallel
                tasks.Clear();
                foreach (var card in availableCardList)
                {
                    tasks.Add(card.Value.RxName, Task.Run(() => Utils.UpgradeCard(messageQueue, card, foundErrors, fmsLogger, loggerFactory, ref totalUpgrade, ref totalDone)));
                }
                Task.WhenAll(tasks.Select(t => t.Value)).Wait();

                // The exit code is the number of errors collected across both phases.
                return foundErrors.Count;
            }
            finally
            {
                loggerFactory?.Dispose();
            }
        }
    }
}
