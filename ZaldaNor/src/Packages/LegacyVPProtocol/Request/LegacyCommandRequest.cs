/*
 * Builds a legacy command request that carries a 16-bit command code and a data block, and
 * serializes it behind the standard send header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace ZaldaNor.Packages.LegacyVPProtocol.Request
{
    /// <summary>
    ///     Package used to query devices for some informations. 
    /// </summary>
    class LegacyCommandRequest : LegacyVPPackage
    {
        internal LegacyCommandRequest(IPAddress destination, PhysicalAddress mac, Commands command, byte[] commandData = null)
        {
            Header = LegacyVPHeader.GetSendHeader();
            Header.PacketLength = 85;
            Header.Opcode = (byte)OpCodes.Command;
            Header.DestinationIP = destination;
            Header.DestinationAddress = mac;
            this.command = (UInt16)command;

            // A caller-supplied array is used as given, so its length sets the body size. Only a
            // 64-byte block keeps the body at the 85 bytes declared in the header: 1 opcode + 1
            // version + 1 ack flag + 16 ack ID + 2 command + 64 data.
            if (commandData != null)
            {
                this.commandData = commandData;
            }
            else
            {
                this.commandData = new byte[64];
            }
            // 0x10 selects the command sub-function within the command opcode.
            this.opcode = 0x10;
        }

        internal byte opcode { get; set; }
        internal byte ProtocolVersion { get; set; }
        internal byte SendAck { get; set; }
        internal byte[] AckID { get; set; } = new byte[16];
        internal UInt16 command { get; set; }
        public byte[] commandData { get; set; }


        /// <summary>
        /// ProtocolVersion and SendAck are not set by the constructor and AckID starts as zeros, so
        /// all three serialize as zeros unless assigned. The command is written in host byte order
        /// by BitConverter.
        /// </summary>
        internal override byte[] ToArray()
        {
            List<byte> byteArray = new List<byte>();
            byteArray.AddRange(Header.ToArray());
            byteArray.Add(opcode);
            byteArray.Add(ProtocolVersion);
            byteArray.Add(SendAck);
            byteArray.AddRange(AckID);
            byteArray.AddRange(BitConverter.GetBytes(command));
            byteArray.AddRange(commandData);
            return byteArray.ToArray();
        }

    }
}
