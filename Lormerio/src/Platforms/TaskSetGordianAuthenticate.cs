/*
 * Passes a device and a local path to the finder's GordianAuthenticate, which does all the work.
 * The device is marked busy as soon as the task is built, and the finder's progress events go to
 * OnExternalProgress.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetGordianAuthenticate : Task
	{
		String							m_description;
		String							m_localpath;

		public TaskSetGordianAuthenticate(Device device, String localpath, String description)
		{
			m_description = description;
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			m_localpath = localpath;

			device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
		}

		public override String ToString()
		{
			return m_description;
		}

		public override int IconIndex
		{
			get { return 4; }
		}
              
		public override void Run()
		{
			m_device.m_finder.GordianAuthenticate(m_device, m_localpath);
		}
	}
}
