/*
 * Checks that device objects found on loopback read their configuration, take changed port and
 * trigger settings, and give them back on a second read, and that an X3 device shows the property
 * rows of an X5 device plus one RS485 row. Each test adds devices to a StandIn, starts it, finds
 * them by IP address through LoopbackNet.Finder, and stops the StandIn in a finally block, so a
 * failing assert still leaves no StandIn running.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using DeviceStandIn;
using Lormerio.IO.Tunnel;
using Lormerio.Platforms;
using Lormerio.Platforms.CobOS.XPort;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class DeviceModelTests
    {
        /// <summary>
        /// Each row gives an address, a firmware ID and the device class FindDevice must return for
        /// that ID.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.21", "X5", typeof(XPortExDevice))]
        [InlineData("127.0.0.22", "W1", typeof(WiPortDevice))]
        public void ConfigurationReadsFromTheDeviceAndChangedPortAndTriggerSettingsReadBack(string address, string id, System.Type type)
        {
            var standIn = new StandIn();
            standIn.Add(address, id, name: "Bench " + id);
            standIn.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                Device device = finder.FindDevice(IPAddress.Parse(address));
                Assert.IsType(type, device);
                // GetConfiguration must run before the address, subnet, gateway and name are read;
                // the expected subnet and gateway are the same for both rows.
                device.GetConfiguration();
                Assert.Equal(address, device.IPAddress.ToString());
                Assert.Equal("255.255.255.0", device.Subnet.ToString());
                Assert.Equal("127.0.0.1", device.Gateway.ToString());
                Assert.Equal("Bench " + id, device.Name);
                // Both device classes are cast to the CobOS Device to reach its Ports, which must
                // number two.
                var cobos = (Lormerio.Platforms.CobOS.Device)device;
                Assert.Equal(2, cobos.NumberOfPorts);

                // The old local port is kept so the read-back can expect exactly one more: if it
                // reads 10001, 10002 must come back.
                int localPort = cobos.Ports[0].LocalPort;
                cobos.Ports[0].LocalPort = localPort + 1;
                cobos.Ports[0].AcceptPassiveConnection = ConnectionAcceptance.WithActiveDTR;
                cobos.Ports[0].ActiveConnection = ConnectionStartup.AutoStart;
                // Only the WiPort device has the email trigger, so its data size is changed on the
                // W1 row alone.
                if (device is WiPortDevice)
                    ((WiPortDevice.EmailTrigger)((WiPortDevice)device).Triggers[0]).SizeOfData = SizeOfDataEnum.Two_Bytes;
                // Any nonzero result repeats SetConfiguration after 2.5 s, with no limit on the
                // number of tries.
                while (device.SetConfiguration() != 0)
                    System.Threading.Thread.Sleep(2500);

                // The asserts below read through a second FindDevice and GetConfiguration, not
                // through the object changed above.
                System.Threading.Thread.Sleep(2500);
                Device again = finder.FindDevice(IPAddress.Parse(address));
                again.GetConfiguration();
                var port = ((Lormerio.Platforms.CobOS.Device)again).Ports[0];
                Assert.Equal(localPort + 1, port.LocalPort);
                Assert.Equal(ConnectionAcceptance.WithActiveDTR, port.AcceptPassiveConnection);
                Assert.Equal(ConnectionStartup.AutoStart, port.ActiveConnection);
                if (again is WiPortDevice)
                    Assert.Equal(SizeOfDataEnum.Two_Bytes, ((WiPortDevice.EmailTrigger)((WiPortDevice)again).Triggers[0]).SizeOfData);
            }
            finally
            {
                standIn.Stop();
            }
        }

        /// <summary>
        /// Compares property names as TypeDescriptor reports them. The X3 set must equal the X5 set
        /// plus RS485_TXEN. Both lists are sorted, so order does not count.
        /// </summary>
        [Fact]
        public void AnXPort485ShowsTheRowsOfAnXPortExAndItsRs485Pin()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.24", "X5");
            standIn.Add("127.0.0.25", "X3");
            standIn.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                Device ex = finder.FindDevice(IPAddress.Parse("127.0.0.24"));
                Device rs485 = finder.FindDevice(IPAddress.Parse("127.0.0.25"));
                Assert.IsType<XPort485Device>(rs485);
                ex.GetConfiguration();
                rs485.GetConfiguration();
                var expected = TypeDescriptor.GetProperties(ex).Cast<PropertyDescriptor>().Select(p => p.Name).ToList();
                expected.Add("RS485_TXEN");
                var shown = TypeDescriptor.GetProperties(rs485).Cast<PropertyDescriptor>().Select(p => p.Name);
                Assert.Equal(expected.OrderBy(n => n), shown.OrderBy(n => n));
            }
            finally
            {
                standIn.Stop();
            }
        }
    }
}
