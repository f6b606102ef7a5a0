/*
 * Pairs a firmware header with its data; both fields are null until assigned.
 */
using System.IO.Compression;

namespace ZaldaNor.Models.Firmwares
{
    public class FirmwarePack
    {
        public FirmwareHeader Header;
        public FirmwareData Data;
    }
}
