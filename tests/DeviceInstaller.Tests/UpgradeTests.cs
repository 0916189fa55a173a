using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Installer;
using Lormerio.Net.Tcp;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class UpgradeTests
    {
        // Runs the installation file on the device through the upgrade form; returns its last status.
        static string Upgrade(Device device, string file)
        {
            var wizard = new FormInstallWizard(device);
            wizard.Show();
            try
            {
                Assert.True(wizard.LoadFile(file));
                wizard.StartUpgrade();
                // Completion is detected by the close button's caption turning to Close; 90 is the
                // limit handed to Ui.Until, and a false result fails the test instead of hanging
                // it.
                Assert.True(Ui.Until(() => Ui.Field<Button>(wizard, "buttonClose").Text == "Close", 90));
                return Ui.Field<Label>(wizard, "labelStatus").Text;
            }
            finally
            {
                wizard.Close();
            }
        }

        /// <summary>
        /// Items keep the order they are passed in; each call makes a new temporary file, which is
        /// not deleted here.
        /// </summary>
        static string Save(params InstallationItem[] items)
        {
            var installation = new Installation();
            foreach (InstallationItem item in items)
                installation.Items.Add(item);
            string file = Path.GetTempFileName();
            installation.Save(file);
            return file;
        }

        [Fact]
        public void CobosTakesItsFirmwareByTftpXPortArByFtpXNetByRawFlashPagesGordianByItsLoadersTftpReadAndIsFoundAgain()
        {
            byte[] firmware = new byte[3000];
            // A fixed seed makes the 3000 bytes the same on every run, so a failure can be
            // reproduced.
            new Random(10).NextBytes(firmware);
            var standIn = new StandIn();
            StandInDevice cobos = standIn.Add("127.0.0.81", "U3", "02-00-00-00-00-81");
            StandInDevice ar = standIn.Add("127.0.0.82", "A1", "02-00-00-00-00-82");
            StandInDevice[] xnet = { standIn.Add("127.0.0.83", "X#", "02-00-00-00-00-83"), standIn.Add("127.0.0.84", "T#", "02-00-00-00-00-84") };
            StandInDevice gordian = standIn.Add("127.0.0.85", "S1", "02-00-00-00-00-85", gordian: true);
            standIn.Start();
            Ui.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                string status = Upgrade(finder.FindDevice(IPAddress.Parse("127.0.0.81")), Save(new InstallationItem(SectionType.FlashPartition, 0, firmware)));
                Assert.Contains("found again", status);
                Assert.Equal(firmware, cobos.GetFile("U3"));

                status = Upgrade(finder.FindDevice(IPAddress.Parse("127.0.0.82")), Save(new InstallationItem(SectionType.UpgradeFirmwareViaFTP, 0, "fw.rom", firmware, null, "/")));
                Assert.Contains("found again", status);
                Assert.Equal(firmware, ar.GetFile("/fw.rom"));

                // One image of both partitions: entry 0 from sector 6, entry 1 from sector 0x136.
                string partitions = Save(new InstallationItem(SectionType.FlashPartition, 0, firmware), new InstallationItem(SectionType.FlashPartition, 1, firmware));
                foreach (StandInDevice device in xnet)
                {
                    // The same two-partition file is reused for both devices.
                    status = Upgrade(finder.FindDevice(device.Address), partitions);
                    Assert.Contains("found again", status);
                    byte[] flash = device.Flash.ToArray();
                    // Offsets are the sector number times 264 bytes: sector 6 starts at 1584 and
                    // 0x136, which is 310, starts at 81840, so the two 3000-byte images do not
                    // overlap.
                    Assert.Equal(firmware, flash.Skip(6 * 264).Take(firmware.Length));
                    Assert.Equal(firmware, flash.Skip(0x136 * 264).Take(firmware.Length));
                }

                // The loader reads the image named in the authentication from the program's TFTP server.
                status = Upgrade(finder.FindDevice(gordian.Address), Save(new InstallationItem(SectionType.GordianAuthenticate, 0, "fw.bin", null, null, null),
                    new InstallationItem(SectionType.GordianWaitForReboot, 0, null), new InstallationItem(SectionType.GordianUpgradeFirmware, 0, firmware),
                    new InstallationItem(SectionType.WaitForNewBoot, 0, null)));
                // The items run in order: authenticate naming fw.bin, wait for the reboot, send
                // the firmware, then wait for the new boot. The reported address must be the one
                // the device was added with.
                Assert.Contains("found again at 127.0.0.85", status);
                Assert.Equal(firmware, gordian.GetFile("fw.bin"));
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void AGordianDeviceAnswersTheOidRequestsOfAnUpgradeOnConnectionsItWouldKeepOpen()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.86", "S1", "02-00-00-00-00-86", gordian: true);
            standIn.Start();
            try
            {
                // The first request must return a nonce; the second carries SrvrCreds and
                // SrvrNonce values and must still get 200 OK.
                var client = new OidClient(IPAddress.Parse("127.0.0.86"), 80);
                Assert.Contains("Nonce=", client.HttpGet("/nonce.auth", null));
                Assert.Contains("200 OK", client.HttpGet("/cmd_done.html", "SrvrCreds=00; SrvrNonce=00"));
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void TheTftpServerForAGordianLoaderLeavesPort69AfterAWaitTimedOut()
        {
            var server = new Lormerio.Net.Tftp.Server(IPAddress.Loopback, IPAddress.Parse("127.0.0.86"));
            // Waiting with 1 must end in a SocketException whose code is TimedOut, not in another
            // error.
            Assert.Equal(SocketError.TimedOut, Assert.Throws<SocketException>(() => server.WaitForReadRequest(1)).SocketErrorCode);
            // With nothing bound to the port any more, a read request sent there is refused.
            using (var loader = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // The receive limit of 2000 keeps the test from blocking if neither an answer nor
                // a refusal arrives.
                loader.ReceiveTimeout = 2000;
                loader.Connect(IPAddress.Loopback, 69);
                // This is a TFTP read request: opcode 1, file name fw.bin and mode octet, each
                // string zero-terminated. The 516-byte receive buffer fits one data packet, 4
                // header bytes plus 512 data bytes.
                loader.Send(System.Text.Encoding.ASCII.GetBytes("\0\u0001fw.bin\0octet\0"));
                Assert.Equal(SocketError.ConnectionRefused, Assert.Throws<SocketException>(() => loader.Receive(new byte[516])).SocketErrorCode);
            }
        }

        [Fact]
        public void AFileThatIsNoInstallationIsRefused()
        {
            Ui.Start();
            string text = Path.GetTempFileName();
            System.IO.File.WriteAllText(text, "This is a plain text file, not an installation package.");
            var wizard = new FormInstallWizard(new Lormerio.Platforms.CobOS.Device());
            wizard.Show();
            string shown = null;
            // Any other form that opens while the file loads, apart from the wizard and the main
            // Form1, has its title recorded and is closed, so a message box cannot stall LoadFile.
            using (Ui.WhenOpen(f => f != wizard && !(f is Form1), f => { shown = f.Text; f.Close(); }))
                Assert.False(wizard.LoadFile(text));
            // A non-null title proves a message appeared; the status label then carries the parse
            // error.
            Assert.NotNull(shown);
            Assert.Contains("exceeds the remaining length", Ui.Field<Label>(wizard, "labelStatus").Text);
            wizard.Close();
        }
    }
}
