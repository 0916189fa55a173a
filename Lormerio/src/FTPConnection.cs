using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Lormerio.Platforms;

namespace Lormerio
{
	/// <summary>
	/// A small FTP client for uploading firmware to a device: passive mode, one control connection.
	/// Failed commands throw.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class FTPConnection
	{
		private Device m_device;
		private TcpClient m_control;
		private StreamReader m_reader;
		private NetworkStream m_stream;
		private string m_host;
		private string m_lastReply = "";

		/// <summary>Milliseconds a read or a write may wait.</summary>
		public int ReadTimeout = 30000;
		public int WriteTimeout = 30000;
		/// <summary>The server may end a transfer with 200 instead of 226.</summary>
		public bool Force200 = false;
		/// <summary>Do not wait for the server's reply once the data of a transfer is sent.</summary>
		public bool SkipSendRead = false;

		public FTPConnection(Device device)
		{
			m_device = device;
		}

		public void Open(string host, string user, string pass)
		{
			CloseNoWait();
			m_host = host;
			m_control = new TcpClient();
			m_control.ReceiveTimeout = ReadTimeout;
			m_control.SendTimeout = WriteTimeout;
			m_control.Connect(host, 21);
			m_stream = m_control.GetStream();
			m_reader = new StreamReader(m_stream, Encoding.ASCII);
			Expect(ReadReply(), 220);
			int code = Command("USER " + user);
			if (code == 331)
			{
				code = Command("PASS " + pass);
			}
			Expect(code, 230);
		}

		public void SendFile(string localFile, ProgressEventHandler progress, string remoteFile, FTPFileTransferType type)
		{
			using (FileStream fs = File.OpenRead(localFile))
			{
				SendStream(fs, progress, remoteFile, type);
			}
		}

		/// <summary>
		/// Stores the stream from its current position as remoteFile, reporting the bytes sent to
		/// progress (which may be null); a handler that sets m_userCancelled stops the upload.
		/// </summary>
		public void SendStream(Stream stream, ProgressEventHandler progress, string remoteFile, FTPFileTransferType type)
		{
			Expect(Command(type == FTPFileTransferType.Binary ? "TYPE I" : "TYPE A"), 200);
			using (TcpClient data = OpenPassive())
			{
				Expect(Command("STOR " + remoteFile), 150, 125);
				NetworkStream ds = data.GetStream();
				byte[] buffer = new byte[4096];
				int total = (int)(stream.Length - stream.Position);
				int sent = 0;
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					ds.Write(buffer, 0, n);
					sent += n;
					if (progress != null)
					{
						ProgressEventArgs args = new ProgressEventArgs(sent, total);
						progress(m_device, args);
						if (args.m_userCancelled)
						{
							throw new Exception("Canceled by user");
						}
					}
				}
			}
			if (!SkipSendRead)
			{
				if (Force200)
					Expect(ReadReply(), 226, 250, 200);
				else
					Expect(ReadReply(), 226, 250);
			}
		}

		public void MakeDir(string directory)
		{
			Expect(Command("MKD " + directory), 257);
		}

		/// <summary>
		/// Sends QUIT without waiting for the answer and drops the connection.
		/// </summary>
		public void CloseNoWait()
		{
			if (m_control == null)
			{
				return;
			}
			try
			{
				byte[] quit = Encoding.ASCII.GetBytes("QUIT\r\n");
				m_stream.Write(quit, 0, quit.Length);
			}
			catch
			{
			}
			m_control.Close();
			m_control = null;
		}

		private TcpClient OpenPassive()
		{
			Expect(Command("PASV"), 227);
			// "227 Entering Passive Mode (h1,h2,h3,h4,p1,p2)"; the data connection goes to the
			// host of the control connection.
			string[] f = m_lastReply.Substring(m_lastReply.IndexOf('(') + 1).TrimEnd(')', ' ', '.').Split(',');
			TcpClient data = new TcpClient();
			data.ReceiveTimeout = ReadTimeout;
			data.SendTimeout = WriteTimeout;
			data.Connect(m_host, int.Parse(f[4]) * 256 + int.Parse(f[5]));
			return data;
		}

		private int Command(string cmd)
		{
			byte[] b = Encoding.ASCII.GetBytes(cmd + "\r\n");
			m_stream.Write(b, 0, b.Length);
			return ReadReply();
		}

		/// <summary>
		/// Reads one reply, including all lines of a multi-line one, and returns its code.
		/// </summary>
		private int ReadReply()
		{
			string line = m_reader.ReadLine();
			if (line == null || line.Length < 3)
			{
				throw new IOException("FTP connection closed");
			}
			if (line.Length > 3 && line[3] == '-')
			{
				string end = line.Substring(0, 3) + " ";
				while (!line.StartsWith(end))
				{
					line = m_reader.ReadLine();
					if (line == null)
					{
						throw new IOException("FTP connection closed");
					}
				}
			}
			m_lastReply = line;
			return int.Parse(line.Substring(0, 3));
		}

		private void Expect(int code, params int[] wanted)
		{
			if (Array.IndexOf(wanted, code) < 0)
			{
				throw new Exception("FTP error: " + m_lastReply);
			}
		}
	}
}
