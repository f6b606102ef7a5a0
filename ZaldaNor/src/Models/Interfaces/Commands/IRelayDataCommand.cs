/*
 * Sends a raw byte payload addressed by both destination MAC address and IP address.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IRelayDataCommand
    {
        void RelayData(PhysicalAddress destMac, IPAddress destIp, byte[] data);
    }
}
