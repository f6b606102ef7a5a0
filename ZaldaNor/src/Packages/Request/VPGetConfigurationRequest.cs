/*
 * Builds a get-configuration request that lists the wanted configuration types, each written as
 * two bytes after the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request
{
    class VPGetConfigurationRequest : VPRequestPackage
    {
        private List<Packages.VP_CONFIGURATION_TYPES> Configurations;
        /// <summary>
        /// Without a list, the request asks for ALL only.
        /// </summary>
        internal VPGetConfigurationRequest(IPAddress destination) : base(destination)
        {
            Header.PackageType = MESSAGE_TYPES.MT_Get_Configuration_Request;
            Configurations=new List<Packages.VP_CONFIGURATION_TYPES>();
            Configurations.Add(VP_CONFIGURATION_TYPES.ALL);
        }
        internal VPGetConfigurationRequest(IPAddress destination, List<Packages.VP_CONFIGURATION_TYPES> configurations) : base(destination)
        {
            Header.PackageType = MESSAGE_TYPES.MT_Get_Configuration_Request;
            Configurations = configurations;
        }

        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();

            b.AddRange(Header.ToArray());
            // Two types add four bytes after the header, and an empty list sends the header alone;
            // the stored list is the caller's own instance, so later changes to it change the
            // bytes sent.
            foreach (var conf in Configurations)
            {
                b.AddRange(BitConverter.GetBytes((ushort)conf));
            }
            return b.ToArray();
        }
    }
}
