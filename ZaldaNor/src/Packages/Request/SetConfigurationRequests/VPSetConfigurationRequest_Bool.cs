/*
 * Set-configuration value of one byte, 1 for true and 0 for false, with Length 1;
 * CreateBoolRequest sets the configuration type.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System.Net;

namespace ZaldaNor.Packages.Request.SetConfigurationRequests
{
    class VPSetConfigurationRequest_Bool : VPSetConfigurationRequest
    {
        internal VPSetConfigurationRequest_Bool(IPAddress destination, bool value) : base(destination)
        {
            Length = 1;
            Data = new byte[] { (byte)(value ? 1 : 0) };
        }
    }
}
