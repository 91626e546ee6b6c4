/*
 * Configures and reads the eth0 network interface by running ifconfig, route and ethtool as root
 * through ScriptRunner, and saves applied settings through PersistentStorage. SetLAN either resets
 * the interface for DHCP or applies a static address, netmask and default gateway. Only when every
 * command succeeds does it persist the Lan and then apply the link speed through SetSpeed. GetLan
 * and GetLanSpeed read the tools' text output back using the regexes at the bottom of the class. A
 * speed of 0 means auto-negotiation, as in FactoryDefaultSpeed.
 */
using PersistentStorage = IO.PersistentStorage;
using Microsoft.Extensions.Logging;
using Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SystemsService.Utils;

namespace SystemsService.Handlers
{
    public static class LANHandler
    {
        /// <summary>
        /// GetLan returns a Lan with these same address values when it cannot parse the current
        /// configuration.
        /// </summary>
        public static readonly Lan FactoryDefaultLAN = new Lan
        {
            Dhcp = false,
            IpAddress = "192.168.2.92",
            Subnet = "255.255.255.0",
            Gateway = "192.168.2.1",
            Dns = null
        };
        public static readonly int FactoryDefaultSpeed = 0;

        private const string ifconfig = "/sbin/ifconfig";
        private const string route = "/sbin/route";
        private const string ethtool = "/usr/sbin/ethtool";

        // setSpeed 0 => Auto
        public static async Task<CommandResponse> SetSpeed(int speed, ILogger logger = null)
        {
            string arg;
            // Only 0, 10 and 100 are accepted. For example, 100 builds "speed 100 duplex full
            // autoneg off", while 1000 fails before ethtool is run.
            if (speed == 0)
                arg = "autoneg on advertise 0x0f";
            else if (speed == 10 || speed == 100)
                arg = $"speed {speed} duplex full autoneg off";
            else
                return CommandResponse.Failed("Unregonised speed");
            

            var resp = await ScriptRunner.RunRootScript(ethtool, $"-s eth0 {arg}", logger);
            // The speed is stored only after ethtool reports success, so a failed command leaves
            // the saved speed unchanged.
            if (resp.Success)
            {
                logger?.LogInformation("Update Local config - LAN speed");
                await PersistentStorage.UpdateSpeed(speed);
            }
            return resp;
        }

        public static async Task<CommandResponse> SetLAN(Lan value, int speed, ILogger logger = null)
        {
            CommandResponse resp;
            if (value.Dhcp)
            {
                // The DHCP path clears the address and then cycles the interface down and up; the
                // three results are combined into one response.
                var clearAddress = await ScriptRunner.RunRootScript(ifconfig, $"eth0 0.0.0.0", logger);
                var down = await ScriptRunner.RunRootScript(ifconfig, $"eth0 down", logger);
                var up = await ScriptRunner.RunRootScript(ifconfig, $"eth0 up", logger);
                resp = CommandResponse.FromAll(clearAddress, down, up);
            }
            else
            {
                // Validation runs before any command, so an invalid or null address fails without
                // touching the interface.
                if (!IsIPv4Address(value.IpAddress) || !IsIPv4Address(value.Subnet) || !IsIPv4Address(value.Gateway))
                    return CommandResponse.Failed("Invalid address");

                // The steps run in this order: the interface goes down, the new address and
                // netmask are applied with up, and the default route is added last, once eth0 has
                // an address on the gateway's subnet.
                var down = await ScriptRunner.RunRootScript(ifconfig, $"eth0 down", logger);
                var address = await ScriptRunner.RunRootScript(ifconfig, $"eth0 {value.IpAddress} netmask {value.Subnet} up", null);
                var defaultRoute = await ScriptRunner.RunRootScript(route, $"add default gw {value.Gateway} eth0", null);
                resp = CommandResponse.FromAll(down, address, defaultRoute);
            }

            // The Lan is persisted and the speed applied only when every interface command
            // succeeded.
            if (resp.Success)
            {
                logger?.LogInformation("Update Local config..");
                await PersistentStorage.UpdateLAN(value);
                await SetSpeed(speed, logger);
                logger?.LogInformation("Set LAN Finish.");
            }

            return resp;
        }

