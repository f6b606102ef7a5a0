/*
 * Describes a firmware image; defaults are empty text, a four-part version of zeros, no supported
 * devices and DateTime.MinValue as creation time.
 */
using System;
using System.Collections.Generic;

namespace ZaldaNor.Models.Firmwares
{
    public class FirmwareHeader
    {
        public string FirmwareNote { get; set; } = "";
        public int[] FirmwareVersion { get; set; } = new int[4];
        public List<UInt16> SupportedDevices { get; set; } = new List<ushort>();
        public string FirmwareName { get; set; } = "";
        public DateTime Created { get; set; } = DateTime.MinValue;
    }
}
