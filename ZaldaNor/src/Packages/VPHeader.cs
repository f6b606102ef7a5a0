using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZaldaNor.Helpers;

namespace ZaldaNor.Packages
{
    /// <summary>
    /// Represents the header of a VP package.
    /// </summary>
    /// <seealso> Documents/VP/Communication_Protocol/VPHeader.mdj for official layout</seealso>
    internal class VPHeader
    {
        /// <summary>
        /// Length of header
        /// </summary>
        internal byte HeaderLength { get; set; }
        /// <summary>
        /// Package version
        /// </summary>
        internal byte Version { get; set; }
        /// <summary>
        /// Type of package
        /// </summary>
        internal MESSAGE_TYPES PackageType { get; set; }
        /// <summary>
        /// Message ID
        /// </summary>
        internal ushort MessageId { get; set; }
        /// <summary>
        /// Count of warnings
        /// </summary>
        internal byte WarningsCnt { get; set; }
        /// <summary>
        /// Flag containing bootloader status (Firmware or bootloader)
        /// </summary>
        public VP_SEARCH_STATUS StatusFlag { get; set; }
        /// <summary>
        /// True when the StatusFlag does not report firmware.
        /// </summary>
        internal bool IsBootloader
        {
            // Any status other than SS_FIRMWARE counts as bootloader, including the default value
            // left when the header was too short to carry a status byte.
            get
            {
                if (StatusFlag == VP_SEARCH_STATUS.SS_FIRMWARE)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Converts the VPHeader to a byte array.
        /// </summary>
        /// <returns>VPHeader as a byte array.</returns>
        internal byte[] ToArray()
        {
            // Serializing always writes the full eight-byte layout and overwrites any HeaderLength
            // read from the wire.
            HeaderLength = 8;

            List<byte> bytes = new List<byte>();
            bytes.Add(HeaderLength);
            bytes.Add(Version);
            // BitConverter uses the machine's byte order, which is little-endian on .NET Framework
            // on x86 and x64. Example: type 0x0102 goes out as bytes 02 01.
            bytes.AddRange(BitConverter.GetBytes((ushort)PackageType));
            bytes.AddRange(BitConverter.GetBytes(MessageId));
            bytes.Add(WarningsCnt);
            bytes.Add((byte)StatusFlag);
            return bytes.ToArray();
        }

        /// <summary>
        /// Converts a byte array into a VPHeader.
        /// </summary>
        /// <param name="data">Data to convert to VPHeader.</param>
        /// <returns></returns>
        internal static VPHeader FromBytes(byte[] data)
        {
            // Six bytes are the minimum: length, version, a two-byte type and a two-byte message
            // id.
            if (data == null || data.Length < 6)
            {
                throw new Exceptions.PackageLengthException();
            }

            VPHeader header = new VPHeader();
            header.HeaderLength = data[0];
            header.Version = data[1];
            header.PackageType = (MESSAGE_TYPES)BitConverter.ToUInt16(data, 2);
            header.MessageId = BitConverter.ToUInt16(data, 4);

            // The warnings and status bytes are read only when both the declared length and the
            // real buffer reach them, so short legacy headers leave them at their defaults.
            if (header.HeaderLength > 6 && data.Length > 6)
                header.WarningsCnt = data[6];

            if (header.HeaderLength > 7 && data.Length > 7)
                header.StatusFlag = (VP_SEARCH_STATUS)data[7];

            return header;
        }
    }
}
