/*
 * Takes the color calibration mode index from the first reply byte and ignores any further bytes;
 * an empty array throws IndexOutOfRangeException.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationColorCalibrationModeResponse : VPGetConfigurationResponse
    {
        public byte Index { get; set; }

        internal static VPGetConfigurationColorCalibrationModeResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationColorCalibrationModeResponse()
            {
                Index = v[0]
            };
        }
    }
}
