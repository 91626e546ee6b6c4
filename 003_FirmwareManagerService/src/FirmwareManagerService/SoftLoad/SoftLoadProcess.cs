/*
 * Loads a firmware file into a receiver over a socket and restarts it. Upgrade is the entry point:
 * it checks the file, connects, resets the card, waits for it to come back, turns on the
 * SOFTLOADSTATUS log, then picks one of two paths. A HEX file is turned into commands sent through
 * the message manager, and any other file is sent as raw bytes straight on the socket. Both paths
 * finish in WaitForRestart. The HEX path subscribes OnNBF, which feeds lastStatus and
 * awaitingStatus under one lock, while WaitForStatus reads them, so status messages wake the
 * waiting upgrade.
 */
using Models;
using IO;
using Microsoft.Extensions.Logging;
using WelteRex;
using WelteRex.Internal;
using WelteRex.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FirmwareManagerService.SoftLoad
{
    /// <summary>
    /// One instance drives one upgrade; lastStatus starts at IDLE and only OnNBF changes it.
    /// </summary>
    public class SoftLoadProcess
    {
        /// <summary>
        /// How long Upgrade waits for the socket's onConnect event before giving up.
        /// </summary>
        TimeSpan connectTimeout = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Default per-attempt timeout for commands, used with commandAttempts tries.
        /// </summary>
        TimeSpan commandTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Upper bound for each WaitForStatus; past it the wait counts as failed.
        /// </summary>
        TimeSpan statusTimeout = TimeSpan.FromMinutes(5);
        const int commandAttempts = 3;

        private ILogger fmsLogger;

        public SoftLoadProgress SLProgress { get; set; }

        /// <summary>
        /// Pending status waiters, each a wanted status and the source that completes it. Every
        /// access is under lock on this list.
        /// </summary>
        List<Tuple<SoftloadStatus.Status, TaskCompletionSource<bool>>> awaitingStatus = new List<Tuple<SoftloadStatus.Status, TaskCompletionSource<bool>>>();
        /// <summary>
        /// Last non-error status seen. WaitForStatus checks it so a status that came before the
        /// wait was registered still counts.
        /// </summary>
        SoftloadStatus.Status lastStatus = SoftloadStatus.Status.IDLE;

        readonly RxSection section;
        readonly RxSection.Upgrade upgrade;
        readonly int _cardAliveDelay;
        readonly int _pauseForReset;

        public SoftLoadProcess(RxSection section, RxSection.Upgrade upgrade, ILogger logger)
        {
            fmsLogger = logger;
            fmsLogger?.LogInformation("SoftLoadProcess: starting for " + section.RxName);

            // Delays depend on the receiver name: a match gives 2000 for WaitForAlive and a 30 s
            // pause after RESET, any other name gives 500 and 5 s.
            _cardAliveDelay = section.RxName == "OEM7700" ? 2000 : 500;
            _pauseForReset = section.RxName == "OEM7700" ? 30 : 5;

            this.section = section;
            this.upgrade = upgrade;
        }

        /// <summary>
        /// Returns a failed SoftLoadProgress instead of throwing: any exception inside the try,
        /// including one surfacing through a blocking .Result, becomes a failure carrying its
        /// message.
        /// </summary>
        public SoftLoadProgress Upgrade()
        {
            FileHandler fHandler = new FileHandler(upgrade.File);
            // The file is checked before any network work, so a bad file never resets the card.
            if (!fHandler.FileGood)
            {
                return new SoftLoadProgress(false, "File does not exist/bad");
            }

            try
            {
                using (SocketClient sock = new SocketClient(section.IpAddress, section.Port))
                {
                    using (AutoResetEvent connected = new AutoResetEvent(false))
                    {
                        // The handler goes before the event is disposed: the receiver's RESET
                        // drops the connection and the socket connects again later.
                        OnConnect onConnected = () => { connected.Set(); };
                        sock.onConnect += onConnected;
                        sock.connect();
                        // False when onConnect has not fired within connectTimeout (1 s).
                        bool isConnected = connected.WaitOne(connectTimeout);
                        sock.onConnect -= onConnected;
                        if (isConnected == false)
                        {
                            return new SoftLoadProgress(false, "Could not connect to receiver");
                        }
                    }
                    using (WelteRexMessageManager mm = new WelteRexMessageManager(sock, null))
                    {

                        // Send Reset
                        Thread.Sleep(TimeSpan.FromSeconds(_pauseForReset)); // 30 for 7700, 5 for others
                        // RESET is tried up to commandAttempts times with commandTimeout each.
                        ManagerCommandResponse resp = mm.Send("RESET", commandTimeout, commandAttempts).Result;
                        if (resp.success == false)
                        {
                            return new SoftLoadProgress(false, "Failed to RESET card");
                        }

                        // Fixed wait before polling for the card; with the 5 s pause the card gets
                        // at least 125 s before WaitForAlive starts.
                        Thread.Sleep(TimeSpan.FromSeconds(120));
                        if (!mm.WaitForAlive(_cardAliveDelay).Result)
                        {
                            return new SoftLoadProgress(false, "Timed out waiting for card to restart");
                        }

                        // Activate SoftLoadStatus Hook
                        if (!ActivateSoftloadStatus(mm))
                        {
                            // Without the status log the HEX path could never see LOADREADY or
                            // RECORDLOADED, so both paths stop here.
                            return new SoftLoadProgress(false, "Failed to set SOFTLOADSTATUS Log");
                        }

                        // HEX files go record by record through the message manager; every other
                        // type is streamed as raw bytes by StartSLoadUpgrade.
                        if (upgrade.Type == RxSection.UpgradeType.HEX)
                        {
                            return UpgradeSHEX(mm, fHandler).Result;
                        }
                        else
                        {
                            return StartSLoadUpgrade(sock, mm, fHandler).Result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new SoftLoadProgress(false, ex.Message);
            }
        }

        /// <summary>
        /// Sequence: SOFTLOADRESET, wait for LOADREADY, send every record, SOFTLOADCOMMIT, wait for
        /// RECORDLOADED, then WaitForRestart. Any failed step returns at once with a message naming
        /// that step.
        /// </summary>
        async Task<SoftLoadProgress> UpgradeSHEX(WelteRexMessageManager mm, FileHandler fHandler)
        {
            DateTime dt = DateTime.Now;

            // Subscribing before SOFTLOADRESET lets the LOADREADY status it triggers reach OnNBF.
            mm.OnMessage += OnNBF;
            // This command gets its own 5 s timeout and 5 attempts instead of the defaults.
            ManagerCommandResponse softloadReset = await mm.Send("SOFTLOADRESET", TimeSpan.FromSeconds(5), 5);
            if (!softloadReset.success)
            {
                return new SoftLoadProgress(false, "SOFTLOADRESET (Failure - " + softloadReset.response + ")");
            }
            Thread.Sleep(100);

            // Waits up to statusTimeout for LOADREADY; an error status from the card also ends the
            // wait with false.
            if (!await WaitForStatus(SoftloadStatus.Status.LOADREADY))
            {
                return new SoftLoadProgress(false, "SOFTLOADRESET");
            }


            // Convert to SLoadFile
            ShexConverter converter = new ShexConverter();
            string srec = string.Empty;

            // Reads lines until GetSRecord returns an empty string.
            while ((srec = fHandler.GetSRecord()) != string.Empty)
            {
                SloadCommand command = null;
                // ParseLine returns the record type and may set command; when command is null only
                // the record's own SOFTLOADSREC, if any, is sent.
                int sRecCommand = converter.ParseLine(srec, out command);
                switch (sRecCommand)
                {
                    case 0: // Header S0 appears twice in file
                    case 7: // S7-Block 2 standard stop record S7
                        fmsLogger?.LogInformation($"S{ sRecCommand }Search found");
                        // For an S7 record, when the file name lacks "lua_", the converter's
                        // pending data command is sent before the S7 line itself. S0 records never
                        // flush.
                        if (sRecCommand == 7 && !upgrade.File.Contains("lua_")) // only block 1 in file
                        {
                            fmsLogger?.LogInformation($"S{ sRecCommand } FLUSH DATA");
                            if (command != null)
                            {
                                ManagerCommandResponse rFlush = await mm.Send(command.Command, commandTimeout, commandAttempts, CommandType.WAIT_FOR_OK);
                                if (!rFlush.success)
                                {
                                    return new SoftLoadProgress(false, "SOFTLOADDATA (Failure - " + rFlush.response + ")");
                                }
                            }
                        }

                        // Header and stop records go to the card verbatim, quoted, as
                        // SOFTLOADSREC.
                        ManagerCommandResponse r = await mm.Send($"SOFTLOADSREC \"{srec}\"", commandTimeout, commandAttempts);
                        if (!r.success)
                        {
                            return new SoftLoadProgress(false, "SOFTLOADSREC (Failure - " + r.response + ")");
                        }
                        break;
                    // Data records send only the converter's command and wait for OK; the raw line
                    // is not sent.
                    case 3:  // S3  Block 1 end of record S7 or Block 2 Data
                        if (command != null)
                        {
                            ManagerCommandResponse rData = await mm.Send(command.Command, commandTimeout, commandAttempts, CommandType.WAIT_FOR_OK);
                            if (!rData.success)
                            {
                                return new SoftLoadProgress(false, "SOFTLOADDATA (Failure - " + rData.response + ")");
                            }
                        }
                        break;
                    // Unlike S7, an S5 record always flushes the pending command before being sent
                    // itself.
                    case 5:
                        fmsLogger?.LogInformation($"S5Search found");
                        fmsLogger?.LogInformation($"S{ sRecCommand } FLUSH DATA");
                        if (command != null)
                        {
                            ManagerCommandResponse rFlush = await mm.Send(command.Command, commandTimeout, commandAttempts, CommandType.WAIT_FOR_OK);
                            if (!rFlush.success)
                            {
                                return new SoftLoadProgress(false, "SOFTLOADDATA (Failure - " + rFlush.response + ")");
                            }
                        }

                        ManagerCommandResponse rS5 = await mm.Send($"SOFTLOADSREC \"{srec}\"", commandTimeout, commandAttempts);
                        if (!rS5.success)
                        {
                            return new SoftLoadProgress(false, "SOFTLOADSREC (Failure - " + rS5.response + ")");
                        }
                        break;
                    // Any other value aborts before commit; a returned 1, for example, ends with
                    // "Unrecognised sRecValue (1)".
                    default:
                        fmsLogger?.LogInformation($"sRecValue not recognised: { sRecCommand }");
                        return new SoftLoadProgress(false, $"Unrecognised sRecValue ({ sRecCommand })");
                }
            }

            // commit
            ManagerCommandResponse committed = await mm.Send("SOFTLOADCOMMIT", TimeSpan.FromSeconds(30), 1);
            // Commit is tried once with a 30 s timeout.
            if (!committed.success)
            {
                return new SoftLoadProgress(false, "SOFTLOADCOMMIT (Failure - " + committed.response + ")");
            }
            // Error statuses never update lastStatus, so the failure message shows the last
            // non-error status the card reported.
            if (!await WaitForStatus(SoftloadStatus.Status.RECORDLOADED))
            {
                return new SoftLoadProgress(false, "SOFTLOADCOMMIT (Status: " + lastStatus.ToString() + ")");
            }

            // Progress
            SoftLoadProgress progress = await WaitForRestart(mm);
            TimeSpan elapse = DateTime.Now - dt;
            // Picks the unit for the log: 95 s elapsed logs "95 secs", 150 s logs "2.5 mins".
            if (elapse.TotalMinutes < 2)
            {
                fmsLogger?.LogInformation($"Took: {elapse.TotalSeconds} secs to upload data + restart");
            }
            else
            {
                fmsLogger?.LogInformation($"Took: {elapse.TotalMinutes} mins to upload data + restart");
            }
            return progress;
        }

        /// <summary>
        /// Handles every message from the manager but acts only on SoftloadStatus. An error status
        /// completes every waiter with false, whatever it waits for, and leaves lastStatus
        /// unchanged. Any other status updates lastStatus and completes with true only the waiters
        /// for that exact status.
        /// </summary>
        void OnNBF(NBFMessage msg)
        {
            if (msg.messageID == MessageID.SoftloadStatus)
            {
                SoftloadStatus status = new SoftloadStatus(msg);
                fmsLogger?.LogInformation("Softload status: " + status.status.ToString());

                if (status.IsError)
                {
                    lock (awaitingStatus)
                    {
                        foreach (Tuple<SoftloadStatus.Status, TaskCompletionSource<bool>> st in awaitingStatus)
                        {
                            st.Item2.SetResult(false);
                        }
                        awaitingStatus.Clear();
                    }
                }
                else
                {
                    lock (awaitingStatus)
                    {
                        lastStatus = status.status;
                        foreach (Tuple<SoftloadStatus.Status, TaskCompletionSource<bool>> st in awaitingStatus)
                        {
                            if (st.Item1 == status.status)
                            {
                                st.Item2.SetResult(true);
                            }
                        }

                        // Matched waiters are removed after the loop, since the list cannot change
                        // while foreach enumerates it.
                        awaitingStatus.RemoveAll((st) => { return st.Item1 == status.status; });
                    }
                }
            }
        }

        /// <summary>
        /// Turns on the SOFTLOADSTATUSB log. If the first request fails, it retries only on port
        /// 5001, after UNLOGALL USB3_1 and SAVECONFIG; on any other port the failure stands.
        /// </summary>
        bool ActivateSoftloadStatus(WelteRexMessageManager mm)
        {
            if (mm.Send("LOG SOFTLOADSTATUSB ONCHANGED", commandTimeout, commandAttempts).Result.success == false)
            {
                if (section.Port != 5001) // On some cards the hook is disabled leave alone unless using USB3_1
                {
                    return false;
                }

                bool unlog = mm.Send("UNLOGALL USB3_1", commandTimeout, commandAttempts).Result.success;
                if (!unlog)
                {
                    return false;
                }

                // Blocks until SAVECONFIG finishes; its success is not checked, so the retry
                // follows either way.
                mm.Send("SAVECONFIG", commandTimeout, commandAttempts).Wait();

                bool ok = mm.Send("LOG SOFTLOADSTATUSB ONCHANGED", commandTimeout, commandAttempts).Result.success;
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The check of lastStatus and the registration happen under the same lock that OnNBF uses.
        /// A status that arrives before the wait begins is therefore still seen, and one that
        /// arrives after it is delivered to the new waiter. One that does not arrive within
        /// statusTimeout counts as a failure.
        /// </summary>
        Task<bool> WaitForStatus(SoftloadStatus.Status st)
        {
            TaskCompletionSource<bool> status = new TaskCompletionSource<bool>();
            lock (awaitingStatus)
            {
                if (lastStatus == st)
                {
                    status.SetResult(true);
                }
                else
                {
                    awaitingStatus.Add(new Tuple<SoftloadStatus.Status, TaskCompletionSource<bool>>(st, status));
                }
            }
            // True only when the status task finishes first and holds true. If LOADREADY never
            // arrives, the 5-minute delay wins and the result is false.
            return Task.WhenAny(status.Task, Task.Delay(statusTimeout)).ContinueWith(done => done.Result == status.Task && status.Task.Result);
        }

        /// <summary>
        /// Writes file chunks straight to the socket, bypassing the message manager, until
        /// GetSloadBytes returns null. No status waits happen on this path. Exceptions are logged
        /// and returned as a failure prefixed "Exception: ".
        /// </summary>
        async Task<SoftLoadProgress> StartSLoadUpgrade(SocketClient sock, WelteRexMessageManager mm, FileHandler fHandler)
        {
            DateTime dtStart = DateTime.Now;
            try
            {
                LogProgress($"SLoadUpgrade: SLoad good to go with 100 ms sleep");
                byte[] bytes;
                while ((bytes = fHandler.GetSloadBytes()) != null)
                {
                    sock.Send(bytes);
                    // Paces the stream: N chunks take at least N×100 ms, so 600 chunks take at
                    // least 60 s.
                    Thread.Sleep(100);
                }

                LogProgress($"SLoadUpgrade: Has it got to the end?");
                SoftLoadProgress progress = await WaitForRestart(mm);
                // Duration, in minutes, is logged only for a successful run.
                if(progress.Success == true)
                {
                    TimeSpan span = DateTime.Now.Subtract(dtStart);
                    LogProgress($"SLoadUpgrade: Finished SoftLoad Process: took: {span.TotalMinutes}");
                }

                return progress;

            }
            catch(Exception ex)
            {
                fmsLogger?.LogError(ex, "StartSLoadUpgrade: ");
                return new SoftLoadProgress(false, "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Progress messages are written at Debug level only.
        /// </summary>
        private void LogProgress(string toLog)
        {
            fmsLogger?.LogDebug(toLog);
        }

        /// <summary>
        /// Final step for both paths: one RESET attempt with a 30 s timeout, the name-dependent
        /// pause, then WaitForAlive. Success is reported only when the card answers.
        /// </summary>
        async Task<SoftLoadProgress> WaitForRestart(WelteRexMessageManager mm)
        {
            ManagerCommandResponse reset = await mm.Send("RESET", TimeSpan.FromSeconds(30), 1);
            if (!reset.success)
            {
                return new SoftLoadProgress(false, "RESET (Failure - " + reset.response + ")");
            }
            Thread.Sleep(TimeSpan.FromSeconds(_pauseForReset)); // 30 for 7700, 5 for others
            bool alive = await mm.WaitForAlive(_cardAliveDelay);
            if (!alive)
            {
                return new SoftLoadProgress(false, "Timed out waiting for card to restart");
            }

            return new SoftLoadProgress(true, "Receiver upgraded and restarted");
        }

    }
}
