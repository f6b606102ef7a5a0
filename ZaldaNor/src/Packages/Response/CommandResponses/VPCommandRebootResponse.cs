/*
 * Represents a reboot command reply with no fields; FromBytes ignores its input and ToArray throws
 * NotSupportedException.
 */
using System;
using ZaldaNor.Models;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    class VPCommandRebootResponse : VPCommandResponse
    {
        internal static VPCommandRebootResponse FromBytes(byte[] v)
        {
            VPCommandRebootResponse p = new VPCommandRebootResponse();

            return p;
        }

        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }
    }
}
