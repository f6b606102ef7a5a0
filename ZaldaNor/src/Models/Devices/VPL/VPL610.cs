/*
 * Defines the VPL model that reports 32 LEDs and otherwise relies entirely on VPLBase, built from
 * a search response.
 */
namespace ZaldaNor.Models.Devices.VPL
{
    public class VPL610 : VPLBase
    {
        public override int LedCount => 32;

        #region Ctor ------------------------------

        internal VPL610(Packages.Response.VPSearchResponse resp) : base(resp) { }

        #endregion
    }
}
