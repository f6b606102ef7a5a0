/*
 * Abstract base for set-configuration requests. Each subclass decides how its value becomes Data
 * and Length, and the static factories create the matching subclass and stamp the configuration
 * type. ToArray writes the header, the 16-bit configuration type, the 16-bit length and the data
 * bytes, with numbers in host byte order.
 */
using ZaldaNor.Packages.Request.SetConfigurationRequests;
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace ZaldaNor.Packages.Request
{
    abstract class VPSetConfigurationRequest : VPRequestPackage
    {
        /// <summary>
        /// 2 bytes [uchar]: Configuration type:[CONFIGURATION_TYPE]
        /// </summary>
        ushort ConfigurationType { get; set; }

        /// <summary>
        /// 2 bytes [uchar]: Length of config data
        /// </summary>
        internal ushort Length { get; set; }

        /// <summary>
        /// (Data) 0/8bit [uchar]: Configuration data (Data length is given in “SETCONFIG_CONFIG_DATA”(byte 2,3) of this struct
        /// </summary>
        internal byte[] Data { get; set; }

        /// <summary>
        /// Initialize config Request. Use this to set configurations for specified device
        /// </summary>
        /// <param name="destination">Destination. Ip of the device you want to send the data to</param>
        internal VPSetConfigurationRequest(IPAddress destination) : base(destination) 
        {
            Header.PackageType = MESSAGE_TYPES.MT_Set_Configuration_Request;
        }

        #region TYPE MANAGEMENT
        internal static VPSetConfigurationRequest CreateIndexRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES type,byte index)
        {
            // ConfigurationType is private to this class, so it is set here through an object
            // initializer, which runs after the subclass constructor has filled Length and Data.
            return new VPSetConfigurationRequest_Index(destination, index) { ConfigurationType = (ushort)type };
        }

        internal static VPSetConfigurationRequest CreateStringRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES type, string str, int? forceLength = null)
        {
            // forceLength pads the string on the right with spaces to that many characters and
            // never shortens it: "ab" with 4 gives "ab  " and Length 4, while "abcdef" with 4
            // stays six characters.
            if(forceLength != null)
            {
                str = str.PadRight((int)forceLength);
            }

            return new VPSetConfigurationRequest_String(destination, str) { ConfigurationType = (ushort)type };
        }

        internal static VPSetConfigurationRequest CreateByteArrayRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES type, byte[] array)
        {
            return new VPSetConfigurationRequest_ByteArray(destination, array) { ConfigurationType = (ushort)type };
        }

        internal static VPSetConfigurationRequest CreateUshortRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES type, ushort value)
        {
            return new VPSetConfigurationRequest_Ushort(destination, value) { ConfigurationType = (ushort)type };
        }

        internal static VPSetConfigurationRequest CreateBoolRequest(IPAddress destination, Packages.VP_CONFIGURATION_TYPES type, bool value)
        {
            return new VPSetConfigurationRequest_Bool(destination, value) { ConfigurationType = (ushort)type };
        }
        #endregion
        
        internal override byte[] ToArray()
        {
            var array = new List<byte>();
            array.AddRange(Header.ToArray());
            // Length is written as stored and all of Data follows it, so the two fields must agree
            // for the receiver; every subclass sets them together in its constructor.
            array.AddRange(BitConverter.GetBytes(ConfigurationType));
            array.AddRange(BitConverter.GetBytes(Length));
            array.AddRange(Data);
            return array.ToArray();
        }
    }

}
