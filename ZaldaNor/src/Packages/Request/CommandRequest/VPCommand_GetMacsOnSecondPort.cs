/*
 * Builds a command request for the MAC addresses seen on the second port, with a one-byte payload
 * that selects the cache mode (0, 1 or 2).
 */
using ZaldaNor.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_GetMacsOnSecondPort : VPCommandRequest
    {
        public enum GetMacsOnSecondPort_CacheMode
        {
            /// <summary>
            /// cachedAddresses
            /// </summary>
            Cached = 0,
            GetSPT = 1,
            ClearAndGetSpt = 2
        }

        internal VPCommand_GetMacsOnSecondPort(IPAddress destination, GetMacsOnSecondPort_CacheMode cacheMode) : base(destination, VP_COMMAND_TYPES.CT_GET_MACS_ON_SECOUND_PORT)
        {
            List<byte> Data = new List<byte>();
            // The mode is cast to a byte, so the payload is one byte and DataLength is 1.
            Data.Add((byte)cacheMode);

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
