using ZaldaNor.Models;
using System;
using System.Net;
using System.Net.Sockets;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Base for all outgoing packets; subclasses set Header.PackageType in their constructor and
    /// write their body after the header.
    /// </summary>
    abstract class VPRequestPackage : VPPackage
    {
        /// <summary>
        /// Format the Package into byte array
        /// </summary>
        /// <returns>Byte array</returns>
        internal abstract override byte[] ToArray();

        /// <summary>
        /// Initialize Request. This just contains the header for the data transfare
        /// </summary>
        /// <param name="destination">Destination. Ip of the device you want to send the data to</param>
        internal VPRequestPackage(IPAddress destination)
        {
            Destination = destination;
        }

        /// <summary>
        /// Depends on header.messageType -> Finds the correct Request class and returns it
        /// </summary>
        /// <param name="data">All the data the was send</param>
        /// <param name="from">Where the data comes from</param>
        /// <returns>Data in a usebel class.</returns>
        internal static VPRequestPackage FromBytes(byte[] data, IPAddress from)
        {
            // Parsing incoming requests is not handled for any type yet; every header falls to the
            // default case.
            VPHeader header = VPHeader.FromBytes(data);

            VPRequestPackage package = null;

            switch (header.PackageType)
            {
                default:
                    Console.WriteLine("Package of type: {0} not implemented", header.PackageType);
                    break;
            }
           
            // The result is always null here.
            return package;
        }
    }
}
