/*
 * Holds one section read from an installation file: its type, entry number, optional path and
 * directory, and raw bytes. CreateTask maps the section type to a task object for a given device
 * and passes the bytes, path and directory along. Running the tasks is left to the caller.
 */
using System.Runtime.InteropServices;
using System.Text;
using Lormerio.Platforms;

namespace Lormerio.Installer
{
	/// <summary>
	/// One section of an installation file; CreateTask turns it into the task its SectionType names.
	/// </summary>
	[ComVisible(false)]
	public class InstallationItem
	{
		public InstallationItem()
		{
			// A default item has type None, and CreateTask returns null for it.
			m_sectionType = SectionType.None;
		}

		/// <summary>
		/// Path, directory and conditions stay null with this constructor.
		/// </summary>
		public InstallationItem(SectionType sectionType, ushort entry, byte[] data)
		{
			m_sectionType = sectionType;
			m_entry = entry;
			this.data = data;
		}

		public InstallationItem(SectionType sectionType, ushort entry, string path, byte[] data, string[] conditions, string dir)
		{
			m_sectionType = sectionType;
			m_entry = entry;
			m_path = path;
			this.data = data;
			m_conditions = conditions;
			m_directory = dir;
		}

		/// <summary>
		/// Protected so subclasses can supply the bytes; it may be null, which Size reports as 0.
		/// </summary>
		protected byte[] data;
		SectionType m_sectionType;
		ushort m_entry;
		string m_path;
		string m_directory;
		string[] m_conditions;

		public virtual SectionType SectionType
		{
			get { return m_sectionType; }
		}

		public virtual ushort Entry
		{
			get { return m_entry; }
		}

		public virtual int Size
		{
			get { return (data == null) ? 0 : data.Length; }
		}

		public virtual string Directory
		{
			get { return m_directory; }
		}

		public virtual string Path
		{
			get { return m_path; }
		}

		public virtual byte[] Data
		{
			get { return data; }
		}

		public override string ToString()
		{
			// Example: a FlashPartition section with entry 2 and no path gives "FlashPartition 2".
			return SectionType.ToString() + " " + Entry + ((Path == null || Path.Length == 0) ? "" : " " + Path);
		}

		/// <summary>
		/// Flash partition 0 is the firmware, written under the device's firmware ID; partition n is
		/// the web partition WEBn. A path given in the section overrides both. XNetMap has no task.
		/// </summary>
		public virtual Task CreateTask(Device device)
		{
			switch (SectionType)
			{
				case SectionType.FlashPartition:
				case SectionType.WiPortCobFlashPartition:
				case SectionType.WiPortFwxFlashPartition:
					string partition = Path;
					// A null or empty Path both count as no path.
					if (partition == null || partition.Length == 0)
						partition = (Entry == 0) ? device.FirmwareType.ID : "WEB" + Entry;
					return new TaskSetPartition(device, partition, data, "Upgrade partition " + partition);
				case SectionType.File:
					// File sections reuse the partition task, with Path as the partition name.
					return new TaskSetPartition(device, Path, data, "Copy file: " + Path);
				case SectionType.GordianAuthenticate:
					return new TaskSetGordianAuthenticate(device, Path, "Authenticate");
				case SectionType.GordianWaitForReboot:
					return new TaskSetGordianWaitForReboot(device, "Wait for reboot");
				case SectionType.GordianUpgradeFirmware:
					return new TaskSetGordianUpgradeFirmware(device, data, "Upgrade firmware");
				case SectionType.WaitForNewBoot:
					return new TaskSetWaitForNewBoot(device, "Wait for new boot");
				case SectionType.UpgradeFirmwareViaFTP:
					// Directory and Path go to the FTP tasks unchanged.
					return new TaskSetUpgradeFirmwareViaFTP(device, data, Directory, Path, "Upgrade firmware: " + Path);
				case SectionType.PutFileViaFTP:
					return new TaskPutFileViaFTP(device, Directory, Path, data, "Copy file: " + Path);
				case SectionType.PutFileListViaFTP:
					// The section holds the local file names, one a line.
					string[] files = Encoding.UTF8.GetString(data).Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
					return new TaskPutFileListViaFTP(device, Directory, files, "Copy files");
				case SectionType.SetConfigurationRecord:
					return new TaskSetConfiguration(device, Entry, data, "Set configuration record " + Entry);
				case SectionType.ResetCobosDevice:
					return new TaskResetDevice(device, "Reset device");
				case SectionType.WaitForProcessing:
					return new TaskSetWaitForProcessing(device, "Wait for processing");
			}
			// Any type without a case, None included, gives null, so callers must allow for it.
			return null;
		}
	}
}
