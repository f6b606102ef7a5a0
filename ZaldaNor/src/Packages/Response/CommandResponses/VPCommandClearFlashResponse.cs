/*
 * Builds a reply object that carries no data; FromBytes never reads its byte array, so any input
 * is accepted.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandClearFlashResponse : VPCommandResponse
    {
        internal static VPCommandClearFlashResponse FromBytes(byte[] v)
        {
            VPCommandClearFlashResponse retVal = new VPCommandClearFlashResponse();
            return retVal;
        }
    }
}
