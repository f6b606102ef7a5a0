using System;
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
    }
}
