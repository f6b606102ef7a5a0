/*
 * Builds one packet of a legacy firmware transfer. Each packet carries the image CRC, the total
 * length, the packet count and this packet's index, alongside one block of data and its CRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;


namespace ZaldaNor.Packages.LegacyVPProtocol.Request
{
    class LegacyFirmwarePackageRequest : LegacyVPPackage
    {
        internal LegacyFirmwarePackageRequest(IPAddress destination, PhysicalAddress mac)
        {
            Header = LegacyVPHeader.GetSendHeader();
            Header.PacketLength = 525;
            Header.Opcode = (byte)OpCodes.FirmarePacket;
            Header.DestinationIP = destination;
            Header.DestinationAddress = mac;
            this.opcode = 240;
            this.ProtocolVersion = 1;
        }

        internal byte opcode { get; set; }
        internal byte ProtocolVersion { get; set; }
        internal UInt32 FirmwareCRC { get; set; }
        internal UInt32 TotalLength { get; set; }
        internal byte TotalPackets { get; set; }
        internal byte CurrentPacket { get; set; }
        internal byte[] Data { get; set; }
        internal byte DataCRC { get; set; }



        /// <summary>
        /// Data must be set before calling, because AddRange throws on null. The fixed fields take
        /// 1 + 1 + 4 + 4 + 1 + 1 + 1 = 13 bytes, so the header's 525 fits a 512-byte Data block.
        /// TotalPackets and CurrentPacket are single bytes, capping both at 255, and the 32-bit
        /// values use host byte order.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(Header.ToArray());
            byteArray.Add(opcode);
            byteArray.Add(ProtocolVersion);
            byteArray.AddRange(BitConverter.GetBytes(FirmwareCRC));
            byteArray.AddRange(BitConverter.GetBytes(TotalLength));
            byteArray.Add(TotalPackets);
            byteArray.Add(CurrentPacket);
            byteArray.AddRange(Data);
            byteArray.Add(DataCRC);

            return byteArray.ToArray();
        }
    }
}
