/*
 * Does the per-card work for Main. CollectCardInformation asks a card over the message queue for
 * its current firmware and Lua versions and counts the upgrades needed. UpgradeCard then runs
 * those upgrades through PerformUpgrade, which retries a SoftLoadProcess, and progress messages go
 * to the systems queue throughout. Main runs both per-card methods on thread-pool tasks, so the
 * shared counters are changed with Interlocked and errors go into a concurrent bag.
 */
using MessageQueue;
using Messages = MessageQueue.Messages;
using MessageQueue.Messages;
using Microsoft.Extensions.Logging;
using Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using FirmwareManagerService.SoftLoad;
using IO;

namespace FirmwareManagerService
{
    public static class Utils
    {
        private const int MaxUpgradeAttempts = 3;
        /// <summary>
        /// Returns true on the first successful SoftLoadProcess attempt and false after three
        /// failures; an exception is logged and counts as a failed attempt.
        /// </summary>
        public static bool PerformUpgrade(IRabbitMessageQueue queue, ILogger logger, RxSection receiver, RxSection.Upgrade upgrade, int doneUpgrades, int totalUpgrades)
        {
            logger?.LogInformation("Upgrading from " + (upgrade.CurrentVersion ?? "None") +
                                    " to " + upgrade.UpgradeVersion);

            for (int i = 1; i <= MaxUpgradeAttempts; i++)
            {
                // Progress maps finished upgrades onto the range 10 to 90 using integer division:
                // 1 done out of 4 gives 10 + 80 / 4 = 30.
                SendFeedbackProgress(10 + doneUpgrades * 80 / totalUpgrades,
                                     $"Upgrade {doneUpgrades + 1}/{totalUpgrades}, attempt {i}/{MaxUpgradeAttempts}",
                    queue);

                try
                {
                    // A new processor is created for each attempt, so no state carries over from a
                    // failed try.
                    var processor = new SoftLoadProcess(receiver, upgrade, logger);

                    var monitor = processor.Upgrade();

                    if (monitor.Success)
                        return monitor.Success;
                }
                catch (Exception e)
                {
                    logger?.LogError(e, "Exception during SoftLoadProcess");
                }
            }

            return false;
        }

        private static void SendFeedbackProgress(IMessage message, IRabbitMessageQueue queue)
        {
            queue.SendMessage<IMessage>(message, QueueAddress.SystemsQ, QueueAddress.SystemsEx);
        }

        /// <summary>
        /// Always marks the status as incomplete and unsuccessful; only the progress value and the
        /// text vary.
        /// </summary>
        public static void SendFeedbackProgress(int progress, string message, IRabbitMessageQueue queue)
        {
            SendFeedbackProgress(
                new Message(MessageDirection.Output, MessageType.FirmwareUpgradeStatus,
                    new FirmwareStatus
                    {
                        Complete = false,
                        Success = false,
                        Progress = progress,
                        Message = message,
                    }), queue);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; it returns false when the card gave no
        /// usable reply, which leaves CurrentVersion null so that UpgradeCard skips the card.
        /// </summary>
        public static Task<bool> CollectCardInformation(IRabbitMessageQueue queue, KeyValuePair<string, RxSection> card, ConcurrentBag<string> errors, ILogger logger, ref int totalUpgrade)
        {
            string resText = null;

            // Try 3 times to get a reply
            for (int i = 0; i < 3; i++)
            {
                var request = new Message(MessageDirection.Input, MessageType.UrlGetVersion, null);
                resText = queue.SendAsync<Message>(request, card.Value.RxName + "Queue", card.Value.RxName + "Exchange", TimeSpan.FromSeconds(5)).Result;
                // An empty string, null or the literal text null all count as no reply; each
                // failed attempt waits five seconds before the next, including after the last one.
                if (resText != string.Empty && resText != null && resText != "null")
                    break;
                else
                    resText = null;
                Thread.Sleep(TimeSpan.FromSeconds(5));
            }

            if (resText == null)
            {
                errors.Add("Could not determine current version of " + card.Value.RxName);
                logger?.LogError("Could not determine current version of " + card.Value.RxName);
                return Task.FromResult(false);
            }

            // A reported version of null leaves CurrentVersion null, and that upgrade is not
            // counted in totalUpgrade.
            var versions = JsonSerializer.Deserialize<RxVersionModel>(resText);
            if (card.Value.Firmware != null)
            {
                card.Value.Firmware.CurrentVersion = versions.RxVersion;
                if (versions.RxVersion != null)
                {
                    if (card.Value.Firmware.NeedsUpgrade)
                    {
                        // Interlocked because several collector tasks add to the same static
                        // counter.
                        Interlocked.Add(ref totalUpgrade, 1);
                    }
                }
            }
            if (card.Value.Lua != null)
            {
                card.Value.Lua.CurrentVersion = versions.RxLuaVersion;
                if (versions.RxLuaVersion != null)
                {
                    if (card.Value.Lua.NeedsUpgrade)
                    {
                        Interlocked.Add(ref totalUpgrade, 1);
                    }
                }
            }

            return Task.FromResult(true);
        }

        public static Task<bool> UpgradeCard(IRabbitMessageQueue queue, KeyValuePair<string, RxSection> card, ConcurrentBag<string> errors, ILogger logger, ILoggerFactory logFactory, ref int totalUpgrade, ref int totalDone)
        {
            // Only the firmware entry, or the Lua entry when there is no firmware file, decides
            // whether the card answered; Main adds only cards that have at least one of the two.
            if ((card.Value.Firmware ?? card.Value.Lua).CurrentVersion == null)
                return Task.FromResult(true);

            var cardLogger = logFactory.CreateLogger(card.Value.RxName + " Upgrade");

            string err;

            if (card.Value.Firmware != null && card.Value.Firmware.NeedsUpgrade)
            {
                // totalDone is passed by value as a snapshot for the progress figure; on the same
                // card, firmware runs before Lua.
                if (!PerformUpgrade(queue, cardLogger, card.Value, card.Value.Firmware, totalDone, totalUpgrade))
                {
                    err = "Could not update " + card.Value.RxName + " firmware.";
                    errors.Add(err);
                    logger?.LogError(err);
                }

                // Counted whether the upgrade succeeded or not, so progress still advances after a
                // failure.
                Interlocked.Add(ref totalDone, 1);
            }
            else if (card.Value.Firmware != null)
            {
                cardLogger?.LogInformation(card.Value.RxName + " does not require Firwamre upgrade, already at version " + card.Value.Firmware.CurrentVersion);
            }

            if (card.Value.Lua != null && card.Value.Lua.NeedsUpgrade)
            {
                if (!PerformUpgrade(queue, cardLogger, card.Value, card.Value.Lua, totalDone, totalUpgrade))
                {
                    err = "Could not update " + card.Value.RxName + " lua.";
                    errors.Add(err);
                    logger?.LogError(err);
                }

                Interlocked.Add(ref totalDone, 1);
            }
            else if (card.Value.Lua != null)
            {
                cardLogger?.LogInformation(card.Value.RxName + " does not require Lua upgrade, already at version " + card.Value.Lua.CurrentVersion);
            }

            return Task.FromResult(true);
        }

    }
}
