using System;
using System.Linq;
using System.Net;
using Xunit;
using ZaldaNor.Exceptions;
using ZaldaNor.Packages;
using ZaldaNor.Packages.Response;

namespace ObdaDex.Tests
{
    public class ResponseParsingTests
    {
        [Fact]
        public void DatagramIsParsedIntoItsResponseTypeWithSender()
        {
            // header: length 8, version 1, type MT_Search_Response (2), message id 7, warnings, status; then device type id 0x0102
            byte[] data = { 8, 1, 2, 0, 7, 0, 0, 1, 0x02, 0x01 };
            var from = new IPEndPoint(IPAddress.Parse("127.0.0.10"), 21319);

            var response = Assert.IsType<VPSearchResponse>(VPPackage.FromBytes(data, from));

            Assert.Equal(0x0102, response.DeviceTypeId);
            Assert.Equal(7, response.Header.MessageId);
            Assert.Equal(from.Address, response.From);
            Assert.Throws<PackageLengthException>(() => VPPackage.FromBytes(new byte[] { 6, 1, 2, 0, 7, 0 }, from));
        }

        [Fact]
        public void ParsedRepliesAreWrittenBackAsTheyCame()
        {
            var from = new IPEndPoint(IPAddress.Parse("127.0.0.10"), 21319);
            // command response: header type MT_Command_Response (16), then CT_MUTE (7), CMS_OK, data length 3, token and mute state
            byte[] mute = { 8, 1, 16, 0, 9, 0, 0, 4, 7, 0, 0, 3, 0, 0x34, 0x12, 1 };
            // device info: header type MT_Device_Info_Response (4), then type, name (32), firmware, build, bootloader, build, serial (20), sensor count
            byte[] info = new byte[] { 8, 1, 4, 0, 9, 0, 0, 4, 0x02, 0x01 }.Concat(System.Text.Encoding.ASCII.GetBytes("VPL1220").Concat(new byte[25]))
                .Concat(new byte[] { 2, 1, 7, 0, 4, 12, 3, 0 }).Concat(System.Text.Encoding.ASCII.GetBytes("SN0001").Concat(new byte[14])).Append((byte)2).ToArray();

            Assert.Equal(mute, VPPackage.FromBytes(mute, from).ToArray());
            Assert.Equal(info, VPPackage.FromBytes(info, from).ToArray());
        }
    }
}
