/*
 * Parses the payload after the 33-byte legacy header of a Command opcode reply into an opcode
 * byte, a protocol version byte and a 16-bit configured device type; it only decodes.
 */
using System;

namespace ZaldaNor.Packages.LegacyVPProtocol.Response
{
    class LegacyBootloaderGetConfiguredDeviceTypeResponse : LegacyVPPackage
    {
        internal byte opcode { get; set; }
        internal byte ProtocolVersion { get; set; }
        public UInt16 ConfiguredDeviceType { get; set; }
        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }

        internal static LegacyBootloaderGetConfiguredDeviceTypeResponse FromBytes(byte[] data)
        {
            // Fewer than four bytes returns null, which LegacyVPPackage.FromBytes passes on as
            // null.
            if (data == null || data.Length < 4)
            {
                return null;
            }
            var response = new LegacyBootloaderGetConfiguredDeviceTypeResponse
            {
                opcode = data[0],
                ProtocolVersion = data[1],
                ConfiguredDeviceType = BitConverter.ToUInt16(data, 2),
            };
            return response;
        }
    }
}
