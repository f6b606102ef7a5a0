using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;

namespace ZaldaNor.Packages.LegacyVPProtocol
{
    /// <summary>
    /// Fixed 33-byte legacy header: 4+4 IPs, 6+6 MACs, version, 2-byte length, offset, opcode,
    /// source type, port, and 6 reserved bytes.
    /// </summary>
    class LegacyVPHeader
    {
        internal const int Lenght = 33;

        /// <summary>
        /// 4 bytes[char]: Source IP - Unused
        /// </summary>
        public IPAddress SourceIP { get; set; } = IPAddress.None;
        /// <summary>
        /// 4 bytes[char]: Destination IP - Unused
        /// </summary>
        public IPAddress DestinationIP { get; set; } = IPAddress.None;
        /// <summary>
        /// 6 bytes[char]: Reserved
        /// </summary>
        public byte[] Reserved { get; set; } = new byte[6];

        internal LegacyVPHeader()
        {
        }

        /// <summary>
        /// Fills the source fields from the local adapter; destination MAC, length and opcode are
        /// left for the caller to set.
        /// </summary>
        internal static LegacyVPHeader GetSendHeader()
        {
            var header = new LegacyVPHeader
            {
                SourceIP = IPAddress.Parse(VPClient.NetworkDevice),
                SourceAddress = LegacyVPProtocol.MacAddress ?? new PhysicalAddress(new byte[6]),
                HeaderVersion = 1,
                PacketOffset = LegacyVPHeader.Lenght,
                SourceType = 3
            };
            return header;
        }

        /// <summary>
        /// 6 bytes array: Source MAC
        /// </summary>
        public PhysicalAddress SourceAddress { get; set; }

        /// <summary>
        /// 6 bytes array: Destination MAC – Visual Pixel Control unit
        /// </summary>
        public PhysicalAddress DestinationAddress { get; set; }

        /// <summary>
        /// (byte) 0-47 :  Header version Must be 1
        /// </summary>
        public byte HeaderVersion { get; set; }

        /// <summary>
        /// (2 bytes) 48-63: Length of whole packet including header
        /// </summary>
        public ushort PacketLength { get; set; }

        /// <summary>
        /// (byte) 64-71: 4-Byte aligned offset from start of data to start of payload
        /// </summary>
        public byte PacketOffset { get; set; }

        /// <summary>
        /// (byte) 72-79: Indicates type of packet 
        /// </summary>
        public byte Opcode { get; set; }

        /// <summary>
        /// (byte) 80-87: Type of device(1=controller 2=output port  3=sender)
        /// </summary>
        public byte SourceType { get; set; }

        /// <summary>
        /// (byte) 88-95: DDP Port
        /// </summary>
        public byte DDPPort { get; set; }

        internal byte[] ToArray()
        {
            List<byte> packet = new List<byte>();
            packet.AddRange(SourceIP.GetAddressBytes());
            packet.AddRange(DestinationIP.GetAddressBytes());
            // SourceAddress and DestinationAddress must be set before this is called, or it fails.
            packet.AddRange(SourceAddress.GetAddressBytes());
            packet.AddRange(DestinationAddress.GetAddressBytes());
            packet.Add(HeaderVersion);
            packet.AddRange(BitConverter.GetBytes(PacketLength));
            packet.Add(PacketOffset);
            packet.Add(Opcode);
            packet.Add(SourceType);
            packet.Add(DDPPort);
            packet.AddRange(Reserved);
            return packet.ToArray();
        }

        /// <summary>
        /// Field offsets mirror ToArray; data must hold at least 33 bytes.
        /// </summary>
        internal static LegacyVPHeader FromBytes(byte[] data)
        {
            var header = new LegacyVPHeader
            {
                SourceIP = new IPAddress(data.Take(4).ToArray()),
                DestinationIP = new IPAddress(data.Skip(4).Take(4).ToArray()),
                SourceAddress = new PhysicalAddress(data.Skip(8).Take(6).ToArray()),
                DestinationAddress = new PhysicalAddress(data.Skip(14).Take(6).ToArray()),
                HeaderVersion = data[20],
                PacketLength = BitConverter.ToUInt16(data, 21),
                PacketOffset = data[23],
                Opcode = data[24],
                SourceType = data[25],
                DDPPort = data[26],
                Reserved = data.Skip(27).Take(6).ToArray()
            };

            return header;
        }
    }
}