        public static async Task<CommandResponse> SetLanUp(ILogger logger = null)
        {
            return await ScriptRunner.RunRootScript(ifconfig, $"eth0 up", logger);
        }

        public static async Task<Lan> GetLan(bool dhcp, ILogger logger = null)
        {
            var ifcOutput = await ScriptRunner.StandardOut(ifconfig, $"eth0", logger);
            logger?.LogInformation("ETH0: " + ifcOutput);
            // IP Address
            var ipMatch = ifconfigIPRegex.Match(ifcOutput);
            // The IP, mask and gateway must all match; if any is missing, control falls through to
            // the factory address values, keeping the caller's dhcp flag.
            if (ipMatch.Success)
            {
                // Subnet Mask
                var subnetMatch = ifconfigMaskRegex.Match(ifcOutput);
                if (subnetMatch.Success)
                {
                    // Gateway from /sbin/route
                    var routeOutput = await ScriptRunner.StandardOut(route, $"-n", logger);
                    logger?.LogInformation("ROUTE: " + routeOutput);
                    var routeMatch = gatewayRegex.Match(routeOutput);
                    if (routeMatch.Success)
                        return new Lan
                        {
                            Dhcp = dhcp,
                            IpAddress = ipMatch.Groups[1].Value,
                            Subnet = subnetMatch.Groups[1].Value,
                            Gateway = routeMatch.Groups[1].Value,
                            Dns = null
                        };
                }
            }
            logger?.LogInformation("Setting default IP 0.0.0.0");
            return new Lan
            {
                Dhcp = dhcp,
                IpAddress = "192.168.2.92",
                Gateway = "192.168.2.1",
                Subnet = "255.255.255.0",
                Dns = null
            };
        }

        public static async Task<int> GetLanSpeed(ILogger logger = null)
        {
            var ethOut = await ScriptRunner.StandardOut(ethtool, $"eth0", logger);
            var autoNeg = autoNegRegex.Match(ethOut);
            var speed = lanSpeedRegex.Match(ethOut);
            // A fixed speed is reported only when auto-negotiation is not on. For example, "Speed:
            // 100Mb/s" with autoneg off gives 100; autoneg on, or no speed line, gives 0, the same
            // value SetSpeed treats as auto.
            if (!autoNeg.Success && speed.Success)
                return int.Parse(speed.Groups[1].Value);
            return 0;
        }

        private static bool IsIPv4Address(string text)
        {
            return text != null
                && ipv4TextRegex.IsMatch(text)
                && IPAddress.TryParse(text, out var address)
                && address.AddressFamily == AddressFamily.InterNetwork;
        }

        private static readonly Regex ipv4TextRegex = new Regex(@"^[0-9]{1,3}(\.[0-9]{1,3}){3}$");

        /// <summary>
        /// These match the net-tools ifconfig format, which prints "inet addr:" and "Mask:".
        /// </summary>
        private static readonly Regex ifconfigIPRegex = new Regex(@"inet addr:([0-9.]+)");
        private static readonly Regex ifconfigMaskRegex = new Regex(@"Mask:([0-9.]+)");
        private static readonly Regex gatewayRegex = new Regex(@"0\.0\.0\.0 +([0-9.]+) +0.0.0.0\s+UG");
        private static readonly Regex lanSpeedRegex = new Regex(@"Speed: +([0-9.]+)Mb");
        private static readonly Regex autoNegRegex = new Regex(@"Auto-negotiation: on");
        private static readonly Regex dhcpModeRegex = new Regex(@"COMMAND=/sbin/ifconfig eth0 +([0-9.]+)");
        private static readonly Regex defRouteRegex = new Regex(@"default via +([0-9.]+) +dev eth0");
    }
}
