/*
 * Parses a sensor-value reply as a run of 13-byte records, each a one-byte sensor id followed by
 * current, minimum and maximum floats. FromBytes slices the payload into whole records and parses
 * each one. ToArray writes the header and then every record back in the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaNor.Helpers;

namespace ZaldaNor.Packages.Response
{
    internal class VPSensorValueResponse : VPResponsePackage
    {
        internal class SensorValue
        {
            /// <summary>
            /// One byte of id followed by three four-byte floats: 1 + 4 + 4 + 4 = 13.
            /// </summary>
            internal const int Length = 13;
            internal byte SensorId { get; set; }
            /// <summary>
            /// The three floats are single-precision, read and written in the machine's byte order
            /// by BitConverter.
            /// </summary>
            internal float CurrentValue { get; set; }
            internal float MinValue { get; set; }
            internal float MaxValue { get; set; }
            /// <summary>
            /// Expects at least 13 bytes; a shorter array makes BitConverter throw.
            /// </summary>
            internal static SensorValue FromBytes(byte[] v)
            {
                return new SensorValue()
                {
                    SensorId = v[0],
                    CurrentValue = BitConverter.ToSingle(v, 1),
                    MinValue = BitConverter.ToSingle(v, 5),
                    MaxValue = BitConverter.ToSingle(v, 9)
                };
            }

            /// <summary>
            /// Writes exactly Length bytes in the order FromBytes reads them, so a record
            /// round-trips.
            /// </summary>
            internal byte[] ToArray()
            {
                List<byte> bytes = new List<byte>();
                bytes.Add(SensorId);
                bytes.AddRange(BitConverter.GetBytes(CurrentValue));
                bytes.AddRange(BitConverter.GetBytes(MinValue));
                bytes.AddRange(BitConverter.GetBytes(MaxValue));

                return bytes.ToArray();
            }
        }

        /// <summary>
        /// FromBytes always sets this, possibly to an empty list. ToArray needs it non-null.
        /// </summary>
        internal List<SensorValue> SensorValues { get; set; }

        internal override byte[] ToArray()
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(Header.ToArray());

            foreach (var sensorValue in SensorValues)
            {
                bytes.AddRange(sensorValue.ToArray());
            }
            return bytes.ToArray();
        }

        internal static VPSensorValueResponse FromBytes(byte[] v)
        {
            // Integer division drops a trailing partial record. Example: 30 bytes give 2 sensors
            // and 4 bytes are ignored; fewer than 13 bytes give an empty list.
            int count = v.Count() / SensorValue.Length;
            VPSensorValueResponse response = new VPSensorValueResponse();
            response.SensorValues = new List<SensorValue>();

            for (int i = 0; i < count; i++)
            {
                // Record i covers bytes i*13 up to i*13+12. For example, i = 1 takes bytes 13 to
                // 25, and each sub-array is exactly 13 bytes long.
                response.SensorValues.Add(
                    SensorValue.FromBytes(v.Skip(i * SensorValue.Length).Take(SensorValue.Length).ToArray()));
            }

            return response;
        }
    }
}
