/*
 * Builds override-pixel-data commands in two forms: a default with a fixed four-byte payload, and
 * a full form carrying an enable flag, a mode, a timeout and a list of 16-bit color values.
 */
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_OverridePixelDataRequest : VPCommandRequest
    {

        /// <summary>
        /// Override pixle data with a fixed color
        /// timeout == 0xFFFF => Override in a "forever" loop
        /// </summary>
        internal VPCommand_OverridePixelDataRequest(IPAddress destination) : base(destination, VP_COMMAND_TYPES.CT_OVERRIDE_PIXEL_DATA)
        {
            // The default payload is 255, 255 and then the two bytes of ushort.MaxValue, so four
            // 0xFF bytes, the timeout the summary calls forever.
            List<byte> Data = new List<byte>
            {
                255,
                255
            };
            Data.AddRange(BitConverter.GetBytes(ushort.MaxValue));

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }

        internal VPCommand_OverridePixelDataRequest(IPAddress destination, bool Enable, OverridePixelDataMode Mode, ushort timeout, List<ushort> RGBData) : base(destination, VP_COMMAND_TYPES.CT_OVERRIDE_PIXEL_DATA)
        {
            List<byte> Data = new List<byte>
            {
                (byte)(Enable ? 1 : 0),
                (byte)Mode
            };
            Data.AddRange(BitConverter.GetBytes(timeout));
            // Each value adds two bytes in host byte order after the four-byte prefix, so three
            // values give 4 + 6 = 10 bytes and an empty list gives 4.
            foreach (var item in RGBData)
            {
                Data.AddRange(BitConverter.GetBytes(item));
            }

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
