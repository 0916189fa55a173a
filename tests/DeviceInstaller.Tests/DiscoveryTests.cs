/*
 * Tests broadcast discovery on loopback. FindLocalDevices must report each device added to a
 * StandIn with its firmware ID, hardware address, version and name. It must take group and comment
 * from a CSV document list keyed by hardware address, and leave out the types listed in
 * XToolResource.ExcludedIds. XToolResource settings are static, so each test sets them before
 * searching and resets them in finally.
 */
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
        // Only this test's stand-ins count: another stand-in on this machine may answer a broadcast too.
        static Device[] Ours(StandIn standIn, Device[] found)
        {
            // A found device is kept only when its Address equals one the StandIn holds; the order
            // of found is kept.
            return found.Where(d => standIn.Devices.Any(s => s.Address.Equals(d.Address))).ToArray();
        }

        [Fact]
        public void SearchFindsEachStandInWithItsOwnDetails()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.3", "X5", "02-00-00-00-00-03", "6.10", "First");
            standIn.Add("127.0.0.33", "W1", "02-00-00-00-00-33", "6.20", "Second");
            standIn.Start();
            try
            {
                // The single CSV row is keyed by the .3 device's hardware address. The asserts
                // expect group Lab and comment Bench on that device, while its Name stays First as
                // reported, not the row's second field.
                XToolResource.DocumentList = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(XToolResource.DocumentList, "\"02-00-00-00-00-03\",\"Kept\",\"Lab\",\"Bench\"\n");
                DeviceFinder finder = LoopbackNet.Finder();
                // Clearing ExcludedIds keeps a value left by an earlier test from hiding either
                // device.
                XToolResource.ExcludedIds = "";
                Device[] found = Ours(standIn, finder.FindLocalDevices());
                Assert.Equal(2, found.Length);
                Device first = found.Single(d => d.Address.ToString() == "127.0.0.3");
                Device second = found.Single(d => d.Address.ToString() == "127.0.0.33");
                Assert.Equal(new[] { "X5", "02-00-00-00-00-03", "6.10", "First" },
                    new[] { first.FirmwareType.ID, first.HardwareAddress, first.FirmwareVersion, first.Name });
                Assert.Equal(new[] { "Lab", "Bench" }, new[] { first.m_group, first.m_comment });
                Assert.Equal(new[] { "W1", "02-00-00-00-00-33", "6.20", "Second" },
                    new[] { second.FirmwareType.ID, second.HardwareAddress, second.FirmwareVersion, second.Name });

                // FindDevice is checked both by IP address and by hardware address string.
                Assert.Equal("X5", finder.FindDevice(IPAddress.Parse("127.0.0.3")).FirmwareType.ID);
                Assert.Equal("127.0.0.33", finder.FindDevice("02-00-00-00-00-33").Address.ToString());
            }
            finally
            {
                System.IO.File.Delete(XToolResource.DocumentList);
                XToolResource.DocumentList = "";
                standIn.Stop();
            }
        }

        [Fact]
        public void ExcludedAndUnknownTypesAndStoppedDevicesAreNotFound()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.4", "X5");
            standIn.Add("127.0.0.5", "W1");
            // With nothing excluded, all three devices must be found. With W1 and _UNK excluded,
            // only the X5 at .4 may remain, so the ZZ device must go as well.
            standIn.Add("127.0.0.6", "ZZ");
            standIn.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                XToolResource.ExcludedIds = "";
                Assert.Equal(3, Ours(standIn, finder.FindLocalDevices()).Length);
                XToolResource.ExcludedIds = "W1,_UNK";
                Assert.Equal(new[] { "127.0.0.4" }, Ours(standIn, finder.FindLocalDevices()).Select(d => d.Address.ToString()));
            }
            finally
            {
                XToolResource.ExcludedIds = "";
                standIn.Stop();
            }
            // After Stop, a new finder must get no answer from .4 and FindDevice returns null;
            // this runs after the finally block has reset the settings.
            Assert.Null(LoopbackNet.Finder().FindDevice(IPAddress.Parse("127.0.0.4")));
        }
    }
}
