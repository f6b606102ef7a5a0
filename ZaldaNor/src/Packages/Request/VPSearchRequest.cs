using System.Collections.Generic;
using System.Net;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Request a search
    /// </summary>
    class VPSearchRequest : VPRequestPackage
    {

        /// <summary>
        /// The max random time to wait before answer. 
        /// Use ((MaxDelay / 10) % 200) to get delay in mili seconds.
        /// </summary>
        byte MaxDelay { get; set; }

        /// <summary>
        /// The token value used to identify the response the ddevice sends back as a result of this search command
        /// </summary>
        ushort MuteToken { get; set; }

        /// <summary>
        /// Start a search request. Search for devices in the network.
        /// </summary>
        /// <param name="muteToken">Something you get back from the device you searched for.</param>
        internal VPSearchRequest(IPAddress destination, ushort muteToken) : base(destination) {
            Header.PackageType = MESSAGE_TYPES.MT_Search_Request;
            MuteToken = muteToken;
        }

        internal override byte[] ToArray()
        {
            var bytes = new List<byte>();
            bytes.AddRange(Header.ToArray());
            // MaxDelay is never assigned here, so it is sent as 0.
            bytes.Add(MaxDelay);
            // The token comes back in the reply so that it can be matched to this search.
            bytes.AddRange(System.BitConverter.GetBytes(MuteToken));
            return bytes.ToArray();
        }
    }
}
