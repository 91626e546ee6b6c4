using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SystemsService.Utils;

namespace SystemsService.Handlers
{
    /// <summary>
    /// What the service asks of the unit's Linux: a reboot, a file-system sync, and the serial
    /// console and engineering app switches, kept as flag files under /apps/settings.
    /// </summary>
    public static class OSHandler
    {
        private const string reboot = "/sbin/reboot";
        private const string sync = "/bin/sync";
        public const string SerialConsoleFlag = "/apps/settings/serial_console";
        public const string EngineeringAppFlag = "/apps/settings/engineering_app";

        public static Task EnableSerialConsole(ILogger logger = null)
        {
            logger?.LogWarning("Serial console enabled");
            Directory.CreateDirectory(Path.GetDirectoryName(SerialConsoleFlag));
            return File.WriteAllTextAsync(SerialConsoleFlag, "1");
        }

        public static Task SetEngineeringApp(bool enabled)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(EngineeringAppFlag));
            return File.WriteAllTextAsync(EngineeringAppFlag, enabled ? "1" : "0");
        }

        public static Task<Models.CommandResponse> Reboot(ILogger logger = null) => ScriptRunner.RunRootScript(reboot, "", logger);

        public static Task<Models.CommandResponse> SynchroniseFilesystem(ILogger logger = null) => ScriptRunner.RunScript(sync, null, logger);
    }
}
