/*
 * Creates an empty force-boot reply object; FromBytes ignores the byte array it is given, whatever
 * its length.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandForceBootResponse : VPCommandResponse
    {
        internal static VPCommandForceBootResponse FromBytes(byte[] v)
        {
            VPCommandForceBootResponse retVal = new VPCommandForceBootResponse();
            return retVal;
        }
    }
}
