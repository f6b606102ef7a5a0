/*
 * Reads the DMX address as a 16-bit value from the first two reply bytes in the host's byte order;
 * shorter input throws.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationDmxAddressResponse : VPGetConfigurationResponse
    {
        public ushort DmxAddress { get; set; }

        internal static VPGetConfigurationDmxAddressResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationDmxAddressResponse()
            {
                DmxAddress = BitConverter.ToUInt16(v, 0)
            };
        }
    }
}
