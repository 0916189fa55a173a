using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DeviceStandIn;
using Lormerio.Platforms;
using Xunit;

namespace DeviceInstaller.Tests
{
    public class AssignResetTests
    {
        /// <summary>
        /// Gives the first device node whose address text matches exactly, or null while the tree
        /// does not hold it yet; callers poll it through Ui.Until.
        /// </summary>
        static DeviceTreeNode Node(Form1 form, string address)
        {
            TreeView tree = Ui.Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree;
            return DeviceTreeView.DeviceNodes(tree.Nodes).FirstOrDefault(n => n.Device.Address.ToString() == address);
        }

        // Runs the task on a task manager, as the main window does; returns it once it is complete.
        static Task Run(Task task)
        {
            var manager = new TaskManager();
            Task done = null;
            manager.Complete += (s, e) => done = e.Task;
            manager.AddTask(task);
            // The test fails here if Complete is not raised with a task within the limit; done
            // keeps the task the event reports.
            Assert.True(Ui.Until(() => done != null, 40));
            manager.Enabled = false;
            return done;
        }

        // Binds the port as a program that shares no port does: this fails while any socket holds it.
        static Socket Bind(int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // With ReuseAddress off, Bind throws a SocketException while another socket holds the
            // loopback port, so a successful call shows the port is free.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            return socket;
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
                // The Device object is taken before the reset so that the same object's
                // OnlineStatus is watched afterwards; the reset count is read first as the
                // baseline.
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
                // For two seconds, batches of 1000 tasks with a 3600 delay are queued and then
                // cancelled, so adds and cancels race the worker; a plain task added afterwards
                // must still raise Complete within the limit.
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
            // "127.0.0" has only three groups, so OK_Click must refuse it: any form other than the
            // dialog and Form1 that opens is counted as the warning and closed, and the dialog
            // must not end with DialogResult.OK.
            Ui.Field<TextBox>(dialog, "textAddress").Text = "127.0.0";
            bool warned = false;
            using (Ui.WhenOpen(f => f != dialog && !(f is Form1), f => { warned = true; f.Close(); }))
                Ui.Call(dialog, "OK_Click", dialog, EventArgs.Empty);
            Assert.True(warned);
            Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            dialog.Close();
        }

        [Fact]
        public void AGordianAssignFreesItsPortsAndACancelWhileTheDeviceAnswersIsNoFailure()
        {
            var standIn = new StandIn();
            StandInDevice unit = standIn.Add("127.0.0.86", "S1", "02-00-00-00-00-86", gordian: true);
            standIn.Start();
            Ui.Start();
            try
            {
                DeviceFinder finder = LoopbackNet.Finder();
                Device device = finder.FindDevice(unit.Address);
                Assert.Null(Run(new TaskAssignGordian(device, finder, device.HardwareAddress, IPAddress.Parse("127.0.0.87"), IPAddress.Parse("255.0.0.0"), null, "", "")).Exception);
                Assert.Equal("127.0.0.87", unit.Address.ToString());
                // Ports 43282 and 43283 can only be bound, and bound at once, if the finished task
                // released them; Bind throws otherwise and fails the test.
                Bind(43282).Close();
                Bind(43283).Close();

                // Cancelled at its first step in the reply loop.
                device = finder.FindDevice(unit.Address);
                var task = new TaskAssignGordian(device, finder, device.HardwareAddress, IPAddress.Parse("127.0.0.86"), IPAddress.Parse("255.0.0.0"), null, "", "");
                // Cancel is called when the task reports step 100; the task must still end with no
                // exception and leave the device Online.
                task.OnProgress += (s, e) => { if (e.Step == 100) task.Cancel(); };
                Assert.Null(Run(task).Exception);
                Assert.Equal(OnlineStatus.Online, device.OnlineStatus);
            }
            finally
            {
                standIn.Stop();
            }
        }

        [Fact]
        public void AnAssignThatCannotSendFailsItsTask()
        {
            var standIn = new StandIn();
            standIn.Add("127.0.0.79", "X5", "02-00-00-00-00-79");
            standIn.Start();
            Ui.Start();
            Ui.Settings();
            var form = new Form1();
            // Another program holds the port the assignment is sent from.
            Socket other = Bind(30718);
            try
            {
                form.Show();
                Assert.True(Ui.Until(() => Node(form, "127.0.0.79") != null));
                Ui.Field<DeviceTreeView>(form, "deviceTreeView").DeviceTree.SelectedNode = Node(form, "127.0.0.79");
                Ui.Settle(form);
                Task done = null;
                // Only a completed TaskAssign is recorded; the ?? keeps done as it was when any
                // other task completes.
                Ui.Field<TaskManager>(form, "m_taskManager").Complete += (s, e) => done = e.Task as TaskAssign ?? done;
                int errors = 0;
                using (Ui.WhenOpen(f => f is FormError, f => { errors++; f.Close(); }))
                using (Ui.WhenOpen(f => f is FormAssignIP, f =>
                {
                    Ui.Field<TextBox>(f, "textAddress").Text = "127.0.0.80";
                    Ui.Call(f, "OK_Click", f, EventArgs.Empty);
                }))
                {
                    Ui.Call(form, "AssignIP_Click", form, EventArgs.Empty);
                    // Exactly one FormError must open, and each one is closed as it opens; the
                    // recorded task must carry an exception.
                    Assert.True(Ui.Until(() => done != null && errors == 1, 40));
                }
                Assert.NotNull(done.Exception);
            }
            finally
            {
                // The port is released before the form is settled and closed.
                other.Close();
                Ui.Settle(form);
                form.Close();
                standIn.Stop();
            }
        }
    }
}
