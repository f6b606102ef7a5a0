/*
 * Decodes a pixel override reply: bytes 0 and 1 become flags that are true only when they equal
 * exactly 1, and bytes 2 and 3 form the 16-bit timeout.
 */
using System;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandOverridePixelDataResponse : VPCommandResponse
    {
        internal bool Enable = false;
        internal bool UseCalibration = false;
        internal UInt16 Timeout;

        internal static VPCommandOverridePixelDataResponse FromBytes(byte[] v)
        {
            VPCommandOverridePixelDataResponse retVal = new VPCommandOverridePixelDataResponse();
            // A byte value of 2 or 255 reads as false here, not true.
            retVal.Enable = (v[0] == 1 ? true : false);
            retVal.UseCalibration = (v[1] == 1 ? true : false);
            retVal.Timeout = BitConverter.ToUInt16(v, 2);
            return retVal;
        }
    }
}
