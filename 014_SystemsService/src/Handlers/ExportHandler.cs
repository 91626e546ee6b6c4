/*
 * Runs an export: builds the zip described by zipInfo, waits five seconds, then syncs the
 * filesystem. Any exception from these steps becomes a Failed response carrying its message
 * instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Models;
using SystemsService.Utils;

namespace SystemsService.Handlers
{
    public static class ExportHandler
    {
        public static async Task<CommandResponse> DoExport(ZipObject zipInfo, ILogger logger)
        {
            try
            {
                logger?.LogInformation("EXPORT HANDLER - Start zipping process.");

                await FileManagement.CreateZip(zipInfo, logger);

                logger?.LogInformation("EXPORT HANDLER - zipped, waiting for usb ready.");

                // Fixed wait; nothing here checks afterwards that the device is ready.
                await Task.Delay(5000); // 5sec

                logger?.LogInformation("EXPORT HANDLER - Sync file system");

                await OSHandler.SynchroniseFilesystem(logger);

                logger?.LogInformation("EXPORT HANDLER - zip passed !");

                return CommandResponse.Succeeded();
            }
            catch (Exception e)
            {
                logger?.LogError("LOG EXPORT EXCEPTION - " + e.Message);
                return CommandResponse.Failed(e.Message);
            }
        }
    }
}
