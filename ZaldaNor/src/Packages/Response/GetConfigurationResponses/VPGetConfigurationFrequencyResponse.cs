/*
 * Reads the frequency index from the first reply byte; further bytes are ignored, and an empty
 * reply throws.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
    internal class VPGetConfigurationFrequencyResponse : VPGetConfigurationResponse
    {
        public byte Index { get; set; }

        internal static VPGetConfigurationFrequencyResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationFrequencyResponse()
            {
                Index = v[0]
            };
        }
    }
}
