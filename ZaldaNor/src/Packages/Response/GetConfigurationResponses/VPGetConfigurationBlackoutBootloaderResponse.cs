/*
 * Reads the first reply byte as a blackout-bootloader flag, with any nonzero value meaning true;
 * an empty reply throws.
 */
namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VpGetConfigurationBlackoutBootloaderResponse : VPGetConfigurationResponse
    {
        public bool BlackoutBootloader { get; set; }

        internal static VpGetConfigurationBlackoutBootloaderResponse FromBytes(byte[] v)
        {
            return new VpGetConfigurationBlackoutBootloaderResponse()
            {
                BlackoutBootloader = v[0] > 0
            };
        }
    }
}
