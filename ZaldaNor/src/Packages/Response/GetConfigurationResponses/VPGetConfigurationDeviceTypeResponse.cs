/*
 * Reads the device type index from the first reply byte, and leaves it null when the reply is
 * empty, so callers can tell a missing value from index 0.
 */
using System;
using System.Linq;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationDeviceTypeResponse : VPGetConfigurationResponse
    {
        public byte? Index { get; set; }

        internal static VPGetConfigurationDeviceTypeResponse FromBytes(byte[] v)
        {
            // Only the empty case is guarded here; any bytes after the first are ignored.
            if (v.Count() == 0)
            {
                return new VPGetConfigurationDeviceTypeResponse()
                {
                    Index = null
                };
            }

            return new VPGetConfigurationDeviceTypeResponse()
            {
                Index = v[0]
            };
        }
    }
}
