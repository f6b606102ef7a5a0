/*
 * Holds the numeric codes used across the protocol layer: message kinds, command and configuration
 * selectors, sensor kinds, result statuses, device types and search states. Most members take
 * implicit values counting from zero, so their order fixes their numbers.
 */
using System;
using System.Collections.Generic;

namespace ZaldaNor.Packages
{
    #region Common Enums (used by both device families)

    /// <summary>
    /// List of all message types used for communication.
    /// </summary>   
    enum MESSAGE_TYPES
    {
        /// <summary>
        /// Requests are odd and each response is its request plus one, e.g.
        /// MT_Get_Configuration_Request 11 pairs with response 12.
        /// </summary>
        MT_Search_Request = 1,
        MT_Search_Response = 2,
        MT_Device_Info_Request = 3,
        MT_Device_Info_Response = 4,
        MT_Sensor_Info_Request = 5,
        MT_Sensor_Info_Response = 6,
        MT_Sensor_Value_Request = 7,
        MT_Sensor_Value_Response = 8,
        MT_Set_Configuration_Request = 9,
        MT_Set_Configuration_Response = 10,
        MT_Get_Configuration_Request = 11,
        MT_Get_Configuration_Response = 12,
        MT_Get_Configuration_Info_Request = 13,
        MT_Get_Configuration_Info_Response = 14,
        MT_Command_Request = 15,
        MT_Command_Response = 16,
        MT_BOOTLOADER_UPLOAD_Request = 17,
        MT_BOOTLOADER_UPLOAD_Response = 18,
        /// <summary>
        /// Takes UInt16.MaxValue (65535), far outside the 1 to 18 message range.
        /// </summary>
        NOT_USED = UInt16.MaxValue
    }


    /// <summary>
    /// All command types supported.
    /// </summary>   
    enum VP_COMMAND_TYPES
    {
        /// <summary>
        /// Implicit values run from CT_REBOOT = 0 to CT_SET_RELAY_STATE = 16; inserting or
        /// reordering a member shifts every later value.
        /// </summary>
        CT_REBOOT,
        CT_OVERRIDE_PIXEL_DATA,
        CT_CLEAR_FLASH,
        CT_STORE_FLASH_CRC_SIZE,
        CT_FORCE_BOOT,
        CT_GET_MACS_ON_SECOUND_PORT,
        CT_GET_ERRORS,
        CT_MUTE,
        CT_GET_BOOTLOADER_VERSION,
        CT_GET_COLORCALIBRATION_DATA,
        CT_SET_COLORCALIBRATION_DATA,
        CT_RELAY_DATA,
        CT_GET_INTERNAL_STATUS_DATA,
        CT_SAVE_MODIFIED_IP,
        CT_SET_FACTORY_DEFAULT,
        CT_SET_START_INRUSH_TEST,
        CT_SET_RELAY_STATE
    }


    /// <summary>
    /// All configuration types supported.
    /// </summary>   
    enum VP_CONFIGURATION_TYPES
    {
        /// <summary>
        /// Numbered implicitly from IP_ADDRESS = 0 to MERGE_METHOD = 19, so, for example, MODE is 4
        /// and VLED is 13.
        /// </summary>
        IP_ADDRESS,
        MAC_ADDRESS,
        SERIAL,
        UNIVERSE,
        MODE,
        LEGACY_1,
        SHORT_NAME,
        LONG_NAME,
        FREQ_SETTINGS,
        EXT_SHUTTER_ENABLE,
        EXT_SHUTTER_UNIVERSE,
        EXT_SHUTTER_ADDRESS,
        FLIP_PIXELS,
        VLED,
        STAY_IN_BOOTOLOADER,
        BLACKOUT_BOOTLOADER,
        DMXADRRESS,
        COLOR_CALIBRATION_MODE,
        DEVICE_TYPE,
        MERGE_METHOD,
        /// <summary>
        /// ALL takes UInt16.MaxValue (65535) rather than the next value, 20.
        /// </summary>
        ALL = UInt16.MaxValue
    }


    /// <summary>
    /// All sensor information types known by the devices.
    /// For a full description, please see IDD.pdf
    /// </summary>   
    enum VP_SENSOR_TYPE
    {
        /// <summary>
        /// Implicit values run from TEMPERATURE = 0 to COUNTER_16BIT = 32.
        /// </summary>
        TEMPERATURE,
        VOLTAGE,
        CURRENT,
        FREQUENCY,
        RESISTANCE,
        POWER,
        MASS,
        LENGTH,
        AREA,
        VOLUME,
        DENSITY,
        VELOCITY,
        ACCELERATION,
        FORCE,
        ENERGY,
        PRESSURE,
        TIME,
        ANGLE,
        POSITION_X,
        POSITION_Y,
        POSITION_Z,
        ANGULAR_VELOCITY,
        LUMINOUS_INTENSITY,
        LUMINOUS_FLUX,
        ILLUMINANCE,
        CHROMINANCE_RED,
        CHROMINANCE_GREEN,
        CHROMINANCE_BLUE,
        CONTACTS,
        MEMORY,
        ITEMS,
        HUMIDITY,
        COUNTER_16BIT,
        /// <summary>
        /// Fixed at 127, so 33 to 126 have no named member.
        /// </summary>
        OTHER = 127
    }


    /// <summary>
    /// Configuration response status
    /// </summary>  
    enum VP_CONFIGURATION_RESPONSE_STATUS
    {
        /// <summary>
        /// Same 0, 1, 2 layout as VP_COMMAND_RESPONSE_STATUS.
        /// </summary>
        OK,
        NOT_OK,
        NOT_SUPPORTED
    }


    /// <summary>
    /// Command response status
    /// </summary>  
    enum VP_COMMAND_RESPONSE_STATUS
    {
        CMS_OK,
        CMS_NOT_OK,
        CMS_NOT_SUPPORTED
    }
    #endregion


    #region Product specific Enums

    /// <summary>
    /// Contains all known device types. 
    /// One constant for each device type.  
    /// </summary>
    public enum VP_Device_Types
    {
        /// <summary>
        /// NA takes 0, so a default-initialised value of this type reads as NA; MPD is 9.
        /// </summary>
        NA,
        VPL1220,
        VPL305,
        PC,
        VPP,
        Bootloader,
        VPL_RD,
        VPL610,
        PowerDataJoiner,
        MPD
    };

    /// <summary>
    /// Search status (only used in search response)
    /// </summary>
    public enum VP_SEARCH_STATUS
    {
        /// <summary>
        /// The bootloader states take 0 to 3 and SS_FIRMWARE takes 4; values 5 to 254 have no named
        /// member.
        /// </summary>
        SS_BOOTLOADER_NO_FIRMWARE = 0,
        SS_BOOTLOADER_HAVE_FIRMWARE = 1,
        SS_BOOTLOADER_CRC_MISMATCH = 2,
        SS_BOOTLOADER_WRITING = 3,
        SS_FIRMWARE = 4,
        /// <summary>
        /// SS_NA is 0xff (255), the largest value a single byte holds.
        /// </summary>
        SS_NA = 0xff
    }

    #endregion
}
