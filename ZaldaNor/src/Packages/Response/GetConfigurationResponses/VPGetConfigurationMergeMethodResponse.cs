/*
 * Reads the merge method index from the first reply byte; extra bytes are ignored, and an empty
 * reply throws.
 */
using System;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationMergeMethodResponse : VPGetConfigurationResponse
    {
        public byte Index { get; set; }

        internal static VPGetConfigurationMergeMethodResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationMergeMethodResponse()
            {
                Index = v[0]
            };
        }
    }
}
