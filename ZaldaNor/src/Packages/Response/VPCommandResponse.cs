/*
 * Parses a command reply into a five-byte status block followed by data, then picks a
 * command-specific parser for that data and attaches the status block to whatever package comes
 * back. The status block is two bytes of command, one byte of status, two bytes of data length,
 * then the data. Not-supported replies stop early with null. For an unknown command, the bare
 * package is kept and only a console message is written. ToArray reverses the process: it writes
 * the header, then each stored status block in the layout FromBytes reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZaldaNor.Helpers;
using ZaldaNor.Packages.Response.CommandResponses;

namespace ZaldaNor.Packages.Response
{
    /// <summary>
    /// The command-specific parsers return VPCommandResponse subclasses, so their own fields sit
    /// beside ResponseStatus on the returned object.
    /// </summary>
    internal class VPCommandResponse : VPResponsePackage
    {
        internal class CommandResponseStatus
        {
            internal VP_COMMAND_TYPES Command { get; set; }

            internal VP_COMMAND_RESPONSE_STATUS Status { get; set; }

            /// <summary>
            /// This length is read and written back, but it never bounds Data. If Data is changed
            /// without updating it, ToArray emits a length that disagrees with the bytes that
            /// follow.
            /// </summary>
            internal UInt16 DataLength { get; set; }

            /// <summary>
            /// Data holds every byte after offset 5, whatever DataLength says. For the
            /// empty-payload status it stays null.
            /// </summary>
            internal byte[] Data { get; set; }

            /// <summary>
            /// The block is a two-byte command, a one-byte status and a two-byte length: 2 + 1 + 2
            /// = 5.
            /// </summary>
            internal static int Length { get { return 5; } }

            /// <summary>
            /// An empty payload gives a default status instead of an error, which FromBytes then
            /// treats as the command of value zero.
            /// </summary>
            internal static CommandResponseStatus FromBytes(byte[] v)
            {
                if (v.Length == 0)
                {
                    return new CommandResponseStatus();
                }

                // Payloads of 1 to 4 bytes throw. A 5-byte payload gives an empty Data array.
                if (v.Length < Length)
                {
                    throw new Exceptions.PackageLengthException();
                }

                return new CommandResponseStatus()
                {
                    Command = (VP_COMMAND_TYPES)BitConverter.ToUInt16(v, 0),
                    Status = (VP_COMMAND_RESPONSE_STATUS)v[2],
                    DataLength = BitConverter.ToUInt16(v, 3),
                    Data = v.Skip(Length).ToArray()
                };
            }

            /// <summary>
            /// Fields are written in the same order and widths that FromBytes reads, so a parsed
            /// block of five or more bytes serializes back to its input.
            /// </summary>
            internal byte[] ToArray()
            {
                List<byte> bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes((UInt16)Command));
                bytes.Add((byte)Status);
                bytes.AddRange(BitConverter.GetBytes(DataLength));
                bytes.AddRange(Data);

                return bytes.ToArray();
            }
        }

        /// <summary>
        /// FromBytes always sets this to a one-element list, and ToArray walks it.
        /// </summary>
        internal List<CommandResponseStatus> ResponseStatus { get; set; }

        internal static VPCommandResponse FromBytes(byte[] v)
        {
            VPCommandResponse command = new VPCommandResponse();

            // For an empty payload, the command and status fields take their zero values.
            CommandResponseStatus status = CommandResponseStatus.FromBytes(v);

            // Not-supported replies return null, so callers must handle a null package.
            if (status.Status == VP_COMMAND_RESPONSE_STATUS.CMS_NOT_SUPPORTED)
            {
                return null;
            }

            // Every case passes only the bytes after the five-byte block, so sub-parsers see
            // offsets counted from the start of the data.
            switch (status.Command)
            {
                case VP_COMMAND_TYPES.CT_REBOOT:
                    // A sub-parser's result replaces the package created above; the status block
                    // is kept on it after the switch.
                    command = VPCommandRebootResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_OVERRIDE_PIXEL_DATA:
                    command = VPCommandOverridePixelDataResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_CLEAR_FLASH:
                    command = VPCommandClearFlashResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_STORE_FLASH_CRC_SIZE:
                    command = VPCommandStoreFlashCRCSizeResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_FORCE_BOOT:
                    command = VPCommandForceBootResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_GET_MACS_ON_SECOUND_PORT:
                    command = VPCommandGetMacsOnSecoundPortResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_GET_ERRORS:
                    command = VPCommandErrosResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_GET_BOOTLOADER_VERSION:
                    command = VPCommandGetBootloaderVersionResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_GET_COLORCALIBRATION_DATA:
                    command = VPCommandGetColorCalibrationDataRespone.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_SET_COLORCALIBRATION_DATA:
                    command = VPCommandSetColorCalibrationDataResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_GET_INTERNAL_STATUS_DATA:
                    command = VPCommandGetInternalStatusData_Response.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_MUTE:
                    command = VPCommandMuteResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_SAVE_MODIFIED_IP:
                    command = VPCommandSaveModifiedIPResponse.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_SET_FACTORY_DEFAULT:
                    command = VPCommandSetFactoryDefault.FromBytes(status.Data);
                    break;
                case VP_COMMAND_TYPES.CT_SET_RELAY_STATE:
                    command = VPCommandSetRelayStateResponse.FromBytes(status.Data);
                    break;

                default:
                    // An unknown command falls through and returns the bare package created at the
                    // top, with no data on it.
                    Console.WriteLine("Command response {0} not implemented", status.Command);
                    break;
            }
            // This runs on every path that reaches it, so any list a sub-parser set is replaced.
            command.ResponseStatus = new List<CommandResponseStatus>() { status };
            return command;
        }

        internal override byte[] ToArray()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(Header.ToArray());

            // One parsed status gives header + 5 + Data.Length bytes. For example, 3 data bytes
            // give header + 8.
            foreach (var status in ResponseStatus)
            {
                bytes.AddRange(status.ToArray());
            }

            return bytes.ToArray();
        }
    }
}
