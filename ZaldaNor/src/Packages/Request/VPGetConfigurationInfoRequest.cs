using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Requests information about one configuration type.
    /// </summary>
    class VPGetConfigurationInfoRequest : VPRequestPackage
    {
        Packages.VP_CONFIGURATION_TYPES ConfigurationType;
        internal VPGetConfigurationInfoRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES configurationType) : base(destination)
        {
            Header.PackageType = MESSAGE_TYPES.MT_Get_Configuration_Info_Request;
            ConfigurationType = configurationType;
        }

        /// <summary>
        /// The body is only the type's numeric value cast to ushort, so two bytes in host byte
        /// order follow the header.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            b.AddRange(BitConverter.GetBytes((ushort)ConfigurationType));
            return b.ToArray();
        }
    }
}
