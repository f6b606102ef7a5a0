/*
 * Maps the first reply byte to a save status. Only the value 1 gives OK; every other value, such
 * as 0, 2 or 255, is reported as ERROR.
 */
namespace ZaldaNor.Packages.Response.CommandResponses
{
    class VPCommandSaveModifiedIPResponse : VPCommandResponse
    {
        public enum Status
        {
            ERROR = 0x00,
            OK = 0x01
        };
      
        public Status IPSaved { get; set; }

        internal static VPCommandSaveModifiedIPResponse FromBytes(byte[] v)
        {
            VPCommandSaveModifiedIPResponse retVal = new VPCommandSaveModifiedIPResponse();
            retVal.IPSaved = (v[0] == 1 ? Status.OK : Status.ERROR);
            return retVal;
        }
    }
}
