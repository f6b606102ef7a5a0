/*
 * Reads a two-byte bootloader version from the start of the reply, major byte first and minor byte
 * second; a reply shorter than two bytes throws IndexOutOfRangeException.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
   internal class VPCommandGetBootloaderVersionResponse : VPCommandResponse
    {
        internal byte Major = 0;
        internal byte Minor = 0;

        internal static VPCommandGetBootloaderVersionResponse FromBytes(byte[] v)
        {
            VPCommandGetBootloaderVersionResponse retVal = new VPCommandGetBootloaderVersionResponse();
            retVal.Major = v[0];
            retVal.Minor = v[1];
            // Only an exact 0.0 is remapped: for example, bytes 0,5 stay 0.5, while bytes 0,0
            // become 3.11.
            if (v[0] == 0 && v[1] == 0)
            {
                // If 0.0 is returned, Bootloader is pre 3.11 Because of Search Response
                retVal.Major = 3;
                retVal.Minor = 11;
            }
            return retVal;
        }
    }
}
