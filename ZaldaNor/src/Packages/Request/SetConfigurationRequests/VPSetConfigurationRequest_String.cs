/*
 * Set-configuration value whose Length is the string's character count and whose Data is the ASCII
 * encoding of the string.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request.SetConfigurationRequests
{
    class VPSetConfigurationRequest_String : VPSetConfigurationRequest
    {
        internal VPSetConfigurationRequest_String(IPAddress destination, string setString) : base(destination)
        {
            Length = (ushort)setString.Length;
            Data = Encoding.ASCII.GetBytes(setString);
        }
    }
}
