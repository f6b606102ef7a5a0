/*
 * Holds a firmware image as a byte list and reports its length and a checksum that is the plain
 * sum of all byte values; both read 0 while Data is null.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace ZaldaNor.Models.Firmwares
{
    public class FirmwareData
    {
        internal List<byte> Data;
        public uint Length
        {
            get
            {
                uint i = 0;

                if (Data != null)
                {
                    i = (uint)Data.Count();
                }

                return i;
            }
        }

        internal uint Crc
        {
            get
            {
                uint i = 0;

                if (Data != null)
                {
                    // Example: bytes 1, 2 and 255 give 258. Enumerable.Sum over int throws
                    // OverflowException once the total passes int.MaxValue.
                    i = (uint)(Data.Sum(C => (int)C));
                }

                return i;
            }
        }
    }
}
