/*
 * Base for command requests. It sets the command message type, and ToArray writes the header, the
 * 16-bit command code, the 16-bit data length and then the payload. Subclasses fill Data and
 * DataLength in their own constructors after this one runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ZaldaNor.Models;

namespace ZaldaNor.Packages.Request
{
    /// <summary>
    /// Request a Command operation
    /// </summary>
    class VPCommandRequest : VPRequestPackage
    {

        /// <summary>
        /// The requested command
        /// </summary>
        Packages.VP_COMMAND_TYPES Command { get; set; }

        /// <summary>
        /// (Data) Lenght of cmdData in bytes
        /// </summary>
        internal ushort DataLength { get; set; }

        /// <summary>
        /// (Data) Extra Data needed for requested command
        /// </summary>
        internal byte[] Data { get; set; }


        internal VPCommandRequest(IPAddress destination, Packages.VP_COMMAND_TYPES command, byte[] commandData = null) : base(destination)
        {
            Header.PackageType = MESSAGE_TYPES.MT_Command_Request;
            Command = command;

            // A null commandData gives an empty array and length 0, so a subclass that sets
            // nothing sends no payload.
            if (commandData != null)
            {
                DataLength = (ushort) commandData.Length;
                Data = commandData;
            }else{
                DataLength = 0;
                Data = new byte[0];
            }
        }

        internal override byte[] ToArray()
        {
            List<byte> b = new List<byte>();
            b.AddRange(Header.ToArray());
            b.AddRange(BitConverter.GetBytes((ushort)Command));
            b.AddRange(BitConverter.GetBytes(DataLength));

            // Data is appended only when DataLength is positive, and then all of Data is written,
            // not just DataLength bytes.
            if(DataLength > 0){
                b.AddRange(Data);
            }
            
            return b.ToArray();
        }
    }
}
