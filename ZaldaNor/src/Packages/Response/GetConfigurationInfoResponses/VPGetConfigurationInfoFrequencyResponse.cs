/*
 * Turns a frequency info reply into a list of 33-byte entries, each an index byte followed by a
 * 32-byte NUL-padded UTF-8 name. FrequencyConfiguration.FromBytes decodes one entry, and the
 * response's FromBytes walks the array in 33-byte steps to feed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationInfoResponses
{
    public class FrequencyConfiguration
    {
        public byte Index { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} - ({Index})";
        }

        public const int Length = 33;

        /// <summary>
        /// The name always spans bytes 1 to 32, and padding zeros are removed from the end only.
        /// </summary>
        internal static FrequencyConfiguration FromBytes(byte[] v)
        {
            return new FrequencyConfiguration()
            {
                Index = v[0],
                Name = Encoding.UTF8.GetString(v, 1, 32).TrimEnd('\0'),
            };
        }
    }

    internal class VPGetConfigurationInfoFrequencyResponse : VPGetConfigurationInfoResponse
    {
        internal List<FrequencyConfiguration> Configurations { get; set; }

        internal static VPGetConfigurationInfoFrequencyResponse FromBytes(byte[] v)
        {
            VPGetConfigurationInfoFrequencyResponse retVal = new VPGetConfigurationInfoFrequencyResponse();

            retVal.Configurations = new List<FrequencyConfiguration>();

            // Remainder bytes are ignored; for example, 100 bytes yield 3 entries.
            int amount = v.Count() / FrequencyConfiguration.Length;

            for (int i = 0; i < amount; i++)
            {
                retVal.Configurations.Add(FrequencyConfiguration.FromBytes(v.Skip(i * FrequencyConfiguration.Length).Take(FrequencyConfiguration.Length).ToArray()));
            }
            return retVal;
        }
    }
}
