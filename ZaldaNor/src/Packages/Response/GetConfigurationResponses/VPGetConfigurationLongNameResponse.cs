/*
 * Decodes the whole reply as an ASCII long name and strips trailing NUL padding; for example,
 * "Stage" followed by three zero bytes yields Stage. An empty reply gives an empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationLongNameResponse : VPGetConfigurationResponse
    {
        public string LongName { get; set; }

        internal static VPGetConfigurationLongNameResponse FromBytes(byte[] v)
        {
            VPGetConfigurationLongNameResponse retVal = new VPGetConfigurationLongNameResponse();
            retVal.LongName = Encoding.ASCII.GetString(v, 0, v.Count()).TrimEnd('\0');
            return retVal;
        }
    }
}
