/*
 * Keeps a counter of firmware upgrade attempts in a file and tidies the firmware folders.
 * FirmwareUpgradeHealthCount raises the counter by one, ResetFirmwareUpgradeHealthCounter sets it
 * to zero, and IsFirmwareUpgradeHealthy reports false once it exceeds three; each counter write
 * goes through WriteValue, which syncs the filesystem afterwards. VerifyFirmwareFolder reads a
 * firmware config JSON. In each of the GNSS1, GNSS2 and L-band folders holding more than two
 * files, it deletes the files whose names match neither the listed firmware nor its lua_ script.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;

namespace SystemsService.Handlers
{
    public class FirmwareHandler
    {
        const string FirmwareHealthCheck = "/apps/SystemsService/fw_healthCheck";
        const string FirmwareGNSS1Path = "/apps/firmware/GNSS1";
        const string FirmwareGNSS2Path = "/apps/firmware/GNSS2";
        const string FirmwareLBandPath = "/apps/firmware/LBand";

        /// <summary>
        /// A missing file counts as healthy. A count of 3 still returns true, while 4 returns
        /// false. Non-numeric content makes int.Parse throw to the caller.
        /// </summary>
        public static async Task<bool> IsFirmwareUpgradeHealthy()
        {
            if (File.Exists(FirmwareHealthCheck))
                if (int.Parse(await global::IO.ValueFile.Read(FirmwareHealthCheck)) > 3)
                    return false;

            return true;
        }

        /// <summary>
        /// A missing file is created empty and treated as 0, so the first call writes 1.
        /// </summary>
        public static async Task FirmwareUpgradeHealthCount()
        {
            var count = 0;
            if (!File.Exists(FirmwareHealthCheck))
                File.Create(FirmwareHealthCheck).Dispose();
            else
                count = int.Parse(await global::IO.ValueFile.Read(FirmwareHealthCheck));

            await WriteValue(count + 1);
        }

        /// <summary>
        /// Writing 0 makes IsFirmwareUpgradeHealthy return true again.
        /// </summary>
        public static async Task ResetFirmwareUpgradeHealthCounter()
        {
            if (!File.Exists(FirmwareHealthCheck))
                File.Create(FirmwareHealthCheck).Dispose();

            await WriteValue(0);
        }

        /// <summary>
        /// Does its work synchronously and returns a completed task. A missing config file returns
        /// true with no cleanup. Any exception, whether from reading or parsing the config or from
        /// listing or deleting files, is logged and yields false, and deletions done before it stay
        /// done.
        /// </summary>
        public static Task<bool> VerifyFirmwareFolder(string path, ILogger logger = null)
        {
            if (File.Exists(path))
            {
                try
                {
                    var firmware = JsonSerializer.Deserialize<global::IO.FirmwareConfig>(File.ReadAllText(path));
                    var filesGNSS1 = Directory.GetFiles(FirmwareGNSS1Path);
                    var filesGNSS2 = Directory.GetFiles(FirmwareGNSS2Path);
                    var filesLBand = Directory.GetFiles(FirmwareLBandPath);

                    // Folders with two files or fewer are left untouched. Matching uses the file
                    // name without extension and is case-sensitive, against the first non-null
                    // value over all components. For example, with GNSS1Firmware "abc" and
                    // GNSS1Lua "x", abc.bin and lua_x.lua stay and every other file is deleted.
                    if (filesGNSS1.Length > 2)
                    {
                        logger?.LogInformation("Cleanup GNSS1 Firmware folder");
                        foreach (var file in filesGNSS1)
                        {
                            if (!Path.GetFileNameWithoutExtension(file).Equals(firmware.components.Select(y => y.GNSS1Firmware).FirstOrDefault(x => x != null)))
                            {
                                if (!Path.GetFileNameWithoutExtension(file).Equals("lua_" + firmware.components.Select(y => y.GNSS1Lua).FirstOrDefault(x => x != null)))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }

                    if (filesGNSS2.Length > 2)
                    {
                        logger?.LogInformation("Cleanup GNSS2 Firmware folder");
                        foreach (var file in filesGNSS2)
                        {
                            if (!Path.GetFileNameWithoutExtension(file).Equals(firmware.components.Select(y => y.GNSS2Firmware).FirstOrDefault(x => x != null)))
                            {
                                if (!Path.GetFileNameWithoutExtension(file).Equals("lua_" + firmware.components.Select(y => y.GNSS2Lua).FirstOrDefault(x => x != null)))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }

                    if (filesLBand.Length > 2)
                    {
                        logger?.LogInformation("Cleanup LBand Firmware folder");
                        foreach (var file in filesLBand)
                        {
                            if (!Path.GetFileNameWithoutExtension(file).Equals(firmware.components.Select(y => y.LBandFirmware).FirstOrDefault(x => x != null)))
                            {
                                if (!Path.GetFileNameWithoutExtension(file).Equals("lua_" + firmware.components.Select(y => y.LBandLua).FirstOrDefault(x => x != null)))
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    logger?.LogError("Cleanup failed!. \n" + e.Message);

                    return Task.FromResult(false);
                }
            }
            return Task.FromResult(true);
        }


        static async Task WriteValue(int value)
        {
            await global::IO.ValueFile.Write(FirmwareHealthCheck, value);

            await OSHandler.SynchroniseFilesystem();
        }

    }
}
