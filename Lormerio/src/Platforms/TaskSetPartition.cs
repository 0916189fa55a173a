using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Lormerio.Platforms;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetPartition : Task
	{
		String	m_description;
		String	m_partition;
		byte[]	m_data;
		bool	m_allowPingThread;

		/// <summary>
		/// Marks the device busy at construction, and forwards finder progress to this task's
		/// progress handler.
		/// </summary>
		public TaskSetPartition(Device device, String partition, byte[] data, String description)
		{
			m_description = description;
			m_partition = partition;
			m_data = data; // In the taskhandler world data is stored as a byte array
			m_device = device;                    
			m_device.OnlineStatus = OnlineStatus.Busy;
			m_allowPingThread = true;
			device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
		}

		public Boolean AllowPingThread
		{
			get { return m_allowPingThread; }
			set { m_allowPingThread = value; }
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
			// The stored bytes are wrapped in a stream because the finder sends streams.
			Stream	streamData = new MemoryStream(m_data);

			DeviceFinder	finder = m_device.m_finder;

			// Invalidate the web config, so it gets re-read after this operation
			m_device.WebConfig = null;

			// A two-character partition name that maps to a known firmware type is sent under the
			// device's own firmware type ID instead of the name given.
			if (m_partition.Length == 2 && XToolResource.Products.GetFirmwareType(m_partition) != null)
			{
				m_device.OnlineStatus = OnlineStatus.Busy;
				finder.PutFile(m_device.Address, m_device.FirmwareType.ID, streamData);
			}
			else
				finder.PutFile(m_device.Address, m_partition, streamData);

			// Wait some time for the new software to load
			Thread.Sleep(500);
		}
	}
}
