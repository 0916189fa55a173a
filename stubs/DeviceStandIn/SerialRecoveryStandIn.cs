// SerialRecoveryStandIn: the serial side of the device stand-in, not a device. On a pseudo-terminal linked at
// <temp>/lormerio-COM<n> (where the program's SerialStream opens port n under Mono) it answers the ColdFire serial
// boot path of firmware recovery, as for an XPort (X5): "!DL" -> 'G'; the loader, taken raw until the line is quiet
// for a second; then lines: "" -> '$', vers/exvers -> a version and '$', erase_pfall/erase_pfsec -> '$', wipeflash (ended
// by '\r' alone) -> ']', or a FAILURE line when EraseFails is set, dl... -> 'C'
// and an XMODEM-1K receive (each block's CRC-16 checked, poly 0x1021 init 0; ACK 06, NAK 15, EOT 04 -> 06), reboot.
// XMODEM carries no length and the last block is padded with 0x00, so Image is the received data cut to ImageLength
// when the caller sets it (a test knows its file's length); otherwise the padded data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DeviceStandIn
{
	public class SerialRecoveryStandIn : IDisposable
	{
		public readonly string PortPath;
		/// <summary>Lines received after the loader, in order (empty lines left out).</summary>
		public readonly List<string> Commands = new List<string>();
		/// <summary>Length of the firmware file, when known; Image is cut to it.</summary>
		public int ImageLength = -1;
		/// <summary>When set, wipeflash is answered with a line that reports a FAILURE.</summary>
		public volatile bool EraseFails;
		public volatile bool Rebooted;

		private readonly MemoryStream m_image = new MemoryStream();
		private readonly int m_master;
		private readonly int m_slave;
		private Thread m_thread;
		private volatile bool m_running;

		/// <summary>
		/// Creates the pty and the link for port n; Start answers on it.
		/// </summary>
		public SerialRecoveryStandIn(int port)
		{
			PortPath = Path.Combine(Path.GetTempPath(), "lormerio-COM" + port);
			m_master = posix_openpt(0x102);
			if (m_master < 0 || grantpt(m_master) != 0 || unlockpt(m_master) != 0)
				throw new IOException("Cannot create a pseudo-terminal");
			string slave = Marshal.PtrToStringAnsi(ptsname(m_master));
			// Held open, so the pty stays up while the program closes and reopens its side.
			m_slave = open(slave, 0x102);
			byte[] t = new byte[256];
			tcgetattr(m_slave, t);
			cfmakeraw(t);
			tcsetattr(m_slave, 0, t);
			unlink(PortPath);
			if (symlink(slave, PortPath) != 0)
				throw new IOException("Cannot link " + PortPath);
		}

		/// <summary>Data received by XMODEM since the last "!DL", cut to ImageLength when set.</summary>
		public byte[] Image
		{
			get
			{
				lock (m_image)
				{
					byte[] b = m_image.ToArray();
					if (ImageLength >= 0 && ImageLength < b.Length)
						Array.Resize(ref b, ImageLength);
					return b;
				}
			}
		}

		public void Start()
		{
			m_running = true;
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public void Dispose()
		{
			m_running = false;
			if (m_thread != null)
				m_thread.Join();
			unlink(PortPath);
			close(m_slave);
			close(m_master);
		}

		private void Run()
		{
			bool boot = true;
			string line = "";
			while (m_running)
			{
				int c = Read(100);
				if (c == '\r' && line == "wipeflash")
					c = '\n';
				if (c < 0 || c == '\r')
					continue;
				if (c != '\n')
				{
					line += (char)c;
					continue;
				}
				if (boot)
				{
					if (line.EndsWith("!DL"))
					{
						lock (m_image)
							m_image.SetLength(0);
						lock (Commands)
							Commands.Clear();
						Rebooted = false;
						Send("G");
						while (m_running && Read(1000) >= 0)
						{
						}
						boot = false;
					}
				}
				else if (line.Length > 0)
				{
					lock (Commands)
						Commands.Add(line);
					if (line == "vers" || line == "exvers")
						Send("Stand-in 1.0\r\n$");
					else if (line == "wipeflash")
						Send(EraseFails ? "Erase FAILURE\r\n" : "]");
					else if (line.StartsWith("dl"))
					{
						Send("C");
						Receive();
					}
					else if (line == "reboot")
					{
						Rebooted = true;
						boot = true;
					}
					else
						Send("$");
				}
				else
					Send("$");
				line = "";
			}
		}

		private void Receive()
		{
			byte[] p = new byte[1028];
			byte blk = 1;
			while (m_running)
			{
				int c = Read(10000);
				if (c < 0)
					return;
				if (c == 4)
				{
					Send("\x06");
					return;
				}
				if (c != 2)
					continue;
				int n = 0;
				while (n < p.Length && (c = Read(2000)) >= 0)
					p[n++] = (byte)c;
				if (n < p.Length)
					return;
				bool ok = p[0] == blk && p[1] == (byte)~blk && Crc(p, 2, 1024) == (p[1026] << 8 | p[1027]);
				if (ok)
				{
					lock (m_image)
						m_image.Write(p, 2, 1024);
					blk++;
				}
				Send(ok ? "\x06" : "\x15");
			}
		}

		private static int Crc(byte[] b, int offset, int count)
		{
			int w = 0;
			for (int j = 0; j < count; j++)
			{
				w ^= b[offset + j] << 8;
				for (int i = 0; i < 8; i++)
					w = (w & 0x8000) != 0 ? (w << 1) ^ 0x1021 : w << 1;
			}
			return w & 0xFFFF;
		}

		/// <summary>One byte from the program, or -1 after timeoutMs.</summary>
		private int Read(int timeoutMs)
		{
			PollFd p = new PollFd { fd = m_master, events = 1 };
			byte[] b = new byte[1];
			int r, start = Environment.TickCount;
			do
				r = poll(ref p, 1, Math.Max(0, timeoutMs - (Environment.TickCount - start)));
			while (r < 0 && Marshal.GetLastWin32Error() == 4);	// EINTR (the runtime's own signals): poll again for the time left
			if (r <= 0 || (p.revents & 1) == 0 || (long)read(m_master, b, (IntPtr)1) != 1)
				return -1;
			return b[0];
		}

		private void Send(string s)
		{
			byte[] b = System.Text.Encoding.ASCII.GetBytes(s);
			write(m_master, b, (IntPtr)b.Length);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc")] private static extern int posix_openpt(int flags);
		[DllImport("libc")] private static extern int grantpt(int fd);
		[DllImport("libc")] private static extern int unlockpt(int fd);
		[DllImport("libc")] private static extern IntPtr ptsname(int fd);
		[DllImport("libc")] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);
		[DllImport("libc")] private static extern int symlink(string target, string link);
		[DllImport("libc")] private static extern int unlink(string path);
		[DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
		[DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
		[DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
	}
}
