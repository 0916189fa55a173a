using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Installer;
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
                Assert.True(Ui.Until(() => Ui.Field<Button>(wizard, "buttonClose").Text == "Close", 90));
                return Ui.Field<Label>(wizard, "labelStatus").Text;
            }
            finally
            {
                wizard.Close();
            }
        }

        static string Save(SectionType type, string path, byte[] data, string dir)
        {
            var installation = new Installation();
            installation.Items.Add(path == null ? new InstallationItem(type, 0, data) : new InstallationItem(type, 0, path, data, null, dir));
            string file = Path.GetTempFileName();
            installation.Save(file);
            return file;
        }

        [Fact]
        public void CobosTakesItsFirmwareByTftpAndXPortArByFtpAndIsFoundAgain()
        {
            byte[] firmware = new byte[3000];
            new Random(10).NextBytes(firmware);
            var standIn = new StandIn();
            StandInDevice cobos = standIn.Add("127.0.0.81", "U3", "02-00-00-00-00-81");
            StandInDevice ar = standIn.Add("127.0.0.82", "A1", "02-00-00-00-00-82");
            standIn.Start();
            Ui.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                string status = Upgrade(finder.FindDevice(IPAddress.Parse("127.0.0.81")), Save(SectionType.FlashPartition, null, firmware, null));
                Assert.Contains("found again", status);
                Assert.Equal(firmware, cobos.GetFile("U3"));

                status = Upgrade(finder.FindDevice(IPAddress.Parse("127.0.0.82")), Save(SectionType.UpgradeFirmwareViaFTP, "fw.rom", firmware, "/"));
                Assert.Contains("found again", status);
                Assert.Equal(firmware, ar.GetFile("/fw.rom"));
            }
            finally
            {
                standIn.Stop();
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
            using (Ui.WhenOpen(f => f != wizard && !(f is Form1), f => { shown = f.Text; f.Close(); }))
                Assert.False(wizard.LoadFile(text));
            Assert.NotNull(shown);
            Assert.Contains("exceeds the remaining length", Ui.Field<Label>(wizard, "labelStatus").Text);
            wizard.Close();
        }
    }
}
