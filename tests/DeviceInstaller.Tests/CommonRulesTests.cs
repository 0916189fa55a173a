/*
 * Unit tests for static helpers: version text, COM port names, resource strings read in a set
 * culture, hardware address parsing and subnet masks derived from host bits.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Resources;
using Lormerio.Common;
using Lormerio.Net;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class CommonRulesTests
    {
        /// <summary>
        /// The minor number is split into two parts: 1205 gives 12 and 5, 1200 gives 12 and 0, 7
        /// gives 0 and 7. The revision picks the suffix: 3005 gives B5, 4000 gives RC, 1 gives D
        /// and 9 gives none.
        /// </summary>
        [Theory]
        [InlineData(1, 1205, 7, 3005, "1.12.5.7B5")]
        [InlineData(2, 1200, 0, 4000, "2.12.0.0RC")]
        [InlineData(3, 7, 1, 1, "3.0.7.1D")]
        [InlineData(4, 7, 1, 9, "4.0.7.1")]
        public void GetVersionSplitsMinorAndNamesTheRelease(int major, int minor, int build, int revision, string expected)
        {
            Assert.Equal(expected, EvletixCommon.GetVersion(new Version(major, minor, build, revision)));
        }

        [Fact]
        public void ComPortStringToIntDropsPrefixAndDescription()
        {
            // The COM prefix and any text after the number are dropped; a part that is not a
            // number throws FormatException.
            Assert.Equal(12, EvletixCommon.ComPortStringToInt("COM12 (USB)"));
            Assert.Equal(3, EvletixCommon.ComPortStringToInt("COM3"));
            Assert.Throws<FormatException>(() => EvletixCommon.ComPortStringToInt("COMX"));
        }

        [Fact]
        public void GetStringReadsTheTableInTheSetCulture()
        {
            // A neutral and a "de" resource file are written to a fresh temporary folder. The
            // program's ResourceManager is swapped for one that reads them, and the culture is set
            // to de. GetString("Exception", "Greeting") must read the key Exception.Greeting from
            // the de table. The finally block restores the manager and clears the culture.
            string dir = Path.Combine(Path.GetTempPath(), "di-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string culture in new[] { "", ".de" })
                using (var writer = new ResourceWriter(Path.Combine(dir, "Strings" + culture + ".resources")))
                    writer.AddResource("Exception.Greeting", culture == "" ? "Hello" : "Hallo");
            ResourceManager program = EvletixResource.ResourceManager;
            EvletixResource.ResourceManager = ResourceManager.CreateFileBasedResourceManager("Strings", dir, null);
            EvletixResource.Culture = new CultureInfo("de");
            try
            {
                Assert.Equal("Hallo", EvletixResource.GetString("Exception", "Greeting"));
            }
            finally
            {
                EvletixResource.ResourceManager = program;
                EvletixResource.Culture = null;
            }
        }

        [Fact]
        public void HardwareAddressParsesOnlyDashedSixGroups()
        {
            // Lower-case hex is accepted and printed in upper case; colons and five groups throw.
            Assert.Equal("00-20-4A-12-34-56", HardwareAddress.Parse("00-20-4a-12-34-56").ToString());
            Assert.Throws<FormatException>(() => HardwareAddress.Parse("00:20:4A:12:34:56"));
            Assert.Throws<FormatException>(() => HardwareAddress.Parse("00-20-4A-12-34"));
        }

        [Fact]
        public void SubnetFromHostBitsFallsBackToTheAddressClass()
        {
            Assert.Equal("255.255.255.0", SubnetConverter.GetSubnetAddress(IPAddress.Parse("10.1.2.3"), 8).ToString());
            Assert.Equal("255.255.0.0", SubnetConverter.GetSubnetAddress(IPAddress.Parse("172.16.0.1"), 0).ToString());
            Assert.Equal("255.255.255.0", SubnetConverter.GetSubnetAddress(IPAddress.Parse("192.168.0.1"), 0).ToString());
            Assert.Equal(8, SubnetConverter.GetHostBits(null, IPAddress.Parse("255.255.255.0")));
        }
    }
}
