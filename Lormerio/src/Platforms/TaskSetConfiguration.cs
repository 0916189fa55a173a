using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using Lormerio.Platforms;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetConfiguration : Task
	{
		String	m_description;
		byte	m_record;				// The configuration record
		byte[]	m_data;					// The configuration data; in the form of a byte array

		/// <summary>
		/// Record numbers are narrowed to a byte; values above 255 wrap.
		/// </summary>
		public TaskSetConfiguration(Device device, int record, byte[] data, String description)
		{
			m_description = description;
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			m_record = (byte)record;
			m_data = data; // In the taskhandler world data is stored as a byte array
			device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
		}

		public override String ToString()
		{
			return m_description;
		}

		public override int IconIndex
		{
			get { return (int)GlobalApp.Icons.ConfigSave; }
		}
              
		public override void Run()
		{
			m_device.OnlineStatus = OnlineStatus.Busy;

			// Assumes the device is a CobOS device; any other kind throws an invalid cast here.
			CobOS.Device	deviceCob = (CobOS.Device)m_device;

			byte		record;
			// Record 0 is sent as 250; any other record n becomes 0xC0 + n, so record 3 becomes
			// 0xC3.
			if (m_record == 0)
				record = 250;
			else
				record = (byte)(0xC0 + m_record);

			// Set the configuration
			Stream		stream = new MemoryStream(m_data);
			deviceCob.SetConfigurationRecord(record, stream, false);
		}
	}
}
