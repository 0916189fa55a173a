using System.Linq;
using System.Net;
using DeviceStandIn;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void SearchFindsEachStandInWithItsOwnDetails()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.3", "X5", "02-00-00-00-00-03", "6.10", "First");
            standIn.Add("127.0.0.33", "W1", "02-00-00-00-00-33", "6.20", "Second");
            standIn.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                XToolResource.ExcludedIds = "";
                Device[] found = finder.FindLocalDevices();
                Assert.Equal(2, found.Length);
                Device first = found.Single(d => d.Address.ToString() == "127.0.0.3");
                Device second = found.Single(d => d.Address.ToString() == "127.0.0.33");
                Assert.Equal(new[] { "X5", "02-00-00-00-00-03", "6.10", "First" },
                    new[] { first.FirmwareType.ID, first.HardwareAddress, first.FirmwareVersion, first.Name });
                Assert.Equal(new[] { "W1", "02-00-00-00-00-33", "6.20", "Second" },
                    new[] { second.FirmwareType.ID, second.HardwareAddress, second.FirmwareVersion, second.Name });

                Assert.Equal("X5", finder.FindDevice(IPAddress.Parse("127.0.0.3")).FirmwareType.ID);
                Assert.Equal("127.0.0.33", finder.FindDevice("02-00-00-00-00-33").Address.ToString());
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void ExcludedAndUnknownTypesAndStoppedDevicesAreNotFound()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.4", "X5");
            standIn.Add("127.0.0.5", "W1");
            standIn.Add("127.0.0.6", "ZZ");
            standIn.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                XToolResource.ExcludedIds = "";
                Assert.Equal(3, finder.FindLocalDevices().Length);
                XToolResource.ExcludedIds = "W1,_UNK";
                Assert.Equal(new[] { "127.0.0.4" }, finder.FindLocalDevices().Select(d => d.Address.ToString()));
            }
            finally
            {
                XToolResource.ExcludedIds = "";
                standIn.Stop();
            }
            Assert.Null(LoopbackNet.Finder().FindDevice(IPAddress.Parse("127.0.0.4")));
        }
    }
}
