/*
 * Reads a relay reply's first byte as success only when it is exactly 0x01; an empty array throws.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
   internal class VPCommandSetRelayStateResponse : VPCommandResponse
    {
        public bool Success { get; set; }

        internal static VPCommandSetRelayStateResponse FromBytes(byte[] v)
        {
            VPCommandSetRelayStateResponse retVal = new VPCommandSetRelayStateResponse();
            retVal.Success = (v[0] == 0x01 ? true : false);
            return retVal;
        }
    }
}
