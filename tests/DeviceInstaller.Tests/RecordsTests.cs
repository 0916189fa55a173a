/*
 * Tests ConfigRecords, which loads a device's records into a PropertyGridEx grid. CobOS setup
 * records must be decoded into categories and named rows, and a reload must replace the rows.
 * Gateway bytes must read correctly for an address with 4 in byte two. A1 devices must show config
 * and status groups, and a Gordian device a notice row. It also tests MyTypeConverter and MyEditor
 * in a plain PropertyGrid, and checks that records whose first fetch failed are fetched again.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class RecordsTests
    {
        /// <summary>
        /// Starts SetupPropertyGridAsync and pumps messages while polling IsCompleted. Result is
        /// read only after completion, and a false result fails the test before the private grid
        /// field is returned.
        /// </summary>
        static PropertyGridEx.PropertyGridEx Load(ConfigRecords records)
        {
            Task<bool> load = records.SetupPropertyGridAsync();
            Assert.True(Ui.Until(() => load.IsCompleted));
            Assert.True(load.Result);
            return Ui.Field<PropertyGridEx.PropertyGridEx>(records, "propertyGridConfig");
        }

        /// <summary>
        /// Each call builds a new finder through LoopbackNet, which first sets the adapter and
        /// broadcast addresses again.
        /// </summary>
        static Device Find(string address)
        {
            return LoopbackNet.Finder().FindDevice(IPAddress.Parse(address));
        }

        [Fact]
        public void CobosSetupRecordsAreDecodedAndReloadListsThemOnce()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.72", "X5", name: "Bench Unit");
            standIn.Start();
            Ui.Start();
            try
            {
                var records = new ConfigRecords(Find("127.0.0.72"), false);
                PropertyGridEx.PropertyGridEx grid = Load(records);
                // Categories are matched with Contains, so "Setup Record 0" and "Setup Record 5"
                // need only appear within a category's text.
                string[] categories = grid.Item.Select(p => p.Category).Distinct().ToArray();
                Assert.Contains(categories, c => c.Contains("Setup Record 0"));
                Assert.Contains(categories, c => c.Contains("Setup Record 5"));
                Assert.Contains(grid.Item, p => p.Name == "Unit Name" && "Bench Unit".Equals(p.Value));
                // The row count before the reload is what the reloaded grid must match.
                int rows = grid.Item.Count;

                ToolStripItem reload = Ui.Field<ToolStripItem>(records, "toolStripButtonRefresh");
                // The tool strip handler is private, so it is invoked by reflection with a click
                // event naming the refresh button.
                typeof(ConfigRecords).GetMethod("propertyGridConfig_ToolStrip_ItemClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(records, new object[] { grid.ToolStrip, new ToolStripItemClickedEventArgs(reload) });
                // The reload is done when its busy circle stops; the stand-in must outlive it.
                var busy = Ui.Field<MRG.Controls.UI.LoadingCircle>(records, "loadingCircle");
                Assert.True(Ui.Until(() => !busy.Active, 10));
                // The same count and a single Unit Name row show that the reload replaced the rows
                // rather than adding a second set.
                Assert.True(grid.Item.Count == rows && grid.Item.Count(p => p.Name == "Unit Name") == 1);
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void CobosAddressesShowTheirOwnBytesWhenTheDeviceAddressHasAFourInByteTwo()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.4.75", "X5");
            standIn.Start();
            Ui.Start();
            try
            {
                PropertyGridEx.PropertyGridEx grid = Load(new ConfigRecords(Find("127.0.4.75"), false));
                Assert.Contains(grid.Item, p => p.Name == "Gateway Address" && "127.0.0.1".Equals(p.Value));
            }
            finally
            {
                standIn.Stop();
            }
        }

        /// <summary>
        /// Gives MyTypeConverter and MyEditor a real property to work on inside a PropertyGrid,
        /// through its Number.
        /// </summary>
        public class Setting
        {
            [TypeConverter(typeof(MyTypeConverter)), Editor(typeof(MyEditor), typeof(UITypeEditor))]
            public int Number { get; set; }
        }

        [Fact]
        public void GridEditorsKeepTheValueOnTextThatIsNoNumberAndReturnTheYesAnswer()
        {
            Ui.Start();
            using (var form = new Form())
            {
                var grid = new PropertyGrid { SelectedObject = new Setting { Number = 7 }, Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                // The selected grid item serves below as both the descriptor context and the
                // service provider.
                var context = (ITypeDescriptorContext)grid.SelectedGridItem;
                // Other windows are closed as they open, so a message raised by the text "seven"
                // does not block ConvertFrom; 7 must come back unchanged.
                using (Ui.WhenOpen(f => f != form, f => f.Close()))
                    Assert.Equal(7, new MyTypeConverter().ConvertFrom(context, CultureInfo.InvariantCulture, "seven"));
                // The question is answered Yes where the box offers it, and closed otherwise.
                using (Ui.WhenOpen(f => f != form, f =>
                {
                    // Mnemonic ampersands are stripped before the text is compared with Yes; after
                    // that answer, EditValue must return true rather than the 7 passed in.
                    Button yes = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                    if (yes != null)
                        yes.PerformClick();
                    else
                        f.Close();
                }))
                    Assert.Equal(true, new MyEditor().EditValue(context, (IServiceProvider)context, 7));
            }
        }

        [Fact]
        public void ArDeviceShowsConfigAndStatusGroupsAndOtherTypesTheNotice()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.73", "A1");
            // gordian: true makes this X5 entry come back as a Gordian Device, as the IsType
            // assert checks.
            standIn.Add("127.0.0.74", "X5", gordian: true);
            standIn.Start();
            Ui.Start();
            try
            {
                Device ar = Find("127.0.0.73");
                // With false, the grid must have an Interface category; with true, it must have
                // rows outside any READONLY category.
                Assert.Contains(Load(new ConfigRecords(ar, false)).Item, p => p.Category.Contains("Interface"));
                Assert.NotEmpty(Load(new ConfigRecords(ar, true)).Item.Where(p => !p.Category.Contains("READONLY")));

                Device gordian = Find("127.0.0.74");
                Assert.IsType<Lormerio.Platforms.Gordian.Device>(gordian);
                // The Gordian device's grid must hold a row whose name says it does not support
                // setup records.
                Assert.Contains(Load(new ConfigRecords(gordian, false)).Item, p => p.Name.Contains("does not support setup records"));
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void ReloadAfterTheDeviceIsChangedListsTheNewDevicesRecords()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.140", "X5", name: "First Unit");
            standIn.Add("127.0.0.141", "X5", name: "Second Unit");
            standIn.Start();
            Ui.Start();
            try
            {
                var records = new ConfigRecords(Find("127.0.0.140"), false);
                // Device is replaced before the first load, so Load must fetch from .141 and show
                // Second Unit.
                records.Device = Find("127.0.0.141");
                Assert.Contains(Load(records).Item, p => p.Name == "Unit Name" && "Second Unit".Equals(p.Value));
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void RecordsWhoseFirstFetchFailedAreFetchedAgainOnTheNextSelection()
        {
            var standIn = new StandIn();
            // The returned StandInDevice is kept so its ConfigXml and StatusXml can be changed
            // while the window is open.
            StandInDevice unit = standIn.Add("127.0.0.142", "A1", "02-00-00-00-01-42", name: "Late Unit");
            standIn.Start();
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            try
            {
                form.Show();
                Ui.SelectDevice(form, "Late Unit");
                Ui.Settle(form);
                TabControl tabs = Ui.Field<TabControl>(form, "tabControl1");
                TabPage[] pages = { Ui.Field<TabPage>(form, "tabSetupRecords"), Ui.Field<TabPage>(form, "tabStatusRecords") };
                // Shows a records tab and waits for its fetch to end; the grid shown is returned.
                Func<TabPage, PropertyGridEx.PropertyGridEx> show = page =>
                {
                    // Moving to tab 0 first makes selecting the page a real change whenever the
                    // page is not tab 0.
                    tabs.SelectedIndex = 0;
                    tabs.SelectedTab = page;
                    ConfigRecords records = page.Controls.OfType<ConfigRecords>().Single();
                    var busy = Ui.Field<MRG.Controls.UI.LoadingCircle>(records, "loadingCircle");
                    // Waits up to 20 s for the fetch to end, then pumps one more second before the
                    // grid is read.
                    Assert.True(Ui.Until(() => !busy.Active, 20));
                    Ui.Until(() => false, 1);
                    return Ui.Field<PropertyGridEx.PropertyGridEx>(records, "propertyGridConfig");
                };

                // The device answers with no XML, then as it should.
                unit.ConfigXml = unit.StatusXml = "";
                // With empty XML, each tab's grid must come back with no rows.
                foreach (TabPage page in pages)
                    Assert.Empty(show(page).Item);
                // After null is set, the same tabs, shown again, must list an Interface category,
                // so the earlier failed fetch is not kept.
                unit.ConfigXml = unit.StatusXml = null;
                foreach (TabPage page in pages)
                    Assert.Contains(show(page).Item, p => p.Category.Contains("Interface"));
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
            }
        }
    }
}
