/*
 * Wraps arbitrary bytes in a relay-data command aimed at a relay device named by MAC and IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using ZaldaNor.Models;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    /// <summary>
    /// Use for tunnel
    /// </summary>
    class VPCommand_RelayDataRequest : VPCommandRequest
    {
        internal VPCommand_RelayDataRequest(IPAddress destination, PhysicalAddress relayMac, IPAddress relayIp, byte[] relayData) : base(destination, VP_COMMAND_TYPES.CT_RELAY_DATA)
        {
            List<byte> Data = new List<byte>();

            Data.AddRange(relayMac.GetAddressBytes());
            Data.AddRange(relayIp.GetAddressBytes());
            // The payload is MAC bytes, IP bytes, a 16-bit count of relayData and then relayData;
            // a 6-byte MAC, an IPv4 address and 10 data bytes give 6 + 4 + 2 + 10 = 22.
            Data.AddRange(BitConverter.GetBytes((ushort)relayData.Count()));
            Data.AddRange(relayData);

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
