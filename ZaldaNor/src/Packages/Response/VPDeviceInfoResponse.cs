/*
 * Reads and writes a fixed 63-byte device-information record. The record holds the type id, a
 * 32-byte name, firmware and bootloader versions with their builds, a 20-byte serial and a sensor
 * count. FromBytes fills the properties from fixed offsets, and ToArray writes the header followed
 * by the same fields in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaNor.Helpers;

namespace ZaldaNor.Packages.Response
{
    internal class VPDeviceInfoResponse : VPResponsePackage
    {
        public UInt16 DeviceTypeId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// These two raw bytes are kept as an array. ToArray writes whatever length the array
        /// holds, so the array must stay two bytes long for the later fields to keep their offsets.
        /// </summary>
        public byte[] FirmwareVersion { get; set; }
        public UInt16 FirmwareVersionBuild { get; set; }
        public byte[] BootloaderVersion { get; set; }
        public UInt16 BootloaderBuild { get; set; }
        public string SerialNumber { get; set; }
        public byte SensorCount { get; set; }

        internal override byte[] ToArray()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(Header.ToArray());

            bytes.AddRange(BitConverter.GetBytes(DeviceTypeId));
            // Name and serial are written at the same fixed widths that FromBytes reads, 32 and 20
            // bytes, so the output matches the parsed layout.
            bytes.AddRange(Name.ToArray(32));
            bytes.AddRange(FirmwareVersion);
            bytes.AddRange(BitConverter.GetBytes(FirmwareVersionBuild));
            bytes.AddRange(BootloaderVersion);
            bytes.AddRange(BitConverter.GetBytes(BootloaderBuild));

            bytes.AddRange(SerialNumber.ToArray(20));
            bytes.Add(SensorCount);

            return bytes.ToArray();
        }

        internal static VPResponsePackage FromBytes(byte[] v)
        {
            // Layout: type (2), name (32), firmware (2), firmware build (2), bootloader (2),
            // bootloader build (2), serial (20), sensor count (1), which makes 63 bytes.
            if (v.Length < 63)
            {
                throw new Exceptions.PackageLengthException();
            }

            VPDeviceInfoResponse response = new VPDeviceInfoResponse();
            response.DeviceTypeId = BitConverter.ToUInt16(v, 0);
            // Only trailing NUL bytes are trimmed, so a NUL inside the name remains in the string.
            response.Name = System.Text.Encoding.UTF8.GetString(v, 2, 32).TrimEnd('\0');
            // Bytes 34 and 35 are copied out. Bytes 36 and 37 then hold the firmware build.
            response.FirmwareVersion = v.Skip(34).Take(2).ToArray();
            response.FirmwareVersionBuild = BitConverter.ToUInt16(v, 36);
            response.BootloaderVersion = v.Skip(38).Take(2).ToArray();
            response.BootloaderBuild = BitConverter.ToUInt16(v, 40);
            response.SerialNumber = System.Text.Encoding.UTF8.GetString(v, 42, 20).TrimEnd('\0');
            // Byte 62 is the last byte the record needs. Bytes past 63 are ignored.
            response.SensorCount = v[62];

            return response;
        }
    }
}
