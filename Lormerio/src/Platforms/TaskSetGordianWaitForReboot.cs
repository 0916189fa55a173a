/*
 * Waits for a device to reboot by calling the finder's GordianWaitForReboot. The device is marked
 * busy when the task is built, and the finder's progress goes to OnExternalProgress; icon 9
 * matches the other wait tasks.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetGordianWaitForReboot : Task
	{
		String							m_description;

		public TaskSetGordianWaitForReboot(Device device, String description)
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
			get { return 9; }
		}
              
		public override void Run()
		{
			m_device.m_finder.GordianWaitForReboot(m_device);
		}
	}
}
