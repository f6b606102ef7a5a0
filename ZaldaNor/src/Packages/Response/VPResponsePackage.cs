/*
 * Turns a received datagram into a typed response. The header is parsed first, and its PackageType
 * selects a subtype parser that sees only the bytes after the header. The header and sender
 * address are attached to the result afterwards, since the subtype parsers are given neither.
 */
using System;
using System.Linq;
using System.Net;
using ZaldaNor.Exceptions;

namespace ZaldaNor.Packages.Response
{
   internal abstract class VPResponsePackage : VPPackage
    {
        private static DateTime Start = DateTime.Now;

        internal abstract override byte[] ToArray();

        /// <summary>
        /// Returns a package of the type saved in the headerdata (of type VPResponsePackage).
        /// </summary>
        /// <param name="data">The data of the package.</param>
        internal static VPResponsePackage FromBytes(byte[] data, IPAddress address)
        {
            // Eight bytes are required, the length VPHeader.ToArray writes, although
            // VPHeader.FromBytes on its own accepts six.
            if (data == null || data.Length < 8)
            {
                throw new PackageLengthException();
            }

            // HeaderLength is taken from byte 0 of the datagram and decides where the payload
            // starts for every case below.
            VPHeader headerData = VPHeader.FromBytes(data);
            VPResponsePackage returnResult = null;

            //create response
            switch (headerData.PackageType)
            {
                case MESSAGE_TYPES.MT_Search_Response:
                    // Skip drops HeaderLength bytes, so a 20-byte datagram with HeaderLength 8
                    // passes a 12-byte payload. A HeaderLength past the end gives an empty
                    // payload, which then meets the subtype's own length check.
                    returnResult = VPSearchResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Device_Info_Response:
                    returnResult = VPDeviceInfoResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Command_Response:
                    returnResult = VPCommandResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Sensor_Info_Response:
                    returnResult = VPSensorInfoResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_BOOTLOADER_UPLOAD_Response:
                    returnResult = VPBootloaderResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Sensor_Value_Response:
                    returnResult = VPSensorValueResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Get_Configuration_Info_Response:
                    returnResult = VPGetConfigurationInfoResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Set_Configuration_Response:
                    returnResult = VPSetConfigurationResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                case MESSAGE_TYPES.MT_Get_Configuration_Response:
                    returnResult = VPGetConfigurationResponse.FromBytes(data.Skip(headerData.HeaderLength).ToArray());
                    break;
                default:
                    // Unhandled types are logged and return null at once, with no header or sender
                    // set.
                    Console.WriteLine("Package of type: {0} not implemented", headerData.PackageType);
                    return null;
            }

            //set header
            if (returnResult != null)
            {
                // A subtype parser that returns null, such as for an unknown configuration type,
                // skips this block, and null is returned.
                returnResult.Header = headerData;
                // Only the sender's IP address is kept; VPPackage.FromBytes passes the endpoint's
                // address without its port.
                returnResult.From = address;
            }

            return returnResult;
        }
    }
}
