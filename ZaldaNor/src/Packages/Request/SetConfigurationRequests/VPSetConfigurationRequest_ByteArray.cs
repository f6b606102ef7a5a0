/*
 * Set-configuration value that sends the given array unchanged, with Length set to its element
 * count cast to ushort.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System.Net;
using System.Linq;

namespace ZaldaNor.Packages.Request.SetConfigurationRequests
{
    class VPSetConfigurationRequest_ByteArray : VPSetConfigurationRequest
    {
        internal VPSetConfigurationRequest_ByteArray(IPAddress destination, byte[] data) : base(destination)
        {
            Length = (ushort)data.Count();
            Data = data;
        }
    }
}
