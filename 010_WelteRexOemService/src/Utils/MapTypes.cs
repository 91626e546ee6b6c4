/*
 * Static converters from receiver-side enums to the service's model enums: physical ports to
 * stream ports, network protocols, and solution types to position types. Each is a plain switch
 * with a fallback for unlisted values, so callers must treat that fallback as meaning no direct
 * match.
 */
namespace WelteRexOemService.Utils
{
    using Models;
    using NetworkProtocol = Models.NetworkPort.NetworkProtocol;

    public class MapTypes
    {
        /// <summary>
        /// Serial ports keep their number and Icom1 to Icom7 become Eth1 to Eth7, so Icom3 gives
        /// Eth3; any other physical port falls through to Wifi.
        /// </summary>
        public static Port PhysicalToStreamPortType(WelteRex.PhysicalPort port)
        {
            Port p;

            switch (port)
            {
                case WelteRex.PhysicalPort.Com1:
                    p = Port.Com1;
                    break;
                case WelteRex.PhysicalPort.Com2:
                    p = Port.Com2;
                    break;
                case WelteRex.PhysicalPort.Com3:
                    p = Port.Com3;
                    break;
                case WelteRex.PhysicalPort.Com4:
                    p = Port.Com4;
                    break;
                case WelteRex.PhysicalPort.Icom1:
                    p = Port.Eth1;
                    break;
                case WelteRex.PhysicalPort.Icom2:
                    p = Port.Eth2;
                    break;
                case WelteRex.PhysicalPort.Icom3:
                    p = Port.Eth3;
                    break;
                case WelteRex.PhysicalPort.Icom4:
                    p = Port.Eth4;
                    break;
                case WelteRex.PhysicalPort.Icom5:
                    p = Port.Eth5;
                    break;
                case WelteRex.PhysicalPort.Icom6:
                    p = Port.Eth6;
                    break;
                case WelteRex.PhysicalPort.Icom7:
                    p = Port.Eth7;
                    break;
                default:
                    p = Port.Wifi;
                    break;
            }

            return p;
        }

        public static NetworkProtocol NetProtocolToNetworkProtocol(WelteRex.Messages.ICOMConfig.NetProtocol protocol)
        {
            switch (protocol)
            {
                // Http is reported as Tcp; any protocol other than these three returns the raw
                // value -1 cast to NetworkProtocol.
                case WelteRex.Messages.ICOMConfig.NetProtocol.Tcp:
                case WelteRex.Messages.ICOMConfig.NetProtocol.Http:
                    return NetworkProtocol.Tcp;
                case WelteRex.Messages.ICOMConfig.NetProtocol.Udp:
                    return NetworkProtocol.Udp;
                default:
                    return (NetworkProtocol)(-1);
            }
        }
        
        /// <summary>
        /// Models.PositionType is written out in full in this method because the bare name inside
        /// the class refers to this method.
        /// </summary>
        public static PositionType PositionType(SolutionType solution)
        {
            switch (solution)
            {
                // SingleAntennaHeading is reported as Differential alongside
                // PseudoRangeDifferential, while NarrowInt and any other unlisted type give None.
                case SolutionType.NarrowFixed:
                    return Models.PositionType.Fixed;
                case SolutionType.NarrowFloat:
                case SolutionType.L1Float:
                    return Models.PositionType.Float;
                case SolutionType.SingleAntennaHeading:
                case SolutionType.PseudoRangeDifferential:
                    return Models.PositionType.Differential;
                case SolutionType.PseudoRangeSingle:
                    return Models.PositionType.SinglePoint;
                default:
                    return Models.PositionType.None;
            }
        }
    }
}
