/*
 * Handles device tree events for the main form. Selecting a node runs processNodeSelectAsync and
 * then posts a status message. Double-clicking runs the same selection with the device forced to
 * Online and config processing bypassed, then offers a retry by hardware address if config or
 * status came back invalid. The two ProcessConfig methods put a device's cached records control
 * into its tab, creating and fetching one only when none is cached and dropping it from the cache
 * when the fetch fails.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

using System.Net;
using System.Net.Sockets;

using System.Windows.Forms;

using Microsoft.Win32;

using Microsoft.Win32.SafeHandles;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;

using System.Security;
using System.Security.Permissions;

using Dart.PowerTCP.Telnet;

using SynapticEffect.Forms;
using Lormerio.Windows.Forms;
using Lormerio.Platforms;

using Lormerio.Common;

namespace DeviceInstaller
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        public delegate void ProcessNodeDelegate(DeviceTreeNode dtNode);

        /// <summary>
        /// The sender is cast to TreeNode and handed to processNodeSelectAsync. weHaveRed is
        /// cleared before that call so a value left over from an earlier selection cannot trigger
        /// the red-devices message.
        /// </summary>
        private async void deviceTreeView_DeviceTreeAfterSelect(object sender, EventArgs e)
        {
            XToolResource.WriteToLogFile("deviceTreeView_DeviceTreeAfterSelect", false);
            weHaveRed = false;
            XToolResource.WriteToLogFile("  ==> calling processNodeSelect", false);
            await processNodeSelectAsync((TreeNode)sender);

            // The message is shown once: showRed is turned off here, and m_redDevicesMessageShown records
            // that it was shown.
            if (showRed && weHaveRed)
            {
                showRed = false;
                OnStatus(this, new StatusEventArgs(EvletixResource.GetString("Message", "RedDevices"), 11, false, ProgressBarStyle.Continuous));
                m_redDevicesMessageShown = true;
            }
            else
            {
                // A null argument is passed when no red-devices message is due.
                OnStatus(this, null);
            }
            // This runs only after the awaited selection work has finished, so the busy state and
            // the search menu are released at the end of processing.
            Busy(false);
            searchToolStripMenuItem.Enabled = true;
            weHaveRed = false;
        }

        private async void deviceTreeView_DeviceTreeDoubleClick(object sender, EventArgs e)
        {
            Device device = null;

            // The tree's current SelectedNode is used, not the sender. For a node that is not a
            // DeviceTreeNode, device stays null, so only processNodeSelectAsync runs and no retry
            // is offered.
            TreeNode node = deviceTreeView.DeviceTree.SelectedNode;
            if (node != null)
            {
                if (node is DeviceTreeNode)
                {
                    device = ((DeviceTreeNode)node).Device;
                }
            }

            // BypassProcessConfig is on only for the length of the selection call. The finally
            // clears it even if that call throws.
            try
            {
                if (device != null)
                {
                    device.BypassProcessConfig = true;
                    device.OnlineStatus = OnlineStatus.Online;
                }
                await processNodeSelectAsync(node);
            }
            finally
            {
                if (device != null)
                {
                    device.BypassProcessConfig = false;
                }
            }

            // Because OnlineStatus was set to Online before the call, the test below fires only if
            // selection processing changed the status or left ConfigValid or StatusValid false.
            // For example, a device still Online but with ConfigValid false gets the prompt.
            if (device != null)
            {
                if ((device.OnlineStatus != OnlineStatus.Online && device.OnlineStatus != OnlineStatus.Working) || device.ConfigValid == false || device.StatusValid == false)
                {
                    // A device with no hardware address gets no retry prompt.
                    if (device.HardwareAddress != String.Empty)
                    {
                        try
                        {
                            if (MessageBox.Show(this, String.Format("The configuration could not be retrieved from the device.\n\nDo you want to retry using the Mac Address of the device?\n\nIP Address: {0}\nMAC Address: {1}", device.Address, device.HardwareAddress), "Warning", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                // FindDevice runs on the UI thread while the cursor and controls
                                // are locked. The finally restores them even if it throws, and the
                                // exception then reaches the catch below.
                                Cursor cursor = Cursor;
                                Cursor = Cursors.WaitCursor;
                                DisableUserInterface();
                                StartProgressMarquee(new StatusEventArgs("Failed to find device via IP Address, attempting via Mac Address", 11, true, ProgressBarStyle.Continuous));
                                Device newDevice = null;
                                try
                                {
                                    newDevice = device.Finder.FindDevice(device.HardwareAddress);
                                }
                                finally
                                {
                                    EnableUserInterface();
                                    Cursor = cursor;
                                    StopProgressMarquee();
                                }
                                // A null result leaves the device unchanged. A match copies its
                                // addresses over, marks both record sets valid and calls
                                // ProcessSelected to process the selection again.
                                if (newDevice != null)
                                {
                                    device.Address = newDevice.Address;
                                    device.IPAddress = newDevice.IPAddress;
                                    device.OnlineStatus = OnlineStatus.Online;
                                    device.ConfigValid = true;
                                    device.StatusValid = true;
                                    deviceTreeView.ProcessSelected();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Util.ShowError("Message", "Error", "Caption", "Error", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Online or Telnet devices get records; any other status switches the tab control
        /// back to its first page. Being async void, the caller cannot await the fetch.
        /// </summary>
        async private void ProcessConfigSetupAsync(Device device)
        {
            if (device.OnlineStatus == OnlineStatus.Online || device.OnlineStatus == OnlineStatus.Telnet)
            {
                XToolResource.WriteToLogFile("ProcessConfig: ProcessSetupRecords", false);
                try
                {
                    bool wasAdded = false;
                    // The tab is cleared first so it holds only the control added below.
                    tabSetupRecords.Controls.Clear();
                    if (device.ConfigRecords == null)
                    {
                        device.ConfigRecords = new ConfigRecords(device, false);
                    }
                    else 
                    {
                        // A cached control from an earlier selection is reused without a new
                        // fetch. Its Device is pointed at this device if it refers to another one.
                        wasAdded = true;
                        ConfigRecords configRecordsControl = (ConfigRecords)device.ConfigRecords;
                        if (configRecordsControl.Device != device)
                        {
                            configRecordsControl.Device = device;
                        }
                       
                    }

                    ConfigRecords configRecords = (ConfigRecords)device.ConfigRecords;
                    configRecords.Dock = DockStyle.Fill;
                    this.tabSetupRecords.Controls.Add(configRecords);
                    
                    if (false == wasAdded)
                    {
                        // The marquee is stopped however the fetch ends. A fetch that failed or threw
                        // leaves no control cached, so the next selection fetches again.
                        StartProgressMarquee(new StatusEventArgs(EvletixResource.GetString("Task", "GetConfig"), 3, true, ProgressBarStyle.Continuous));
                        bool fetched = false;
                        try
                        {
                            fetched = await configRecords.SetupPropertyGridAsync();
                        }
                        finally
                        {
                            StopProgressMarquee();
                            if (!fetched)
                            {
                                device.ConfigRecords = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowError("Message", "Error", "Caption", "Error", ex);
                }
            }
            else
            {
                tabControl1.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Mirrors ProcessConfigSetupAsync but works on StatusRecords, builds its control with the
        /// second argument true, and writes its log line before the status check.
        /// </summary>
        async private void ProcessConfigStatusAsync(Device device)
        {
            XToolResource.WriteToLogFile("ProcessConfig: ProcessStatusRecords", false);
            if (device.OnlineStatus == OnlineStatus.Online || device.OnlineStatus == OnlineStatus.Telnet)
            {
                try
                {
                    bool wasAdded = false;
                    tabStatusRecords.Controls.Clear();
                    if (device.StatusRecords == null)
                    {
                        device.StatusRecords = new ConfigRecords(device, true);
                    }
                    else
                    {
                        wasAdded = true;
                        ConfigRecords configRecordsControl = (ConfigRecords)device.StatusRecords;
                        if (configRecordsControl.Device != device)
                        {
                            configRecordsControl.Device = device;
                        }
                    }

                    ConfigRecords statusRecords = (ConfigRecords)device.StatusRecords;
                    statusRecords.Dock = DockStyle.Fill;
                    this.tabStatusRecords.Controls.Add(statusRecords);

                    // Only a newly created control fetches. On failure StatusRecords goes back to
                    // null so the next call builds a new control, but the control just added stays
                    // in the tab until then.
                    if (false == wasAdded)
                    {
                        StartProgressMarquee(new StatusEventArgs(EvletixResource.GetString("Task", "GetConfig"), 3, true, ProgressBarStyle.Continuous));
                        bool fetched = false;
                        try
                        {
                            fetched = await statusRecords.SetupPropertyGridAsync();
                        }
                        finally
                        {
                            StopProgressMarquee();
                            if (!fetched)
                            {
                                device.StatusRecords = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowError("Message", "Error", "Caption", "Error", ex);
                }
            }
            else
            {
                tabControl1.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The sender and arguments are ignored; the handler only awaits RefreshThread.
        /// </summary>
        private async void deviceTreeView_RefreshDevice(object sender, EventArgs e)
        {
            await RefreshThread();
        }
    }
}
