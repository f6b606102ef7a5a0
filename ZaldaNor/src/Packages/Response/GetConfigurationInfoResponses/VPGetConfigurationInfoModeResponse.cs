/*
 * Decodes a mode info reply into 35-byte records: an index byte, a 16-bit footprint in bytes 1 and
 * 2 in host byte order, and a 32-byte UTF-8 name starting at byte 3. The response's FromBytes
 * slices the array into these records and hands each one to ModeConfiguration.FromBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationInfoResponses
{
    public class ModeConfiguration
    {
        public byte Index { get; set; }
        public UInt16 Footprint { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} - ({Index})";
        }

        /// <summary>
        /// 35 is 1 index byte plus 2 footprint bytes plus 32 name bytes, and it must match the
        /// offsets that FromBytes reads.
        /// </summary>
        public const int Length = 35;

        internal static ModeConfiguration FromBytes(byte[] v)
        {
            return new ModeConfiguration()
            {
                Index = v[0],
                Footprint = BitConverter.ToUInt16(v, 1),
                Name = Encoding.UTF8.GetString(v, 3, 32).TrimEnd('\0'),
            };
        }
    }

    internal class VPGetConfigurationInfoModeResponse : VPGetConfigurationInfoResponse
    {
        internal List<ModeConfiguration> Configurations { get; set; }

        internal static VPGetConfigurationInfoModeResponse FromBytes(byte[] v)
        {
            VPGetConfigurationInfoModeResponse retVal = new VPGetConfigurationInfoModeResponse();

            retVal.Configurations = new List<ModeConfiguration>();

            // For example, 105 bytes give exactly 3 records, while 104 bytes give only 2.
            int amount = v.Count() / ModeConfiguration.Length;

            for (int i = 0; i < amount; i++)
            {
                retVal.Configurations.Add(ModeConfiguration.FromBytes(v.Skip(i * ModeConfiguration.Length).Take(ModeConfiguration.Length).ToArray()));
            }
            return retVal;
        }
    }
}
