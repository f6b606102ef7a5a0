/*
 * Wraps the whole reply as an IPAddress, so its length decides the family: 4 bytes give IPv4, 16
 * bytes give IPv6, and other lengths throw.
 */
using System.Net;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationIPAddressResponse : VPGetConfigurationResponse
    {
        public IPAddress IpAddress { get; set; }

        internal static VPGetConfigurationIPAddressResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationIPAddressResponse()
            {
                IpAddress = new IPAddress(v)
            };
        }
    }
}
