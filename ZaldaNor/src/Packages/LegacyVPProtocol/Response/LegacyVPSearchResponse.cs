/*
 * Parses a legacy search reply from a raw byte buffer into named fields at fixed offsets; this
 * type is read-only on the wire, and serialization is refused.
 */
using System;
using System.Linq;

namespace ZaldaNor.Packages.LegacyVPProtocol.Response
{
    /// <summary>
    ///     Package used to query devices for some informations. 
    /// </summary>
    internal class LegacyVPSearchResponse : LegacyVPPackage
    {
        public byte Opcode { get; set; }
        public byte ProtocolVersion { get; set; }
        public byte[] Mac { get; set; } = new byte[6];
        public byte[] Ip { get; set; } = new byte[4];
        public byte DeviceType { get; set; }
        public float boardTemperature { get; set; }
        public float ledTemperature { get; set; }
        public UInt16 ExternalUnivese { get; set; }
        public UInt16 ExternalAddress { get; set; }
        public byte NodeNotifyCounter { get; set; }
        public byte HWRevision { get; set; }
        public UInt16 VLED { get; set; }
        public byte SetLEDValue { get; set; }
        public UInt16 Offset { get; set; }
        public UInt16 Universe { get; set; }
        public byte Mode { get; set; }
        public UInt16 Timeout { get; set; }
        public byte Frequency { get; set; }
        /// <summary>
        /// Holds the 18 raw name bytes exactly as received; no text decoding is applied here.
        /// </summary>
        public byte[] Shortname { get; set; } = new byte[18];
        public byte FirmwareVersionHi { get; set; }
        public byte FirmwareVersionLow { get; set; }
        public byte Status { get; set; }
        public byte BoardID { get; set; }

        /// <summary>
        /// Serialization is not provided; instances are created by FromBytes from received data.
        /// </summary>
        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads a fixed layout that starts with the opcode at index 0: MAC at 2–7, IP at 8–11,
        /// floats at 13 and 17, then 16-bit and byte fields up to the board ID at 58. Data
        /// therefore needs at least 59 bytes, or the indexer or BitConverter throws. Multi-byte
        /// values are read in host byte order. Byte 56 holds both firmware parts, the high nibble
        /// as Hi and the low nibble as Low, so 0x23 gives 2 and 3.
        /// </summary>
        internal static LegacyVPSearchResponse FromBytes(byte[] data)
        {
            var package = new LegacyVPSearchResponse()
            {
                Opcode = data[0],
                ProtocolVersion = data[1],
                Mac = data.Skip(2).Take(6).ToArray(),
                Ip = data.Skip(8).Take(4).ToArray(),
                DeviceType = data[12],
                boardTemperature = BitConverter.ToSingle(data, 13),
                ledTemperature = BitConverter.ToSingle(data, 17),
                ExternalUnivese = BitConverter.ToUInt16(data, 21),
                ExternalAddress = BitConverter.ToUInt16(data, 23),
                NodeNotifyCounter = data[25],
                HWRevision = data[26],
                VLED = BitConverter.ToUInt16(data, 27),
                SetLEDValue = data[29],
                Offset = BitConverter.ToUInt16(data, 30),
                Universe = BitConverter.ToUInt16(data, 32),
                Mode = data[34],
                Timeout = BitConverter.ToUInt16(data, 35),
                Frequency = data[37],
                Shortname = data.Skip(38).Take(18).ToArray(),
                FirmwareVersionLow = (byte)(data[56] & 0x0F),   // Important to note that firmware is stored in 2x4 bits.
                FirmwareVersionHi = (byte)(data[56] >> 4),
                Status = data[57],
                BoardID = data[58],
            };
            return package;
        }
    }
}
