/*
 * Parses a fixed 50-byte sensor description. The fields are read in order: the sensor id, its
 * type, a 32-byte name, and four single-precision limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZaldaNor.Helpers;

namespace ZaldaNor.Packages.Response
{
    internal class VPSensorInfoResponse : VPResponsePackage
    {
        public byte SensorId { get; set; }
        public VP_SENSOR_TYPE Type { get; set; }
        public string Name { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float MinNormal { get; set; }
        public float MaxNormal { get; set; }

        internal override byte[] ToArray()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Header.ToArray());

            return bytes.ToArray();
        }

        internal static VPSensorInfoResponse FromBytes(byte[] v)
        {
            // 50 = 1 id byte + 1 type byte + 32 name bytes + 4 × 4 float bytes; any bytes past
            // offset 49 are ignored.
            if (v.Length < 50)
            {
                throw new Exceptions.PackageLengthException();
            }

            VPSensorInfoResponse response = new VPSensorInfoResponse();

            response.SensorId = v[0];
            response.Type = (VP_SENSOR_TYPE)v[1];
            // Bytes 2 to 33 are decoded as UTF-8 and trailing NUL padding is trimmed, so "T1"
            // followed by 30 zero bytes comes back as "T1".
            response.Name = System.Text.Encoding.UTF8.GetString(v, 2, 32).TrimEnd('\0');
            // Each limit is four bytes read in machine byte order, at offsets 34, 38, 42 and 46.
            response.MinValue = BitConverter.ToSingle(v, 34);
            response.MaxValue = BitConverter.ToSingle(v, 38);
            response.MinNormal = BitConverter.ToSingle(v, 42);
            response.MaxNormal = BitConverter.ToSingle(v, 46);
            return response;
        }
    }
}
