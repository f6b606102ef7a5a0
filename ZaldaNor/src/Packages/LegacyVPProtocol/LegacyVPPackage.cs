using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.LegacyVPProtocol
{
    abstract class LegacyVPPackage
    {
        /// <summary>
        /// Format the Package into byte array
        /// </summary>
        /// <returns>Byte array</returns>
        internal abstract byte[] ToArray();

        /// <summary>
        /// Link to said header
        /// </summary>
        internal LegacyVPHeader Header { get; set; }

        /// <summary>
        /// Depends on header.oupCode -> Finds the correct ROSA class and returns it
        /// </summary>
        /// <param name="data">All the data the was send</param>
        /// <param name="from">Where the data comes from</param>
        /// <returns>Data in a usebel class.</returns>
        internal static LegacyVPPackage FromBytes(byte[] data, IPEndPoint from)
        {
            // Too-short input is rejected before the header reader indexes past the end.
            if (data == null || data.Length < LegacyVPHeader.Lenght)
            {
                return null;
            }

            LegacyVPHeader header = LegacyVPHeader.FromBytes(data);

            LegacyVPPackage package = null;

            // Each handler receives only the bytes after the 33-byte header.
            switch((OpCodes)header.Opcode)
            {
                case OpCodes.SearchReply:
                    package = Response.LegacyVPSearchResponse.FromBytes(data.Skip(LegacyVPHeader.Lenght).ToArray());
                    break;
                case OpCodes.FirmwarePacketReply:
                    package = Response.LegacyFirmwarePackageResponse.FromBytes(data.Skip(LegacyVPHeader.Lenght).ToArray());
                    break;
                case OpCodes.Command:
                    package = Response.LegacyBootloaderGetConfiguredDeviceTypeResponse.FromBytes(data.Skip(LegacyVPHeader.Lenght).ToArray());
                    break;
                default:
                    Console.WriteLine("Legacy op code: {0} - Not Implemented", (OpCodes)header.Opcode);
                    return null;
            }

            // A handler returns null for a payload that is too short; null is passed back here.
            if(package == null)
            {
                return null;
            }
            package.Header = header;
            return package;
        }
    }
}
