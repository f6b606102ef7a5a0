/*
 * Parses a get-configuration reply. It reads a two-byte configuration type, then hands everything
 * after the four-byte prefix to the parser for that type and returns its result. The package is
 * read-only: ToArray always throws. An unknown type returns null, so callers must check the result
 * before using it.
 */
using System;
using System.Linq;
using ZaldaNor.Helpers;
using ZaldaNor.Packages.Response.GetConfigurationResponses;

namespace ZaldaNor.Packages.Response
{
    /// <summary>
    /// The type-specific results all derive from this class. FromBytes below assigns neither
    /// property itself, so any value comes from the type-specific parser or the caller.
    /// </summary>
    internal class VPGetConfigurationResponse : VPResponsePackage
    {
        internal VP_CONFIGURATION_TYPES ConfigurationType { get; set; }
        internal ushort Length { get; set; }

        /// <summary>
        /// This reply is only parsed, never serialized, so any caller that serializes it gets
        /// NotSupportedException.
        /// </summary>
        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Payload layout: a two-byte configuration type, a two-byte length, then the value bytes.
        /// </summary>
        internal static VPGetConfigurationResponse FromBytes(byte[] data)
        {
            // Two to three bytes throw here. Exactly four bytes pass, and the chosen parser
            // receives an empty array.
            if (data.Length < 4)
            {
                throw new Exceptions.PackageLengthException();
            }

            // BitConverter reads in the machine's byte order. For example, bytes 0x05 0x00 give
            // type value 5 on a little-endian machine.
            VP_CONFIGURATION_TYPES tempType = (VP_CONFIGURATION_TYPES)BitConverter.ToUInt16(data, 0);
            // The length at offset 2 is not stored in Length or used to bound the value; each
            // sub-parser gets all bytes after offset 4, trailing bytes included.

            VPGetConfigurationResponse response = null;
            // Every case skips the same four bytes, so the value always starts at offset 4 of the
            // payload whatever type is selected.
            switch (tempType)
            {
                case VP_CONFIGURATION_TYPES.FREQ_SETTINGS:
                    response = VPGetConfigurationFrequencyResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.MODE:
                    response = VPGetConfigurationModeResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.DMXADRRESS:
                    response = VPGetConfigurationDmxAddressResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.UNIVERSE:
                    response = VPGetConfigurationDmxUniverseResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.IP_ADDRESS:
                    response = VPGetConfigurationIPAddressResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.LONG_NAME:
                    response = VPGetConfigurationLongNameResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.MAC_ADDRESS:
                    response = VPGetConfigurationMacAddressResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.SERIAL:
                    response = VPGetConfigurationSerialResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.SHORT_NAME:
                    response = VPGetConfigurationShortNameResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.FLIP_PIXELS:
                    response = VPGetConfigurationFlipResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.BLACKOUT_BOOTLOADER:
                    response = VpGetConfigurationBlackoutBootloaderResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.COLOR_CALIBRATION_MODE:
                    response = VPGetConfigurationColorCalibrationModeResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.VLED:
                    response = VPGetConfigurationVLedResponse.FromBytes(data.Skip(4).ToArray());
                    break;
                case VP_CONFIGURATION_TYPES.DEVICE_TYPE:
                    response = VPGetConfigurationDeviceTypeResponse.FromBytes(data.Skip(4).ToArray());
                    break;

                case VP_CONFIGURATION_TYPES.MERGE_METHOD:
                    response = VPGetConfigurationMergeMethodResponse.FromBytes(data.Skip(4).ToArray());
                    break;

                // An unhandled configuration type yields null after a console message, never an
                // exception.
                default:
                    Console.WriteLine("Configuration type {0} not implemented", tempType);
                    break;
            }
            // The result is null for the default case, and also whenever a sub-parser itself
            // returns null.
            return response;
        }
    }
}
