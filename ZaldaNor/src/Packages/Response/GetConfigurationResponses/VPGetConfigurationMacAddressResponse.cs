/*
 * Wraps the reply bytes directly in a PhysicalAddress in their original order; the array length
 * sets the address length, and this code checks no size.
 */
using System.Net.NetworkInformation;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationMacAddressResponse : VPGetConfigurationResponse
    {
        public PhysicalAddress MacAddress { get; set; }

        internal static VPGetConfigurationMacAddressResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationMacAddressResponse()
            {
                MacAddress = new PhysicalAddress(v)
            };
        }
    }
}
