/*
 * Builds a legacy pixel-data request that paints one solid color, scaling a 16-bit-per-channel RGB
 * triple down to 8-bit values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;


namespace ZaldaNor.Packages.LegacyVPProtocol.Request
{
    class LegacyOverridePixelRequest : LegacyVPPackage
    {
        public byte ProtocolVersion;
        public byte Mode;
        public byte PixelInfo;
        public byte[] Data;

        internal LegacyOverridePixelRequest(IPAddress destination, PhysicalAddress mac, (UInt16, UInt16, UInt16) color)
        {

            this.Header = LegacyVPHeader.GetSendHeader();
            this.Header.PacketLength = 525;
            this.Header.Opcode = (byte)OpCodes.PixelData;
            this.Header.DestinationIP = destination;
            this.Header.DestinationAddress = mac;
            this.ProtocolVersion = 1;
            this.Mode = 1;
            this.PixelInfo = 0;
            this.Data = new byte[1024];
            // Writes the same RGB triplet into the first 64 pixel slots, bytes 0 to 191; the rest
            // of the 1024-byte buffer stays zero. Each channel is multiplied by 255 and divided by
            // 65535 in int arithmetic, truncating: 65535 gives 255, 32768 gives 127, and 256 gives
            // 0.
            for (int i = 0; i < 64; i++)
            {
                Data[i * 3] = (byte)(color.Item1 * 255 / 65535);
                Data[i * 3 + 1] = (byte)(color.Item2 * 255 / 65535);
                Data[i * 3 + 2] = (byte)(color.Item3 * 255 / 65535);
            }



        }
        /// <summary>
        /// Unlike the other requests, no opcode byte precedes the version here. The body is
        /// version, mode, pixel info, then the whole Data array.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(Header.ToArray());
            byteArray.Add(ProtocolVersion);
            byteArray.Add(Mode);
            byteArray.Add(PixelInfo);
            byteArray.AddRange(Data);

            return byteArray.ToArray();
        }
    }
}
