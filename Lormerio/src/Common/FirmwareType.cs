using System;
using System.Drawing;
using Lormerio.Platforms;

namespace Lormerio.Common
{
	/// <summary>
	/// How a product is brought back over its serial port; Standard is the plain "!DL" path.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum RecoverType
	{
		Standard,
		USBRom,
		EvolutionRom,
		XScale
	}

	/// <summary>
	/// One entry of the product table: the two-character code a device reports, its display name,
	/// its family and the class that drives it, plus the settings serial recovery uses.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FirmwareType
	{
		private string m_id;
		private string m_name;
		private string m_category;
		private Type m_type;

		public Image ProductImage = null;
		public string EvFirmwareFile = "";

		public RecoverType RecoverType = RecoverType.Standard;
		public StorageType StorageType = StorageType.ParallelFlash;
		public DownLoadType DownLoadType = DownLoadType.Binary;
		public EraseType EraseType = EraseType.FileLength;
		public LoadType LoadType = LoadType.Default;
		public BaudRate InitialBaudRate = BaudRate.Baud115200;
		public BaudRate FinalBaudRate = BaudRate.Baud115200;
		public string DeviceClass = "";
		public string OperatingSystem = "";
		public string DevicePort = "";
		public string DeviceType = "";
		public int NumberOfPorts = 1;
		public bool RomCompressed = false;
		public bool UseAtSign = false;
		public bool UseHeader = false;

		public FirmwareType(string id, string name, string category, Type type)
		{
			m_id = id;
			m_name = name;
			m_category = category;
			m_type = type;
			if (type != null)
			{
				DeviceClass = type.FullName;
			}
		}

		public string ID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Category
		{
			get { return m_category; }
		}

		public Type Type
		{
			get { return m_type; }
		}
	}
}
