using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using Lormerio.Common;

namespace Lormerio.Platforms
{
	/// <summary>
	/// A device found on the network. Subclasses know how to read and write its configuration.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class Device : GlobalizedObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Gordian payload types (byte 1 of a Gordian packet).
		/// </summary>
		public enum PayloadType
		{
			Discovery = 1,
			SetConfig = 3,
			DiscoveryResponse = 4,
			SetConfigResponse = 5
		}

		public DeviceFinder m_finder;
		public OnlineStatus m_onlineStatus;
		public IPAddress m_ipAddressActual;
		public IPAddress m_ipAddressConfig;
		public IPAddress m_subnet;
		public IPAddress m_gateway;
		public string m_hardwareAddress = "";
		public string m_name = "";
		public string m_group = "";
		public string m_comment = "";
		public string m_firmwareVersion = "";
		public string m_productType = "";
		public string m_dhcpDeviceName = "";
		public FirmwareType m_firmwareType = new FirmwareType("", "Unknown", "Unknown", null);
		public bool m_hasStatus, m_isWireless, m_webServerEnabled = true;
		public bool m_DHCP, m_Bootp;
		public Exception m_exception;
		public int m_pingCount;
		public bool m_modified, m_collectionModified;

		// capability flags from the SCR reply
		public bool m_doesAESDataStream, m_doesAESControlStream, m_configPinsAvailable, m_does485, m_920BaudAvailable, m_wiredAvailable, m_lanBridging;
		public bool m_77FESetup, m_doesSNMP, m_doesHTTP_Serv, m_SetupHTTP, m_doesRFC2217, m_230BaudAvailable, m_emailTriggerAvailable, m_GPIO_Comm;
		public bool m_TCPMode, m_DGramMode, m_MDMMode, m_HostList, m_SetupTelnet, m_SetupMon, m_doesTFTP, m_DHCPBootp;
		public string m_VersionFromSCR = "";
		public int m_numWebPages;
		public bool m_SCRValid;

		// I/O board
		public bool hasAnalogInputs, hasAnalogOutputs, hasRelayOutputs;
		public int numAnalogInputs, numAnalogOutputs, numRelayOutputs;

		private bool m_canAssign = true;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected Device()
		{
			ConfigValid = StatusValid = TaskStatus = true;
			Interfaces = new Interface[0];
			ShortName = LongName = "";
		}

		public IPAddress Address
		{
			get { return m_ipAddressActual; }
			set { m_ipAddressActual = value; }
		}

		/// <summary>
		/// The configured address; 0.x.x.x means the address is obtained dynamically.
		/// </summary>
		public IPAddress IPAddress
		{
			get { return m_ipAddressConfig ?? new IPAddress(0); }
			set { m_ipAddressConfig = value; }
		}

		public IPAddress Subnet
		{
			get { return m_subnet ?? new IPAddress(0); }
			set { m_subnet = value; }
		}

		public IPAddress Gateway
		{
			get { return m_gateway ?? new IPAddress(0); }
			set { m_gateway = value; }
		}

		public virtual bool DynamicIP
		{
			get { return IPAddress.GetAddressBytes()[0] == 0; }
		}

		public string HardwareAddress { get { return m_hardwareAddress; } }

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public FirmwareType FirmwareType
		{
			get { return m_firmwareType; }
			set { m_firmwareType = value; }
		}

		public string FirmwareVersion
		{
			get { return m_firmwareVersion; }
			set { m_firmwareVersion = value; }
		}

		public string ProductType { get { return m_productType; } }

