/*
 * Builds a relay-state command whose single payload byte is 1 to power the mains relay on and 0
 * otherwise, so DataLength is 1.
 */
using ZaldaNor.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_SetRelayState : VPCommandRequest
    {
        internal VPCommand_SetRelayState(IPAddress destination, bool PowerOnMainsRelay) : base(destination, VP_COMMAND_TYPES.CT_SET_RELAY_STATE)
        {
            List<byte> data = new List<byte>();

            data.Add(PowerOnMainsRelay?(byte)0x01:(byte)0x00);
            Data = data.ToArray();
            DataLength = (ushort)Data.Length;
        }
    }
}
