/*
 * Builds a bootloader upload request: header, 32-bit start address, 16-bit data length, then the
 * data bytes, with numbers in host byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request
{
    class VPBootloaderRequest : VPRequestPackage
    {
        /*First 6 bytes :  reserved
        byte 7-10: Start Adress
        byte 11-12: Data Lenth
        byte 13-X: The fill */

        internal VPBootloaderRequest(IPAddress destination) : base(destination) {
            Header.PackageType = MESSAGE_TYPES.MT_BOOTLOADER_UPLOAD_Request;
       }

        internal UInt32 StartAdr { get; set; }
        internal UInt16 DataLength { get; set; }
        internal List<byte> Data { get; set; }

        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            b.AddRange(BitConverter.GetBytes(StartAdr));
            b.AddRange(BitConverter.GetBytes(DataLength));
            // Data must be set before ToArray is called, and DataLength is not derived from it, so
            // the caller keeps the two in step.
            b.AddRange(Data);
            return b.ToArray();
        }
    }
}
