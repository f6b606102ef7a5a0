/*
 * A VPLBase variant built from a search response that always reports 64 LEDs.
 */
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Models.Devices.VPL
{
  internal class VPLRnd:VPLBase
  {
    public override int LedCount
    {
      get
      {
        return 64;
      }
    }

    public VPLRnd(VPSearchResponse resp): base(resp)
    {
    }
  }
}
