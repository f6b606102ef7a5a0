/*
 * Splits a configuration-info reply into fixed 33-byte records, each an index byte followed by a
 * 32-byte UTF-8 name padded with NUL characters. The list type cuts each record out with Skip and
 * Take and passes it to ColorCalibrationConfiguration.FromBytes. ToString shows each entry as its
 * name followed by its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationInfoResponses
{
    public class ColorCalibrationConfiguration
    {
        public byte Index { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} - ({Index})";
        }

        public const int Length = 33;

        internal static ColorCalibrationConfiguration FromBytes(byte[] v)
        {
            // Trailing NULs are trimmed, so a name "Warm" followed by 28 zero bytes reads as Warm.
            return new ColorCalibrationConfiguration()
            {
                Index = v[0],
                Name = Encoding.UTF8.GetString(v, 1, 32).TrimEnd('\0'),
            };
        }
    }

    internal class VPGetConfigurationInfoColorCalibrationModeResponse : VPGetConfigurationInfoResponse
    {
        internal List<ColorCalibrationConfiguration> Configurations { get; set; }

        internal static VPGetConfigurationInfoColorCalibrationModeResponse FromBytes(byte[] v)
        {
            VPGetConfigurationInfoColorCalibrationModeResponse retVal = new VPGetConfigurationInfoColorCalibrationModeResponse();

            retVal.Configurations = new List<ColorCalibrationConfiguration>();

            // Incomplete trailing records are dropped; for example, 70 bytes give 2 entries, and
            // the last 4 bytes are ignored.
            int amount = v.Count() / ColorCalibrationConfiguration.Length;

            for (int i = 0; i < amount; i++)
            {
                retVal.Configurations.Add(ColorCalibrationConfiguration.FromBytes(v.Skip(i * ColorCalibrationConfiguration.Length).Take(ColorCalibrationConfiguration.Length).ToArray()));
            }
            return retVal;
        }
    }
}
