/*
 * Returns an empty reply object for the flash CRC-size store command; the byte array passed in is
 * never read.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandStoreFlashCRCSizeResponse : VPCommandResponse
    {
        internal static VPCommandStoreFlashCRCSizeResponse FromBytes(byte[] v)
        {
            VPCommandStoreFlashCRCSizeResponse retVal = new VPCommandStoreFlashCRCSizeResponse();
            return retVal;
        }
    }
}
