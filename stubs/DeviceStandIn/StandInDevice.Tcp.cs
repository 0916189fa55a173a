// DeviceStandIn: the TCP services of a stand-in device (not a device): FTP on 21, HTTP on 80, telnet on 9999.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
	public partial class StandInDevice
	{
		private static Socket Listen(IPAddress address, int port)
		{
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			s.Bind(new IPEndPoint(address, port));
			s.Listen(8);
			return s;
		}

		private void Accept(Socket listener)
		{
			int port = ((IPEndPoint)listener.LocalEndPoint).Port;
			Socket client = listener.Accept();
			Thread t = new Thread(() =>
			{
				try
				{
					using (NetworkStream stream = new NetworkStream(client, true))
					{
						if (port == FtpPort)
							Ftp(stream);
						else if (port == HttpPort)
							Http(stream);
						else
							Telnet(stream);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("{0}: port {1}: {2}", Address, port, e.Message);
				}
			});
			t.IsBackground = true;
			t.Start();
		}

		private static void WriteLine(Stream stream, string line)
		{
			byte[] b = Encoding.ASCII.GetBytes(line + "\r\n");
			stream.Write(b, 0, b.Length);
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) != '\n')
			{
				if (c < 0)
					return line.Length > 0 ? line.ToString() : null;
				if (c != '\r')
					line.Append((char)c);
			}
			return line.ToString();
		}

		private void Ftp(Stream stream)
		{
			string cwd = "/";
			Socket pasv = null;
			WriteLine(stream, "220 " + Name + " FTP ready");
			string line;
			while ((line = ReadLine(stream)) != null)
			{
				int sp = line.IndexOf(' ');
				string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
				string arg = sp < 0 ? "" : line.Substring(sp + 1);
				string path = arg.StartsWith("/") ? arg : cwd.TrimEnd('/') + "/" + arg;
				switch (cmd)
				{
					// USER and PASS succeed for any name and password, whereas an FTP server that
					// checks logins answers 530 to a wrong password.
					case "USER": WriteLine(stream, "331 Password required"); break;
					case "PASS": WriteLine(stream, "230 Logged in"); break;
					case "TYPE": WriteLine(stream, "200 Type set"); break;
					case "SYST": WriteLine(stream, "215 UNIX Type: L8"); break;
					case "FEAT": WriteLine(stream, "211 No features"); break;
					case "NOOP": WriteLine(stream, "200 OK"); break;
					case "PWD": WriteLine(stream, "257 \"" + cwd + "\""); break;
					// CWD and MKD keep no directories: CWD takes any path and MKD creates nothing,
					// where a standard FTP server answers 550 for a missing directory.
					case "CWD": cwd = path; WriteLine(stream, "250 OK"); break;
					case "MKD": WriteLine(stream, "257 \"" + path + "\" created"); break;
					case "QUIT": WriteLine(stream, "221 Bye"); return;
					case "PASV":
						if (pasv != null)
							pasv.Close();
						pasv = Listen(Address, 0);
						int p = ((IPEndPoint)pasv.LocalEndPoint).Port;
						WriteLine(stream, String.Format("227 Entering Passive Mode ({0},{1},{2})", Address.ToString().Replace('.', ','), p >> 8, p & 255));
						break;
					case "STOR":
						if (pasv == null || !pasv.Poll(30000000, SelectMode.SelectRead))
						{
							WriteLine(stream, "425 Use PASV first");
							break;
						}
						WriteLine(stream, "150 Ready");
						MemoryStream data = new MemoryStream();
						using (NetworkStream d = new NetworkStream(pasv.Accept(), true))
							d.CopyTo(data);
						pasv.Close();
						pasv = null;
						Store(path, data.ToArray(), "FTP");
						WriteLine(stream, "226 Transfer complete");
						break;
					default: WriteLine(stream, "502 Command not implemented"); break;
				}
			}
			if (pasv != null)
				pasv.Close();
		}

		private void Http(Stream stream)
		{
			string[] request = (ReadLine(stream) ?? "").Split(' ');
			int length = 0;
			bool host = false, keepAlive = false;
			string line;
			while (!String.IsNullOrEmpty(line = ReadLine(stream)))
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
					length = Int32.Parse(line.Substring(15).Trim());
				host |= line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase);
				// A Gordian device's server keeps the connection for the next request when asked to.
				keepAlive |= Gordian && line.Equals("Connection: keep-alive", StringComparison.OrdinalIgnoreCase);
				if (line.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
					WriteLine(stream, "HTTP/1.1 100 Continue\r\n");
			}
			if (request.Length < 2)
				return;
			byte[] body = new byte[length];
			for (int n = 0, got; n < length; n += got)
			{
				if ((got = stream.Read(body, n, length - n)) == 0)
					break;
			}
			string[] uri = request[1].Split('?');
			string method = request[0], path = uri[0];
			bool xml = ID[0] == 'A' && ID[1] >= '1' && ID[1] <= '5';
			string status = "200 OK", type = "text/html", text = "";
			if (request.Length > 2 && request[2] == "HTTP/1.1" && !host)
				status = "400 Bad Request";
			else if (method == "GET" && path == "/")
				text = String.Format("<html><head><title>{0}</title></head><body><h1>{0}</h1><p>Stand-in device {1}, MAC {2}, version {3}, address {4}</p></body></html>",
					SecurityElement.Escape(Name), ID, MAC, Version, Address);
			else if (method == "GET" && xml && path == "/config.xml")
			{
				type = "text/xml";
				text = ConfigXml ?? XmlRecord("config",
					XmlGroup("Interface", "eth0", XmlItem("IP Address", Address.ToString()) + XmlItem("Subnet Mask", Mask.ToString()) + XmlItem("Default Gateway", "127.0.0.1")) +
					XmlGroup("Line", "1", XmlItem("Baud Rate", "9600") + XmlItem("Data Bits", "8") + XmlItem("Parity", "None")) +
					XmlGroup("Device", "", XmlItem("Name", Name)));
			}
			else if (method == "GET" && xml && path == "/status.xml")
			{
				type = "text/xml";
				text = StatusXml ?? XmlRecord("status",
					XmlGroup("Device", "", XmlItem("Product Type", "StandIn " + ID) + XmlItem("Firmware Version", Version) + XmlItem("MAC Address", MAC)) +
					XmlGroup("Interface", "eth0", XmlItem("IP Address", Address.ToString()) + XmlItem("Link", "Up")) +
					XmlGroup("Line", "1", XmlItem("State", "Idle")));
			}
			else if (method == "GET" && Gordian && path == "/nonce.auth")
				text = "Nonce=" + BitConverter.ToString(m_nonce).Replace("-", "").ToLowerInvariant();
			else if (method == "GET" && Gordian && (path == "/now.oid" || path == "/cmd_done.html"))
				SetOid(uri.Length > 1 ? uri[1] : "");
			else if ((method == "POST" || method == "PUT") && path == "/config.xml")
				ConfigXml = Encoding.UTF8.GetString(body);
			else if (method == "POST" || method == "PUT")
				Store(path, body, "HTTP");
			else
				status = "404 Not Found";
			byte[] content = Encoding.UTF8.GetBytes(text);
			// The status line always says HTTP/1.0, even to a 1.1 request and with keep-alive,
			// which only a Gordian device grants.
			WriteLine(stream, "HTTP/1.0 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + content.Length + "\r\nConnection: " + (keepAlive ? "keep-alive" : "close") + "\r\n");
			stream.Write(content, 0, content.Length);
			if (keepAlive)
				Http(stream);
		}

		// XML as ARDeviceProperties deserializes it: root configrecord or statusrecord, groups and items with name and
		// instance attributes, values as <value name="...">text</value>.
		private static string XmlRecord(string kind, string groups)
		{
			return ("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n<Krecord>\r\n<Kgroups>\r\n" + groups + "</Kgroups>\r\n</Krecord>\r\n").Replace("<K", "<" + kind).Replace("</K", "</" + kind);
		}

		private static string XmlGroup(string name, string instance, string items)
		{
			return String.Format("<Kgroup name=\"{0}\" instance=\"{1}\">\r\n<Kitems>\r\n{2}</Kitems>\r\n</Kgroup>\r\n", name, instance, items);
		}

		private static string XmlItem(string name, string value)
		{
			return String.Format("<Kitem name=\"{0}\"><values><value>{1}</value></values></Kitem>\r\n", name, SecurityElement.Escape(value));
		}

		private void Telnet(Stream stream)
		{
			WriteLine(stream, Name + " (" + ID + ") MAC " + MAC);
			byte[] prompt = Encoding.ASCII.GetBytes("> ");
			stream.Write(prompt, 0, prompt.Length);
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) >= 0)
			{
				if (c == 255)
				{
					// IAC: refuse every option (DO -> WONT, WILL -> DONT), skip subnegotiations.
					int verb = stream.ReadByte();
					if (verb >= 251 && verb <= 254)
					{
						int option = stream.ReadByte();
						if (verb == 251 || verb == 253)
							stream.Write(new byte[] { 255, (byte)(verb == 253 ? 252 : 254), (byte)option }, 0, 3);
					}
					else if (verb == 250)
					{
						while ((c = stream.ReadByte()) >= 0 && !(c == 255 && stream.ReadByte() == 240))
						{
						}
					}
					else if (verb == 255)
						line.Append((char)255);
				}
				else if (c == '\n')
				{
					WriteLine(stream, "echo: " + line);
					stream.Write(prompt, 0, prompt.Length);
					line.Clear();
				}
				else if (c != '\r' && c != 0)
					line.Append((char)c);
			}
		}
	}
}
