/*
 * Defines the VPL model that reports 16 LEDs and otherwise relies entirely on VPLBase, built from
 * a search response.
 */
namespace ZaldaNor.Models.Devices.VPL
{
    public class VPL305 : VPLBase
    {
        public override int LedCount => 16;

        #region Ctor ------------------------------

        internal VPL305(Packages.Response.VPSearchResponse resp) : base(resp) { }

        #endregion
    }
}
