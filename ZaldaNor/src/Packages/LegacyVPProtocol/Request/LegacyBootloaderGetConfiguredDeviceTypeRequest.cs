/*
 * Builds the legacy request that asks one device, addressed by both IP and MAC, for its configured
 * device type, and serializes it as the send header followed by a four-byte body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;



namespace ZaldaNor.Packages.LegacyVPProtocol.Request
{
    class LegacyBootloaderGetConfiguredDeviceTypeRequest : LegacyVPPackage
    {
        /// <summary>
        /// Builds a request sharing the command opcode; the body opcode 0xF0 selects the
        /// device-type query.
        /// </summary>
        internal LegacyBootloaderGetConfiguredDeviceTypeRequest(IPAddress destination, PhysicalAddress mac)
        {
            this.Header = LegacyVPHeader.GetSendHeader();
            this.Header.PacketLength = 4;
            this.Header.Opcode = (byte)OpCodes.Command;
            this.Header.DestinationIP = destination;
            this.Header.DestinationAddress = mac;
            this.opcode = 0xF0;
            this.ProtocolVersion = 1;
        }

        internal byte opcode { get; set; }
        internal byte ProtocolVersion { get; set; }

        internal UInt16 ConfiguredDeviceType { get; set; }


        /// <summary>
        /// The body is the opcode, the protocol version, then ConfiguredDeviceType as two bytes in
        /// host byte order from BitConverter: 1 + 1 + 2 = 4, matching the PacketLength set in the
        /// constructor. ConfiguredDeviceType is not set here, so it goes out as zero unless a
        /// caller assigns it.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(Header.ToArray());
            byteArray.Add(opcode);
            byteArray.Add(ProtocolVersion);
            byteArray.AddRange(BitConverter.GetBytes(ConfiguredDeviceType));

            return byteArray.ToArray();
        }
    }
}
