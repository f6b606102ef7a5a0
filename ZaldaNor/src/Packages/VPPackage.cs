/*
 * Base for every protocol package. It holds the header and the sender and destination addresses.
 * Its FromBytes entry point routes a raw datagram to the request or response parser.
 */
using System;
using System.Linq;
using System.Net;
using ZaldaNor.Controllers.ControllerModels;
using ZaldaNor.Packages.Request;
using ZaldaNor.Packages.Response;

namespace ZaldaNor.Packages
{
    internal abstract class VPPackage
    {
        /// <summary>
        /// Acknowledgement information for the package
        /// </summary>
        internal AckControllerModel Ack;

        internal VPPackage()
        {
            Header = new VPHeader();
        }

        internal VPHeader Header { get; set; }

        internal IPAddress From { get; set; }

        internal IPAddress Destination { get; set; }

        internal virtual int PackageLength
        {
            get
            {

                // The length is found by serializing the whole package through ToArray on every
                // read.
                return ToArray().Count();
            }
        }

        internal abstract byte[] ToArray();

        internal static VPPackage FromBytes(byte[] data, IPEndPoint from)
        {
            // The header is parsed here only to read PackageType; the chosen parser parses it
            // again from the same bytes.
            VPHeader header = VPHeader.FromBytes(data);

            // Odd type numbers are requests and even ones responses; a type value of 5 gives 5 % 2
            // == 1 and goes to VPRequestPackage.
            if (((int)header.PackageType % 2) == 1)
            {
                return VPRequestPackage.FromBytes(data, from.Address);
            }
            else
            {
                return VPResponsePackage.FromBytes(data, from.Address);
            }
        }

    }
}
