/*
 * Builds a factory-default command with no payload; the base constructor sets empty Data and
 * DataLength 0.
 */
using ZaldaNor.Models;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_SetFactoryDefault : VPCommandRequest
    {
        internal VPCommand_SetFactoryDefault(IPAddress destination) : base(destination, VP_COMMAND_TYPES.CT_SET_FACTORY_DEFAULT)
        {

        }
    }
}
