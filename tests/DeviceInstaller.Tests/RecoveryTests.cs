/*
 * Runs serial recovery through the main window against a SerialRecoveryStandIn on COM41. One run
 * must leave the device holding a 5000-byte image, and a run with a missing file must fail. A run
 * whose erase the device reports as failed must also end as failed. Each test deletes its temp
 * file after the device and window are disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class RecoveryTests
    {
        /// <summary>
        /// Joins a control's text and the texts of all nested controls, recursively, each followed
        /// by a newline, so the log window can be searched as one string.
        /// </summary>
        static string Text(Control control)
        {
            return control.Text + "\n" + control.Controls.Cast<Control>().Aggregate("", (t, c) => t + Text(c));
        }

        // Recovers the X5 stand-in on COM41 with the main window's Recover command, its loop running;
        // returns the result box's text and the log.
        static string[] Recover(Form1 form, string firmware, EraseType erase = EraseType.Erase3)
        {
            // The program's own domain names its folder with a closing separator, which TaskRecover
            // puts before the loader file names; the test runner's domain leaves it off.
            string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // The slash is added only when missing, so a second Recover in the same test keeps a
            // single one.
            if (!folder.EndsWith("/"))
                ((AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(AppDomain.CurrentDomain)).ApplicationBase = folder + "/";
            // The result box first, then the log window, once the box is gone. The log window is
            // modal on this thread, so timers, which its loop runs too, close both.
            string box = null, log = null;
            // The log window's elapsed time is set on this thread only.
            int thread = Thread.CurrentThread.ManagedThreadId, otherThread = 0;
            // Four watchers are stacked. One hooks the log window's elapsed-time label. One reads
            // and closes the result box through Invoke; this is any window not Form1, FormRecover
            // or FormRecoverVerbose. One reads the log window only once box is set. One fills the
            // dialog. All stop when the using block ends.
            using (Ui.WhenOpen(f => f is FormRecoverVerbose, verbose => Ui.Field<ToolStripStatusLabel>(verbose, "tsTimeText").TextChanged += delegate
                {
                    // A label change on any thread but the test's records that thread's id.
                    if (Thread.CurrentThread.ManagedThreadId != thread)
                        otherThread = Thread.CurrentThread.ManagedThreadId;
                }))
            using (Ui.WhenOpen(f => !(f is Form1) && !(f is FormRecover) && !(f is FormRecoverVerbose), result =>
                result.Invoke((MethodInvoker)delegate { box = result.Text + ": " + result.Controls.Cast<Control>().Aggregate("", (t, c) => t + c.Text); result.Close(); })))
            using (Ui.WhenOpen(f => f is FormRecoverVerbose && box != null, verbose => { log = Text(verbose); verbose.Close(); }))
            using (Ui.WhenOpen(f => f is FormRecover, dialog =>
            {
                // The dialog is filled with the X5 type, port COM41, the erase type (Erase3 by
                // default) and the firmware path before its own Recover_Click runs.
                var types = Ui.Field<ComboBox>(dialog, "cbDeviceType");
                types.SelectedItem = types.Items.Cast<object>().Single(t => t.ToString().Contains("(X5)"));
                Ui.Field<ComboBox>(dialog, "cbPort").SelectedItem = "COM41";
                Ui.Field<ComboBox>(dialog, "cbEraseType").SelectedItem = erase;
                Ui.Field<TextBox>(dialog, "tbFirmware").Text = firmware;
                Ui.Call(dialog, "Recover_Click", dialog, EventArgs.Empty);
            }))
            {
                // This Recover_Click opens the dialog; Run then turns the loop for up to 90 s
                // until the log has been read.
                Ui.Call(form, "Recover_Click", form, EventArgs.Empty);
                Ui.Run(() => log != null, 90);
            }
            // The main window is usable again.
            Assert.True(Ui.Until(() => form.Enabled && Ui.Field<MenuStrip>(form, "menuStrip1").Enabled && !Application.OpenForms.OfType<FormRecoverVerbose>().Any()));
            // Zero means every elapsed-time update came on the test thread.
            Assert.Equal(0, otherThread);
            return new[] { box, log };
        }

        [Fact]
        public void RecoveryFromTheMainWindowLeavesTheDeviceHoldingTheFirmwareAndAMissingFileFails()
        {
            // The fixed seed, 6, makes the 5000 bytes the same on every run, so the device's image
            // can be compared byte for byte.
            byte[] firmware = new byte[5000];
            new Random(6).NextBytes(firmware);
            string path = Path.Combine(Path.GetTempPath(), "recover-test.rom");
            File.WriteAllBytes(path, firmware);
            using (var device = new SerialRecoveryStandIn(41))
            {
                device.ImageLength = firmware.Length;
                device.Start();
                Ui.Start();
                Ui.Settings("Persist=True\n");
                var form = new Form1();
                try
                {
                    form.Show();
                    Ui.Settle(form);
                    string[] result = Recover(form, path);
                    Assert.Contains("Successful", result[1]);
                    // The device must hold exactly the written bytes and must have received
                    // dlbinpf.
                    Assert.Equal(firmware, device.Image);
                    Assert.Contains("dlbinpf", device.Commands);

                    // For a path that does not exist, the file-not-found text may appear in either
                    // the box or the log, and the log must report Failed.
                    result = Recover(form, path + ".missing");
                    Assert.Contains("Could not find file", result[0] + result[1]);
                    Assert.Contains("Failed", result[1]);
                }
                finally
                {
                    Ui.Settle(form);
                    form.Close();
                }
            }
            File.Delete(path);
        }

        [Fact]
        public void AnEraseTheDeviceReportsAsFailedEndsTheRecoveryAsFailed()
        {
            string path = Path.Combine(Path.GetTempPath(), "recover-erase-test.rom");
            File.WriteAllBytes(path, new byte[5000]);
            using (var device = new SerialRecoveryStandIn(41))
            {
                // EraseFails makes the device report the erase as failed. Erase4 is chosen, and
                // the device must have received wipeflash.
                device.EraseFails = true;
                device.Start();
                Ui.Start();
                Ui.Settings("Persist=True\n");
                var form = new Form1();
                try
                {
                    form.Show();
                    Ui.Settle(form);
                    string[] result = Recover(form, path, EraseType.Erase4);
                    Assert.Contains("wipeflash", device.Commands);
                    Assert.StartsWith("Recovery Failed", result[0]);
                    Assert.Contains("Serial Recovery has Failed!", result[1]);
                }
                finally
                {
                    Ui.Settle(form);
                    form.Close();
                }
            }
            File.Delete(path);
        }
    }
}
