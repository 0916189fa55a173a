/*
 * Waits for a device to finish processing by calling the finder's WaitForProcessing. The device is
 * marked busy from the moment the task is built, and the finder's progress is passed to
 * OnExternalProgress.
 */
using System;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetWaitForProcessing : Task
	{
		String	m_description;

		public TaskSetWaitForProcessing(Device device, String description)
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
			m_device.m_finder.WaitForProcessing(m_device);
		}
	}
}
