/*
 * Serializes color calibration data into a set command. The first payload byte selects the
 * metadata or one of four boards, and the bytes after it are either the metadata fields or that
 * board's entries.
 */
using ZaldaNor.Models.Interfaces.Commands;
using ZaldaNor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldaNor.Packages.Request.CommandRequest
{
    class VPCommand_SetColorCalibrationData : VPCommandRequest
    {
        public enum ColorCalibrationSetType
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

        internal VPCommand_SetColorCalibrationData(IPAddress destination, ColorCalibrationSetType type, ColorCalibrationData data) : base(destination, VP_COMMAND_TYPES.CT_SET_COLORCALIBRATION_DATA)
        {
            List<byte> Data = new List<byte>
            {
                (byte)type
            };
            // Metadata adds year, month and day bytes, then Location through BitConverter, so the
            // width of Location depends on its type.
            if (type == ColorCalibrationSetType.MetaData)
            {
                Data.Add(data.MetaData.Year);
                Data.Add(data.MetaData.Month);
                Data.Add(data.MetaData.Day);
                Data.AddRange(BitConverter.GetBytes(data.MetaData.Location));
            }
            else
            {
                // Board1 reads ColorData index 0 and Board4 reads index 3. Each entry writes X, Y
                // and Z through BitConverter, then its temperature cast to one byte. A board with
                // no entries sends only the type byte.
                foreach(var item in data.ColorData[(byte)(type-1)])
                {
                    Data.AddRange(BitConverter.GetBytes(item.X));
                    Data.AddRange(BitConverter.GetBytes(item.Y));
                    Data.AddRange(BitConverter.GetBytes(item.Z));
                    Data.Add((byte)item.Temperature);
                }
            }
            
            this.Data = Data.ToArray();
            DataLength = (ushort)Data.Count;
        }
    }
}
