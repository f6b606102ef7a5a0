using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ZaldaNor.Exceptions;

namespace ZaldaNor.Packages.Response
{
    internal abstract class VPResponsePackage : VPPackage
    {
        internal static new VPResponsePackage FromBytes(byte[] data, IPAddress ip)
        {
            // Responses need the full eight-byte header, stricter than the six bytes VPHeader
            // accepts.
            if (data == null || data.Length < 8)
            {
                throw new PackageLengthException();
            }

            VPHeader header = Packages.VPHeader.FromBytes(data);

            // SEARCH2 replies are parsed the same way as SEARCH1, but this branch returns early,
            // so the result gets no Header and the type rewrite only touches a local copy.
            if (header.PackageType == MESSAGE_TYPES.MT_SEARCH2_RESPONSE)
            {
                header.PackageType = MESSAGE_TYPES.MT_SEARCH1_RESPONSE;
                return VPDeviceInfoResponse.FromBytes(data.Skip(8).ToArray());
            }

            VPResponsePackage response = null;
            switch (header.PackageType)
            {
                case MESSAGE_TYPES.MT_SEARCH1_RESPONSE:
                    response = VPDeviceInfoResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                case MESSAGE_TYPES.MT_COMMAND_RESPONSE:
                    response = VPCommandResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                case MESSAGE_TYPES.MT_GET_SENSOR_VALUE_DATA_RESPONSE:
                    response = VPSensorValueResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                case MESSAGE_TYPES.MT_GET_CONFIGURATION_INFO_RESPONSE:
                    response = VPGetConfigurationInfoResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                case MESSAGE_TYPES.MT_GET_CONFIGURATION_RESPONSE:
                    response = VPGetConfigurationResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                case MESSAGE_TYPES.MT_GET_SENSOR_INFO_RESPONSE:
                    response = VPSensorInfoResponse.FromBytes(data.Skip(8).ToArray());
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (response != null)
            {
                // The header is parsed again for the result, because the sub-parsers only ever see
                // the payload after byte 8.
                response.Header = Packages.VPHeader.FromBytes(data);
            }

            return response;
        }
    }
}
