/*
 * Sends a reset command to a device, marking it busy both when the task is built and when it runs,
 * and forwarding the finder's progress. Run casts the device to CobOS.Device, so any other kind
 * throws InvalidCastException.
 */
using System;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskResetDevice : Task
	{
		String	m_description;

		public TaskResetDevice(Device device, String description)
		{
			m_description = description;
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
		}

		public override String ToString()
		{
			return m_description;
		}

		public override int IconIndex
		{
			get { return 6; }
		}

		public override void Run()
		{
			m_device.OnlineStatus = OnlineStatus.Busy;

			CobOS.Device	deviceCob = (CobOS.Device)m_device;

			deviceCob.SendResetCommand(false, false);
		}
	}
}
