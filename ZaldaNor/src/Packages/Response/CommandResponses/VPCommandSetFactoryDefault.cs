/*
 * Creates an empty factory-default reply object; FromBytes ignores its byte array, so any payload
 * is accepted.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    internal class VPCommandSetFactoryDefault : VPCommandResponse
    {
        internal static VPCommandSetFactoryDefault FromBytes(byte[] v)
        {
            VPCommandSetFactoryDefault retVal = new VPCommandSetFactoryDefault();
            return retVal;
        }
    }
}
