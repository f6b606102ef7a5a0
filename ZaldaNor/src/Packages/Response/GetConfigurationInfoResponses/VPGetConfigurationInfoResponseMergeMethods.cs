/*
 * Parses a merge-method info reply made of 33-byte records, each an index byte and a 32-byte UTF-8
 * name with NUL padding. The response's FromBytes steps through the array one record at a time
 * with Skip and Take, and MergeMethodConfiguration.FromBytes decodes each slice; ToString formats
 * entries as name and index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationInfoResponses
{
    public class MergeMethodConfiguration
    {
        public byte Index { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} - ({Index})";
        }

        public const int Length = 33;

        internal static MergeMethodConfiguration FromBytes(byte[] v)
        {
            return new MergeMethodConfiguration()
            {
                Index = v[0],
                Name = Encoding.UTF8.GetString(v, 1, 32).TrimEnd('\0'),
            };
        }
    }

    internal class VPGetConfigurationInfoResponseMergeMethods : VPGetConfigurationInfoResponse
    {
        internal List<MergeMethodConfiguration> Configurations { get; set; }

        internal static VPGetConfigurationInfoResponseMergeMethods FromBytes(byte[] v)
        {
            VPGetConfigurationInfoResponseMergeMethods retVal = new VPGetConfigurationInfoResponseMergeMethods();

            retVal.Configurations = new List<MergeMethodConfiguration>();

            // A partial final record is discarded; 40 bytes, for example, produce a single entry.
            int amount = v.Count() / MergeMethodConfiguration.Length;

            for (int i = 0; i < amount; i++)
            {
                retVal.Configurations.Add(MergeMethodConfiguration.FromBytes(v.Skip(i * MergeMethodConfiguration.Length).Take(MergeMethodConfiguration.Length).ToArray()));
            }
            return retVal;
        }
    }
}
