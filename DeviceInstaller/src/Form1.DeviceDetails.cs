/*
 * Shows the details of whichever tree node is selected. For a device node, it fetches the device's
 * configuration on a worker task. If the fetch fails or the device is not online, it falls back to
 * a reachability check. It then rebuilds listViewDetails row by row from the device's properties.
 * For any other node, it swaps in the device list view and fills it through processNodes. The
 * single-pass do/while(false) lets early exits use break and still reach the finally block, which
 * undoes the overlays and calls ProcessConfig(false). When this runs on the UI thread, each await
 * resumes there, so controls are touched directly between awaits.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using SynapticEffect.Forms;
using System.Linq;
using Lormerio.Platforms;
using Lormerio.Common;
using Lormerio.Windows.Forms;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Lormerio.Platforms.Evolution.XPort;
using Lormerio.Platforms.SecureLinx;

namespace DeviceInstaller
{
    public partial class Form1 : System.Windows.Forms.Form
    {

        /// <summary>
        /// Takes the node the user selected. A null node, or a DeviceTreeNode whose Device is null,
        /// does nothing beyond the cleanup in finally. Exceptions raised outside the configuration
        /// fetch loop are not caught here; they reach the caller after finally has run.
        /// </summary>
        private async Task processNodeSelectAsync(TreeNode node)
        {
            XToolResource.WriteToLogFile("processNodeSelect", true);

            // Records whether the device path was taken, so finally stops loadingCircle2 only in
            // that case. Null nodes and non-device nodes never start it.
            bool switchOverlays = false;
            try
            {
                // Raised before any work so the loading panel covers the details area. finally
                // sends it back on every exit path, including breaks and exceptions.
                deviceDetailsLoadingCirclePanel.BringToFront();

                // Runs exactly once. Each break below is an early exit that skips the rest of the
                // details list and processToolBarAndMenu but still runs the finally block.
                do
                {
                    if (node != null)
                    {
                        // Only DeviceTreeNode takes the details path. Every other node type goes
                        // to the list-view branch at the bottom.
                        if (node is DeviceTreeNode)
                        {
                            DeviceTreeNode deviceTreeNode = (DeviceTreeNode)node;

                            if (deviceTreeNode.Device != null)
                            {
                                Device device = deviceTreeNode.Device;
                                switchOverlays = true;
                                // When m_busy is already set, the loading circle is not started
                                // again. finally still calls EvletixStop because switchOverlays is
                                // true.
                                if (!m_busy)
                                    EvletixStart(loadingCircle2);
                                // Updated again later to the reachability message if the
                                // configuration cannot be confirmed.
                                loadingCircle2.LoadingText = "Retrieving data from " + device.Name + ": " + device.Address;

                                // Assigned before the first await and kept even when processing
                                // stops early. The moved-device check further down compares the
                                // rediscovered hardware address against this value.
                                currentlySelectedDevice = device;

                                bool gotConfig = false;
                                bool exceptionOccurred = false;
                                // Shown only when the fetch loop finished without any exception
                                // but gotConfig stayed false, that is, when the device reported
                                // ConfigValid as false.
                                string configErrorMessage = "The configuration could not be retrieved from the device.\nWill now confirm device is still reachable";
                                Exception lastException = null;
                                // The device list view and the tab control occupy the same area.
                                // Clearing and hiding the list while showing the tabs switches the
                                // pane to the device view. The tab index is restored from the
                                // device, so each device reopens on its own tab.
                                deviceListView.Items.Clear();
                                deviceListView.Visible = false;
                                tabControl1.Visible = true;
                                tabControl1.SelectedIndex = device.SelectedTab;

                                string address = "";
                                byte[] bytes = device.IPAddress.GetAddressBytes();
                                if (bytes[0] != 0)
                                    address = device.IPAddress.ToString();
                                else
                                    address = device.Address.ToString();

                                // Only Online or Reachable devices are queried. Any other status
                                // skips the fetch with gotConfig still false, which sends the
                                // device straight to the reachability check below.
                                bool getConfig = (device.OnlineStatus == OnlineStatus.Online || device.OnlineStatus == OnlineStatus.Reachable);

                                if (getConfig)
                                {
                                    // At most two attempts. A call that returns without throwing
                                    // breaks out after the first attempt, so only a thrown
                                    // exception leads to the second attempt.
                                    for (int attempt = 0; attempt < 2; attempt++)
                                    {
                                        try
                                        {
                                            // Restarted on each attempt; finally stops it on every
                                            // exit.
                                            StartProgressMarquee(new StatusEventArgs(EvletixResource.GetString("Task", "GetConfig"), 3, true, ProgressBarStyle.Continuous));
                                            XToolResource.WriteToLogFile(string.Format("processNodeSelect: Calling GetConfiguration for {0}", device.Address.ToString()));
                                            // GetConfiguration blocks, so it runs on a thread-pool
                                            // task to keep the UI responsive. An exception thrown
                                            // inside the delegate is rethrown by the await and
                                            // handled by the catch below.
                                            await Task.Factory.StartNew(delegate ()
                                            {
                                                device.GetConfiguration();
                                            });

                                            // A call that returns normally but leaves ConfigValid
                                            // false counts as a failure. The loop still breaks in
                                            // that case, so there is no retry.
                                            if (device.ConfigValid)
                                            {
                                                gotConfig = true;
                                            }
                                            // With MarkAsUnreachable set and a finder present, a
                                            // device whose Address lies outside the finder's
                                            // subnet is set to Reachable. This happens even after
                                            // a successful fetch, and regardless of ConfigValid.
                                            if (device.Finder != null && XToolResource.MarkAsUnreachable && !device.Finder.IsAddressWithinSubnet(device.Address))
                                            {
                                                device.OnlineStatus = OnlineStatus.Reachable;
                                            }
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            // These flags persist after the loop. If the second
                                            // attempt also throws, lastException holds that later exception,
                                            // and that is the one shown.
                                            gotConfig = false;
                                            exceptionOccurred = true;
                                            lastException = ex;
                                            XToolResource.WriteToLogFile(string.Format("An exception occurred while attempting to retrieve the configuration for {0}\n{1}", device.Address.ToString(), ex.ToString()));
                                            // XPortARDevice gets no second attempt after an
                                            // exception. Other devices retry once.
                                            if (device is XPortARDevice)
                                                break;
                                        }
                                    }
                                    // Both the thrown case and the returned-but-invalid case are
                                    // logged with this same line.
                                    if (!gotConfig || !device.ConfigValid)
                                    {
                                        XToolResource.WriteToLogFile(string.Format("An error occurred while attempting to retrieve the configuration for {0}", device.Address.ToString()));
                                    }

                                    if (!gotConfig)
                                    {
                                        // BypassProcessConfig ends processing quietly through
                                        // finally. No message is shown, no reachability check runs
                                        // and no details list is built.
                                        if (device.BypassProcessConfig)
                                        {
                                            break;
                                        }
                                        // With no exception recorded, the failure came from
                                        // ConfigValid being false, so the generic message is
                                        // shown. Otherwise the recorded exception goes to
                                        // Util.ShowError.
                                        if (!exceptionOccurred)
                                            System.Windows.Forms.MessageBox.Show(this, configErrorMessage, "Error");
                                        else
                                            if (lastException != null)
                                            Util.ShowError(lastException);
                                    }
                                }

                                // Skipped while m_forceBusy is set. Otherwise OnStatus is called
                                // with null event arguments.
                                if (!m_forceBusy)
                                    OnStatus(this, null);

                                // Entered when the device was neither Online nor Reachable, or
                                // when the configuration was not obtained. This includes a clean
                                // fetch that returned ConfigValid false.
                                if (!(device.OnlineStatus == OnlineStatus.Online || device.OnlineStatus == OnlineStatus.Reachable) || !gotConfig)
                                {
                                    Device reachableDevice = null;

                                    // First try to retrieve show device and if no response, check to see if the device might have moved. 
                                    // If so update the device address and allow the program to process the device details.
                                    // If device does not respond, show error and stop processing the device.
                                    loadingCircle2.LoadingText = "Confirming device is still reachable...";
                                    // DiscoverReachableDevice can block on the network, so it runs
                                    // off the UI thread. reachableDevice is written inside the delegate
                                    // and read only after the await completes.
                                    await Task.Factory.StartNew(delegate ()
                                    {
                                        reachableDevice = DiscoverReachableDevice(device);
                                    });

                                    // No response means the device is reported as unreachable and
                                    // processing stops through finally. The rows added below are
                                    // then never built for this selection.
                                    if (reachableDevice == null)
                                    {
                                        MessageBox.Show(this, "Device is unreachable");
                                        break;
                                    }

                                    // if the device is unreachable and the device has moved, do not process the device details.
                                    // Instead, highlight it as moved and wait to process details until a device refresh occurs.
                                    if ((currentlySelectedDevice != null) && (reachableDevice.HardwareAddress != currentlySelectedDevice.HardwareAddress))
                                    {
                                        break;
                                    }

                                    // A response from the same hardware marks the device Online
                                    // and adopts the rediscovered address, so the address row
                                    // below shows the new value. gotConfig remains false, so rows
                                    // that depend on the fetch are left out.
                                    device.OnlineStatus = OnlineStatus.Online;
                                    device.Address = reachableDevice.Address;
                                }

                                // Cleared only after all early exits have been passed, so the list
                                // is rebuilt from scratch for the device that is shown.
                                listViewDetails.Nodes.Clear();
                                productImage.Image = device.FirmwareType.ProductImage;

                                /*****************************************
                                 * Start Adding Device Details to the List 
                                 *****************************************/
                                // Add notification that the device has no configuration retrieved
                                if (!(device is Lormerio.Platforms.Gordian.Device))
                                {
                                    // Gordian devices skip both red warning rows, even when the
                                    // configuration or status is invalid.
                                    if (!gotConfig || !device.ConfigValid)
                                    {
                                        TreeListNode node1 = CreateListViewItem(EvletixResource.GetString("Details", "ConfigErrorProperty"), EvletixResource.GetString("Details", "ConfigErrorValue"));
                                        listViewDetails.Nodes.Add(node1);
                                        node1.ForeColor = Color.Red;
                                    }

                                    if (!device.StatusValid)
                                    {
                                        TreeListNode node2 = CreateListViewItem(EvletixResource.GetString("Details", "StatusErrorProperty"), EvletixResource.GetString("Details", "StatusErrorValue"));
                                        listViewDetails.Nodes.Add(node2);
                                        node2.ForeColor = Color.Red;
                                    }
                                }

                                // Add the ListViewItems
                                TreeListNode tnlNode = CreateListViewItem(EvletixResource.GetString("Details", "Name"), device.Name);
                                listViewDetails.Nodes.Add(tnlNode);
                                // Only the Name, Group and Comments rows receive a Tag in this
                                // method; every other row is added untagged.
                                tnlNode.Tag = "Name";

                                // The DHCP name row needs both HasStatus and StatusValid.
                                if (device.HasStatus && device.StatusValid)
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "DHCPName"), device.m_dhcpDeviceName));

                                tnlNode = CreateListViewItem(EvletixResource.GetString("Details", "Group"), device.m_group);
                                listViewDetails.Nodes.Add(tnlNode);
                                tnlNode.Tag = "Group";

                                tnlNode = CreateListViewItem(EvletixResource.GetString("Details", "Comments"), device.m_comment);
                                listViewDetails.Nodes.Add(tnlNode);
                                tnlNode.Tag = "Comments";

                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "DeviceFamily"), device.FirmwareType.Category));

                                // A name equal to the empty string is omitted. A null name is not
                                // equal to "" and would still be passed to CreateListViewItem.
                                if (device.ShortName != "")
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "ShortName"), device.ShortName));
                                if (device.LongName != "")
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "LongName"), device.LongName));

                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Type"), device.FirmwareType.Name));
                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "ID"), device.FirmwareType.ID));
                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "HardwareAddress"), device.HardwareAddress.ToString()));
                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "FirmwareVersion"), device.FirmwareVersion.ToString()));
                                // The extended firmware row is added for XPortARDevice even when
                                // m_SCRValid is false.
                                if (device.m_SCRValid || device is XPortARDevice)
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "ExtFirmwareVersion"), device.m_VersionFromSCR));
                                // The status text comes from a resource key built from the enum
                                // name. Example: OnlineStatus.Reachable looks up "Reachable" in
                                // the "OnlineStatus" group.
                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "OnlineStatus"), EvletixResource.GetString("OnlineStatus", device.OnlineStatus.ToString())));
                                // The IPv4 and IPv6 rows depend on what the device supports. A
                                // device may show both, one, or neither.
                                if (device.SupportsIpv4)
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "IPAddress"), device.Address.ToString()));
                                if (device.SupportsIpv6)
                                {
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "IPV6 Link Local Address"), device.AddressIpv6LinkLocalString));
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "IPV6 Global Address"), device.AddressIpv6GlobalString));
                                }

                                // Configuration rows appear only when ConfigValid is true and the
                                // device is not a SecureLinxDevice. Gordian devices get their own
                                // rows whether or not gotConfig is set. Other devices get the full
                                // set only when this call's fetch succeeded; otherwise they get
                                // just the partition count.
                                if (device.ConfigValid && !(device is SecureLinxDevice))
                                {
                                    // dynamicIP holds a resource key passed to GetString, not text
                                    // to display.
                                    string dynamicIP = device.DynamicIP ? "Dynamically" : "Statically";
                                    if (device is Lormerio.Platforms.Gordian.Device)
                                    {
                                        Lormerio.Platforms.Gordian.Device gordianDevice = (Lormerio.Platforms.Gordian.Device)device;
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupDynamicIP"), EvletixResource.GetString("Details", dynamicIP)));

                                        if (device.DynamicIP)
                                        {
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Dhcp"), EvletixResource.GetString("Bool", gordianDevice.DHCP.ToString())));
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Bootp"), EvletixResource.GetString("Bool", gordianDevice.BOOTP.ToString())));
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Rarp"), EvletixResource.GetString("Bool", gordianDevice.RARP.ToString())));
                                            // AutoIP is always listed as False for Gordian
                                            // devices.
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "AutoIP"), EvletixResource.GetString("Bool", "False")));
                                            if (device.StatusValid)
                                            {
                                                // Subnet and gateway rows require a valid status.
                                                // The gateway text is shown only when
                                                // statusAvailable accepts the subnet string;
                                                // otherwise the shared m_unableToRetrieve text is
                                                // used.
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SubnetMask"), ValueOrUnknown(device.Subnet.ToString())));
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Gateway"), statusAvailable(device.Subnet.ToString()) ? device.Gateway.ToString() : Form1.m_unableToRetrieve));
                                            }
                                        }

                                        // Compared against string.Empty, so an empty company name
                                        // adds no row.
                                        if (gordianDevice.CompanyName != string.Empty)
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "CompanyName"), gordianDevice.CompanyName));
                                    }
                                    else if (gotConfig)
                                    {
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupDynamicIP"), EvletixResource.GetString("Details", dynamicIP)));
                                        if (device.DynamicIP)
                                        {
                                            if (device is XPortARDevice)
                                            {
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Dhcp"), EvletixResource.GetString("Bool", device.m_DHCP.ToString())));
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Bootp"), EvletixResource.GetString("Bool", device.m_Bootp.ToString())));
                                            }
                                            else
                                            {
                                                // Other devices carry their boot flags in the third
                                                // octet of IPAddress, and a cleared bit means the
                                                // method is on: 0x2 is DHCP, 0x4 is BOOTP, 0x1 is
                                                // AutoIP. Example: an octet of 0x04 leaves 0x2 and
                                                // 0x1 clear, so DHCP and AutoIP show True and BOOTP
                                                // shows False.
                                                byte bootFlag = device.IPAddress.GetAddressBytes()[2];
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Dhcp"), EvletixResource.GetString("Bool", (bootFlag & 0x2) == 0 ? bool.TrueString : bool.FalseString)));
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Bootp"), EvletixResource.GetString("Bool", (bootFlag & 0x4) == 0 ? bool.TrueString : bool.FalseString)));
                                                // RARP is always listed as False on this path.
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Rarp"), EvletixResource.GetString("Bool", "False")));
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "AutoIP"), EvletixResource.GetString("Bool", (bootFlag & 0x1) == 0 ? bool.TrueString : bool.FalseString)));
                                            }
                                        }

                                        // Subnet and gateway are shown whether or not the address
                                        // is dynamic. Unlike the Gordian path, they are not gated
                                        // on StatusValid.
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SubnetMask"), ValueOrUnknown(device.Subnet.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Gateway"), device.Gateway.ToString()));

                                        if (device.Interfaces.Length > 0)
                                        {
                                            // A lone interface with a blank name adds no
                                            // Interfaces node. Any other non-empty set is shown,
                                            // with the interface count as the node's value.
                                            if (device.Interfaces.Length != 1 || !string.IsNullOrWhiteSpace(device.Interfaces[0].Name))
                                            {
                                                TreeListNode interfacesNode = CreateListViewItem("Interfaces", device.Interfaces.Length.ToString());
                                                foreach (Lormerio.Platforms.Interface iface in device.Interfaces)
                                                {
                                                    TreeListNode n = CreateListViewItem(iface.Name, "");
                                                    interfacesNode.Nodes.Add(n);
                                                    if (iface.DeviceStatus.Count > 0)
                                                    {
                                                        TreeListNode s = CreateListViewItem("Status", "");
                                                        n.Nodes.Add(s);

                                                        // The interface row's value summarizes its "status"
                                                        // and "ip address" entries. If a key repeats, the
                                                        // last value wins. Example: status "up" with an ip
                                                        // entry gives "up : " followed by the ip. Without an
                                                        // ip entry it gives just "up". Without a status
                                                        // entry the text starts with an empty status.
                                                        string stat = "";
                                                        string ip = "";
                                                        foreach (KeyValuePair<string, string> kvp in iface.DeviceStatus)
                                                        {
                                                            s.Nodes.Add(CreateListViewItem(kvp.Key, kvp.Value));

                                                            // save status and ip address for the interface summary
                                                            if (kvp.Key == "status")
                                                                stat = kvp.Value;
                                                            if (kvp.Key == "ip address")
                                                                ip = kvp.Value;
                                                        }
                                                        // The row was created with an empty value, so its
                                                        // first sub-item is overwritten with the summary.
                                                        if (String.IsNullOrEmpty(ip))
                                                            n.SubItems[0].Text = string.Format("{0}", stat);
                                                        else
                                                            n.SubItems[0].Text = string.Format("{0} : {1}", stat, ip);
                                                    }

                                                    // Configuration pairs become child rows in the order
                                                    // the dictionary enumerates them, with no summary on
                                                    // the interface row.
                                                    if (iface.DeviceConfiguration.Count > 0)
                                                    {
                                                        TreeListNode c = CreateListViewItem("Configuration", "");
                                                        n.Nodes.Add(c);

                                                        foreach (KeyValuePair<string, string> kvp in iface.DeviceConfiguration)
                                                        {
                                                            c.Nodes.Add(CreateListViewItem(kvp.Key, kvp.Value));
                                                        }
                                                    }
                                                }
                                                // Added only after all its children are built, then
                                                // expanded so the interfaces are visible without a
                                                // click.
                                                listViewDetails.Nodes.Add(interfacesNode);
                                                interfacesNode.Expand();
                                            }
                                        }

                                        // XPortARDevice gets no partition-count row on this path.
                                        if (!(device is XPortARDevice))
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumCobParts"), device.NumCobPartitions().ToString()));

                                        if (device is Lormerio.Platforms.CobOS.Device)
                                        {
                                            Lormerio.Platforms.CobOS.Device cobDevice = (Lormerio.Platforms.CobOS.Device)device;
                                            // The port count is hidden only when the device has
                                            // analog inputs and zero ports. The condition reduces
                                            // to !hasAnalogInputs || NumberOfPorts > 0.
                                            if (!device.hasAnalogInputs || (device.hasAnalogInputs && cobDevice.NumberOfPorts > 0))
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumPorts"), cobDevice.NumberOfPorts.ToString()));

                                            if (device.hasAnalogInputs)
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumAnalogInputs"), device.numAnalogInputs.ToString()));
                                            if (device.hasAnalogOutputs)
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumAnalogOutputs"), device.numAnalogOutputs.ToString()));
                                            if (device.hasRelayOutputs)
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumRelayOutputs"), device.numRelayOutputs.ToString()));

                                            // An XPortARDevice reaching this CobOS branch shows
                                            // config-pin and email-trigger rows instead of TCP
                                            // keepalive.
                                            if (!(device is XPortARDevice))
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "TcpKeepAlive"), cobDevice.m_tcpKeepalive.ToString()));
                                            else
                                            {
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupConfigPins"), EvletixResource.GetString("Bool", device.m_configPinsAvailable.ToString())));
                                                listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupEmailTriggers"), EvletixResource.GetString("Bool", device.m_emailTriggerAvailable.ToString())));
                                            }
                                        }
                                    }
                                    else if (!device.m_SCRValid)
                                    {
                                        // Without a successful fetch, the partition count is still
                                        // shown: for all but XPortARDevice when SCR data is
                                        // invalid, and for every device when it is valid.
                                        if (!(device is Lormerio.Platforms.Evolution.XPort.XPortARDevice))
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumCobParts"), device.NumCobPartitions().ToString()));
                                    }
                                    else
                                    {
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "NumCobParts"), device.NumCobPartitions().ToString()));
                                    }

                                    // The telnet rows are added for every device that reaches the
                                    // configuration section, including Gordian devices and devices
                                    // whose fetch failed in this call.
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "TelnetEnabled"), EvletixResource.GetString("Bool", device.TelnetServerEnabled.ToString())));
                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "TelnetPort"), device.TelnetPort.ToString()));

                                    // The web port is shown only when the web server is enabled.
                                    if (device.WebServerEnabled)
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "WebPort"), device.WebPort.ToString()));

                                    if (!(device is XPortARDevice))
                                    {
                                        // Starts at 115200 and is raised by the availability
                                        // flags, with 921600 taking precedence over 230400.
                                        // Example: with both flags set, 921600 is shown.
                                        var maxBaudRate = EvletixCommon.BaudRateToString(BaudRate.Baud115200);
                                        if (device.m_920BaudAvailable)
                                        {
                                            maxBaudRate = EvletixCommon.BaudRateToString(BaudRate.Baud921600);
                                        }
                                        else if (device.m_230BaudAvailable)
                                        {
                                            maxBaudRate = EvletixCommon.BaudRateToString(BaudRate.Baud230400);
                                        }

                                        // Leading underscores are stripped from the
                                        // BaudRateToString result before display.
                                        maxBaudRate = maxBaudRate.TrimStart('_');
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "MaxBaudRate"), maxBaudRate));
                                    }

                                    listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "FirmwareUpgradable"), EvletixResource.GetString("Bool", device.CanUpgrade.ToString())));

                                    // Reset whenever the configuration rows are built, so a static
                                    // title from a previously shown device does not carry over. It
                                    // is then switched to WebStatic when SCR data is valid but
                                    // HTTP setup is not supported.
                                    tabWebConfig.Text = EvletixResource.GetString("Title", "WebConfig");

                                    if (device.m_SCRValid)
                                    {
                                        if (!device.m_SetupHTTP)
                                            tabWebConfig.Text = EvletixResource.GetString("Title", "WebStatic");

                                        // The whole capability block depends only on m_SCRValid,
                                        // not on gotConfig.
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupConfigPins"), EvletixResource.GetString("Bool", device.m_configPinsAvailable.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupEmailTriggers"), EvletixResource.GetString("Bool", device.m_emailTriggerAvailable.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupAesData"), EvletixResource.GetString("Bool", device.m_doesAESDataStream.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Sup485"), EvletixResource.GetString("Bool", device.m_does485.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Sup920K"), EvletixResource.GetString("Bool", device.m_920BaudAvailable.ToString())));
                                        // The wired Ethernet row is listed only for wireless
                                        // devices.
                                        if (device.IsWireless)
                                            listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupWiredEthernet"), EvletixResource.GetString("Bool", device.m_wiredAvailable.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupHttpServer"), EvletixResource.GetString("Bool", device.m_doesHTTP_Serv.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupHttpSetup"), EvletixResource.GetString("Bool", device.m_SetupHTTP.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "Sup230K"), EvletixResource.GetString("Bool", device.m_230BaudAvailable.ToString())));
                                        listViewDetails.Nodes.Add(CreateListViewItem(EvletixResource.GetString("Details", "SupGpio"), EvletixResource.GetString("Bool", device.m_GPIO_Comm.ToString())));
                                    }
                                }

                                // Reached only when no break occurred. The non-device branch calls
                                // this with 0 and null instead.
                                processToolBarAndMenu(1, device, true);

                                configErrorMessage = null;
                                lastException = null;
                            }
                        }
                        // Process all NON device details type of nodes
                        else
                        {
                            // Swaps the pane from the tabbed details back to the device list, then
                            // clears it before processNodes fills it.
                            tabControl1.Visible = false;

                            deviceListView.Visible = true;
                            deviceListView.Items.Clear();

                            // A false return from processNodes leaves the list with a single
                            // placeholder row.
                            if (!this.processNodes(node))
                            {
                                deviceListView.Items.Add(new ListViewItem("No Devices Were Found!"));
                            }

                            processToolBarAndMenu(0, null);
                        }
                    }
                } while (false);
            }
            finally
            {
                // Runs on every exit, including each break and any exception that propagates out
                // of the try.
                StopProgressMarquee();

                // Undoes the BringToFront done at the start, whatever path was taken.
                deviceDetailsLoadingCirclePanel.SendToBack();

                if (switchOverlays)
                    EvletixStop(loadingCircle2);

                // ProcessConfig(false) is the last step on every path, after the overlays have
                // been removed.
                ProcessConfig(false);
            }
        }

    }
}
