/*
 * Sends firmware to a device by wrapping the stored bytes in a MemoryStream and passing it to the
 * finder's GordianPutFile. The bytes are kept from construction until Run. The device is marked
 * busy when the task is built, and the finder's progress reaches OnExternalProgress during the
 * upload.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetGordianUpgradeFirmware : Task
	{
		String							m_description;
		byte[]							m_data;

		public TaskSetGordianUpgradeFirmware(Device device, byte[] data, String description)
		{
			m_description = description;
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
			Stream	streamData = new MemoryStream(m_data);
			m_device.m_finder.GordianPutFile(m_device, streamData);
		}
	}
}
