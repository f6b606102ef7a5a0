using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Request sensor data. Can be used to request live measurments.
    /// </summary>
    class VPSensorValueRequest : VPRequestPackage
    {
        /// <summary>
        /// (Max 255) Each byte represent one sensor/channel. See [Sensor Configuration]
        /// </summary>
        List<byte> SensorIds { get; set; }

        /// <summary>
        /// Initialize Sensor Infomation Request
        /// </summary>
        /// <param name="destination">Destination. Ip of the device you want to send the data to</param>
        /// <param name="sensorIds">Sensor ids max 255, can be combind with PerosnalityBased ids.</param>
        internal VPSensorValueRequest(IPAddress destination, List<byte> sensorIds) : base(destination) {
            // One byte per requested sensor id, written in list order.
            Header.PackageType = MESSAGE_TYPES.MT_Sensor_Value_Request;
            SensorIds = sensorIds;
        }

        /// <summary>
        /// The list is written as is, so duplicates and order are preserved.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            foreach (var item in SensorIds)
            {
                b.Add(item);
            }
            return b.ToArray();
        }
    }
}
