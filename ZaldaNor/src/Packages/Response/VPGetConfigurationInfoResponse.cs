/*
 * Decodes the payload of a configuration-info response. Its leading two-byte configuration type
 * picks the subtype parser. VPResponsePackage.FromBytes calls it with the header already removed.
 * Each subtype parser gets only the bytes after the type field, and the type is stored on the
 * returned object afterwards.
 */
using System;
using System.Linq;
using ZaldaNor.Helpers;
using ZaldaNor.Packages.Response.GetConfigurationInfoResponses;

namespace ZaldaNor.Packages.Response
{
    internal class VPGetConfigurationInfoResponse : VPResponsePackage
    {
        internal VP_CONFIGURATION_TYPES ConfigurationType { get; set; }

        internal static VPResponsePackage FromBytes(byte[] data)
        {
            // The type field needs two bytes, so a payload of 0 or 1 byte throws
            // PackageLengthException before any parsing.
            if (data.Length < 2)
            {
                throw new Exceptions.PackageLengthException();
            }

            VPGetConfigurationInfoResponse response = null;
            // Reads bytes 0 and 1 in the machine's byte order; on little-endian hardware the bytes
            // 0x02 0x00 give the value 2.
            VP_CONFIGURATION_TYPES tempType = (VP_CONFIGURATION_TYPES)BitConverter.ToUInt16(data, 0);
            switch (tempType)
            {
                case VP_CONFIGURATION_TYPES.MODE:
                    response = VPGetConfigurationInfoModeResponse.FromBytes(data.Skip(2).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.FREQ_SETTINGS:
                    response = VPGetConfigurationInfoFrequencyResponse.FromBytes(data.Skip(2).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.COLOR_CALIBRATION_MODE:
                    response = VPGetConfigurationInfoColorCalibrationModeResponse.FromBytes(data.Skip(2).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.DEVICE_TYPE:
                    response = VPGetConfigurationInfoDeviceTypeResponse.FromBytes(data.Skip(2).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.MERGE_METHOD:
                    response = VPGetConfigurationInfoResponseMergeMethods.FromBytes(data.Skip(2).ToArray());
                    break;
                // Unhandled types are only written to the console and leave response null, which
                // the caller receives as the result.
                default:
                    Console.WriteLine("Configuration type {0} not implemented", tempType);
                    break;
            }

            // The guard is needed because the default case creates no object to tag with its type.
            if (response != null)
            {
                response.ConfigurationType = tempType;
            }

            return response;
        }

        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }
    }
}
