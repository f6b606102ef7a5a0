/*
 * Cuts a device-type info reply into 33-byte records, one index byte and a 32-byte UTF-8 name
 * each. VPGetConfigurationInfoDeviceTypeResponse slices the records with Skip and Take, and
 * DeviceTypeConfiguration.FromBytes decodes each one and trims its NUL padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldaNor.Packages.Response.GetConfigurationInfoResponses
{
    public class DeviceTypeConfiguration
    {
        public byte Index { get; set; }
        public string Name { get; set; }

        public const int Length = 33;

        public override string ToString()
        {
            return $"{Name} - ({Index})";
        }

        /// <summary>
        /// Expects at least 33 bytes; a shorter slice makes GetString throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static DeviceTypeConfiguration FromBytes(byte[] v)
        {
            return new DeviceTypeConfiguration()
            {
                Index = v[0],
                Name = Encoding.UTF8.GetString(v, 1, 32).TrimEnd('\0'),
            };
        }
    }

    internal class VPGetConfigurationInfoDeviceTypeResponse : VPGetConfigurationInfoResponse
    {
        internal List<DeviceTypeConfiguration> Configurations { get; set; }

        internal static VPGetConfigurationInfoDeviceTypeResponse FromBytes(byte[] v)
        {
            VPGetConfigurationInfoDeviceTypeResponse retVal = new VPGetConfigurationInfoDeviceTypeResponse();

            retVal.Configurations = new List<DeviceTypeConfiguration>();

            // Only whole records count: 66 bytes give 2 entries, and 65 bytes give 1.
            int amount = v.Count() / DeviceTypeConfiguration.Length;

            for (int i = 0; i < amount; i++)
            {
                retVal.Configurations.Add(DeviceTypeConfiguration.FromBytes(v.Skip(i * DeviceTypeConfiguration.Length).Take(DeviceTypeConfiguration.Length).ToArray()));
            }
            return retVal;
        }
    }
}
