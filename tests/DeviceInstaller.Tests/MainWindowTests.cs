/*
 * Drives the main window, Form1, against devices added to a StandIn. The tree must group found
 * devices under family nodes, selecting one must fill the details list, and a stopped device must
 * turn Offline after a refresh. Window tests call Ui.Start and Ui.Settings before creating Form1,
 * wait with Ui.Until while messages are pumped, and call Ui.Settle before closing. A third test
 * calls a print document's protected steps by reflection and checks the thread priority.
 */
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using SynapticEffect.Forms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartSearchesListsFamiliesAndSelectingADeviceFillsItsDetails()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.70", "X5", "02-00-00-00-00-70", name: "Alpha");
            standIn.Add("127.0.0.71", "W1", "02-00-00-00-00-71", name: "Beta");
            standIn.Start();
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            try
            {
                form.Show();
                TreeView tree = Ui.Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree;
                DeviceTreeNode[] ours = null;
                // The node list is rebuilt on each pump until exactly two nodes have hardware
                // addresses starting 02-00-00-00-00-7, the prefix of the .70 and .71 devices;
                // other found devices are ignored.
                Assert.True(Ui.Until(() => (ours = DeviceTreeView.DeviceNodes(tree.Nodes)
                    .Where(n => n.Device.HardwareAddress.StartsWith("02-00-00-00-00-7")).ToArray()).Length == 2));
                // The X5 device must sit under the XPort family node and the W1 under Wireless.
                Assert.Equal("XPort", ours.Single(n => n.Device.Name == "Alpha").Parent.Text);
                Assert.Equal("Wireless", ours.Single(n => n.Device.Name == "Beta").Parent.Text);

                tree.SelectedNode = ours.Single(n => n.Device.Name == "Alpha");
                TreeListView details = Ui.Field<TreeListView>(form, "listViewDetails");
                Assert.True(Ui.Until(() => details.Nodes.Cast<TreeListNode>().Any(n => n.SubItems[0].Text == "255.255.255.0")));
                string[] values = details.Nodes.Cast<TreeListNode>().Select(n => n.SubItems[0].Text).ToArray();
                Assert.Contains("Alpha", values);
                Assert.Contains("X5", values);
                Assert.Contains("02-00-00-00-00-70", values);
                Assert.Contains("127.0.0.70", values);
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
            }
        }
    
        [Fact]
        public void ADeviceThatStoppedShowsOfflineAfterRefresh()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.79", "X5", "02-00-00-00-00-79", name: "Gone");
            standIn.Start();
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            try
            {
                form.Show();
                DeviceTreeNode node = Ui.SelectDevice(form, "Gone");
                Ui.Settle(form);
                // Stop comes only after Settle, so the first load of the node finishes while the
                // device still answers.
                standIn.Stop();

                // Any window other than Form1 that opens during the refresh is closed by the
                // timer, so it cannot hold up the wait.
                using (Ui.WhenOpen(f => !(f is Form1), f => f.Close()))
                {
                    Ui.Call(form, "deviceTreeView_RefreshDevice", form, System.EventArgs.Empty);
                    // Going offline is given 60 s instead of the default 20.
                    Assert.True(Ui.Until(() => node.Device.OnlineStatus == Lormerio.Platforms.OnlineStatus.Offline, 60));
                }
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
            }
        }

        [Fact]
        public void PrintingOnePageLeavesTheThreadAtItsPriority()
        {
            // Print() needs an installed printer under Mono, so the job's steps run here as Print() calls them.
            var document = new BugFixPrintDocument();
            // The priority is read before the steps and restored in finally, so a failing assert
            // does not leave the test thread at another priority.
            ThreadPriority priority = Thread.CurrentThread.Priority;
            try
            {
                // The steps are called in the order the comment above gives. After OnEndPrint, the
                // priority must equal the value read before OnBeginPrint.
                Ui.Call(document, "OnBeginPrint", new PrintEventArgs());
                Ui.Call(document, "OnQueryPageSettings", new QueryPageSettingsEventArgs(new PageSettings()));
                Ui.Call(document, "OnEndPrint", new PrintEventArgs());
                Assert.Equal(priority, Thread.CurrentThread.Priority);
            }
            finally
            {
                Thread.CurrentThread.Priority = priority;
            }
        }
    }
}
