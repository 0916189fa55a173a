using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskPutFileViaFTP : Task
	{
		String	m_description;
		byte[]	m_data;
		String	m_fileName;
		String	m_remoteDirectory;

		/// <summary>
		/// Marks the device busy at once and relays finder progress while the upload runs.
		/// </summary>
		public TaskPutFileViaFTP(Device device, String dir, String fileName, byte[] data, String description)
		{
			m_description = description;
			m_remoteDirectory = dir;
			m_fileName = fileName;
			m_data = data; // In the taskhandler world data is stored as a byte array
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
			// Invalidate the web config, so it gets re-read after this operation
			m_device.WebConfig = null;

			// The whole file is held in memory and sent as a stream to the given directory and
			// name.
			Stream	streamData = new MemoryStream(m_data);

			m_device.m_finder.PutStreamFTP(m_device, streamData, m_remoteDirectory, m_fileName);
		}
	}
}
