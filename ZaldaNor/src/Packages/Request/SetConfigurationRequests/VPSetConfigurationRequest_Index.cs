/*
 * Set-configuration value holding one index byte with Length 1; CreateIndexRequest supplies the
 * configuration type.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System.Net;

namespace ZaldaNor.Packages.Request.SetConfigurationRequests
{
    class VPSetConfigurationRequest_Index : VPSetConfigurationRequest
    {
        internal VPSetConfigurationRequest_Index(IPAddress destination, byte index) : base(destination)
        {
            Length = 1;
            Data = new byte[] { index };
        }
    }
}
