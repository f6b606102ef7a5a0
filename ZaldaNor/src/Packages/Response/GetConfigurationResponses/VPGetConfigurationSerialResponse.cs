/*
 * Reads the serial as ASCII text over the entire reply and removes NUL bytes from the end only;
 * bytes above 0x7F decode as '?'.
 */
using System;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationSerialResponse : VPGetConfigurationResponse
    {
        public string Serial { get; set; }

        internal static VPGetConfigurationSerialResponse FromBytes(byte[] v)
        {
            VPGetConfigurationSerialResponse retVal = new VPGetConfigurationSerialResponse();
            retVal.Serial = Encoding.ASCII.GetString(v, 0, v.Count()).TrimEnd('\0');
            return retVal;
        }
    }
}
