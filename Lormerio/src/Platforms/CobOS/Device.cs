using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Lormerio.Common;
using Lormerio.Windows.Forms;

namespace Lormerio.Platforms.CobOS
{
	/// <summary>
	/// A CoBoS device. Its setup records move over UDP port 30718: a request is "00 00 00 cmd"
	/// followed by any data, and the reply starts with the same kind of 4-byte header.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class Device : Platforms.Device
	{
		public const int ConfigPort = 30718;

		public bool m_modified0;
		public bool m_modified3;
		public int m_tcpKeepalive;

		// raw records as last read; the bytes this class does not interpret are written back as is
		private byte[] m_rec0 = new byte[120];
		private byte[] m_rec3 = new byte[126];
		private int m_httpPort;
		private PortCollection m_ports;

		public Device()
		{
		}

		public Device(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
		{
			Init(ipaddr, initdata, finder);
		}

		/// <summary>
		/// Takes version [6],[7], type ID [8],[9] and MAC [24..29] from the 30-byte discovery reply.
		/// </summary>
		protected void Init(IPAddress ipaddr, byte[] initdata, DeviceFinder finder)
		{
			m_finder = finder;
			m_ipAddressActual = ipaddr;
			m_ipAddressConfig = ipaddr;
			m_onlineStatus = OnlineStatus.Online;
			m_hasStatus = true;

			m_hardwareAddress = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
				initdata[24], initdata[25], initdata[26], initdata[27], initdata[28], initdata[29]);

			byte minor = initdata[7];
			byte major = initdata[6];
			if ((major & 0x0f) == 0)
				m_firmwareVersion = minor.ToString() + "." + major.ToString("X2");
			else
				m_firmwareVersion = minor.ToString() + "." + (major >> 4).ToString() + " - Beta " + (major & 0xf).ToString();

			string id = new String((char)initdata[8], 1) + new String((char)initdata[9], 1);
			m_firmwareType = XToolResource.Products.GetFirmwareType(id) ?? new FirmwareType(id, "Unknown", "Unknown", typeof(Device));

			m_ports = new PortCollection();
			for (int i = 0; i < 2; i++)
				m_ports.Add(new Port(this, i));
		}

		public PortCollection Ports { get { return m_ports; } }

		public int NumberOfPorts { get { return m_ports == null ? 0 : m_ports.Count; } }

		public override int TelnetPort { get { return 9999; } }

		public override int WebPort { get { return m_httpPort != 0 ? m_httpPort : 80; } }

		/// <summary>
		/// Record 0 (120 bytes): IP 0-3, flags 4-5, host bits 6, keepalive 7, telnet password 8-11,
		/// gateway 12-15, one 48-byte port record at 16 and at 64, DHCP name (first 8) 112-119.
		/// </summary>
		public void LoadConfiguration0(Stream stream)
		{
			long start = stream.Position;
			stream.Read(m_rec0, 0, 120);
			m_ipAddressConfig = new IPAddress(BitConverter.ToUInt32(m_rec0, 0));
			m_subnet = SubnetConverter.GetSubnetAddress(m_ipAddressConfig, m_rec0[6]);
			m_tcpKeepalive = m_rec0[7];
			m_gateway = new IPAddress(BitConverter.ToUInt32(m_rec0, 12));
			for (int i = 0; i < NumberOfPorts; i++)
			{
				stream.Position = start + 16 + 48 * i;
				m_ports[i].LoadConfiguration(stream);
			}
			m_dhcpDeviceName = ReadString(new MemoryStream(m_rec0, 112, 8), 8);
			stream.Position = start + 120;
		}

		public void SaveConfiguration0(Stream stream)
		{
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(Util.IPToUInt32(IPAddress));
			w.Write(m_rec0, 4, 2);
			w.Write(m_subnet == null ? m_rec0[6] : SubnetConverter.GetHostBits(IPAddress, m_subnet));
			w.Write((byte)m_tcpKeepalive);
			w.Write(m_rec0, 8, 4);
			w.Write(Util.IPToUInt32(Gateway));
			for (int i = 0; i < 2; i++)
			{
				if (i < NumberOfPorts)
					m_ports[i].SaveConfiguration(stream);
				else
					w.Write(m_rec0, 16 + 48 * i, 48);
			}
			w.Write(m_rec0, 112, 8);
		}

		/// <summary>
		/// The base part of record 3 is bytes 0-111: retry count 0, retry timeout 1-2, host list
		/// 3-74, start characters 75-76, Ethernet mode 77, MTU 78-79, service port 80-81, ARP
		/// timeout 100-101, DHCP name (last 8) 102-109, HTTP port 110-111. Overrides go on from 112.
		/// </summary>
		public virtual void LoadConfiguration3(Stream stream)
		{
			stream.Read(m_rec3, 0, 112);
			long pos = stream.Position;
			stream.Read(m_rec3, 112, 14);
			stream.Position = pos;
			m_httpPort = BitConverter.ToUInt16(m_rec3, 110);
			m_dhcpDeviceName = ReadString(new MemoryStream(m_rec0, 112, 8), 8) + ReadString(new MemoryStream(m_rec3, 102, 8), 8);
		}

		public virtual void SaveConfiguration3(Stream stream)
		{
			stream.Write(m_rec3, 0, 112);
		}

		/// <summary>
		/// Reads records 0, 2 (device name at 93) and 3.
		/// </summary>
		public override void GetConfiguration()
		{
			Stream stream = GetConfigurationRecord(0xE0, false);
			if (stream == null)
			{
				OnlineStatus = OnlineStatus.Offline;
				throw new Exception(EvletixResource.GetString("Exception", "ConfigNotReceived"));
			}
			LoadConfiguration0(stream);

			stream = GetConfigurationRecord(0xE2, false);
			if (stream != null)
			{
				stream.Position = 93;
				string name = ReadString(stream, 33);
				if (name != "")
					m_name = name;
			}

			stream = GetConfigurationRecord(0xE3, false);
			if (stream != null)
				LoadConfiguration3(stream);
		}

		public virtual int NumModifiedRecords()
		{
			return (m_modified0 ? 1 : 0) + (m_modified3 ? 1 : 0);
		}

		public override int SetConfiguration()
		{
			MemoryStream stream = new MemoryStream();
			if (m_modified0)
			{
				SaveConfiguration0(stream);
				SetConfigurationRecord(0xFA, stream);
				m_modified0 = false;
				return 1;
			}
			if (m_modified3)
			{
				SaveConfiguration3(stream);
				if (stream.Length < 126)
					stream.Write(m_rec3, (int)stream.Length, 126 - (int)stream.Length);
				SetConfigurationRecord(0xC3, stream);
				m_modified3 = false;
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Reads a record: 0xE0+n (reply 0xD0+n) or 0xF8 for record 0 (reply 0xF9).
		/// </summary>
		public override Stream GetConfigurationRecord(byte cmd, bool throwOnError)
		{
			byte[] data = Transfer(cmd, null, (byte)(cmd == 0xF8 ? 0xF9 : cmd - 0x10), true);
			if (data == null)
			{
				if (throwOnError)
					throw new Exception(EvletixResource.GetString("Exception", "ConfigNotReceived"));
				return null;
			}
			return new MemoryStream(data);
		}

		/// <summary>
		/// Writes a record: 0xC0+n, or 0xFA (0xFD on IAP firmware) for record 0. The whole stream
		/// is sent, wherever it is positioned. The device echoes the 4-byte header; without that
		/// echo this throws, unless noAck is set.
		/// </summary>
		public void SetConfigurationRecord(byte cmd, Stream data, bool noAck = false)
		{
			MemoryStream ms = new MemoryStream();
			data.Position = 0;
			data.CopyTo(ms);
			if (Transfer(cmd, ms.ToArray(), cmd, !noAck) == null && !noAck)
				throw new Exception(EvletixResource.GetString("Exception", "ConfigNotReceived"));
		}

		/// <summary>
		/// Sends the reset command; the device does not answer. The only caller passes false twice.
		/// </summary>
		public void SendResetCommand(bool wait, bool quiet)
		{
			Transfer(0xF3, null, 0, false);
		}

		/// <summary>
		/// Sends "00 00 00 cmd" + data to Address:30718 from the finder's interface and returns what
		/// follows the reply header "00 00 00 reply" sent back from Address: up to 3 tries of 1 s.
		/// </summary>
		private byte[] Transfer(byte cmd, byte[] data, byte reply, bool waitReply)
		{
			IPAddress local = IPAddress.Any;
			if (m_finder != null && m_finder.NetworkInterface != null && m_finder.NetworkInterface.Address != null)
				local = m_finder.NetworkInterface.Address;

			byte[] request = new byte[4 + (data == null ? 0 : data.Length)];
			request[3] = cmd;
			if (data != null)
				data.CopyTo(request, 4);

			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.Bind(new IPEndPoint(local, 0));
				IPEndPoint target = new IPEndPoint(Address, ConfigPort);
				byte[] buffer = new byte[2048];
				for (int tries = 0; tries < 3; tries++)
				{
					socket.SendTo(request, target);
					if (!waitReply)
						return new byte[0];
					DateTime end = DateTime.Now.AddSeconds(1);
					while (DateTime.Now < end && socket.Poll((int)(end - DateTime.Now).TotalMilliseconds * 1000, SelectMode.SelectRead))
					{
						EndPoint from = new IPEndPoint(IPAddress.Any, 0);
						int n;
						try
						{
							n = socket.ReceiveFrom(buffer, ref from);
						}
						catch (SocketException)
						{
							continue;
						}
						if (((IPEndPoint)from).Address.Equals(Address) && n >= 4
							&& buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0 && buffer[3] == reply)
						{
							byte[] payload = new byte[n - 4];
							Array.Copy(buffer, 4, payload, 0, n - 4);
							return payload;
						}
					}
				}
			}
			return null;
		}
	}
}
