/*
 * Checks that the subnet mask rule gives the same verdict through NetValidator and through
 * SubnetMaskAttribute, and that DeviceIp4Attribute accepts an IPv4 address but not an empty string
 * or a name.
 */
using AspNet.Helpers;
using DotNet.Helpers;
using Xunit;

namespace ElmeRex.Tests
{
    public class NetValidatorTests
    {
        [Theory]
        [InlineData("255.255.255.0", true)]
        [InlineData("255.255.254.0", true)]
        [InlineData("255.0.255.0", false)]
        [InlineData("0.0.0.0", false)]
        [InlineData("255.255.255", false)]
        [InlineData("255.255.256.0", false)]
        public void SubnetMaskMustBeFourPartsContiguousAndNonZero(string mask, bool valid)
        {
            Assert.Equal(valid, new NetValidator().ValidateIPv4SubnetMaskFormat(mask));
            Assert.Equal(valid, new SubnetMaskAttribute().IsValid(mask));
        }

        [Theory]
        [InlineData("127.0.0.21", true)]
        [InlineData("", false)]
        [InlineData("camera", false)]
        public void DeviceIpMustBeAnAddress(string ip, bool valid)
        {
            Assert.Equal(valid, new DeviceIp4Attribute().IsValid(ip));
        }
    }
}
