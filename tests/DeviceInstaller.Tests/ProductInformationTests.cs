/*
 * Checks two product-table features. The Product Information menu item must be available, and must
 * list every firmware type, only while PibInformation.AllowDiBrowse is true. Products.CheckPrompt
 * must open a window only when prompting is on and the stored date is older than the day limit.
 * Static flags changed here are put back in finally.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lormerio.Windows.Forms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class ProductInformationTests
    {
        [Fact]
        public void MenuItemListsTheProductTableOnlyWhenBrowsingIsAllowed()
        {
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            try
            {
                form.Show();
                ToolStripMenuItem item = Ui.Field<ToolStripMenuItem>(form, "productInformationBaseToolStripMenuItem");
                // The item becomes available some time after Show, so it is polled for up to 5 s.
                Assert.True(Ui.Until(() => item.Available, 5));
                string[] ids = null;
                // The product window is read and closed from a timer while the click handler runs,
                // which lets Ui.Call return; ids then holds one text per ListView row.
                using (Ui.WhenOpen(f => f is FormProductInformation, f =>
                {
                    ids = f.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    f.Close();
                }))
                    Ui.Call(form, "ProductInformation_Click", item, EventArgs.Empty);
                // There must be one row per firmware type in XToolResource.Products, with X5 and
                // A1 among them.
                Assert.Equal(XToolResource.Products.FirmwareTypes.Count, ids.Length);
                Assert.Contains("X5", ids);
                Assert.Contains("A1", ids);
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
            }

            XToolResource.PibInformation.AllowDiBrowse = false;
            form = new Form1();
            try
            {
                form.Show();
                // The condition never holds, so this pumps for the full 2 s before the item is
                // checked.
                Ui.Until(() => false, 2);
                Assert.False(Ui.Field<ToolStripMenuItem>(form, "productInformationBaseToolStripMenuItem").Available);
            }
            finally
            {
                XToolResource.PibInformation.AllowDiBrowse = true;
                Ui.Settle(form);
                form.Close();
            }
        }

        [Fact]
        public void UpdatePromptAsksOnlyOnceTheDaysHavePassed()
        {
            Ui.Start();
            bool prompt = true;
            // Example: 29 days back with a 30-day limit returns Cancel and leaves the date as it
            // was.
            DateTime recent = DateTime.Now.AddDays(-29);
            DateTime kept = recent;
            Assert.Equal(DialogResult.Cancel, Products.CheckPrompt(ref prompt, ref recent, 30));
            Assert.Equal(kept, recent);

            bool off = false;
            DateTime old = DateTime.Now.AddDays(-31);
            // Example: 31 days back with prompting off; the assert requires the date to stay older
            // than 30 days, so it must not be moved to now.
            Products.CheckPrompt(ref off, ref old, 30);
            Assert.True(old < DateTime.Now.AddDays(-30));

            bool asked = false;
            // prompt is true and old is still 31 days back, so a window must open. The timer marks
            // and closes it, and the date must then fall within the last minute.
            using (Ui.WhenOpen(f => !(f is Form1), f => { asked = true; f.Close(); }))
                Products.CheckPrompt(ref prompt, ref old, 30);
            Assert.True(asked);
            Assert.True(old > DateTime.Now.AddMinutes(-1));
        }
    }
}
