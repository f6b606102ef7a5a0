/*
 * Holds a bootloader reply with a 32-bit start address and a 16-bit data length. FromBytes reads
 * them from payload bytes 0–3 and 4–5, and ToArray writes the header followed by the same six
 * bytes, in host byte order in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response
{
   internal class VPBootloaderResponse : VPResponsePackage
    {
        public uint StartAdr { get; set; }
        public ushort DataLength { get; set; }

        internal override byte[] ToArray()
        {
            List<byte> returnValue = new List<byte>();
            returnValue.AddRange(Header.ToArray());
            // This order must match the offsets in FromBytes: address at 0, length at 4.
            returnValue.AddRange(BitConverter.GetBytes(StartAdr));
            returnValue.AddRange(BitConverter.GetBytes(DataLength));
            return returnValue.ToArray();
        }
        internal static VPBootloaderResponse FromBytes(byte[] v)
        {
            return new VPBootloaderResponse()
            {
                StartAdr = BitConverter.ToUInt32(v, 0),
                DataLength = BitConverter.ToUInt16(v, 4)
            };
        }
    }
}
