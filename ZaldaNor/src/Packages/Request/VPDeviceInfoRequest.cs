/*
 * Builds a device info request made of the header alone, with the message type set to device info
 * request and no body after it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Request info about specified device
    /// </summary>
    class VPDeviceInfoRequest : VPRequestPackage
    {
        internal VPDeviceInfoRequest(IPAddress destination) : base(destination) {
            Header.PackageType = MESSAGE_TYPES.MT_Device_Info_Request;
       }

        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            return b.ToArray();
        }
    }
}
