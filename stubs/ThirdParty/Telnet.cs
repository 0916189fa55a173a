// Stand-in for the third-party Dart PowerTCP Telnet component: a small telnet client over
// TcpClient. Holds only what the program needs:
//   Connect(host, port)   opens the connection and starts a background reader
//   Send(string|byte[])   writes to the server
//   Close()               closes the connection
//   Connected             true while the connection is open
//   Received              raised on the reader thread with the incoming text (telnet commands
//                         removed; every DO/WILL is refused with WONT/DONT)
//   Closed                raised on the reader thread when the connection ends
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Dart.PowerTCP.Telnet
{
	public class ReceivedEventArgs : EventArgs
	{
		public ReceivedEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	public class Telnet : Component
	{
		private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
		private static readonly Encoding s_encoding = Encoding.GetEncoding(28591);
		private TcpClient m_client;
		private NetworkStream m_stream;
		private readonly object m_writeLock = new object();

		public event EventHandler<ReceivedEventArgs> Received;
		public event EventHandler Closed;

		public bool Connected
		{
			get { return m_client != null && m_client.Connected; }
		}

		public void Connect(string host, int port)
		{
			Close();
			var client = new TcpClient();
			client.Connect(host, port);
			m_client = client;
			m_stream = client.GetStream();
			new Thread(() => ReadLoop(client, m_stream)) { IsBackground = true, Name = "Telnet reader" }.Start();
		}

		public void Send(string text)
		{
			Send(s_encoding.GetBytes(text));
		}

		public void Send(byte[] data)
		{
			lock (m_writeLock)
			{
				if (m_stream == null)
					throw new InvalidOperationException("Not connected.");
				m_stream.Write(data, 0, data.Length);
			}
		}

		public void Close()
		{
			TcpClient client = m_client;
			m_client = null;
			m_stream = null;
			if (client != null)
				client.Close();
		}

		private void ReadLoop(TcpClient client, NetworkStream stream)
		{
			var buffer = new byte[4096];
			var data = new MemoryStream();
			int state = 0;	// 0 data, 1 after IAC, 2 option byte, 3 subnegotiation, 4 IAC in subnegotiation
			byte verb = 0;
			try
			{
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					data.SetLength(0);
					for (int i = 0; i < n; i++)
					{
						byte b = buffer[i];
						switch (state)
						{
							case 0:
								if (b == IAC)
									state = 1;
								else
									data.WriteByte(b);
								break;
							case 1:
								if (b == IAC)
								{
									data.WriteByte(b);
									state = 0;
								}
								else if (b >= WILL)
								{
									verb = b;
									state = 2;
								}
								else
									state = b == SB ? 3 : 0;
								break;
							case 2:
								if (verb == DO || verb == WILL)
								{
									lock (m_writeLock)
										stream.Write(new byte[] { IAC, verb == DO ? WONT : DONT, b }, 0, 3);
								}
								state = 0;
								break;
							case 3:
								if (b == IAC)
									state = 4;
								break;
							case 4:
								state = b == SE ? 0 : 3;
								break;
						}
					}
					if (data.Length > 0 && Received != null)
						Received(this, new ReceivedEventArgs(s_encoding.GetString(data.GetBuffer(), 0, (int) data.Length)));
				}
			}
			catch (IOException)
			{}
			catch (ObjectDisposedException)
			{}
			finally
			{
				if (m_client == client)
					Close();
				if (Closed != null)
					Closed(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}
}
