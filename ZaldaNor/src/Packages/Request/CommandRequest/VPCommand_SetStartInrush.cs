/*
 * Builds a start-inrush-test command; the base constructor leaves Data empty and DataLength 0.
 */
using ZaldaNor.Models;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_SetStartInrush : VPCommandRequest
    {
        internal VPCommand_SetStartInrush(IPAddress destination, byte PowerRelayOffTime) : base(destination, VP_COMMAND_TYPES.CT_SET_START_INRUSH_TEST)
        {
            
        }
    }
}
