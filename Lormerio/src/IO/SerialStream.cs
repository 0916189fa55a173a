/*
 * Gives callers one byte stream over a numbered serial port on any platform. On Windows every call
 * goes straight to the SerialPort in m_port. Elsewhere m_port is never opened: it only keeps the
 * name, timeouts, speed and handshake, and the libc descriptor m_fd does the I/O. Open must come
 * before Read, Write and the modem lines. Speed and flow control may be set before or after Open,
 * because Open and both setters call Apply to push them to the terminal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using Lormerio.Common;

namespace Lormerio.IO
{
	/// <summary>
	/// A Stream over serial port n, always 8N1. On Windows it is System.IO.Ports.SerialPort on "COMn".
	/// Elsewhere port n is the device path PortName(n), driven through libc, because Mono's SerialPort
	/// cannot open a pseudo-terminal; modem-line and speed errors (a pty has neither) are ignored.
	/// </summary>
	[ComVisible(false)]
	public class SerialStream : Stream
	{
		/// <summary>
		/// Windows is recognised by its backslash directory separator, and every platform branch
		/// reads this flag.
		/// </summary>
		private static readonly bool s_windows = Path.DirectorySeparatorChar == '\\';
		private SerialPort m_port;
		/// <summary>
		/// -1 means no libc descriptor is open, which is always so on Windows.
		/// </summary>
		private int m_fd = -1;
		/// <summary>
		/// The enum's numeric value is used as bits per second, both for SerialPort and for the
		/// lookup in s_rates.
		/// </summary>
		private BaudRate m_baudRate = BaudRate.Baud9600;
		private FlowControl m_flowControl = FlowControl.NoFlowControl;

		public SerialStream(int port) : this(port, SerialPort.InfiniteTimeout)
		{
		}

		public SerialStream(int port, int timeoutMs)
		{
			// The port starts at 9600 8N1, matching m_baudRate; on Linux its PortName is the path
			// that Open hands to libc.
			m_port = new SerialPort(PortName(port), 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
			m_port.ReadTimeout = timeoutMs;
			m_port.WriteTimeout = timeoutMs;
		}

		/// <summary>
		/// "COMn" on Windows; elsewhere the link Path.GetTempPath()/lormerio-COMn when it exists
		/// (a stand-in's pty or a link to a real device), else /dev/ttyS(n-1).
		/// </summary>
		public static string PortName(int port)
		{
			if (s_windows)
				return "COM" + port;
			// Example: port 3 gives the link lormerio-COM3 in the temp directory, or /dev/ttyS2
			// when no such link exists.
			string link = Path.Combine(Path.GetTempPath(), "lormerio-COM" + port);
			return File.Exists(link) ? link : "/dev/ttyS" + (port - 1);
		}

		/// <summary>
		/// The machine's ports as "COMn" names, by the rule of PortName.
		/// </summary>
		public static string[] GetPortNames()
		{
			if (s_windows)
				return SerialPort.GetPortNames();
			List<string> names = new List<string>();
			// Substring(9) strips "lormerio-", so a link is listed as "COMn", the name that
			// PortName maps back to that link.
			foreach (string f in Directory.GetFiles(Path.GetTempPath(), "lormerio-COM*"))
				names.Add(Path.GetFileName(f).Substring(9));
			foreach (string f in Directory.GetFiles("/dev", "ttyS*"))
			{
				int n;
				// Substring(9) strips "/dev/ttyS", so /dev/ttyS0 becomes COM1; a number already
				// listed through a link is not added twice.
				if (int.TryParse(f.Substring(9), out n) && !names.Contains("COM" + (n + 1)))
					names.Add("COM" + (n + 1));
			}
			return names.ToArray();
		}

		public void Open()
		{
			if (s_windows)
			{
				m_port.Open();
				return;
			}
			m_fd = open(m_port.PortName, 0x102);	// O_RDWR | O_NOCTTY
			if (m_fd < 0)
				throw new IOException("Cannot open " + m_port.PortName + ": error " + Marshal.GetLastWin32Error());
			// Settings made before Open reach the terminal only here.
			Apply();
		}

		public override void Close()
		{
			if (m_port.IsOpen)
				m_port.Close();
			if (m_fd >= 0)
				close(m_fd);
			// Resetting to -1 makes IsOpen false and keeps a second Close from closing the
			// descriptor again.
			m_fd = -1;
		}

		public bool IsOpen
		{
			get { return s_windows ? m_port.IsOpen : m_fd >= 0; }
		}

		public BaudRate BaudRate
		{
			get { return m_baudRate; }
			set
			{
				m_baudRate = value;
				// An IOException from SerialPort is dropped, so the stored rate stays and Apply
				// still runs.
				try { m_port.BaudRate = (int)value; } catch (IOException) { }
				Apply();
			}
		}

		public FlowControl FlowControl
		{
			get { return m_flowControl; }
			set
			{
				m_flowControl = value;
				System.IO.Ports.Handshake h = System.IO.Ports.Handshake.None;
				// Hardware and RequestToSend both map to RTS handshaking. Apply reads this
				// Handshake back and sets hardware flow only for the two RTS modes.
				if (value == FlowControl.Hardware || value == FlowControl.RequestToSend)
					h = System.IO.Ports.Handshake.RequestToSend;
				else if (value == FlowControl.Software)
					h = System.IO.Ports.Handshake.XOnXOff;
				else if (value == FlowControl.Both)
					h = System.IO.Ports.Handshake.RequestToSendXOnXOff;
				try { m_port.Handshake = h; } catch (IOException) { }
				Apply();
			}
		}

		public FlowControl Handshake
		{
			get { return FlowControl; }
			set { FlowControl = value; }
		}

		/// <summary>
		/// The stream is fixed at 8N1 on RS-232, so these report constant values and have no
		/// setters.
		/// </summary>
		public Parity Parity
		{
			get { return Parity.None; }
		}

		public StopBits StopBits
		{
			get { return StopBits.One; }
		}

		public SerialProtocol SerialProtocol
		{
			get { return SerialProtocol.Serial; }
		}

		public bool WriteBlocking
		{
			get { return true; }
		}

		public override bool CanTimeout
		{
			get { return true; }
		}

		public override int ReadTimeout
		{
			// On Linux, Read takes its poll wait from this value.
			get { return m_port.ReadTimeout; }
			set { m_port.ReadTimeout = value; }
		}

		public override int WriteTimeout
		{
			get { return m_port.WriteTimeout; }
			set { m_port.WriteTimeout = value; }
		}

		public bool RTS
		{
			set
			{
				// On Linux, SetLine does nothing before Open.
				if (s_windows) m_port.RtsEnable = value;
				else SetLine(0x004, value);
			}
		}

		public bool DTR
		{
			set
			{
				if (s_windows) m_port.DtrEnable = value;
				else SetLine(0x002, value);
			}
		}

		public bool CTS
		{
			// On Linux a closed port or a failed ioctl reads as false.
			get { return s_windows ? m_port.CtsHolding : GetLine(0x020); }
		}

		public bool DCD
		{
			get { return s_windows ? m_port.CDHolding : GetLine(0x040); }
		}

		public bool DSR
		{
			get { return s_windows ? m_port.DsrHolding : GetLine(0x100); }
		}

		/// <summary>
		/// Throws TimeoutException when nothing arrives within ReadTimeout.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (s_windows)
				return m_port.Read(buffer, offset, count);
			// Wait until the descriptor is readable, so ReadTimeout is honoured; a negative
			// timeout waits forever.
			PollFd p = new PollFd { fd = m_fd, events = 1 };
			int r, t = m_port.ReadTimeout, start = Environment.TickCount;
			do
				r = poll(ref p, 1, t < 0 ? -1 : Math.Max(0, t - (Environment.TickCount - start)));
			while (r < 0 && Marshal.GetLastWin32Error() == 4);	// EINTR (the runtime's own signals): poll again for the time left
			if (r == 0)
				throw new TimeoutException();
			// read fills from the array's start, so the data lands in a temporary array and is
			// then copied to offset; it may be fewer than count bytes.
			byte[] b = new byte[count];
			int n = (int)read(m_fd, b, (IntPtr)count);
			// A return of 0 counts as failure, the same as -1.
			if (n <= 0)
				throw new IOException("Read failed on " + m_port.PortName);
			Buffer.BlockCopy(b, 0, buffer, offset, n);
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (s_windows)
			{
				m_port.Write(buffer, offset, count);
				return;
			}
			// write takes no offset, so the bytes are first moved to the start of a private array.
			byte[] b = new byte[count];
			Buffer.BlockCopy(buffer, offset, b, 0, count);
			for (int done = 0; done < count; )
			{
				// write may take fewer bytes than asked, so the loop repeats until all count bytes
				// are out and retries when interrupted.
				int n = (int)write(m_fd, b, (IntPtr)(count - done));
				if (n < 0 && Marshal.GetLastWin32Error() == 4)
					continue;
				if (n < 0)
					throw new IOException("Write failed on " + m_port.PortName);
				done += n;
				// Shift the unwritten tail to the front. Example: count 10 and 4 written gives
				// done 4, b[4..9] moves to b[0..5], and the next call asks for 6.
				Buffer.BlockCopy(b, n, b, 0, count - done);
			}
		}

		public void Write(string s)
		{
			// Characters outside ASCII are sent as '?'.
			byte[] b = Encoding.ASCII.GetBytes(s);
			Write(b, 0, b.Length);
		}

		public void WriteString(string s)
		{
			Write(s);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }

		#region libc (Linux)

		/// <summary>
		/// s_speeds holds, at the same index, the value cfsetspeed takes for each rate in s_rates.
		/// Example: 9600 is at index 5, so s_speeds[5] is passed.
		/// </summary>
		private static readonly int[] s_rates = { 300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };
		private static readonly uint[] s_speeds = { 7, 8, 9, 11, 12, 13, 14, 15, 0x1001, 0x1002, 0x1003, 0x1004, 0x1007 };

		/// <summary>
		/// Raw 8N1 at the current speed, RTS/CTS when asked; errors are ignored.
		/// </summary>
		private void Apply()
		{
			// Does nothing on Windows and before Open.
			if (m_fd < 0)
				return;
			// The termios struct is handled as a 256-byte buffer, and only the control word at
			// offset 8 is changed by hand.
			byte[] t = new byte[256];
			if (tcgetattr(m_fd, t) != 0)
				return;
			cfmakeraw(t);
			uint cflag = BitConverter.ToUInt32(t, 8) | 0x880;	// CREAD | CLOCAL
			// The top bit is set for the two RTS handshakes and cleared otherwise, so switching
			// FlowControl away from RTS turns it off again.
			cflag = m_port.Handshake == System.IO.Ports.Handshake.RequestToSend || m_port.Handshake == System.IO.Ports.Handshake.RequestToSendXOnXOff ? cflag | 0x80000000 : cflag & 0x7FFFFFFF;
			BitConverter.GetBytes(cflag).CopyTo(t, 8);
			int i = Array.IndexOf(s_rates, (int)m_baudRate);
			// A rate missing from s_rates leaves the terminal's speed as it was.
			if (i >= 0)
				cfsetspeed(t, s_speeds[i]);
			tcsetattr(m_fd, 0, t);
		}

		private void SetLine(int bit, bool on)
		{
			if (m_fd >= 0)
				ioctl(m_fd, (UIntPtr)(on ? 0x5416u : 0x5417u), ref bit);	// TIOCMBIS / TIOCMBIC
		}

		private bool GetLine(int bit)
		{
			int lines = 0;
			return m_fd >= 0 && ioctl(m_fd, (UIntPtr)0x5415u, ref lines) == 0 && (lines & bit) != 0;	// TIOCMGET
		}

		/// <summary>
		/// The layout must match the C struct pollfd: an int descriptor followed by two shorts.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error return errno afterwards; the EINTR checks
		/// and Open's message rely on it.
		/// </summary>
		[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
		[DllImport("libc")] private static extern int close(int fd);
		[DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
		[DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
		[DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
		[DllImport("libc")] private static extern int cfsetspeed(byte[] termios, uint speed);
		[DllImport("libc")] private static extern int ioctl(int fd, UIntPtr request, ref int arg);

		#endregion
	}
}
