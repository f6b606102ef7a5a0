/*
 * Turns the first reply byte into the flip setting, with any nonzero byte meaning flipped; empty
 * input throws.
 */
namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationFlipResponse : VPGetConfigurationResponse
    {
        public bool Flip { get; set; }

        internal static VPGetConfigurationFlipResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationFlipResponse()
            {
                Flip = v[0] > 0
            };
        }
    }
}
