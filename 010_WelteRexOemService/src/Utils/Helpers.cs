/*
 * Stateless helpers that classify stream message types and ports, check subnet strings, extract
 * bits from integers and grade a position solution as a health colour. The bit helpers chain:
 * GetBitArray turns a ulong into 64 bits, GetRange slices them and ToInt packs the slice back into
 * an int. The three NTRIP port checks use overlapping but different port sets, so a port accepted
 * by one need not be accepted by another.
 */
namespace WelteRexOemService.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using WelteRex;
    using WelteRex.Messages;
    using Models;
    using MessageType = Models.Stream.Data;

    public static partial class Helpers
    {
        /// <summary>
        /// Only these six types count as output messages; every other value gives false.
        /// </summary>
        public static bool IsOutputMessage(MessageType msgType)
        {
            switch (msgType)
            {
                case MessageType.Bestpos:
                case MessageType.Bestutm:
                case MessageType.Psrpos:
                case MessageType.Psrutm:
                case MessageType.Satstats:
                case MessageType.Stadop:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps Eth1 to Eth7 to the socket strings "3001" to "3007" by their number, so Eth4 gives
        /// "3004"; every other port, serial ones included, gives an empty string.
        /// </summary>
        public static string NetworkPortDefaultSocket(Port port)
        {
            string defaultSocket;

            switch (port)
            {
                case Port.Eth1:
                    defaultSocket = "3001";
                    break;
                case Port.Eth2:
                    defaultSocket = "3002";
                    break;
                case Port.Eth3:
                    defaultSocket = "3003";
                    break;
                case Port.Eth4:
                    defaultSocket = "3004";
                    break;
                case Port.Eth5:
                    defaultSocket = "3005";
                    break;
                case Port.Eth6:
                    defaultSocket = "3006";
                    break;
                case Port.Eth7:
                    defaultSocket = "3007";
                    break;
                default:
                    defaultSocket = string.Empty;
                    break;
            }

            return defaultSocket;
        }

        public static bool SubnetMaskCheck(string subnet)
        {
            // Each dot-separated part must parse as an integer or int.Parse throws; fewer than
            // four parts throw when indexed, and parts after the fourth are not checked.
            var address = subnet.Split('.').Select(x => int.Parse(x)).ToArray();
            if (address[0] != 255 || address[1] < 0 || address[1] > 255 || address[2] < 0 ||
                address[2] > 255 || address[3] > 254)
            {
                return false;
            }

            return true;
        }

        public static bool IsBaseDate(this DateTime time)
        {
            // DateTime.Equals compares ticks only, so the input's Kind is ignored and any time of
            // day other than midnight on this date gives false.
            var baseTime = new DateTime(1980, 1, 6, 0, 0, 0);

            return time.Equals(baseTime);
        }

        public static BitArray GetRange(this BitArray array, int start, int stop)
        {
            var eList = new List<bool>();
            // Both bounds are inclusive: start 2 and stop 4 copy bits 2, 3 and 4 into a three-bit
            // array; stop below start gives an empty array, and an index past the end throws.
            for (var i = start; i <= stop; i++)
            {
                eList.Add(array[i]);
            }

            return new BitArray(eList.ToArray());
        }

        public static int ToInt(this BitArray array)
        {
            // CopyTo packs bits into ints with bit 0 as the least significant, so bits [true,
            // false, true] give 5; an array longer than 32 bits does not fit the one-element
            // buffer and throws.
            var arr = new int[1];
            array.CopyTo(arr, 0);

            return arr[0];
        }

        public static BitArray GetBitArray(this ulong data)
        {
            // BitConverter uses the machine's byte order; on a little-endian machine bit i of the
            // array is bit i of the value, so 0xF0UL.GetBitArray().GetRange(4, 7).ToInt() gives
            // 15.
            var bytes = BitConverter.GetBytes(data);
            var bits = new BitArray(bytes);

            return bits;
        }

        /// <summary>
        /// These twelve ports are exactly the set DetectNtiprSource handles without throwing, so
        /// checking here first avoids that exception.
        /// </summary>
        public static bool IsValidNtripPort(LorlerixDecoderStatus.CommPort port)
        {
            return port == LorlerixDecoderStatus.CommPort.Com1 ||
                   port == LorlerixDecoderStatus.CommPort.Com2 ||
                   port == LorlerixDecoderStatus.CommPort.Com3 ||
                   port == LorlerixDecoderStatus.CommPort.Eth1 ||
                   port == LorlerixDecoderStatus.CommPort.Icom1 ||
                   port == LorlerixDecoderStatus.CommPort.Icom2 ||
                   port == LorlerixDecoderStatus.CommPort.Icom3 ||
                   port == LorlerixDecoderStatus.CommPort.Correction ||
                   port == LorlerixDecoderStatus.CommPort.Icom4 ||
                   port == LorlerixDecoderStatus.CommPort.Icom5 ||
                   port == LorlerixDecoderStatus.CommPort.Icom6 ||
                   port == LorlerixDecoderStatus.CommPort.Icom7;
        }

        /// <summary>
        /// Correction is the only port mapped to Virtual; the other eleven accepted ports, network
        /// ones such as Eth1 and Icom1 included, give Serial.
        /// </summary>
        public static NtripSource DetectNtiprSource(LorlerixDecoderStatus.CommPort port)
        {
            switch (port)
            {
                case LorlerixDecoderStatus.CommPort.Correction:
                    return NtripSource.Virtual;
                case LorlerixDecoderStatus.CommPort.Com1:
                case LorlerixDecoderStatus.CommPort.Com2:
                case LorlerixDecoderStatus.CommPort.Com3:
                case LorlerixDecoderStatus.CommPort.Eth1:
                case LorlerixDecoderStatus.CommPort.Icom1:
                case LorlerixDecoderStatus.CommPort.Icom2:
                case LorlerixDecoderStatus.CommPort.Icom3:
                case LorlerixDecoderStatus.CommPort.Icom4:
                case LorlerixDecoderStatus.CommPort.Icom5:
                case LorlerixDecoderStatus.CommPort.Icom6:
                case LorlerixDecoderStatus.CommPort.Icom7:
                    return NtripSource.Serial;
                default:
                    // Any port outside the lists above, including Com4 and the Lorlerix ports,
                    // throws instead of picking a source.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This set is wider than IsValidNtripPort's: it adds Com4, Com5, Com6, Lorlerix and
        /// Lorlerix2, but leaves out Com1 and Eth1.
        /// </summary>
        public static bool IsCorrectionNtrip(LorlerixDecoderStatus.CommPort port) =>
            (port == LorlerixDecoderStatus.CommPort.Com2 ||
             port == LorlerixDecoderStatus.CommPort.Com3) ||
            port == LorlerixDecoderStatus.CommPort.Com4 ||
            port == LorlerixDecoderStatus.CommPort.Icom1 ||
            port == LorlerixDecoderStatus.CommPort.Icom2 ||
            port == LorlerixDecoderStatus.CommPort.Icom3 ||
            port == LorlerixDecoderStatus.CommPort.Correction ||
            port == LorlerixDecoderStatus.CommPort.Lorlerix ||
            port == LorlerixDecoderStatus.CommPort.Lorlerix2 ||
            port == LorlerixDecoderStatus.CommPort.Icom4 ||
            port == LorlerixDecoderStatus.CommPort.Com5 ||
            port == LorlerixDecoderStatus.CommPort.Com6 ||
            port == LorlerixDecoderStatus.CommPort.Icom5 ||
            port == LorlerixDecoderStatus.CommPort.Icom6 ||
            port == LorlerixDecoderStatus.CommPort.Icom7;

        /// <summary>
        /// Only five solution types can reach Green; SingleAntennaHeadingFixed and
        /// PseudoRangeDifferential always give Yellow whatever msg holds, and any other type gives
        /// Red.
        /// </summary>
        public static SystemHealthState CheckHealthState(double hdopThresh, SolutionType solType, StatusMessage msg,
            bool serviceStatus)
        {
            switch (solType)
            {
                case SolutionType.SingleAntennaHeading:
                case SolutionType.NarrowFixed:
                case SolutionType.NarrowFloat:
                case SolutionType.L1Float:
                case SolutionType.NarrowInt:
                    // Green needs every condition at once, with strict comparisons, so Hzsd of
                    // exactly 0.1 or Hdop equal to hdopThresh already misses it.
                    if (msg.PosAcc.Hzsd < 0.1 && msg.PosAcc.Vsd < 0.2 &&
                        msg.Dop.Hdop < hdopThresh && !msg.Grit.Spoofing && serviceStatus)
                    {
                        return SystemHealthState.Green;
                    }

                    // Spoofing, Hzsd above 3 or Vsd above 6 give Red; values between these and the
                    // Green limits, such as Hzsd 0.5 with Vsd 1, give Yellow, as does a good fix
                    // with serviceStatus false.
                    if (msg.Grit.Spoofing)
                    {
                        return SystemHealthState.Red;
                    }

                    if (msg.PosAcc.Hzsd > 3)
                    {
                        return SystemHealthState.Red;
                    }

                    if (msg.PosAcc.Vsd > 6)
                    {
                        return SystemHealthState.Red;
                    }

                    if (!serviceStatus)
                    {
                        return SystemHealthState.Yellow;
                    }

                    return SystemHealthState.Yellow;
                case SolutionType.SingleAntennaHeadingFixed:
                case SolutionType.PseudoRangeDifferential:
                    return SystemHealthState.Yellow;
                default:
                    return SystemHealthState.Red;
            }
        }
    }
}