		public OnlineStatus OnlineStatus
		{
			get { return m_onlineStatus; }
			set
			{
				m_onlineStatus = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("OnlineStatus"));
			}
		}

		public DeviceFinder Finder
		{
			get { return m_finder; }
			set { m_finder = value; }
		}

		public string ShortName { get; set; }
		public string LongName { get; set; }
		public DiscoveryStatus DiscoveryStatus { get; set; }
		public int SubType { get; set; }
		public bool ConfigValid { get; set; }
		public bool StatusValid { get; set; }
		public bool TaskStatus { get; set; }
		public bool BypassProcessConfig { get; set; }
		public bool HasStatus { get { return m_hasStatus; } }

		public virtual bool CanUpgrade { get { return true; } }

		public virtual bool CanAssign
		{
			get { return m_canAssign; }
			set { m_canAssign = value; }
		}

		public virtual int WebPort { get { return 80; } }

		/// <summary>
		/// 0 means the device has no telnet server.
		/// </summary>
		public virtual int TelnetPort { get { return 0; } }

		public bool TelnetServerEnabled { get { return TelnetPort != 0; } }
		public bool WebServerEnabled { get { return m_webServerEnabled && WebPort != 0; } }
		public bool IsWireless { get { return m_isWireless; } }
		public bool SupportsIpv4 { get { return true; } }
		public bool SupportsIpv6 { get { return false; } }
		public string AddressIpv6LinkLocalString { get { return ""; } }
		public string AddressIpv6GlobalString { get { return ""; } }
		public Interface[] Interfaces { get; protected set; }

		/// <summary>
		/// Credentials for the device's web and FTP servers; null means ask the user.
		/// </summary>
		public string UserName { get; set; }
		public string Password { get; set; }

		// UI state and caches kept with the device
		public int SelectedTab { get; set; }
		public object WebConfig { get; set; }
		public object TelnetConfig { get; set; }
		public object ConfigRecords { get; set; }
		public object StatusRecords { get; set; }
		public bool IsPropertyChangedSet { get { return PropertyChanged != null; } }

		// host route and ARP entry bookkeeping (IpRoute)
		public bool RouteAdded { get; set; }
		public bool ArpEntryAdded { get; set; }
		public uint PrevRoute { get; set; }
		public uint PrevArpEntry { get; set; }

		public virtual void GetConfiguration()
		{
		}

		/// <summary>
		/// Writes one pending record per call and returns 1; returns 0 when nothing is left.
		/// </summary>
		public virtual int SetConfiguration()
		{
			return 0;
		}

		/// <summary>
		/// Returns the payload of a record at position 0, or null (throws instead when throwOnError).
		/// </summary>
		public virtual Stream GetConfigurationRecord(byte cmd, bool throwOnError)
		{
			return null;
		}

		public int NumCobPartitions()
		{
			return m_numWebPages;
		}

		public void SetModified(int record, string what)
		{
			m_modified = true;
		}

		/// <summary>
		/// Reads a fixed-width field; the text ends at the first NUL (or 0xFF).
		/// </summary>
		public string ReadString(Stream stream, int len)
		{
			byte[] b = new byte[len];
			stream.Read(b, 0, len);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < len && b[i] != 0 && b[i] != 0xFF; i++)
				sb.Append((char)b[i]);
			return sb.ToString();
		}

		/// <summary>
		/// Writes exactly len bytes, cut or zero padded; null writes zeros.
		/// </summary>
		public void WriteString(Stream stream, string str, int len)
		{
			byte[] b = new byte[len];
			for (int i = 0; str != null && i < str.Length && i < len; i++)
				b[i] = (byte)str[i];
			stream.Write(b, 0, len);
		}

		/// <summary>
		/// Throws when the string is not shorter than max.
		/// </summary>
		public void ValidateStringLength(string str, int max)
		{
			if (str != null && str.Length >= max)
				throw new ArgumentException(string.Format("The value must be less than {0} characters long.", max));
		}

		public void ValidateHexValues(string str)
		{
			foreach (char c in str)
				if (!Uri.IsHexDigit(c))
					throw new ArgumentException("The value must contain hexadecimal digits only.");
		}

		/// <summary>
		/// "AB" becomes "4142".
		/// </summary>
		public string ConvertStringToHex(string str)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in str)
				sb.Append(((byte)c).ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// "4142" becomes "AB"; an odd last digit is ignored.
		/// </summary>
		public string ConvertHexToString(string hex)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i + 1 < hex.Length; i += 2)
				sb.Append((char)Convert.ToByte(hex.Substring(i, 2), 16));
			return sb.ToString();
		}
	}
}
