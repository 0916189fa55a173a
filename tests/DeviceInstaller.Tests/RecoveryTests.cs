using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class RecoveryTests
    {
        static string Text(Control control)
        {
            return control.Text + "\n" + control.Controls.Cast<Control>().Aggregate("", (t, c) => t + Text(c));
        }

        // Recovers the X5 stand-in on COM41 from the dialog; returns the result box's text and the log.
        static string[] Recover(SerialRecoveryStandIn device, string firmware)
        {
            Ui.Start();
            var dialog = new FormRecover(XToolResource.Products.FirmwareTypes, true);
            Assert.True(dialog.hasSerialPorts);
            var types = Ui.Field<ComboBox>(dialog, "cbDeviceType");
            types.SelectedItem = types.Items.Cast<object>().Single(t => t.ToString().Contains("(X5)"));
            Ui.Field<ComboBox>(dialog, "cbPort").SelectedItem = "COM41";
            Ui.Field<ComboBox>(dialog, "cbEraseType").SelectedItem = EraseType.Erase3;
            Ui.Field<TextBox>(dialog, "tbFirmware").Text = firmware;
            Ui.Call(dialog, "Recover_Click", dialog, EventArgs.Empty);

            string box = null, log = null;
            Stopwatch watch = Stopwatch.StartNew();
            while (log == null && watch.Elapsed.TotalSeconds < 90)
            {
                Thread.Sleep(300);
                // The result box first; the log window in a later pass, once the box is gone.
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                Form result = open.FirstOrDefault(f => !(f is FormRecover) && !(f is FormRecoverVerbose));
                Form verbose = open.OfType<FormRecoverVerbose>().FirstOrDefault();
                if (result != null)
                    result.Invoke((MethodInvoker)delegate { box += result.Text + ": " + result.Controls.Cast<Control>().Aggregate("", (t, c) => t + c.Text) + "\n"; result.Close(); });
                else if (box != null && verbose != null)
                    verbose.Invoke((MethodInvoker)delegate { log = Text(verbose); verbose.Close(); });
            }
            dialog.Dispose();
            return new[] { box, log };
        }

        [Fact]
        public void RecoveryFromTheDialogLeavesTheDeviceHoldingTheFirmwareAndAMissingFileFails()
        {
            // The program's own domain names its folder with a closing separator, which TaskRecover
            // puts before the loader file names; the test runner's domain leaves it off.
            string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            if (!folder.EndsWith("/"))
                ((AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(AppDomain.CurrentDomain)).ApplicationBase = folder + "/";
            byte[] firmware = new byte[5000];
            new Random(6).NextBytes(firmware);
            string path = Path.Combine(Path.GetTempPath(), "recover-test.rom");
            File.WriteAllBytes(path, firmware);
            using (var device = new SerialRecoveryStandIn(41))
            {
                device.ImageLength = firmware.Length;
                device.Start();
                string[] result = Recover(device, path);
                Assert.Contains("Successful", result[1]);
                Assert.Equal(firmware, device.Image);
                Assert.Contains("dlbinpf", device.Commands);

                result = Recover(device, path + ".missing");
                Assert.Contains("Could not find file", result[0] + result[1]);
                Assert.Contains("Failed", result[1]);
            }
            File.Delete(path);
        }
    }
}
