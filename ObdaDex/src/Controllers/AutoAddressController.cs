/*
 * Writes a DMX universe and address to each device in a sequence, using one of three layouts. The
 * layouts are one universe per device, devices packed back to back into consecutive universes by
 * mode footprint, or one shared universe and address for all. Each device is cast to the universe
 * and address configuration interfaces, and the setters are called with null as the second
 * argument.
 */
using System.Collections.Generic;
using ZaldaNor.Models.Interfaces.Configurations;
using ZaldaNor.Models.Devices;
using ZaldaNor;

namespace ObdaDex.Controllers
{
    static class AutoAddressController
    {
        /// <summary>
        /// Each device gets universeOffset plus its position, and all get the same address, e.g.
        /// offset 3 puts three devices in universes 3, 4 and 5.
        /// </summary>
        public static void AddressUniversePerFixture(IEnumerable<VPDevice> devList, int universeOffset, ushort addressOffset)
        {
            int i = 0;
            foreach (VPDevice dev in devList)
            {
                (dev as IDmxUniverseConfiguration).SetDmxUniverse((ushort)(universeOffset + i), null);
                (dev as IDmxAddressConfiguration).SetDmxAddress(addressOffset, null);
                i++;
            }
        }

        public static void CompressUniverse(IEnumerable<VPDevice> devList, int universeOffset, ushort addressOffset)
        {
            ushort currentUniverse = (ushort)universeOffset;
            ushort currentAddress = addressOffset;
            foreach (VPDevice dev in devList)
            {
                // Moves to the next universe at address 0 when the footprint no longer fits in
                // what is left of 512 channels; e.g. footprint 200 from address 0 places devices
                // at 0 and 200, then 400+200 exceeds 512, so the third goes to the next universe.
                if((512-currentAddress)-(((IModeConfiguration)dev).CurrentMode.Footprint) < 0)
                {
                    currentAddress = 0;
                    currentUniverse++;
                }
                (dev as IDmxUniverseConfiguration).SetDmxUniverse((ushort)(currentUniverse), null);
                (dev as IDmxAddressConfiguration).SetDmxAddress(currentAddress, null);
                currentAddress += ((IModeConfiguration)dev).CurrentMode.Footprint;
            }
        }

        public static void SetAllToSame(IEnumerable<VPDevice> devList, int universe, ushort address)
        {
            foreach (VPDevice dev in devList)
            {
                (dev as IDmxUniverseConfiguration).SetDmxUniverse((ushort)universe, null);
                (dev as IDmxAddressConfiguration).SetDmxAddress((ushort)(address-1), null);
            }
        }
    }
}
