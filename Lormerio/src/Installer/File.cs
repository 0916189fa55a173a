/*
 * Holds one file's bytes as an installation item aimed at a device path. CreateTask turns it into
 * a partition-setting task that sends those bytes under that path, labelled "Copy file:" plus the
 * path.
 */
using System.Runtime.InteropServices;
using System.IO;

namespace Lormerio.Installer
{
	[ComVisible(false)]
	public class File: InstallationItem
	{
		public File(string localpath, string devicepath): base()
		{
			// With no device path, the local file name is used, so C:\dir\app.bin becomes app.bin.
			if (devicepath == null)
				devicepath = System.IO.Path.GetFileName(localpath);

			m_devicepath = devicepath;

			FileStream sr = System.IO.File.OpenRead(localpath);
			data = new byte[sr.Length];
			sr.Read(data, 0, (int)sr.Length);
			sr.Close();
		}

		internal File(byte[] data, string devicepath): base()
		{
			this.data = data;
			m_devicepath = devicepath;
		}

		public string Path
		{
			get { return m_devicepath; }
			set { m_devicepath = value; }
		}
		string m_devicepath;

		public override Lormerio.Platforms.Task CreateTask(Lormerio.Platforms.Device device)
		{
			return new Platforms.TaskSetPartition(device, m_devicepath, this.data, "Copy file: " + m_devicepath);
		}

		public override SectionType SectionType
		{
			get { return Installer.SectionType.File; }
		}
	}
}
