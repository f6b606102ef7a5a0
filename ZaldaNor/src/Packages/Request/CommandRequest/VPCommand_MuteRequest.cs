/*
 * Builds a mute command whose payload is the 16-bit mute token followed by the mute byte, three
 * bytes in all.
 */
using ZaldaNor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_MuteRequest : VPCommandRequest
    {
        internal VPCommand_MuteRequest(IPAddress destination, byte mute, ushort muteToken) : base(destination, VP_COMMAND_TYPES.CT_MUTE) {
            List<byte> Data = new List<byte>();
            // The token bytes come from BitConverter in host byte order and come before the mute
            // byte.
            Data.AddRange(BitConverter.GetBytes(muteToken));
            Data.Add(mute);

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
