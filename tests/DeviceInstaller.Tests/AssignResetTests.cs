using System;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class AssignResetTests
    {
        static DeviceTreeNode Node(Form1 form, string address)
        {
            TreeView tree = Ui.Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree;
            return DeviceTreeView.DeviceNodes(tree.Nodes).FirstOrDefault(n => n.Device.Address.ToString() == address);
        }

        [Fact]
        public void AssignMovesTheDeviceAndResetBringsItBackOnline()
        {
            var standIn = new StandIn();
            StandInDevice unit = standIn.Add("127.0.0.76", "X5", "02-00-00-00-00-76");
            standIn.Start();
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            try
            {
                form.Show();
                Assert.True(Ui.Until(() => Node(form, "127.0.0.76") != null));
                TreeView tree = Ui.Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree;
                tree.SelectedNode = Node(form, "127.0.0.76");
                Ui.Settle(form);

                using (Ui.WhenOpen(f => f is FormAssignIP, f =>
                {
                    Ui.Field<TextBox>(f, "textAddress").Text = "127.0.0.77";
                    Ui.Call(f, "OK_Click", f, EventArgs.Empty);
                }))
                    Ui.Call(form, "AssignIP_Click", form, EventArgs.Empty);
                Assert.True(Ui.Until(() => Node(form, "127.0.0.77") != null, 40));
                Assert.Equal("127.0.0.77", unit.Address.ToString());

                tree.SelectedNode = Node(form, "127.0.0.77");
                Ui.Settle(form);
                Device device = Node(form, "127.0.0.77").Device;
                int resets = unit.Resets;
                Ui.Call(form, "Reset_Click", form, EventArgs.Empty);
                Assert.True(Ui.Until(() => unit.Resets == resets + 1 && device.OnlineStatus == OnlineStatus.Online && !Ui.Field<bool>(form, "m_busy"), 60));
            }
            finally
            {
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
            }
        }

        [Fact]
        public void DelayedTasksAddedAndCancelledWhileTheWorkerRunsLeaveItRunningTasks()
        {
            var manager = new TaskManager();
            try
            {
                DateTime end = DateTime.Now.AddSeconds(2);
                while (DateTime.Now < end)
                {
                    for (int i = 0; i < 1000; i++)
                        manager.AddTask(new Task(), 3600);
                    manager.CancelAllQueuedTasks();
                }
                bool ran = false;
                manager.Complete += (sender, e) => ran = true;
                manager.AddTask(new Task());
                Assert.True(Ui.Until(() => ran, 5));
            }
            finally
            {
                manager.Enabled = false;
            }
        }

        [Fact]
        public void AMistypedAddressIsRefusedBeforeAnythingIsSent()
        {
            Ui.Start();
            var dialog = new FormAssignIP(null);
            dialog.Show();
            Ui.Field<TextBox>(dialog, "textHardware").Text = "02-00-00-00-00-78";
            Ui.Field<TextBox>(dialog, "textAddress").Text = "127.0.0";
            bool warned = false;
            using (Ui.WhenOpen(f => f != dialog && !(f is Form1), f => { warned = true; f.Close(); }))
                Ui.Call(dialog, "OK_Click", dialog, EventArgs.Empty);
            Assert.True(warned);
            Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            dialog.Close();
        }
    }
}
