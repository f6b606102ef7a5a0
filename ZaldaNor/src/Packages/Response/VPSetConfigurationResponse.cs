/*
 * Holds one configuration status for each reply byte. FromBytes casts every payload byte to the
 * status enum in order, and ToArray writes the header followed by those statuses back as single
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaNor.Packages.Response
{
   internal class VPSetConfigurationResponse : VPResponsePackage
    {
        internal List<VP_CONFIGURATION_RESPONSE_STATUS> ResponseStatus { get; set; }

        internal static VPSetConfigurationResponse FromBytes(byte[] v)
        {

            VPSetConfigurationResponse retVal = new VPSetConfigurationResponse();
            retVal.ResponseStatus = new List<VP_CONFIGURATION_RESPONSE_STATUS>();
            var count = v.Count();
            for (int i = 0; i < count; i++)
            {
                // Each status keeps its byte's position: three bytes give three entries, and an
                // empty payload gives an empty list.
                retVal.ResponseStatus.Add((VP_CONFIGURATION_RESPONSE_STATUS)v[i]);
            }

            return retVal;
        }

        internal override byte[] ToArray()
        {
            List<byte> returnValue = new List<byte>();
            returnValue.AddRange(Header.ToArray());

            // ResponseStatus must be set before this runs; FromBytes always sets it.
            foreach (var retVal in ResponseStatus)
            {
                returnValue.Add((byte)retVal);
            }

            return returnValue.ToArray();
        }
    }
}
