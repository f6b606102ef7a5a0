/*
 * Decodes a mute reply with a 16-bit token in bytes 0 and 1 and the mute byte at index 2, so the
 * reply needs at least three bytes.
 */
using System;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandMuteResponse : VPCommandResponse
    {
        internal byte Mute = 0;
        internal ushort MuteToken = 0;

        internal static VPCommandMuteResponse FromBytes(byte[] v)
        {
            VPCommandMuteResponse retVal = new VPCommandMuteResponse();
            retVal.MuteToken = BitConverter.ToUInt16(v, 0);
            retVal.Mute = v[2];
            return retVal;
        }
    }
}
