using ZaldaNor.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    /// <summary>
    /// Payload is a single byte that selects the metadata or one board's calibration block.
    /// </summary>
    class VPCommand_GetColorCalibrationData : VPCommandRequest
    {
        public enum ColorCalibrationGetType
        {
            /// <summary>
            /// byte:[0]    Y - 2
            /// byte:[1]    M - 2
            /// byte:[2]    D - 2
            /// byte:[3-4]  Location
            /// </summary>
            MetaData = 0,
            /// <summary>
            /// byte: [0+5*x]   temp
            /// byte: [1+5*x-2] x
            /// byte: [3+5*x-4] y
            /// byte: [5+5*x-6] z
            /// </summary>
            Board1 = 1,
            Board2 = 2,
            Board3 = 3,
            Board4 = 4,
        }

        /// <summary>
        /// The base constructor first sets empty data; it is replaced here.
        /// </summary>
        internal VPCommand_GetColorCalibrationData(IPAddress destination, ColorCalibrationGetType type) : base(destination, VP_COMMAND_TYPES.CT_GET_COLORCALIBRATION_DATA)
        {
            List<byte> Data = new List<byte>();
            Data.Add((byte)type);

            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
