/*
 * Takes the mode index as the first reply byte; an empty array throws IndexOutOfRangeException.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationModeResponse : VPGetConfigurationResponse
    {
        public byte Index { get; set; }

        internal static VPGetConfigurationModeResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationModeResponse()
            {
                Index = v[0]
            };
        }
    }
}
