/*
 * Decodes a firmware packet reply payload, taken after the legacy header, into opcode, protocol
 * version, next-packet byte and up to 13 reserved bytes; ToArray throws NotSupportedException.
 */
using System.Linq;

namespace ZaldaNor.Packages.LegacyVPProtocol.Response
{
    class LegacyFirmwarePackageResponse : LegacyVPPackage
    {
        internal byte opcode { get; set; }
        internal byte ProtocolVersion { get; set; }
        internal byte NextPacket { get; set; }
        internal byte[] reserved { get; set; }
        internal override byte[] ToArray()
        {
            throw new System.NotSupportedException();
        }

        internal static LegacyFirmwarePackageResponse FromBytes(byte[] data)
        {
            // Only three bytes are required; reserved can hold fewer than 13 bytes, or none,
            // because Take stops at the end of the array.
            if (data == null || data.Length < 3)
            {
                return null;
            }
            var response = new LegacyFirmwarePackageResponse
            {
                opcode = data[0],
                ProtocolVersion = data[1],
                NextPacket = data[2],
                reserved = data.Skip(3).Take(13).ToArray(),
            };
            return response;
        }
    }
}
