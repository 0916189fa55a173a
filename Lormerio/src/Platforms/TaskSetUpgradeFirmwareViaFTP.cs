/*
 * Upgrades a device's firmware by FTP, either sending a file by name or sending bytes held in
 * memory. For the in-memory case it then runs a timed progress display while the device loads the
 * new software. The device is marked busy when the task is built, and the finder's progress is
 * forwarded through OnExternalProgress.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Lormerio.Platforms;
using Lormerio.Platforms.CobOS;

namespace Lormerio.Platforms
{
	[ComVisible(false)]
	public class TaskSetUpgradeFirmwareViaFTP : Task
	{
		byte[]				m_data;
		String				m_description;
		String				m_fileName;
		String				m_remoteDirectory;

		public TaskSetUpgradeFirmwareViaFTP(Device device, String dir, String fileName, String description)
		{
			m_description = description;
			m_remoteDirectory = dir;
			m_fileName = fileName;
			// Null selects the by-name upload in Run and skips the timed wait afterwards.
			m_data = null; 
			m_device = device;
			m_device.OnlineStatus = OnlineStatus.Busy;
			device.m_finder.Progress += new ProgressEventHandler(OnExternalProgress);
		}

		public TaskSetUpgradeFirmwareViaFTP(Device device, byte[] data, String dir, String fileName, String description)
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

			Stream				stream = null;
			DeviceFinder		finder = m_device.m_finder;

			if (m_data == null)
				finder.PutFileFTP(m_device, m_remoteDirectory, m_fileName);
			else
			{
				stream = new MemoryStream(m_data);

				// Only the name part of the path is used remotely; PremierWave devices instead
				// take the file name their firmware type gives.
				String		fileName = System.IO.Path.GetFileName(m_fileName);
				if (m_device is Linux.PremierWave)
					fileName = m_device.FirmwareType.EvFirmwareFile;
				finder.PutStreamFTP(m_device, stream, m_remoteDirectory, fileName);
			}

			// Then wait some time for the new software to load
			int			nWaits = 5;
			if (m_device is Evolution.XPort.XPortARDevice)
				nWaits = 15;
			if (stream != null)
			{
				int			nTotal = (int)stream.Length;
				// Progress resumes at half the size and rises by equal spans over nWaits+1
				// one-second steps. For 1000 bytes and 5 waits it shows 500 up to 1000 in steps of
				// 100; with 15 waits the span is 33, ending at 995.
				int			nStart = (int)(nTotal * 0.50);
				int			nSpan = (nTotal - nStart) / nWaits;
				for (int nIndex = 0; nIndex < nWaits + 1; nIndex++)
				{
					if (nStart > nTotal)
						nStart = nTotal;
					OnExternalProgress(this, new ProgressEventArgs(nStart, nTotal));
					nStart += nSpan;
					Thread.Sleep(1000);
				}
			}
		}
	}
}
