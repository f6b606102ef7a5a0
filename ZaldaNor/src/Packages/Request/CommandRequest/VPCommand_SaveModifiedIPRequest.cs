/*
 * Builds a command whose payload is the raw bytes of the new IP address: four for IPv4, sixteen
 * for IPv6.
 */
using ZaldaNor.Models;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_SaveModifiedIPRequest : VPCommandRequest
    {
        internal VPCommand_SaveModifiedIPRequest(IPAddress destination, IPAddress NewIP) : base(destination, VP_COMMAND_TYPES.CT_SAVE_MODIFIED_IP)
        {
            Data = NewIP.GetAddressBytes();
            DataLength = (ushort)Data.Length;
        }
    }
}
