/*
 * Builds the legacy discovery broadcast: a header with no body, sent to the broadcast IP and the
 * all-ones MAC so that it is addressed to every legacy device on the segment.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace ZaldaNor.Packages.LegacyVPProtocol.Request
{
    /// <summary>
    ///     Package used to query devices for some informations. 
    /// </summary>
    class LegacyVPSearchRequest : LegacyVPPackage
    {
        internal LegacyVPSearchRequest()
        {
            // A PacketLength of 0 matches the empty body that ToArray produces after the header.
            Header = LegacyVPHeader.GetSendHeader();
            Header.PacketLength = 0;
            Header.Opcode = (byte)OpCodes.Search;
            Header.DestinationIP = IPAddress.Broadcast;
            Header.DestinationAddress = new PhysicalAddress(new byte[] {
                255,255,255,255,255,255
            });
        }
        internal override byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(Header.ToArray());
            return byteArray.ToArray();
        }
    }
}
