using System.Collections.Generic;
using System.Net;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Request sensor data
    /// </summary>
    class VPSensorInfoRequest : VPRequestPackage
    {
        /// <summary>
        /// Each byte represent one sensor/channel. See [Sensor Configuration]
        /// </summary>
        byte SensorId { get; set; }

        /// <summary>
        /// Initialize Sensor Infomation Request
        /// </summary>
        /// <param name="destination">Destination. Ip of the device you want to send the data to</param>
        /// <param name="sensorIds">Sensor ids max 63, can be combind with PerosnalityBased ids.</param>
        internal VPSensorInfoRequest(IPAddress destination, byte id) : base(destination)
        {
            // Asks for information on a single sensor.
            Header.PackageType = MESSAGE_TYPES.MT_Sensor_Info_Request;
            SensorId = id;
        }

        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            b.Add(SensorId);
            return b.ToArray();
        }
    }
}
