/*
 * Packs firmware binaries with JSON headers into a password-protected zip archive, reads such
 * archives back into a shared in-memory list, and picks from that list the package whose header
 * supports a given device. Creating and loading both stage files in one fixed folder under the
 * system temp path, and both empty it before and after use, so the two must not run at the same
 * time. LoadFirmwares clears the shared list and then loads each archive in turn, and GetFirmware
 * reads the list afterwards. A byte search finds the SOFTINF marker inside a binary, and
 * GetEmbeddedInfo reads a version and a note from fixed offsets after it.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZaldaNor.Models.Devices;
using ZaldaNor.Models.Devices.Legacy;
using ZaldaNor.Models.Firmwares;

namespace ZaldaNor.Helpers
{
    public static class FirmwareHandler
    {
        /// <summary>
        /// Input for one entry of CreateFirmwareFile: the header to serialize and the path of the
        /// binary to copy into the archive.
        /// </summary>
        public class CreateFirmwarePackage
        {
            public FirmwareHeader Header { get; set; } = new FirmwareHeader();
            public string BinaryPath { get; set; }
        }

        public class EmbeddedFirmwareInfo
        {
            /// <summary>
            /// Three version bytes taken after the marker, followed by a fourth byte that is always
            /// zero.
            /// </summary>
            public byte[] Version { get; set; }
            public string FirmwareNote { get; set; }
        }

        /// <summary>
        /// LoadFirmware inserts at index 0, so the package read last comes first, and GetFirmware's
        /// First returns it ahead of older entries that support the same device.
        /// </summary>
        public static List<FirmwarePack> Firmwares { get; private set; } = new List<FirmwarePack>();

        /// <summary>
        /// Returns null when the file can't be read, has no marker, or ends before the version
        /// bytes; the index error in that last case is caught here.
        /// </summary>
        public static EmbeddedFirmwareInfo GetEmbeddedInfo(string path)
        {
            try
            {
                var embeddedInfo = new EmbeddedFirmwareInfo();

                var fileBytes = File.ReadAllBytes(path);

                var offset = IndexOf(fileBytes, Encoding.ASCII.GetBytes("SOFTINF"), 0);
                if (offset == -1)
                    return null;

                // The version bytes are at marker +8 to +10, one byte past the end of the 7-byte
                // marker; a marker at 100 gives bytes 108, 109 and 110.
                embeddedInfo.Version = new byte[4] { fileBytes[offset + 8], fileBytes[offset + 9], fileBytes[offset + 10], 0};
                // The note is up to 1022 bytes starting 47 bytes past the marker; Take stops at
                // the end of the file, so a short tail gives a shorter note rather than an error.
                embeddedInfo.FirmwareNote = Encoding.ASCII.GetString(fileBytes.Skip(offset + 47).Take(1022).ToArray());
                // Keeps only the text before the first NUL, which drops the zero padding of the
                // fixed-size field.
                embeddedInfo.FirmwareNote = embeddedInfo.FirmwareNote.Split('\0')[0];

                return embeddedInfo;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each package becomes two files named by one new GUID: &lt;guid&gt;.Info holds the JSON
        /// header and &lt;guid&gt;.bin the raw binary. The whole staging folder is then zipped to
        /// Destination, and its files are deleted afterwards.
        /// </summary>
        public static void CreateFirmwareFile(List<CreateFirmwarePackage> firmwares, string Destination)
        {
            string tempPath = System.IO.Path.GetTempPath();
            string Path = System.IO.Path.Combine(tempPath, "SGMTMEP") + System.IO.Path.DirectorySeparatorChar;

            JsonSerializer serializer = new JsonSerializer();

            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            // Clearing leftovers keeps pairs from an earlier run out of this archive; a file that
            // can't be deleted is skipped, and it will then be zipped along with the new pairs.
            foreach (var file in Directory.GetFiles(Path))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception) { }
            }

            foreach (var obj in firmwares)
            {
                var pack = new FirmwarePack();
                var id = Guid.NewGuid();

                pack.Data = new FirmwareData();
                pack.Data.Data = new List<byte>();
                // A missing or unreadable BinaryPath throws here and leaves the staging folder
                // partly filled until the next run clears it.
                pack.Data.Data.AddRange(File.ReadAllBytes(obj.BinaryPath));
                var offset = IndexOf(pack.Data.Data.ToArray(), Encoding.ASCII.GetBytes("SOFTINF"), 0);
                pack.Header = obj.Header;

                using (var ser = new StreamWriter(Path + $"{id.ToString()}.Info"))
                using (JsonWriter writer = new JsonTextWriter(ser))
                {
                    serializer.Serialize(writer, pack.Header);
                }

                File.WriteAllBytes(Path + $"{id.ToString()}.bin", pack.Data.Data.ToArray());
            }

            // LoadFirmware sets the same password when reading, so the two values have to stay
            // equal or archives written here can't be extracted there.
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "ELVABEX Firmware";
                zip.AddDirectory(Path);
                zip.Save(Destination);
            }

            foreach (var file in Directory.GetFiles(Path))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Extracts one archive into the staging folder, turns each .Info/.bin pair into a
        /// FirmwarePack added to Firmwares, and then empties the folder. Any failure is logged and
        /// rethrown, wrapped with the archive path; packages added before the failure stay in the
        /// list.
        /// </summary>
        public static void LoadFirmware(string path)
        {
            string tempPath = System.IO.Path.GetTempPath();
            string Path = System.IO.Path.Combine(tempPath, "SGMTMEP") + System.IO.Path.DirectorySeparatorChar;

            try
            {
                if (!Directory.Exists(Path))
                {
                    Directory.CreateDirectory(Path);
                }
                else
                    foreach (var file in Directory.GetFiles(Path))
                    {
                        File.Delete(file);
                    }

                

                using (var file = ZipFile.Read(path))
                {
                    file.Password = "ELVABEX Firmware";

                    var baseFolder = System.IO.Path.GetFullPath(Path);
                    foreach (ZipEntry entry in file)
                    {
                        // Resolves where the entry would land; a name that climbs out, such as
                        // ..\x.bin, resolves outside baseFolder and stops the load at that entry.
                        var target = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFolder, entry.FileName));
                        // baseFolder ends with a separator, so the prefix test matches only paths
                        // inside it; the second test accepts the folder itself, written without
                        // its trailing backslash.
                        if (!target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(target, baseFolder.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException("Archive entry outside of extraction folder: " + entry.FileName);
                        }

                        entry.Extract(Path);
                    }
                }

                foreach (var file in Directory.GetFiles(Path))
                {
                    // This tests for a substring, not the extension, so any file whose name
                    // contains .Info is read as a header.
                    if (file.Contains(".Info"))
                    {
                        // The name up to its first dot is the GUID shared with the matching .bin
                        // file.
                        var name = System.IO.Path.GetFileName(file).Split('.').First();

                        FirmwarePack pack = new FirmwarePack();
                        pack.Data = new FirmwareData();

                        // A header named Header.Info is paired with Firmware.bin rather than
                        // Header.bin.
                        if (name.Equals("Header"))
                        {
                            pack.Data.Data = File.ReadAllBytes(Path + $"Firmware.bin").ToList();

                        }
                        else
                        {
                            pack.Data.Data = File.ReadAllBytes(Path + $"{name}.bin").ToList();
                        }

                        using (var reader = new StreamReader(Path + $"{ name}.Info"))
                        {
                            pack.Header = (FirmwareHeader)JsonConvert.DeserializeObject(reader.ReadToEnd(), typeof(FirmwareHeader));
                        }

                        Firmwares.Insert(0, pack);
                    }
                }

                foreach (var file in Directory.GetFiles(Path))
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new Exception("Error parsing firmware file " + path, e);
            }
        }

        /// <summary>
        /// Replaces the whole list; if one archive throws, the later paths are not loaded and the
        /// list keeps what was read up to that point.
        /// </summary>
        public static void LoadFirmwares(string[] paths)
        {
            Firmwares.Clear();

            foreach (var path in paths)
            {
                LoadFirmware(path);
            }

        }

        /// <summary>
        /// Returns the first package whose header lists the id chosen for this kind of device, or
        /// null when no package lists it.
        /// </summary>
        internal static FirmwarePack GetFirmware(VPDevice device)
        {
            // Plain legacy bootloader devices are matched by the fixed id 1.
            if (device is LegacyBootloaderDevice)
            {
                if (Firmwares.Any(c => c.Header.SupportedDevices.Contains(1)))
                    return Firmwares.First(c => c.Header.SupportedDevices.Contains(1));
            }
            else if(device is LegacyBootloaderV4Device)
            {
                // A V4 bootloader has no configured type until its configuration is fetched, so no
                // package is chosen before then.
                if (!(device as LegacyBootloaderV4Device).IsConfigurationFetched)
                    return null;

                // The type is read with .Value, so it must hold a value once the configuration has
                // been fetched.
                var dType = (device as LegacyBootloaderV4Device).BootloaderConfiguredType;

                if (Firmwares.Any(c => c.Header.SupportedDevices.Contains(dType.Value)))
                    return Firmwares.First(c => c.Header.SupportedDevices.Contains(dType.Value));  
            }
            else
            {
                // All other devices are matched by their own DeviceId.
                if (Firmwares.Any(c => c.Header.SupportedDevices.Contains(device.DeviceId)))
                    return Firmwares.First(c => c.Header.SupportedDevices.Contains(device.DeviceId));
            }

            return null;

          
        }

        /// <summary>
        /// Searches array from offset for pattern and returns the index where the first match
        /// starts, or -1. Tracing "ab" in "aab": i=0 matches a; at i=1, a is not b, so i steps back
        /// to 0 and the loop moves it to 1; i=1 matches a, i=2 matches b, and the result is 1.
        /// </summary>
        private static int IndexOf(byte[] array, byte[] pattern, int offset)
        {
            int nPatternNum = 0;

            for (int i = offset; i < array.Length; ++i)
            {
                if (array[i] == pattern[nPatternNum])
                {
                    ++nPatternNum;
                    Console.WriteLine("Pattern " + nPatternNum);
                }
                else
                {
                    // The match restarts at the byte after the one it began on.
                    i -= nPatternNum;
                    nPatternNum = 0;
                }

                if (pattern.Length == nPatternNum)
                {
                    // i is on the match's last byte, so stepping back pattern.Length - 1 gives its
                    // first; a 7-byte pattern ending at 106 started at 100.
                    return i - (pattern.Length - 1);
                }
            }

            return -1;
        }
    }
}
