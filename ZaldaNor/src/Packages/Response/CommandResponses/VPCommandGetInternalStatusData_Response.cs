/*
 * Splits a status reply into 6-byte records, each a 16-bit identifier followed by a 4-byte float,
 * and collects them as (int, float) pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaNor.Packages.Response.CommandResponses
{
   internal class VPCommandGetInternalStatusData_Response : VPCommandResponse
    {
        public List<(int, float)> Entries = new List<(int, float)>();

        internal static VPCommandGetInternalStatusData_Response FromBytes(byte[] v)
        {
            VPCommandGetInternalStatusData_Response retVal = new VPCommandGetInternalStatusData_Response();
            // A leftover shorter than a full record is skipped; for example, 14 bytes yield 2
            // entries.
            for (int i = 0; i < (v.Count() / 6); i++)
            {
                retVal.Entries.Add((BitConverter.ToUInt16(v, i * 6), BitConverter.ToSingle(v, i * 6 + 2)));
            }
            return retVal;
        }
    }
}
