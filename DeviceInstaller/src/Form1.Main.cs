/*
 * Main part of the form. It loads and saves the key=value settings file, starts device searches
 * through the task manager and fills the device tree from their results, and shows task and finder
 * status in the status strip. It also enables the commands that suit the selection, writes edited
 * detail rows back to the device, and pings the selected device on a worker thread. m_busy,
 * changed only through Busy(), gates Search, AssignIP_Click and Reset_Click. Events raised off the
 * UI thread re-post themselves with BeginInvoke before they touch any control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MRG.Controls.UI;
using SynapticEffect.Forms;
using Lormerio.Common;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace DeviceInstaller
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		#region Fields

		/// <summary>
		/// Finder of the latest Search; Options_Click reads its interface list, and assignment
		/// falls back to it when the device has no finder.
		/// </summary>
		private DeviceFinder m_finder;
		/// <summary>
		/// Index 0 holds the chosen adapter's description, which Search compares with
		/// NetworkInterface.Description; Options_Click replaces it and SaveAppValues stores it as
		/// NetworkAdapter.
		/// </summary>
		private ArrayList m_NetworkIfaceList = new ArrayList();
		private FormRecover m_frmRecover;
		/// <summary>
		/// Taken with WaitOne(0) in RefreshThread, so a refresh that starts while another ping
		/// thread holds it does nothing.
		/// </summary>
		private Mutex m_pingThreadMutex;
		/// <summary>
		/// Device that RefreshThread hands to PingThread; it is set before the worker starts.
		/// </summary>
		private Device m_pingDevice;
		/// <summary>
		/// Read by AssignIP_Click and Reset_Click; when it is null, an assignment targets a
		/// hardware address typed into the dialog.
		/// </summary>
		private Device currentlySelectedDevice;
		private TaskManager m_taskManager;

		/// <summary>
		/// Set when the window closes and cleared by RefreshThread before each refresh.
		/// </summary>
		private bool m_cancelAllPings;
		/// <summary>
		/// Written only by Busy(); while it is true, Search returns unless overrideBusy is set, and
		/// the assign and reset commands return at once.
		/// </summary>
		private bool m_busy;
		private bool m_forceBusy;
		private bool m_threadStarted;
		private bool m_useActualAddress;
		private volatile bool inProgress;
		/// <summary>
		/// Set by processNodes when a listed device is Unreachable or Reachable; processNodes does
		/// not clear it.
		/// </summary>
		private bool weHaveRed;
		private bool showRed;
		private bool m_redDevicesMessageShown;

		// Settings kept between runs by GetAppValues/SaveAppValues.
		private string LogFile;
		private string DocumentList;
		private int MaxLogFileSize;
		private bool LogUpgrade;
		private bool ShowDevicesImmediately;
		private bool LogSearch;
		private bool MarkAsUnreachable;
		private bool Persist;
		private bool AllowReset;
		private bool UseCategoryVersion;
		private bool PromptFirewall;
		private bool PromptNoComports;
		private bool PromptPIB;
		/// <summary>
		/// Stored in round-trip "o" form with the invariant culture, so it reads back the same on
		/// any locale.
		/// </summary>
		private DateTime PromptDate;
		private int PromptDays;
		private string ExcludedIds;

		/// <summary>
		/// Every key=value line of the settings file, including keys this form does not know, so a
		/// save keeps them.
		/// </summary>
		private Dictionary<string, string> m_settings = new Dictionary<string, string>();

		#endregion

		public Form1()
		{
			// Controls must exist before the settings are read, because GetAppValues fills fields
			// that the controls' handlers use later.
			InitializeComponent();
			// Loaded here already, so Form1_Shown sees the stored adapter.
			GetAppValues();
			m_taskManager = new TaskManager();
			m_taskManager.Status += new StatusEventHandler(OnStatus);
			// The assignment code adds DeviceTask_Complete to this same event later, so both
			// handlers see every finished task and each one picks tasks by type.
			m_taskManager.Complete += new TaskEventHandler(TaskManager_Complete);
		}

		private void Form1_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Makes any running ping stop; RefreshThread clears this flag again only when a new
			// refresh starts.
			m_cancelAllPings = true;
			// The task manager's thread is a foreground thread; stopping it lets the program end.
			m_taskManager.Enabled = false;
			Mediator.Remove("FormMain");
			// Keeps what the window changed (prompt choices, the adapter) for the next start.
			SaveAppValues();
		}

		#region Settings

		private static string SettingsFile
		{
			// Resolves to a DeviceInstaller folder under the user's roaming application data,
			// holding DeviceInstaller.ini.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DeviceInstaller", "DeviceInstaller.ini"); }
		}

		private string GetSetting(string key, string defaultValue)
		{
			string value;
			return m_settings.TryGetValue(key, out value) ? value : defaultValue;
		}

		private bool GetSetting(string key, bool defaultValue)
		{
			bool value;
			// bool.TryParse ignores case, so "True" and "false" both read; a missing or malformed
			// value gives the default.
			return bool.TryParse(GetSetting(key, ""), out value) ? value : defaultValue;
		}

		private int GetSetting(string key, int defaultValue)
		{
			int value;
			// An empty or non-numeric value gives the default; for example "abc" for PromptDays
			// yields 30.
			return int.TryParse(GetSetting(key, ""), out value) ? value : defaultValue;
		}

		private void GetAppValues()
		{
			// Clearing first makes the dictionary mirror the file exactly, so a second call does
			// not keep keys read before.
			m_settings.Clear();
			if (File.Exists(SettingsFile))
			{
				foreach (string line in File.ReadAllLines(SettingsFile))
				{
					// The line splits at the first '=', so values may contain '='. For example,
					// "LogFile=C:\a=b.log" gives the key "LogFile" and the value "C:\a=b.log".
					int i = line.IndexOf('=');
					// Lines without '=' or with an empty key (i == 0) are skipped, and a later
					// duplicate key overwrites an earlier one.
					if (i > 0)
					{
						m_settings[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
					}
				}
			}

			string folder = Path.GetDirectoryName(SettingsFile);
			LogFile = GetSetting("LogFile", Path.Combine(folder, "DeviceInstaller.log"));
			DocumentList = GetSetting("DocumentList", Path.Combine(folder, "DocumentList.txt"));
			MaxLogFileSize = GetSetting("MaxLogFileSize", 1048576);
			LogUpgrade = GetSetting("LogUpgrade", false);
			ShowDevicesImmediately = GetSetting("ShowDevicesImmediately", true);
			LogSearch = GetSetting("LogSearch", false);
			MarkAsUnreachable = GetSetting("MarkAsUnreachable", false);
			Persist = GetSetting("Persist", false);
			AllowReset = GetSetting("AllowReset", true);
			UseCategoryVersion = GetSetting("UseCategoryVersion", false);
			PromptFirewall = GetSetting("PromptFirewall", true);
			PromptNoComports = GetSetting("PromptNoComports", true);
			PromptPIB = GetSetting("PromptPIB", true);
			PromptDays = GetSetting("PromptDays", 30);
			// RoundtripKind matches the "o" format that SaveAppValues writes; a missing or
			// unparseable date becomes the current time.
			if (!DateTime.TryParse(GetSetting("PromptDate", ""), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out PromptDate))
			{
				PromptDate = DateTime.Now;
			}
			ExcludedIds = GetSetting("ExcludedIds", "");
			// The exclusion list is pushed into XToolResource so that other code reading it sees
			// the loaded value.
			XToolResource.ExcludedIds = ExcludedIds;

			// The adapter chosen earlier; once the list holds one (Form1_Shown checks it), it stays.
			if (m_NetworkIfaceList.Count == 0 && GetSetting("NetworkAdapter", "").Length > 0)
			{
				m_NetworkIfaceList.Add(GetSetting("NetworkAdapter", ""));
			}

			// The adapter address (its mask comes with it) and the broadcast address of searches.
			XToolResource.AdapterAddress = GetSetting("AdapterAddress", "");
			XToolResource.BroadcastAddress = IPAddress.Parse(GetSetting("BroadcastAddress", "255.255.255.255"));
		}

		private void SaveAppValues()
		{
			m_settings["LogFile"] = LogFile;
			m_settings["DocumentList"] = DocumentList;
			m_settings["MaxLogFileSize"] = MaxLogFileSize.ToString();
			m_settings["LogUpgrade"] = LogUpgrade.ToString();
			m_settings["ShowDevicesImmediately"] = ShowDevicesImmediately.ToString();
			m_settings["LogSearch"] = LogSearch.ToString();
			m_settings["MarkAsUnreachable"] = MarkAsUnreachable.ToString();
			m_settings["Persist"] = Persist.ToString();
			m_settings["AllowReset"] = AllowReset.ToString();
			m_settings["UseCategoryVersion"] = UseCategoryVersion.ToString();
			m_settings["PromptFirewall"] = PromptFirewall.ToString();
			m_settings["PromptNoComports"] = PromptNoComports.ToString();
			m_settings["PromptPIB"] = PromptPIB.ToString();
			m_settings["PromptDays"] = PromptDays.ToString();
			m_settings["PromptDate"] = PromptDate.ToString("o", CultureInfo.InvariantCulture);
			m_settings["ExcludedIds"] = ExcludedIds;
			// With no adapter chosen an empty string is saved, which GetAppValues treats as none
			// because of its Length > 0 check.
			m_settings["NetworkAdapter"] = m_NetworkIfaceList.Count > 0 ? (string)m_NetworkIfaceList[0] : "";
			// A failed write is only logged, so closing the window or confirming options never
			// throws from here.
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
				File.WriteAllLines(SettingsFile, m_settings.Select(kv => kv.Key + "=" + kv.Value).ToArray());
			}
			catch (Exception ex)
			{
				XToolResource.WriteToLogFile("SaveAppValues: " + ex.Message, false);
			}
		}

		#endregion

		#region Commands

		private string GetAppName()
		{
			return Assembly.GetExecutingAssembly().GetName().Name;
		}

		private string GetVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void Options_Click(object sender, EventArgs e)
		{
			// Without an earlier search, a fresh finder is built only to list the interfaces.
			DeviceFinder finder = m_finder != null ? m_finder : new DeviceFinder(false);
			FormOptions form = new FormOptions(finder.InterfaceList, m_NetworkIfaceList.Count > 0 ? (string)m_NetworkIfaceList[0] : null);
			// Cancel or a null adapter leaves the choice unchanged; an accepted choice is saved at
			// once rather than only on close.
			if (form.ShowDialog(this) == DialogResult.OK && form.Adapter != null)
			{
				m_NetworkIfaceList.Clear();
				m_NetworkIfaceList.Add(form.Adapter);
				SaveAppValues();
			}
		}

		private void Recover_Click(object sender, EventArgs e)
		{
			m_frmRecover.ShowDialog(this);
		}

		private void Search_Click(object sender, EventArgs e)
		{
			Search(sender, e, false);
		}

		private void UpdateResetMenu(bool allowReset)
		{
			resetToolStripMenuItem.Visible = allowReset;
			resetToolStripButton.Visible = allowReset;
		}

		/// <summary>
		/// Starts a search on the chosen adapter; TaskManager_Complete fills the tree.
		/// </summary>
		private void Search(object sender, EventArgs e, bool overrideBusy)
		{
			// overrideBusy lets DeviceTask_Complete start the follow-up search while the
			// assignment still holds the busy state.
			if (m_busy && !overrideBusy)
			{
				return;
			}
			Busy(true);
			showRed = true;
			// Each search gets a new finder. If no interface's description matches the stored
			// adapter, the finder keeps whatever interface it chose itself.
			DeviceFinder finder = new DeviceFinder(false);
			if (m_NetworkIfaceList.Count > 0 && finder.InterfaceList != null)
			{
				foreach (NetworkInterface ni in finder.InterfaceList)
				{
					if (ni.Description == (string)m_NetworkIfaceList[0])
					{
						finder.NetworkInterface = ni;
						break;
					}
				}
			}
			finder.Status += new StatusEventHandler(OnStatus);
			// m_finder is replaced only after the new finder is set up, so Options_Click and
			// assignment then use the latest one.
			m_finder = finder;
			m_taskManager.AddTask(new TaskSearch(finder, true));
		}

		private void TaskManager_Complete(object sender, TaskEventArgs e)
		{
			// Every finished task arrives here; only searches are handled, and other task types
			// fall through untouched.
			TaskSearch search = e.Task as TaskSearch;
			// A search that ends after the window closed has nowhere to show.
			if (search != null && IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					// A null result is treated as no devices, so the tree is emptied rather than
					// left stale.
					Device[] devices = search.SearchResults ?? new Device[0];
					foreach (Device device in devices)
					{
						// Devices whose IsPropertyChangedSet is true are skipped, so DeviceChanged
						// is not subscribed to the same device twice.
						if (!device.IsPropertyChangedSet)
						{
							device.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(DeviceChanged);
						}
					}
					// SetDevices reselects the previous node, which raises DeviceTreeAfterSelect
					// before the busy state is cleared.
					deviceTreeView.SetDevices(devices);
					Busy(false);
				}));
			}
		}

		#endregion

		#region Status and user interface

		private void OnStatus(object sender, StatusEventArgs e)
		{
			if (!IsHandleCreated)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new StatusEventHandler(OnStatus), sender, e);
				return;
			}
			// A null argument clears the status strip: no text, no image and no progress bar.
			if (e == null)
			{
				tsStatusText.Text = "";
				tsStatusText.Image = null;
				tsProgress.Visible = false;
				return;
			}
			tsStatusText.Text = e.Status;
			// IconIndex selects from the 13 status images, 0 to 12; for example 12 shows the ok
			// icon, and 13 or -1 shows none.
			tsStatusText.Image = e.IconIndex >= 0 && e.IconIndex < statusImageList.Images.Count ? statusImageList.Images[e.IconIndex] : null;
			tsProgress.Visible = e.ShowProgress;
			tsProgress.Style = e.ProgressStyle;
		}

		/// <summary>
		/// Only the search commands are disabled here; the other commands check m_busy themselves.
		/// </summary>
		private void Busy(bool busy)
		{
			m_busy = busy;
			searchToolStripMenuItem.Enabled = !busy;
			searchToolStripButton.Enabled = !busy;
			Cursor = busy ? Cursors.AppStarting : Cursors.Default;
		}

		private void DisableUserInterface()
		{
			menuStrip1.Enabled = false;
			toolStrip1.Enabled = false;
			deviceTreeView.Enabled = false;
		}

		private void EnableUserInterface()
		{
			menuStrip1.Enabled = true;
			toolStrip1.Enabled = true;
			deviceTreeView.Enabled = true;
		}

		/// <summary>
		/// Level 0: no device selected; level 1: a device is selected.
		/// </summary>
		private void processToolBarAndMenu(int level, Device device, bool selected = false)
		{
			// Level 1 with a null device counts as no device. Every status other than Offline,
			// including Unreachable, counts as online.
			bool isDevice = level > 0 && device != null;
			bool online = isDevice && device.OnlineStatus != OnlineStatus.Offline;
			refreshToolStripMenuItem.Enabled = refreshToolStripButton.Enabled = isDevice;
			resetToolStripMenuItem.Enabled = resetToolStripButton.Enabled = online;
			assignIPToolStripMenuItem.Enabled = assignIPToolStripButton.Enabled = isDevice && device.CanAssign;
			upgradeToolStripMenuItem.Enabled = upgradeToolStripButton.Enabled = online && device.CanUpgrade;
		}

		/// <summary>
		/// Thread-safe processToolBarAndMenu for the device, if it is the selected one.
		/// </summary>
		private void UpdateToolAndMenu(Device device, bool enable, bool selected)
		{
			if (InvokeRequired)
			{
				// Re-posts itself to the UI thread with the same arguments before it reads the
				// tree's selection.
				BeginInvoke(new Action<Device, bool, bool>(UpdateToolAndMenu), device, enable, selected);
				return;
			}
			DeviceTreeNode node = deviceTreeView.DeviceTree.SelectedNode as DeviceTreeNode;
			// Acts only when the selected node shows a device with the same hardware address;
			// otherwise the call is dropped.
			if (node != null && node.Device != null && node.Device.HardwareAddress == device.HardwareAddress)
			{
				processToolBarAndMenu(enable ? 1 : 0, device, selected);
			}
		}

		/// <summary>
		/// Shows the device in its tree node; adds a node when there is none and add is set.
		/// </summary>
		private void UpdateDevice(Device device, bool add)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<Device, bool>(UpdateDevice), device, add);
				return;
			}
			// Searches the whole tree from its top nodes, and the first node with a matching
			// hardware address wins.
			DeviceTreeNode node = deviceTreeView.FindDeviceTreeNodeByHwAddress(deviceTreeView.DeviceTree.Nodes, device.HardwareAddress);
			if (node != null)
			{
				// Assigning Device refreshes the node's text, icon and colour.
				node.Device = device;
			}
			else if (add)
			{
				deviceTreeView.AddDevice(device);
			}
		}

		private void DeviceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (sender is Device)
			{
				// add is false, so a change to a device that is no longer in the tree adds no
				// node.
				UpdateDevice((Device)sender, false);
			}
		}

		#endregion

		#region Device nodes

		/// <summary>
		/// Only the detail rows tagged with the field they show (Name, Group, Comments) can be edited.
		/// </summary>
		private void listViewDetails_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Rows without a Tag, such as read-only values, cancel the edit.
			e.CancelEdit = e.Node.Tag == null;
		}

		/// <summary>
		/// Sets the selected device's field from the edited row; the finder that found it keeps the
		/// field in the document list and, for the name, writes it into the device.
		/// </summary>
		private void listViewDetails_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			DeviceTreeNode node = deviceTreeView.DeviceTree.SelectedNode as DeviceTreeNode;
			// A null label means the edit ended without a new text, so nothing is written.
			if (e.Label == null || node == null || node.Device == null)
			{
				return;
			}
			Device device = node.Device;
			// Every tag other than "Name" and "Group" is stored as the comment.
			string field = (string)e.Node.Tag;
			if (field == "Name")
			{
				device.m_name = e.Label;
			}
			else if (field == "Group")
			{
				device.m_group = e.Label;
			}
			else
			{
				device.m_comment = e.Label;
			}
			device.Finder.UpdateEvletixDocumentList(device, field);
			UpdateDevice(device, false);
		}

		/// <summary>
		/// Looks for the device at its address, then by its MAC in case it moved; null if neither
		/// answers. Runs off the UI thread.
		/// </summary>
		private Device DiscoverReachableDevice(Device device)
		{
			// The device's own finder is preferred; otherwise a temporary one is built for this
			// lookup.
			DeviceFinder finder = device.Finder != null ? device.Finder : new DeviceFinder(false);
			Device found = null;
			try
			{
				found = finder.FindDevice(device.Address);
				if (found == null && !string.IsNullOrEmpty(device.HardwareAddress))
				{
					// The hardware address lookup runs only when the address lookup found nothing
					// and a hardware address is known.
					found = finder.FindDevice(device.HardwareAddress);
				}
			}
			catch (Exception ex)
			{
				XToolResource.WriteToLogFile("DiscoverReachableDevice: " + ex.Message, false);
			}
			finally
			{
				// Sockets are released in finally, so the ports are free again even after a
				// failure, which leaves found as null.
				finder.ReleaseSockets();
			}
			return found;
		}

		/// <summary>
		/// Pings the selected device (PingThread) on a worker thread; one ping thread at a time.
		/// </summary>
		private async Task RefreshThread()
		{
			// The selection is read on the UI thread, before Task.Run moves the ping work to a
			// worker.
			DeviceTreeNode node = deviceTreeView.DeviceTree.SelectedNode as DeviceTreeNode;
			if (node == null || node.Device == null)
			{
				return;
			}
			m_pingDevice = node.Device;
			m_cancelAllPings = false;
			Busy(true);
			try
			{
				await Task.Run(delegate
				{
					// A zero timeout returns at once. When another thread holds the mutex, this
					// refresh pings nothing but still toggles the busy state.
					if (m_pingThreadMutex.WaitOne(0))
					{
						try
						{
							PingThread();
						}
						finally
						{
							// Mutex ownership belongs to a thread, so it is released inside the
							// same delegate that took it.
							m_pingThreadMutex.ReleaseMutex();
						}
					}
				});
			}
			finally
			{
				// The await resumes on the captured WinForms context, so Busy runs on the UI
				// thread even when the ping throws.
				Busy(false);
			}
		}

		/// <summary>
		/// async void lets a caller start the selection work without awaiting it.
		/// </summary>
		private async void OnProcessNodeSelect(DeviceTreeNode node)
		{
			await processNodeSelectAsync(node);
		}

		/// <summary>
		/// Lists the devices under a group node in deviceListView; false if there are none.
		/// </summary>
		private bool processNodes(TreeNode node)
		{
			bool found = false;
			// DeviceNodes walks every depth, so devices under firmware version subgroups are
			// listed too.
			foreach (DeviceTreeNode deviceNode in DeviceTreeView.DeviceNodes(node.Nodes))
			{
				Device device = deviceNode.Device;
				// The status column text is looked up in the resources by the OnlineStatus name.
				ListViewItem item = new ListViewItem(new string[] { device.Name, device.FirmwareType.Name, device.Address.ToString(), device.HardwareAddress, EvletixResource.GetString("OnlineStatus", device.OnlineStatus.ToString()) });
				if (device.OnlineStatus == OnlineStatus.Unreachable || device.OnlineStatus == OnlineStatus.Reachable)
				{
					item.ForeColor = Color.Red;
					weHaveRed = true;
				}
				deviceListView.Items.Add(item);
				found = true;
			}
			return found;
		}

		/// <summary>
		/// Loads the selected tab of the selected device and remembers the tab on the device.
		/// </summary>
		private void ProcessConfig(bool reload)
		{
			DeviceTreeNode node = deviceTreeView.DeviceTree.SelectedNode as DeviceTreeNode;
			if (node == null || node.Device == null || !tabControl1.Visible)
			{
				return;
			}
			Device device = node.Device;
			// The tab index is stored on the device before its content loads.
			device.SelectedTab = tabControl1.SelectedIndex;
			if (tabControl1.SelectedTab == tabSetupRecords)
			{
				ProcessConfigSetupAsync(device);
			}
			else if (tabControl1.SelectedTab == tabStatusRecords)
			{
				ProcessConfigStatusAsync(device);
			}
			else if (tabControl1.SelectedTab == tabWebConfig)
			{
				// Each device keeps one web configuration control, built on first use and reused
				// after that.
				if (device.WebConfig == null)
				{
					device.WebConfig = new WebConfig();
				}
				WebConfig wc = (WebConfig)device.WebConfig;
				wc.Dock = DockStyle.Fill;
				wc.Device = device;
				// The tab is cleared before the control is added, so only the current device's
				// control stays on it.
				tabWebConfig.Controls.Clear();
				tabWebConfig.Controls.Add(wc);
			}
			else if (tabControl1.SelectedTab == tabTelnetConfig)
			{
				if (device.TelnetConfig == null)
				{
					device.TelnetConfig = new TelnetConfig();
				}
				TelnetConfig tc = (TelnetConfig)device.TelnetConfig;
				tc.Dock = DockStyle.Fill;
				tc.Device = device;
				tabTelnetConfig.Controls.Clear();
				tabTelnetConfig.Controls.Add(tc);
			}
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// While a node selection runs (circle active) it calls ProcessConfig itself at the end.
			if (!loadingCircle2.Active)
			{
				ProcessConfig(false);
			}
		}

		private TreeListNode CreateListViewItem(string name, string value)
		{
			TreeListNode node = new TreeListNode();
			node.Text = name;
			// A null value shows as an empty cell.
			node.SubItems.Add(value ?? "");
			return node;
		}

		private static bool statusAvailable(string value)
		{
			return !string.IsNullOrEmpty(value) && value != "0.0.0.0";
		}

		private static string ValueOrUnknown(string value)
		{
			return statusAvailable(value) ? value : m_unableToRetrieve;
		}

		public void EvletixStart(LoadingCircle lc)
		{
			lc.StylePreset = LoadingCircle.StylePresets.MacOSX;
			lc.InnerCircleRadius = 13;
			lc.NumberSpoke = 14;
			lc.OuterCircleRadius = 23;
			lc.RotationSpeed = 45;
			lc.SpokeThickness = 5;
			// Active is what tabControl1_SelectedIndexChanged checks to tell whether a node
			// selection is still running.
			lc.Active = true;
			lc.Visible = true;
			lc.BringToFront();
		}

		public void EvletixStop(LoadingCircle lc)
		{
			// This reverses EvletixStart: the circle is hidden first, then deactivated, which lets
			// tab changes load content directly again.
			lc.SendToBack();
			lc.Visible = false;
			lc.Active = false;
		}

		#endregion
	}
}
