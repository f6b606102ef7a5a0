/*
 * Reads the VLED setting as the raw first reply byte; an empty reply throws.
 */
namespace ZaldaNor.Packages.Response.GetConfigurationResponses
{
   internal class VPGetConfigurationVLedResponse : VPGetConfigurationResponse
    {
        public byte VLED { get; set; }

        internal static VPGetConfigurationVLedResponse FromBytes(byte[] v)
        {
            return new VPGetConfigurationVLedResponse()
            {
                VLED = v[0]
            };
        }
    }
}
