using System;
using System.Windows.Forms;
using Lormerio.Common;
using Lormerio.Platforms;

namespace DeviceInstaller
{
	public partial class Form1
	{
		private bool m_deviceTaskEventsSet;
		private DeviceFinder m_assignFinder;

		/// <summary>
		/// Assigns an address to the selected device, or to a hardware address typed in when none is
		/// selected, then searches again so the device shows at its new address.
		/// </summary>
		private void AssignIP_Click(object sender, EventArgs e)
		{
			if (m_busy)
			{
				return;
			}
			Device device = currentlySelectedDevice;
			FormAssignIP form = new FormAssignIP(device);
			if (form.ShowDialog(this) != DialogResult.OK)
			{
				return;
			}
			m_assignFinder = device != null && device.Finder != null ? device.Finder : (m_finder ?? new DeviceFinder(false));
			if (device == null)
			{
				// Unknown device: assigned through CobOS "IP-SETUP" with no current address.
				Lormerio.Platforms.CobOS.Device unknown = new Lormerio.Platforms.CobOS.Device();
				unknown.m_hardwareAddress = form.HardwareAddress;
				unknown.Address = System.Net.IPAddress.Any;
				device = unknown;
			}
			Task task;
			if (device is Lormerio.Platforms.Gordian.Device && form.Dynamic)
			{
				task = new TaskAssignGordian(device, m_assignFinder, form.HardwareAddress, form.DHCP, form.BOOTP, form.RARP, form.UserName, form.Password);
			}
			else if (device is Lormerio.Platforms.Gordian.Device)
			{
				task = new TaskAssignGordian(device, m_assignFinder, form.HardwareAddress, form.IPAddress, form.Subnet, form.Gateway, form.UserName, form.Password);
			}
			else
			{
				task = new TaskAssignCobos(device, m_assignFinder, form.HardwareAddress, form.IPAddress);
			}
			AddDeviceTask(task);
		}

		/// <summary>
		/// Resets the selected CobOS device: busy while it restarts, online once it answers again.
		/// </summary>
		private void Reset_Click(object sender, EventArgs e)
		{
			Lormerio.Platforms.CobOS.Device device = currentlySelectedDevice as Lormerio.Platforms.CobOS.Device;
			if (m_busy || device == null || device.Finder == null)
			{
				return;
			}
			string description = EvletixResource.GetString("Task", "RestartDevice");
			device.TaskStatus = true;
			AddDeviceTask(new TaskResetDevice(device, description));
			AddDeviceTask(new TaskSetWaitForNewBoot(device, description));
		}

		private void AddDeviceTask(Task task)
		{
			if (!m_deviceTaskEventsSet)
			{
				m_deviceTaskEventsSet = true;
				m_taskManager.Progress += new ProgressEventHandler(TaskManager_Progress);
				m_taskManager.Complete += new TaskEventHandler(DeviceTask_Complete);
			}
			Busy(true);
			m_taskManager.AddTask(task);
		}

		private void TaskManager_Progress(object sender, ProgressEventArgs e)
		{
			if (!IsHandleCreated)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke(new ProgressEventHandler(TaskManager_Progress), sender, e);
				return;
			}
			if (e.Max > 0)
			{
				tsProgress.Maximum = e.Max;
				tsProgress.Value = Math.Max(0, Math.Min(e.Step, e.Max));
				tsProgress.Visible = true;
			}
		}

		/// <summary>
		/// Runs on the task thread after an assignment or a reset.
		/// </summary>
		private void DeviceTask_Complete(object sender, TaskEventArgs e)
		{
			// A task that ends after the window closed has nowhere to show.
			if (!IsHandleCreated)
			{
				return;
			}
			if (e.Task.Exception != null)
			{
				Util.ShowError(e.Task.Exception);
			}
			if (e.Task is TaskAssign)
			{
				// The search binds the same ports as the assignment's finder, so its sockets are released first.
				m_assignFinder.ReleaseSockets();
				BeginInvoke(new MethodInvoker(delegate { Search(this, EventArgs.Empty, true); }));
			}
			else if (e.Task is TaskSetWaitForNewBoot)
			{
				if (e.Task.Device.OnlineStatus != OnlineStatus.Online)
				{
					e.Task.Device.OnlineStatus = OnlineStatus.Offline;
				}
				BeginInvoke(new MethodInvoker(delegate { Busy(false); }));
			}
		}
	}
}
