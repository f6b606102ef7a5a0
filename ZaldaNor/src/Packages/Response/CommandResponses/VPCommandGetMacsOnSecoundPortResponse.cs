/*
 * Decodes the reply to the get-MACs-on-second-port command: a leading status byte followed by
 * six-byte MAC addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaNor.Packages.Response.CommandResponses
{
    class VPCommandGetMacsOnSecoundPortResponse : VPCommandResponse
    {
        internal List<MAC_Address> Addresses { get; set; }
        internal static VPCommandGetMacsOnSecoundPortResponse FromBytes(byte[] v)
        {
            VPCommandGetMacsOnSecoundPortResponse pack = new VPCommandGetMacsOnSecoundPortResponse();

            // Null or empty input returns a response whose Addresses is null.
            if (v == null || v.Length < 1)
            {
                return pack;
            }

            byte First = v[0];

            int count = (v.Count() - 1) / MAC_Address.Length;

            // Addresses are read only when the first byte is 0, and any other value leaves
            // Addresses null. With 13 bytes, (13 - 1) / 6 gives 2 addresses, and a partial
            // trailing address is dropped.
            if(First == 0)
            {
                pack.Addresses = new List<MAC_Address>(count);
                for (int i = 0; i < count; i++)
                {
                    pack.Addresses.Add(MAC_Address.FromBytes(v.Skip(1 + (i * MAC_Address.Length)).Take(MAC_Address.Length).ToArray()));
                }
            }

            return pack;
        }

        internal override byte[] ToArray()
        {
            throw new NotSupportedException();
        }
    }
    public class MAC_Address
    {
        public const int Length = 6;
        public byte[] Address;
        public string Mac_Address
        {
            get
            {
                if (Address == null)
                    return "";
                // Gives uppercase hex with the dashes removed, so bytes 0A 0B give "0A0B"; a null
                // Address gives an empty string.
                return BitConverter.ToString(Address).Replace("-", "");
            }
        }
        internal static MAC_Address FromBytes(byte[] v)
        {
            MAC_Address address = new MAC_Address { Address = v.Take(MAC_Address.Length).ToArray() };
            return address;
        }
    }
}
