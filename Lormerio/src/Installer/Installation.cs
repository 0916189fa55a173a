/*
 * Reads and writes a binary installation package of tagged sections, and turns its items into
 * device tasks. Load and Save share one layout: a four-byte signature, two version bytes, a
 * two-character hardware ID, a 16-byte GUID, a size marker, then the sections. Loaded sections go
 * into m_items. CreateTasks chooses per device type: XNet devices get one task that writes a flash
 * image built from the items. CobOS and Gordian devices get one task per item.
 * CreateTasksForSerial builds a fixed five-step serial sequence around the first firmware section.
 */
using Lormerio.Platforms;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Lormerio.Installer
{
	[ComVisible(false)]
	public class Installation
	{
		public Installation()
		{
			m_filePath = null;
			m_items = new InstallationItemCollection();

			DateTime now = DateTime.Now;
			// Builds the GUID text from local time in the pattern
			// YYYYMMDD-HHMM-0000-0000-000000000000, so packages created in the same minute get
			// equal IDs.
			string guidinst = now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2")
				+ "-" + now.Hour.ToString("D2") + now.Minute.ToString("D2") + "-0000-0000-000000000000";

			m_guid = new Guid(guidinst);
		}

		public Installation(string localpath)
		{
			m_items = new InstallationItemCollection();
			Load(localpath);
		}
		
		public override string ToString()
		{
			if (m_hardwareID == "T1")
				return "XPress";
			if (m_hardwareID == "X1")
				return "XPort";
			return m_hardwareID;
		}

		public string FilePath
		{
			get { return m_filePath; }
		}

		[Browsable(false)]
		public string HardwareID
		{
			get { return m_hardwareID; }
			set { m_hardwareID = value; }
		}

		public System.Guid UniqueID
		{
			get { return m_guid; }
		}

		public void Load(string localpath)
		{
			m_filePath = localpath;
			using (BinaryReader reader = new BinaryReader(System.IO.File.OpenRead(localpath)))
			{

				// The signature and version bytes are read only to skip them, so no header check
				// is made here.
				reader.ReadInt32();  //signature
				reader.ReadByte();  //version major
				reader.ReadByte();  //version minor

				byte c0 = reader.ReadByte();
				byte c1 = reader.ReadByte();
				StringBuilder sb = new StringBuilder(2);
				sb.Append((char)c0);
				sb.Append((char)c1);

				m_hardwareID = sb.ToString();

			
				m_guid = new Guid(reader.ReadBytes(16));
				int sizeEntry;
				ushort sectiontype = reader.ReadUInt16();
				// A first word with high byte 0xFF is a marker, and its low byte becomes
				// sizeEntry. The real first section type follows it. Save writes 0xFF01, so its
				// files give sizeEntry 1 and every section carries directory and path strings.
				if ((sectiontype&0xFF00)== 0xFF00)
				{
					sizeEntry = (sectiontype & 0xFF);
					sectiontype = reader.ReadUInt16();
				}
				else
				{
					sizeEntry = 0;
				}

				// A section type of 0 ends the list. Save's closing four zero bytes are read here
				// as type 0.
				while ((sectiontype != 0))
				{
					ushort entry = reader.ReadUInt16();
					uint size = reader.ReadUInt32();
				

					string path = "";
					string directory = "";
					string[] conditions = null;

					if (sizeEntry > 0)
					{
						directory = reader.ReadString();
						path = reader.ReadString();
					}
					// Rejects a size larger than the rest of the stream before allocating the data
					// buffer.
					if (size > reader.BaseStream.Length - reader.BaseStream.Position)
					{
						reader.Close();
						throw new InvalidDataException("Section size exceeds the remaining length of the installation file.");
					}
					byte[] data = new byte[(int)size];
					reader.Read(data, 0, (int)size);

					InstallationItem item = new InstallationItem((SectionType)sectiontype, entry, path, data, conditions, directory);
					if (item != null)
						m_items.Add(item);

					// Reaching the end of the stream with no terminator is treated as a normal end
					// of the list.
					try
					{
						sectiontype = reader.ReadUInt16();
					}
					catch (Exception)
					{
						sectiontype = 0;
						break;
					}
				}

				reader.Close();
			}
		}

		public void Save(string localpath)
		{
			BinaryWriter writer = new BinaryWriter(new FileStream(localpath, FileMode.Create));

			// Each char is written as one UTF-8 byte, which gives the four-byte signature that
			// Load skips.
			writer.Write('L');
			writer.Write('X');
			writer.Write('I');
			writer.Write('F');

			// When the ID is not exactly two characters, four zero bytes stand in for both the
			// version bytes and the ID. Load then reads back a two-character ID of NUL characters.
			if ((m_hardwareID != null) && (m_hardwareID.Length == 2))
			{
				byte major = 0x00;
				byte minor = 0x00;
				byte hw1 = (byte)m_hardwareID[0];
				byte hw2 = (byte)m_hardwareID[1];

				writer.Write(major);
				writer.Write(minor);
				writer.Write(hw1);
				writer.Write(hw2);
			}
			else
			{
				//unspecified hardware
				writer.Write((uint)0);
			}

			writer.Write(m_guid.ToByteArray());

			// Marker with sizeEntry 1, so that Load expects the directory and path strings in
			// every section.
			writer.Write((ushort)0xFF01);

			foreach (InstallationItem item in this.Items)
			{
				writer.Write((ushort)item.SectionType);
				writer.Write(item.Entry);
				writer.Write((uint)item.Size);
				if (item.Directory==null || item.Directory==string.Empty)
					writer.Write("");
				else
					writer.Write(item.Directory);
				if (item.Path == null || item.Path == string.Empty)
					writer.Write("");
				else 
				{
					// Only the part after the last backslash is stored, so "a\b\c.bin" is saved as
					// "c.bin".
					string[] ss = item.Path.Split('\\');
					writer.Write(ss[ss.Length-1]);
				}

				if (item.Data != null)
					writer.Write(item.Data);
			}

			writer.Write((uint)0);  //end
			writer.Close();
			m_filePath = localpath;
		}

		[Browsable(false)]
		public Lormerio.Installer.InstallationItemCollection Items
		{
			get { return m_items; }
		}

		public Lormerio.Platforms.Task[] CreateTasksForSerial(string port)
		{
			Lormerio.Platforms.Task[] tasks = new Task[5];

			// Takes the port number from after the first three characters, e.g. "COM4" gives 4.
			Lormerio.IO.SerialStream ss = new Lormerio.IO.SerialStream(int.Parse(port.Substring(3)));
			ss.BaudRate = Lormerio.Common.BaudRate.Baud57600;

			Stream firmware = null;

			// Only the first section of any of the three flash-partition types is used as
			// firmware.
			foreach (Lormerio.Installer.InstallationItem item in this.m_items)
			{
				if ((item.SectionType == Lormerio.Installer.SectionType.FlashPartition) ||
					(item.SectionType == Lormerio.Installer.SectionType.WiPortFwxFlashPartition) ||
					(item.SectionType == Lormerio.Installer.SectionType.WiPortCobFlashPartition) )
				{
					firmware = new System.IO.MemoryStream(item.Data);
					break;
				}
			}
			if (firmware == null)
				return null;

			// All five tasks share one serial stream and must run in this order.
			tasks[0] = new Lormerio.Installer.SerialDeployment.Connect(ss);
			tasks[1] = new Lormerio.Installer.SerialDeployment.TransferLoader(ss);
			tasks[2] = new Lormerio.Installer.SerialDeployment.EraseParallelFlash(ss);
			tasks[3] = new Lormerio.Installer.SerialDeployment.TransferXMODEM(ss, firmware);
			tasks[4] = new Lormerio.Installer.SerialDeployment.Reboot(ss);

			return tasks;
		}

		public Lormerio.Platforms.Task[] CreateTasks(Lormerio.Platforms.Device device)
		{
			if (typeof(Lormerio.Platforms.XNet.Device).IsInstanceOfType(device))
			{
				//XNet device
				byte[] memory = new byte[0x84000];

				// Tracks the end sector of the written area. It starts at 6, the lowest start
				// sector used below.
				int sectorMax = 6;

				for (int n=0; n<m_items.Count; n++)
				{
					InstallationItem item = m_items[n];

					if (item.SectionType == SectionType.FlashPartition)
					{
						int sector = 0;
						int offset = 0;
						// Entry numbers outside 0 to 6 keep sector 0 and offset 0, so their data
						// is copied to the start of the image.
						switch (item.Entry)
						{
							case 0:
								sector = 6;
								offset = 0;
								break;
							case 1:
								sector = 0x136;
								offset = 0;
								break;
							case 2:
								sector = 0x22E;
								offset = 0x40;
								break;
							case 3:
								sector = 0x326;
								offset = 0x80;
								break;
							case 4:
								sector = 0x41E;
								offset = 0xC0;
								break;
							case 5:
								sector = 0x517;
								offset = 0;
								break;
							case 6:
								sector = 0x60F;
								offset = 0x40;
								break;
						}

						// Byte position is sector times 264 plus offset. For example, entry 1
						// starts at 0x136*264 = 81840.
						int start = sector*264+offset;
						if (item.Data.Length > memory.Length - start)
							throw new InvalidDataException("Flash partition data exceeds the flash memory size.");

						item.Data.CopyTo(memory, start);

						// Adds one sector past the data. For example, entry 0 with 1000 bytes
						// gives 6 + 3 + 1 = 10.
						int sectorEnd = sector+(item.Data.Length/264)+1;
						if (sectorEnd > sectorMax)
							sectorMax = sectorEnd;

					}
				}

				// Writes the image from sector 6 up to the highest end sector reached.
				return new Platforms.Task[] {
												new Lormerio.Installer.NetworkDeployment.TaskWriteRawFlash((Platforms.XNet.Device)device, memory, 6, sectorMax)
											};
			}
			else if (typeof(Platforms.CobOS.Device).IsInstanceOfType(device))
			{
				int count = 0;
				Task[] temp = new Task[this.m_items.Count];
				for (int n = 0; n < temp.Length; n++)
				{
					// A null task leaves count unchanged, so the next item's task overwrites that
					// slot and the first count entries stay packed.
					temp[count] = this.m_items[n].CreateTask(device);
					if (temp[count] != null)
						count++;
				}

				Task[] tasks = new Task[count];
				for (int n = 0; n < count; n++)
				{
					tasks[n] = temp[n];
				}

				return tasks;
			}
			else if (typeof(Platforms.Gordian.Device).IsInstanceOfType(device))
			{
				int count = 0;
				Task[] temp = new Task[this.m_items.Count];
				for (int n = 0; n < temp.Length; n++)
				{
					// Same packing as the CobOS branch.
					temp[count] = this.m_items[n].CreateTask(device);
					if (temp[count] != null)
						count++;
				}

				Task[] tasks = new Task[count];
				for (int n = 0; n < count; n++)
				{
					tasks[n] = temp[n];
				}

				return tasks;
			}

			// Other device types get no tasks.
			return null;
		}

		protected Lormerio.Installer.InstallationItemCollection m_items;
		protected System.Guid m_guid;
		protected string m_hardwareID;
		protected string m_filePath;
	}
}
