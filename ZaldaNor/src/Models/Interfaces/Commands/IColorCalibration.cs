/*
 * Color calibration data: a metadata record with a date stored as three bytes and a location
 * number, plus nested lists of sets, each holding X, Y and Z values and a temperature.
 */
using System.Collections.Generic;
using ZaldaNor.Packages.Response.CommandResponses;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public class ColorCalibrationData
    {
        public ColorCalibrationMeta MetaData { get; set; }
        /// <summary>
        /// Neither level of nesting has a fixed length here.
        /// </summary>
        public List<List<ColorCalibrationSet>> ColorData { get; set; }
    }

    public class ColorCalibrationSet
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float Temperature { get; set; }
    }

    public class ColorCalibrationMeta
    {
        public byte Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public ushort Location { get; set; }
    }
}
