/*
 * Defines the VPL model that reports 64 LEDs and otherwise relies entirely on VPLBase, built from
 * a search response.
 */
namespace ZaldaNor.Models.Devices.VPL
{
    public class VPL1220 : VPLBase
    {
        public override int LedCount => 64;

        #region Ctor ------------------------------

        internal VPL1220(Packages.Response.VPSearchResponse resp) : base(resp) { }

        #endregion
    }
}
