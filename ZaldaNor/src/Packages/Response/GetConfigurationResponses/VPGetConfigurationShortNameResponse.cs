/*
 * Decodes the whole reply as an ASCII short name and trims trailing NULs, so a zero-padded
 * fixed-size field reads as just its text; empty input gives "".
 */
using System;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationShortNameResponse : VPGetConfigurationResponse
    {
        public string ShortName { get; set; }

        internal static VPGetConfigurationShortNameResponse FromBytes(byte[] v)
        {
            VPGetConfigurationShortNameResponse retVal = new VPGetConfigurationShortNameResponse();
            retVal.ShortName = Encoding.ASCII.GetString(v, 0, v.Count()).TrimEnd('\0');
            return retVal;
        }
    }
}
