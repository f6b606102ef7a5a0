/*
 * Takes the DMX universe from reply bytes 0 and 1 as an unsigned 16-bit number in host byte order;
 * fewer than two bytes throws.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationDmxUniverseResponse : VPGetConfigurationResponse
    {
        public ushort DmxUniverse { get; set; }

        internal static VPGetConfigurationDmxUniverseResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationDmxUniverseResponse()
            {
                DmxUniverse = BitConverter.ToUInt16(v, 0)
            };
        }
    }
}
