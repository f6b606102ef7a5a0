/*
 * Finds the hardware address of the Ethernet adapter whose unicast address text equals
 * VPClient.NetworkDevice, once, in the static constructor, and exposes it as MacAddress for
 * building outgoing legacy headers.
 */
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace ZaldaNor.Packages.LegacyVPProtocol
{
    /// <summary>
    /// ROSA protocol is a new protocol that can be used istedalet of the DDP protocol
    /// </summary>
    static class LegacyVPProtocol{

        internal static PhysicalAddress MacAddress { get; private set; }

        static LegacyVPProtocol()
        {
            foreach (var device in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (device.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (var item in device.GetIPProperties().UnicastAddresses)
                    {
                        // Addresses are compared as strings; if several Ethernet adapters match,
                        // the last match wins, and if none match MacAddress stays null.
                        if(item.Address.ToString() == VPClient.NetworkDevice)
                        {
                            MacAddress = device.GetPhysicalAddress();
                        }
                    }
                }
            }
        }
    }
}
