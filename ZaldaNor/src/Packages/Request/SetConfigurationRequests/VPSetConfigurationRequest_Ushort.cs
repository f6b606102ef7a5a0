/*
 * Set-configuration value of a 16-bit number: Length is 2 and Data holds its bytes in host byte
 * order, so 0x0102 becomes 02 01 on a little-endian machine.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request.SetConfigurationRequests
{
    /// <summary>
    /// For reserved
    /// </summary>
    class VPSetConfigurationRequest_Ushort : VPSetConfigurationRequest
    {
        internal VPSetConfigurationRequest_Ushort(IPAddress destination, ushort value) : base(destination)
        {
            Length = sizeof(ushort);
            Data = BitConverter.GetBytes(value);
        }
    }
}
