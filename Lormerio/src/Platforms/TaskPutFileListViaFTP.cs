/*
 * Uploads a list of files by FTP into a remote directory on a device, through the device's finder.
 * The device is marked busy as soon as the task is built, and the finder's progress events go to
 * OnExternalProgress. Run clears the cached web config before uploading.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskPutFileListViaFTP : Task
	{
		String		m_description;
        String[]	m_fileList;
        String		m_remoteDirectory;

		public TaskPutFileListViaFTP(Device device, String remoteDirectory, String[] fileList, String description)
		{
			m_description = description;
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			m_remoteDirectory = remoteDirectory;
			m_fileList = fileList;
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
			// Invalidate the web config, so it gets re-read after this operation
			m_device.WebConfig = null;

			m_device.m_finder.PutFileListFTP(m_device, m_remoteDirectory, m_fileList);
		}
	}
}
