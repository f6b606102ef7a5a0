/*
 * FromBytes reads a 16-bit device type id from the first two payload bytes and returns it typed as
 * the base package, so callers cast it to reach DeviceTypeId. ToArray emits the header bytes
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaNor.Packages.Response
{
   internal class VPSearchResponse : VPResponsePackage
    {
        public ushort DeviceTypeId { get; set; }
        internal override byte[] ToArray()
        {
            List<byte> returnValue = new List<byte>();
            returnValue.AddRange(Header.ToArray());
            return returnValue.ToArray();
        }

        internal static VPResponsePackage FromBytes(byte[] v)
        {
            return new VPSearchResponse()
            {
                DeviceTypeId = BitConverter.ToUInt16(v, 0)
            };
        }
    }
}
