// Stand-in for Haukcode.ArtNet: ArtNetSocket and ArtNetDmxPacket, only the members ObdaDex calls. It
// encodes real Art-Net ArtDmx packets and sends them over UDP to the subnet's broadcast address on the
// Art-Net port.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Haukcode.ArtNet.Packets;

namespace Haukcode.ArtNet.Packets
{
    public class ArtNetDmxPacket
    {
        public byte Sequence { get; set; }
        public byte Physical { get; set; }
        public short Universe { get; set; }
        public byte[] DmxData { get; set; }

        /// <summary>ArtDmx: "Art-Net", OpCode 0x5000 (low byte first), protocol 14, sequence, physical, universe (low byte first), length (high byte first), data.</summary>
        public byte[] ToArray()
        {
            var bytes = new List<byte>(System.Text.Encoding.ASCII.GetBytes("Art-Net\0")) { 0x00, 0x50, 0, 14, Sequence, Physical };
            bytes.AddRange(BitConverter.GetBytes(Universe));
            bytes.Add((byte)(DmxData.Length >> 8));
            bytes.Add((byte)DmxData.Length);
            bytes.AddRange(DmxData);
            return bytes.ToArray();
        }
    }
}

namespace Haukcode.ArtNet.Sockets
{
    public class ArtNetSocket : Socket
    {
        public const int Port = 6454;
        IPEndPoint broadcast;

        public ArtNetSocket() : base(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { }

        /// <summary>Binds this socket to the adapter; a socket binds once, so a second Open throws.</summary>
        public void Open(IPAddress localIp, IPAddress localSubnetMask)
        {
            Bind(new IPEndPoint(localIp, 0));
            EnableBroadcast = true;
            byte[] ip = localIp.GetAddressBytes(), mask = localSubnetMask.GetAddressBytes();
            for (int i = 0; i < ip.Length; i++)
                ip[i] |= (byte)~mask[i];
            broadcast = new IPEndPoint(new IPAddress(ip), Port);
        }

        public void Send(ArtNetDmxPacket packet)
        {
            SendTo(packet.ToArray(), broadcast);
        }
    }
}
