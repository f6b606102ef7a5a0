using System.Linq;



namespace ZaldaNor.Packages.LegacyVPProtocol
{
    #region Common Structures Enums


    /// <summary>
    /// Command codes for the legacy protocol count up from zero in this order, so entries must not
    /// be reordered or removed.
    /// </summary>
    enum Commands
    {
        //a --chain commando
        Set_SetLed_value,
        Store_SetLedValue,
        Highlight,
        SetCalibrationMode,
        UseCalibrationData,       //Causes use of existing calibration data for dimming
        SetMode,                  //PixelMapres
        SetOffset,                //Set the Art-net (or sACN) offset- backup of a working offset data
        SetUniverse,              //Used for assignment of Sub-IDs
        SetIP,                    //For IP assignment
        SetMac,                   //For KT and BB to update their MAC addresses (used by host)
        SetFixtureType,           //Information used for selecting different software through web (used by host)
        ResetFixture,             //Command from web gui, pending to be implemented in new boot loader
        StayInBootloader,         //Command from web gui, pending to be implemented in new boot loader
        SetFrequency,
        SetShortName,             //UDP!, cannot be used on client side (at least not for VPL- or PC type at 1.3-1.0
        PhyPortControl,           //UDP!
        Ping,
        SendRunningHours,
        SendDataBuffer,           //UDP- Not implemented for Session yes! (Interface to PhyPort. First 3 bytes: "SET", 4th: message length. 5-8: Destination IP, 9-10: Destination Port, 12-13: Source Port, 14-: data)
        SetFabricationDate,       //!!not to be used for UUID purposes it should only sent over Session yes!, cannot be used on client side (at least not for VPL- or PC type at 1.3-1.0!)
        SetSerialNumber,          //only through UDP NO_REPLY, only accepted if current serial number is not set- i.e. not the same. Used to remember the setting of the serial number, not for UUID purposes it should only sent over Session yes!, cannot be used on client side (at least not for VPL- or PC type at 1.3-1.0!)
        EchoPacket,
        SendFabricationDate,      //Send over Session
        SendSerialNumber,         //Send over Sessioin yes! Cannot be used on client side (at least not for VPL- or PC type at 1.3- 1.0!)
        SendSetVLEDValue,
        SendGetVoltageData,       //Send over Session. Cannot use on client side on VPL- or PC type at 1.3-1.0
        SendGetCurrentData,       //Send over Session. Cannot use on client side on VPL- or PC type at 1.3-1.0
        SendRelaySetting,         //Send over Session. Cannot use on client side on VPL- or PC type at 1.3-1.0
        SetPixelMap,
        GetPixelMap,
        StorePixelDataMap,
        SetUseExtendedPixelDataMap,
        SetFlipPixel,
        SetDarkBootloader,
        SetUseColorCalibration,
        SetFactoryDefaults,
        ClearList,
        LoadVledValueFromEEprom,  //UDP-Command
        SetExternalDimShut,
        SendMasterInfo,
        SetPortMode,              //Sync, sACN,ArtNet,
        SetMasterIP,              //Set IP of master when in telnet mode
        SetMasterTimeout,         //Set the time out period for master
        GetLogValues,
        GetLEDHours,
        SetXYZValues,
        ClearLogTImers
    }



    /// <summary>
    /// Legacy pixel modes, numbered from zero in declaration order.
    /// </summary>
    enum Mode
    {
        m16Bit,
        m8Bit,
        m16Bit_OnePixel,
        m8Bit_OnePixel,
        m8Bit_RGB_2_pix_1,
        m8Bit_RGB_4_pix_1,
        m8Bit_RGB_8_pix_1,
        m8Bit_RGB_16_pix_1
    }



    /// <summary>
    /// Values are set explicitly and not in order; several share one number, so a code alone does
    /// not always tell which opcode is meant.
    /// </summary>
    enum OpCodes
    {
        PixelData = 0,
        SearchReply = 3,
        SetCalibrationData = 4,    // Also used bootloader commands
        GetCalibrationData = 5,    // Also used bootloader commands
        /// <summary>
        /// Takes the next value after GetCalibrationData, so 6, then 7 for GetCalibrationMetaData.
        /// </summary>
        SetCalibrationMetaData,
        GetCalibrationMetaData,
        /// <summary>
        /// Command and BootloaderDeviceType are both 16; a switch over this enum cannot have a case
        /// for each.
        /// </summary>
        Command = 16,
        /// <summary>
        /// High values from 0xAA up are search, node and acknowledgement packets; 0xF0 and 0xF1
        /// carry firmware for the bootloader.
        /// </summary>
        Search = 0xAA,
        FirmarePacket = 0xF0,      // Bootloader packet
        FirmwarePacketReply = 0xF1,// Bootloader packet reply
        Sendnodes = 0xAC,

        SendnodesReply = 0xAD,
        Ack = 0xAE,
        /// <summary>
        /// Codes 8 to 15 fill the gap left after the calibration metadata codes.
        /// </summary>
        Get_VoltageData = 8,
        Get_CurrentData = 9,
        ColorCalibrationAck = 0xAF,
        Get_PixelDataMap = 10,     // Sends back an image of the pixel assignment (group ID = entry in mode table)
        Set_PixelScale = 11,
        Get_PixelScale = 12,
        MasterInfo = 13,
        LogValues = 14,
        LEDHours = 15,
        BootloaderDeviceType = 16
    };



    /// <summary>
    /// Explicit numbers are the codes sent to the device; the gaps between them are deliberate.
    /// </summary>
    enum PixelDataMode
    {
        m8bit = 1,
        m16bit = 2,
        m16bitRaw = 10
    }



    /// <summary>
    /// Source type codes start at 1, so a zero value matches no member.
    /// </summary>
    public enum SGMDDP_SourceTypes
    {
        VPL1220_20 = 1,
        VPL305_20 = 2,
        PC = 3,
        DDP = 4,
        Bootloader = 5,
        VPL_RD = 6,
        VPL610_20 = 7,
        VPL_VPD_PowerDataJoiner = 8,
        VPD = 9,
        VPL915_20 = 10,
        DDP_12 = 11
    };
    #endregion
}
