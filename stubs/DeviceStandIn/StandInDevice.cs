// DeviceStandIn: one stand-in device (not a device): its identity, record store, received files and UDP answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
	public partial class StandInDevice
	{
		// Equals (byte)Lormerio.Platforms.Device.PayloadType.SetConfigResponse.
		public const byte GordianSetConfigResponse = 5;
		public const int TftpPort = 69, FtpPort = 21, HttpPort = 80, TelnetPort = 9999;
		public static readonly TimeSpan RebootTime = TimeSpan.FromSeconds(2);

		public IPAddress Address { get; private set; }
		public readonly string ID;
		public readonly string MAC;
		public readonly byte[] MacBytes;
		public readonly string Version;
		public readonly bool Gordian;
		/// <summary>Setup records 0-9 (record 0 is 120 bytes, the others 126), as read and written over UDP 30718.</summary>
		public readonly byte[][] Records = new byte[10][];
		/// <summary>Files received by TFTP (by name), FTP (by path) and HTTP PUT/POST (by path); lock it to read.</summary>
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		/// <summary>The body of the last POST /config.xml; GET /config.xml returns it once set.</summary>
		public string ConfigXml;
		/// <summary>Once set, GET /status.xml returns it instead of the generated status.</summary>
		public string StatusXml;
		/// <summary>Raw flash pages received over UDP 30718 (an XNet upgrade), page n at n * 264; lock it to read.</summary>
		public readonly MemoryStream Flash = new MemoryStream();
		public int Resets;

		internal readonly List<Socket> Sockets = new List<Socket>();
		private Socket m_udp;
		private Socket m_tftp;
		private Socket m_gordian;
		private readonly byte[] m_nonce = new byte[16];
		private DateTime m_quietUntil;
		private readonly Dictionary<string, MemoryStream> m_tftpData = new Dictionary<string, MemoryStream>();
		private readonly Dictionary<string, string> m_tftpName = new Dictionary<string, string>();
		// A Gordian upgrade: the file its loader reads and the TFTP server it reads it from (as the OIDs set them),
		// whether the loader still asks, and the source of the read's data.
		private string m_loaderFile;
		private IPAddress m_loaderServer;
		private volatile bool m_loading;
		private string m_loaderKey;

		public StandInDevice(IPAddress address, string id, string mac, string version, string name, bool gordian)
		{
			CheckAddress(address);
			if (id == null || id.Length != 2)
				throw new ArgumentException("The ID must have two characters: " + id);
			byte[] a = address.GetAddressBytes();
			Address = address;
			ID = id;
			MAC = mac != null ? mac.ToUpperInvariant() : String.Format("02-00-00-{0:X2}-{1:X2}-{2:X2}", a[1], a[2], a[3]);
			MacBytes = Array.ConvertAll(MAC.Split('-', ':'), s => Convert.ToByte(s, 16));
			if (MacBytes.Length != 6)
				throw new ArgumentException("Bad MAC: " + mac);
			Version = version ?? "6.10";
			Gordian = gordian;
			new Random(a[3] * 7 + a[2]).NextBytes(m_nonce);
			for (int i = 0; i < Records.Length; i++)
				Records[i] = new byte[i == 0 ? 120 : 126];
			InitRecords();
			Name = name ?? "StandIn " + address;
		}

		/// <summary>The device name, kept in record 2 at offset 93 (33 bytes, NUL-terminated).</summary>
		public string Name
		{
			get { return GetText(Records[2], 93, 33); }
			set { PutText(Records[2], 93, 33, value); PutText(Records[5], 102, 24, value); }
		}

		public IPAddress Mask
		{
			get
			{
				uint m = 0xFFFFFFFFu << Records[0][6];
				return new IPAddress(new byte[] { (byte)(m >> 24), (byte)(m >> 16), (byte)(m >> 8), (byte)m });
			}
		}

		public byte[] GetFile(string name)
		{
			lock (Files)
			{
				byte[] data;
				return Files.TryGetValue(name, out data) ? data : null;
			}
		}

		// Fields as gap B §8.3 and CobOS/Port.cs read them; IPs in network order, 16-bit values little-endian.
		private void InitRecords()
		{
			byte[] r0 = Records[0];
			Address.GetAddressBytes().CopyTo(r0, 0);
			r0[6] = 8;							// host bits: 255.255.255.0 (SubnetConverter)
			r0[7] = 45;							// TCP keepalive
			new byte[] { 127, 0, 0, 1 }.CopyTo(r0, 12);		// gateway
			for (int p = 0; p < 2; p++)
			{
				int o = 16 + 48 * p;
				r0[o] = 0x4C;					// RS-232, 8 data bits, no parity, 1 stop bit
				r0[o + 1] = 2;					// 9600 baud
				PutShort(r0, o + 4, 10001 + p);	// local port
				r0[o + 12] = 0xC0;				// accept incoming always
			}
			PutText(Records[2], 27, 33, "Port1");
			PutText(Records[2], 60, 33, "Port2");
			byte[] r3 = Records[3];
			r3[0] = 3;
			PutShort(r3, 78, 1400);				// MTU
			PutShort(r3, 100, 600);				// ARP timeout
			PutShort(r3, 110, 80);				// HTTP port
			PutShort(r3, 112, 25);				// SMTP port
			new byte[] { 127, 0, 0, 1 }.CopyTo(Records[5], 0);
			PutText(Records[5], 4, 49, "admin@example.com");
			PutText(Records[5], 53, 49, "operator@example.com");
			PutText(Records[6], 0, 24, "example.com");
			if (ID[0] == 'X')
			{
				Records[7][1] = 2;
				Records[7][2] = 1;
			}
			if (ID[0] == 'W')
			{
				Records[8][0] = 0x02;			// power level 1
				Records[8][1] = 0x10;			// ad-hoc channel 1
				PutText(Records[8], 3, 33, "StandInNet");
				PutText(Records[8], 36, 33, "StandInAdHoc");
			}
		}

		internal static Socket Udp(IPAddress address, int port, bool shared)
		{
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			if (shared)
				s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			s.Bind(new IPEndPoint(address, port));
			return s;
		}

		internal void Open()
		{
			if (Gordian)
				Sockets.Add(m_gordian = Udp(Address, StandIn.GordianPort, false));
			else
				Sockets.Add(m_udp = Udp(Address, StandIn.CobosPort, false));
			Sockets.Add(m_tftp = Udp(Address, TftpPort, false));
			foreach (int port in new int[] { FtpPort, HttpPort, TelnetPort })
				Sockets.Add(Listen(Address, port));
		}

		internal void Close()
		{
			foreach (Socket s in Sockets)
				s.Close();
			Sockets.Clear();
			m_udp = m_tftp = m_gordian = null;
		}

		internal void Handle(Socket socket, byte[] buffer)
		{
			if (socket.SocketType == SocketType.Stream)
			{
				Accept(socket);
				return;
			}
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			int n = socket.ReceiveFrom(buffer, ref from);
			byte[] request = new byte[n];
			Array.Copy(buffer, request, n);
			if (socket == m_udp)
				HandleCobos(request, (IPEndPoint)from);
			else if (socket == m_gordian)
				HandleGordian(request, (IPEndPoint)from);
			else
				HandleTftp(request, (IPEndPoint)from);
		}

		internal void HandleCobos(byte[] r, IPEndPoint from)
		{
			// A raw flash page: 90 02 01 00, the page number little-endian, 00 00, then 264 bytes;
			// kept and acknowledged with the header's page number.
			if (!Gordian && r.Length == 8 + 264 && r[0] == 0x90 && r[1] == 2 && r[2] == 1 && DateTime.Now >= m_quietUntil)
			{
				lock (Flash)
				{
					Flash.Position = (r[4] | r[5] << 8) * 264;
					Flash.Write(r, 8, 264);
				}
				m_udp.SendTo(new byte[] { 0x90, 2, 1, 0, r[4], r[5], 0, 0 }, from);
				return;
			}
			if (Gordian || r.Length < 4 || r[0] != 0 || r[2] != 0 || DateTime.Now < m_quietUntil)
				return;
			byte cmd = r[3];
			if (cmd == 0xF6)
			{
				byte[] b = new byte[30];
				b[3] = 0xF7;
				string[] v = Version.Split('.');
				b[6] = Convert.ToByte(v.Length > 1 ? v[1] : "0", 16);
				b[7] = Byte.Parse(v[0]);
				b[8] = (byte)ID[0];
				b[9] = (byte)ID[1];
				MacBytes.CopyTo(b, 24);
				m_udp.SendTo(b, from);
			}
			else if (cmd == 0xF4)
			{
				byte[] b = new byte[33];
				b[3] = 0xF5;
				b[4] = 0x01;					// product code 0x0001
				b[6] = (byte)((ID[0] == 'X' || ID[0] == 'W' ? 0x04 : 0) | (ID[0] == 'W' ? 0x20 : 0));	// config pins, wired
				b[7] = 0x6C;					// HTTP server, HTTP setup, 230400 baud, email triggers
				b[8] = 0x5B;					// TCP, datagram, host list, telnet setup, TFTP
				Encoding.ASCII.GetBytes(Version).CopyTo(b, 16);
				m_udp.SendTo(b, from);
			}
			else if (cmd == 0xF8 || (cmd >= 0xE0 && cmd <= 0xE9))
			{
				byte[] rec = Records[cmd == 0xF8 ? 0 : cmd - 0xE0];
				byte[] b = new byte[4 + rec.Length];
				b[3] = (byte)(cmd == 0xF8 ? 0xF9 : cmd - 0x10);
				rec.CopyTo(b, 4);
				m_udp.SendTo(b, from);
			}
			else if ((cmd >= 0xC0 && cmd <= 0xC9) || cmd == 0xFA || cmd == 0xFD)
			{
				int n = cmd >= 0xFA ? 0 : cmd - 0xC0;
				Array.Copy(r, 4, Records[n], 0, Math.Min(r.Length - 4, Records[n].Length));
				m_udp.SendTo(new byte[] { 0, 0, 0, cmd }, from);
				Console.WriteLine("{0}: record {1} written ({2:X2})", Address, n, cmd);
				if (cmd >= 0xFA)
				{
					IPAddress ip = new IPAddress(new byte[] { Records[0][0], Records[0][1], Records[0][2], Records[0][3] });
					Reboot();
					if (!ip.Equals(Address) && ip.GetAddressBytes()[0] == 127)
						Move(ip);
				}
			}
			else if (cmd == 0xF3)
			{
				Reboot();
			}
			else if (cmd == 3)
			{
				// The end of a raw flash write restarts the device.
				Console.WriteLine("{0}: flash written, {1} bytes", Address, Flash.Length);
				Reboot();
			}
			else if (cmd == 0xFC && r.Length >= 20 && Encoding.ASCII.GetString(r, 4, 8) == "IP-SETUP" && r[14] == MacBytes[4] && r[15] == MacBytes[5])
			{
				Reboot();
				Move(new IPAddress(new byte[] { r[16], r[17], r[18], r[19] }));
			}
		}

		internal void HandleGordian(byte[] r, IPEndPoint from)
		{
			if (!Gordian || r.Length < 8 || r[0] != 1 || DateTime.Now < m_quietUntil)
				return;
			IPEndPoint to = new IPEndPoint(from.Address, StandIn.GordianReplyPort);
			if (r[1] == 1)
			{
				MemoryStream m = new MemoryStream();
				m.Write(new byte[] { 1, 4, 0, 0, 0, 0 }, 0, 6);
				m.Write(MacBytes, 0, 6);
				m.Write(m_nonce, 0, 16);
				Tlv(m, 1, Address.GetAddressBytes());
				Tlv(m, 2, Mask.GetAddressBytes());
				Tlv(m, 3, new byte[] { Records[0][12], Records[0][13], Records[0][14], Records[0][15] });
				Tlv(m, 4, Encoding.ASCII.GetBytes(Name + "\0"));
				Tlv(m, 5, Encoding.ASCII.GetBytes(ID + "\0"));
				Tlv(m, 6, Encoding.ASCII.GetBytes("StandIn\0"));
				Tlv(m, 7, Encoding.ASCII.GetBytes("StandIn " + ID + "\0"));
				Tlv(m, 8, new byte[] { 0 });
				Tlv(m, 10, Encoding.ASCII.GetBytes(Version));
				m.WriteByte(0);
				m_gordian.SendTo(m.ToArray(), to);
			}
			else if (r[1] == 3 && r.Length >= 28 && MAC == String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", r[20], r[21], r[22], r[23], r[24], r[25]))
			{
				// Credentials (MD5 at 4-19) are not checked. Static (byte 26 = 0): TLVs from 28, type 1 the new address.
				IPAddress ip = null;
				for (int pos = 28; r[26] == 0 && pos + 4 <= r.Length && r[pos] != 0; pos += 4 + r[pos + 3])
				{
					if (r[pos] == 1 && r[pos + 3] == 4 && pos + 8 <= r.Length)
						ip = new IPAddress(new byte[] { r[pos + 4], r[pos + 5], r[pos + 6], r[pos + 7] });
				}
				byte[] reply = new byte[12];
				reply[0] = 1;
				reply[1] = GordianSetConfigResponse;
				MacBytes.CopyTo(reply, 6);
				m_gordian.SendTo(reply, to);
				Console.WriteLine("{0}: Gordian assign {1}", Address, ip != null ? ip.ToString() : "dynamic");
				if (ip != null && !ip.Equals(Address))
				{
					Reboot();
					Move(ip);
				}
			}
		}

		private void HandleTftp(byte[] r, IPEndPoint from)
		{
			string key = from.ToString();
			if (r.Length >= 4 && r[1] == 2)
			{
				int end = Array.IndexOf(r, (byte)0, 2);
				m_tftpName[key] = Encoding.ASCII.GetString(r, 2, (end < 0 ? r.Length : end) - 2);
				m_tftpData[key] = new MemoryStream();
				m_tftp.SendTo(new byte[] { 0, 4, 0, 0 }, from);
			}
			else if (r.Length >= 4 && r[1] == 3)
			{
				if (m_loading && !m_tftpData.ContainsKey(key))
				{
					// The first block of the Gordian loader's read.
					m_loading = false;
					m_loaderKey = key;
					m_tftpName[key] = m_loaderFile;
					m_tftpData[key] = new MemoryStream();
				}
				MemoryStream data;
				int block = r[2] << 8 | r[3];
				bool open = m_tftpData.TryGetValue(key, out data);
				if (open && block == (ushort)(data.Length / 512 + 1))
				{
					data.Write(r, 4, r.Length - 4);
					if (r.Length - 4 < 512)
					{
						Store(m_tftpName[key], data.ToArray(), "TFTP");
						m_tftpData.Remove(key);
						if (key == m_loaderKey)
						{
							m_loaderKey = null;
							Reboot();
						}
					}
				}
				// A block after the last short one belongs to no transfer and, as a TFTP client does, goes unacknowledged.
				if (open)
					m_tftp.SendTo(new byte[] { 0, 4, r[2], r[3] }, from);
			}
		}

		// The OIDs of a Gordian upgrade: TN4.7 the file name, TN4.4 the TFTP server; C2.12=on restarts into the loader.
		private void SetOid(string oid)
		{
			string[] nv = oid.Split(new char[] { '=' }, 2);
			string value = nv.Length > 1 ? Uri.UnescapeDataString(nv[1]) : "";
			if (nv[0] == "OidTN4.7")
				m_loaderFile = value;
			else if (nv[0] == "OidTN4.4")
				m_loaderServer = IPAddress.Parse(value);
			else if (nv[0] == "OidC2.12" && value == "on")
			{
				Reboot();
				m_loading = true;
				Thread loader = new Thread(Loader);
				loader.IsBackground = true;
				loader.Start();
			}
		}

		// The loader, once restarted, sends its read request every second for a minute until the first block comes.
		private void Loader()
		{
			byte[] request = Encoding.ASCII.GetBytes("\0\u0001" + m_loaderFile + "\0octet\0");
			try
			{
				Thread.Sleep(RebootTime);
				for (int i = 0; i < 60 && m_loading; i++)
				{
					m_tftp.SendTo(request, new IPEndPoint(m_loaderServer, TftpPort));
					Console.WriteLine("{0}: loader asks {1} for {2}", Address, m_loaderServer, m_loaderFile);
					Thread.Sleep(1000);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("{0}: loader: {1}", Address, e.Message);
			}
			m_loading = false;
		}

		private void Reboot()
		{
			m_quietUntil = DateTime.Now + RebootTime;
			Resets++;
			Console.WriteLine("{0}: rebooting", Address);
		}

		/// <summary>
		/// Rebinds every socket of this device at a new loopback address and puts it in record 0.
		/// </summary>
		private void Move(IPAddress ip)
		{
			IPAddress old = Address;
			try
			{
				CheckAddress(ip);
				Close();
				Address = ip;
				Open();
				ip.GetAddressBytes().CopyTo(Records[0], 0);
				Console.WriteLine("{0}: moved to {1}", old, ip);
			}
			catch (Exception e)
			{
				Console.WriteLine("{0}: cannot move to {1}: {2}", old, ip, e.Message);
				Close();
				Address = old;
				Open();
			}
		}

		private static void CheckAddress(IPAddress address)
		{
			byte[] a = address.GetAddressBytes();
			if (a.Length != 4 || a[0] != 127 || address.Equals(IPAddress.Loopback) || address.Equals(StandIn.BroadcastAddress))
				throw new ArgumentException("A stand-in device needs a loopback address from 127.0.0.2 up: " + address);
		}

		private void Store(string name, byte[] data, string how)
		{
			lock (Files)
				Files[name] = data;
			Console.WriteLine("{0}: received {1} ({2} bytes) by {3}", Address, name, data.Length, how);
		}

		private static void Tlv(MemoryStream m, byte type, byte[] data)
		{
			m.Write(new byte[] { type, 0, (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
			m.Write(data, 0, data.Length);
		}

		private static void PutShort(byte[] b, int offset, int value)
		{
			b[offset] = (byte)value;
			b[offset + 1] = (byte)(value >> 8);
		}

		private static void PutText(byte[] b, int offset, int length, string text)
		{
			Array.Clear(b, offset, length);
			byte[] t = Encoding.ASCII.GetBytes(text);
			Array.Copy(t, 0, b, offset, Math.Min(t.Length, length - 1));
		}

		private static string GetText(byte[] b, int offset, int length)
		{
			int end = Array.IndexOf(b, (byte)0, offset, length);
			return Encoding.ASCII.GetString(b, offset, (end < 0 ? offset + length : end) - offset);
		}
	}
}
