/*
 * Decodes a two-byte set-calibration reply: the first byte is cast to the request's set-type enum
 * and the second byte gives the result.
 */
using System;
using ZaldaNor.Packages.Request.CommandRequest;

namespace ZaldaNor.Packages.Response.CommandResponses
{
   internal class VPCommandSetColorCalibrationDataResponse : VPCommandResponse
    {
        public VPCommand_SetColorCalibrationData.ColorCalibrationSetType Type { get; set; }
        public bool Result { get; set; }

        internal static VPCommandSetColorCalibrationDataResponse FromBytes(byte[] v)
        {
            // Any nonzero second byte counts as success; for example, 0x02 gives true and only
            // 0x00 gives false.
            VPCommandSetColorCalibrationDataResponse retVal = new VPCommandSetColorCalibrationDataResponse()
            {
                Type = (VPCommand_SetColorCalibrationData.ColorCalibrationSetType)v[0],
                Result = v[1] > 0
            };
            return retVal;
        }
    }
}
