/*
 * Models one serial port of a CoBoS device: its line, connection, disconnection, flush, packing
 * and telnet settings. LoadConfiguration decodes a 32-byte record and a 16-byte string slot into
 * the fields. SaveConfiguration encodes the same fields back in the same byte order, so the two
 * methods must change together. Public properties expose the fields to a property grid, and each
 * setter sets a modified flag on the owning device; some setters also clear settings that
 * conflict. IsPropertyEnabled greys properties out according to the current mode, and
 * BaudRateTypeConverter limits the baud list to what the device reports it supports.
 */
using System;
using Lormerio.IO;
using Lormerio.Common;
using System.IO;
using Lormerio.IO.Tunnel;
using System.Globalization;
using System.ComponentModel;
using System.Net;

namespace Lormerio.Platforms.CobOS
{
	/// <summary>
	/// Represents one of the serial ports on a CoBoS device.
	/// </summary>
	[Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
	public class Port : GlobalizedObject
	{
		/// <summary>
		/// Indirect pointer to the device containing this interface.
		/// </summary>
		public Device m_device;

		/// <summary>
		/// Zero-based index of the port on its device; ToString shows it one-based.
		/// </summary>
		internal int m_portNumber;

		// line settings
		internal BaudRate m_baudRate;
		internal DataBits m_dataBits;
		internal StopBits m_stopBits;
		internal Parity m_parity;
		internal FlowControl m_flowControl;

		// port configuration
		internal SerialProtocol m_serialProtocol;

		// connect settings
		internal ConnectionStartup m_connectionStartup;
		internal ModemEmulationMode m_modemMode;
		internal bool m_useHostlist;
		/// <summary>
		/// Raw connect-configuration byte (record byte 12). LoadConfiguration decodes several
		/// fields from it, and SaveConfiguration builds it again from them.
		/// </summary>
		internal byte m_conectConfig;
		internal int m_localPort;
		internal int m_remotePort;
		internal IPAddress m_remoteIPAddress;
		internal bool m_datagramMode;
		/// <summary>
		/// Record byte 13 when datagram mode is on, where it takes the place of the connection flag
		/// byte.
		/// </summary>
		internal byte m_datagramType;
		internal ConnectionAcceptance m_connectionAcceptance;
		internal ConnectionResponse m_connectionResponse;

		// misc
		internal TimeSpan m_inactivityTimeout;
		/// <summary>
		/// Record byte 3. It is not interpreted here: LoadConfiguration stores it so
		/// SaveConfiguration can write it back unchanged.
		/// </summary>
		internal byte m_reserved19;
		internal ConnectionLED m_connectionLED;
		internal bool m_passwordRequired;
		/// <summary>
		/// Shares the 16-byte string slot at the end of the record with m_terminalType;
		/// m_telnetMode decides which of the two is written.
		/// </summary>
		internal String m_portPassword;
		internal FlushSettings m_flushInput;
		internal FlushSettings m_flushOutput;
		internal bool m_disconnectWithDTRDrop;
		internal bool m_disableHardDisconnect;

		// telnet
		internal bool m_telnetMode;
		internal String m_terminalType;
		internal bool m_disconnectWithEOT;

		// packing
		internal bool m_enablePacking;
		internal PackingIdleTime m_packingIdleTime;
		internal PackingTrailingCharacters m_trailingCharacters;
		internal bool m_sendImmediateAfterSendchars;
		internal bool m_twobytesequence;
		/// <summary>
		/// Packing match bytes, stored as record bytes 16 and 17 and exposed as two-digit hex
		/// strings by MatchByte1 and MatchByte2.
		/// </summary>
		internal byte m_sendChar01;
		internal byte m_sendChar02;

		// more port configuration
		internal bool m_autoIncrementSourcePort;
		/// <summary>
		/// Record bytes 20-31, read and written back unchanged; LoadConfiguration replaces this
		/// array with the one ReadBytes returns.
		/// </summary>
		internal byte[] m_reserved36_47 = new byte[12];

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="device">On which device this port resides.</param>
		/// <param name="portNumber">Index of this port.</param>
		public Port(Device device, int portNumber)
		{
			m_device = device;
			m_portNumber = portNumber;
			// Starts with address 0 and empty strings, so the property grid and SaveConfiguration
			// have non-null values before any configuration is loaded.
			m_remoteIPAddress = new IPAddress(0);
			m_portPassword = "";
			m_terminalType = "";
			// Each direction gets its own FlushSettings built with the same device; their flags
			// map to separate bit groups of record byte 18.
			m_flushInput = new FlushSettings(device);
			m_flushOutput = new FlushSettings(device);
		}
		
		/// <summary>
		/// Helper function.
		/// </summary>
		/// <returns>whether this is a WiPort</returns>
		public override bool IsWiPort()
		{
			// Without a device, the base class answer is used.
			if (m_device != null)
				return m_device.IsWiPort();
			return base.IsWiPort();
		}

		/// <summary>
		/// Overridden to return "Port X".
		/// </summary>
		/// <returns>"Port X"</returns>
		public override string ToString()
		{
			// m_portNumber is zero-based, so port 0 shows as "Port 1".
			return "Port " + (m_portNumber + 1);
		}

		/// <summary>
		/// Writes the port record in the layout LoadConfiguration reads: byte 0 line format, 1 baud
		/// code, 2 flow code, 3 reserved, 4-5 local port, 6-7 remote port, 8-11 remote address, 12
		/// connect byte, 13 flags or datagram type, 14-15 timeout, 16-17 match bytes, 18 flush
		/// flags, 19 packing flags, 20-31 reserved, then the 16-byte string. A change to this order
		/// must be made in both methods.
		/// </summary>
		internal void SaveConfiguration(Stream stream)
		{
			// The writer is created over the caller's stream and never disposed, so the stream
			// stays open for the string written at the end through m_device.
			BinaryWriter w = new BinaryWriter(stream);

			// Byte 0 packs four fields: bits 0-1 protocol, 2-3 data bits, 4-5 parity and 6-7 stop
			// bits. RS-485 two-wire, eight data bits, even parity and one stop bit give 1 | 12 |
			// 48 | 64 = 125.
			byte protocol = 0;
			switch (m_serialProtocol)
			{
				case SerialProtocol.Serial:
					protocol |= 0;
					break;
				case SerialProtocol.RS485_2Wire:
					protocol |= 1;
					break;
				case SerialProtocol.RS485_4Wire:
					protocol |= 3;
					break;
			}
			switch (m_dataBits)
			{
				// A DataBits value not listed here leaves bits 2-3 at 0, which LoadConfiguration
				// reads back as Eight.
				case DataBits.Seven:
					protocol |= 1 << 3;
					break;
				case DataBits.Eight:
					protocol |= 3 << 2;
					break;
			}
			switch (m_parity)
			{
				case Parity.None:
					protocol |= 0;
					break;
				case Parity.Odd:
					protocol |= 1 << 4;
					break;
				case Parity.Even:
					protocol |= 3 << 4;
					break;
			}
			switch (m_stopBits)
			{
				case StopBits.One:
					protocol |= 1 << 6;
					break;
				case StopBits.Two:
					protocol |= 3 << 6;
					break;
			}
			w.Write(protocol);

			// Baud codes are not in speed order: 115200 is 8 and 57600 is 9. A rate not listed
			// keeps code 0, which reads back as 38400.
			byte baud = 0;
			switch (m_baudRate)
			{
				case BaudRate.Baud38400:
					baud = 0;
					break;
				case BaudRate.Baud19200:
					baud = 1;
					break;
				case BaudRate.Baud9600:
					baud = 2;
					break;
				case BaudRate.Baud4800:
					baud = 3;
					break;
				case BaudRate.Baud2400:
					baud = 4;
					break;
				case BaudRate.Baud1200:
					baud = 5;
					break;
				case BaudRate.Baud600:
					baud = 6;
					break;
				case BaudRate.Baud300:
					baud = 7;
					break;
				case BaudRate.Baud115200:
					baud = 8;
					break;
				case BaudRate.Baud57600:
					baud = 9;
					break;
				case BaudRate.Baud230400:
					baud = 10;
					break;
				case BaudRate.Baud460800:
					baud = 11;
					break;
				case BaudRate.Baud921600:
					baud = 12;
					break;
			}
			w.Write(baud);

			// Code 5 stands for both hardware and software flow control; codes 3 and 4 are never
			// written.
			byte flow = 0;
			switch (m_flowControl)
			{
				case FlowControl.None:
					flow = 0;
					break;
				case FlowControl.Hardware:
					flow = 1;
					break;
				case FlowControl.Software:
					flow = 2;
					break;
				case FlowControl.Both:
					flow = 5;
					break;
			}
			w.Write(flow);

			// Reserved byte 3 goes back exactly as it was loaded.
			w.Write(m_reserved19);
			// The casts keep only the low 16 bits, so a port of 70000 would be stored as 4464.
			// BinaryWriter writes both values little-endian.
			w.Write((UInt16)m_localPort);
			w.Write((UInt16)m_remotePort);
			// Four bytes from Util.IPToUInt32; LoadConfiguration rebuilds the address by passing
			// the UInt32 it reads to the IPAddress constructor.
			w.Write(Util.IPToUInt32(m_remoteIPAddress));
			// Byte 12 is built from the fields LoadConfiguration decodes from it, including bit 3,
			// which decides how byte 13 is read back. In datagram mode the startup, modem and
			// response bits are greyed out and not decoded, so they go back as loaded.
			byte connect = 0;
			// Mask 0x17 keeps bits 0-2 and 4 of the loaded byte, and bit 3 is then set; bits 5-7
			// are filled in from the host list and acceptance checks below.
			if (m_datagramMode == true)
				connect = (byte)((m_conectConfig & 0x17) | (1 << 3));
			else if (m_modemMode != ModemEmulationMode.None)
			{
				// Every modem code has both bit 1 and bit 2 set (22 is 1 0110, 6 is 0 0110, 23 is
				// 1 0111). None of the startup codes 1-5 has both bits, which is how
				// LoadConfiguration tells the two kinds apart.
				switch (m_modemMode)
				{
					case ModemEmulationMode.FullVerbose:
						connect = 22;
						break;
					case ModemEmulationMode.WithoutEcho:
						connect = 6;
						break;
					case ModemEmulationMode.CharacterResponse:
						connect = 23;
						break;
				}
			}
			else
			{
				// Startup None leaves code 0. Worked example: carriage-return startup (3) with a
				// character response (bit 4) gives 19. Acceptance Yes below adds 192, giving 211,
				// which LoadConfiguration decodes back to the same three settings.
				switch (m_connectionStartup)
				{
					case ConnectionStartup.WithAnyCharacter:
						connect = 1;
						break;
					case ConnectionStartup.WithActiveDTR:
						connect = 2;
						break;
					case ConnectionStartup.WithCarriageReturn:
						connect = 3;
						break;
					case ConnectionStartup.ManualConnection:
						connect = 4;
						break;
					case ConnectionStartup.AutoStart:
						connect = 5;
						break;
				}
				if (m_connectionResponse == ConnectionResponse.CharacterResponse)
					connect |= 1 << 4;
			}
			// With the host list on, bits 6-7 are never built from m_connectionAcceptance; they
			// come only from the loaded byte, and only if its host list bit was already set.
			if (m_useHostlist)
			{
				connect |= 1 << 5;
				// Acceptance and response are not decoded with the host list on, so a host list
				// that was already on keeps their loaded bits.
				if ((m_conectConfig & (1 << 5)) != 0)
					connect |= (byte)(m_conectConfig & 0xD0);
			}
			else if (m_connectionAcceptance == ConnectionAcceptance.WithActiveDTR)
				connect |= 1 << 6;
			else if (m_connectionAcceptance == ConnectionAcceptance.Yes)
				connect |= 3 << 6;
			w.Write(connect);

			// The same datagram flag that set bit 3 of byte 12 decides what byte 13 holds, so
			// LoadConfiguration reads it the same way.
			if (m_datagramMode == true)
				w.Write(m_datagramType);
			else
			{
				// Connection flags: bit 0 LED off, 3 hard disconnect disabled, 4 password
				// required, 5 EOT closes, 6 telnet, 7 DTR drop closes. Bits 1-2 are written as 0.
				byte cflags = 0;
				if (m_connectionLED == ConnectionLED.Off)
					cflags |= 1 << 0;
				if (m_disableHardDisconnect)
					cflags |= 1 << 3;
				if (m_passwordRequired)
					cflags |= 1 << 4;
				if (m_disconnectWithEOT)
					cflags |= 1 << 5;
				if (m_telnetMode)
					cflags |= 1 << 6;
				if (m_disconnectWithDTRDrop)
					cflags |= 1 << 7;
				w.Write(cflags);
			}

			// Only the minute and second parts are stored, one byte each, so five minutes thirty
			// seconds is written as 5 and then 30. The InactivityTimeout setter rejects values of
			// an hour or more.
			w.Write((byte)m_inactivityTimeout.Minutes);
			w.Write((byte)m_inactivityTimeout.Seconds);
			w.Write(m_sendChar01);
			w.Write(m_sendChar02);

			// Byte 18 holds the output buffer flags in bits 0-2 and the input buffer flags in bits
			// 4-6, each in active, passive, disconnect order, with packing enable in bit 7. Bit 3
			// stays 0.
			byte flushFlags = 0;
			if (m_flushInput.m_active)
				flushFlags |= 1 << 4;
			if (m_flushInput.m_passive)
				flushFlags |= 1 << 5;
			if (m_flushInput.m_disconnect)
				flushFlags |= 1 << 6;
			if (m_flushOutput.m_active)
				flushFlags |= 1 << 0;
			if (m_flushOutput.m_passive)
				flushFlags |= 1 << 1;
			if (m_flushOutput.m_disconnect)
				flushFlags |= 1 << 2;
			if (m_enablePacking)
				flushFlags |= 1 << 7;
			w.Write(flushFlags);

			// Byte 19: bits 0-1 idle time code, bits 2-3 trailing byte count, bit 4 two-byte
			// match, bit 5 send frame only. 250 ms, two trailing bytes and a two-byte match give 2
			// | 8 | 16 = 26.
			byte packingFlags = 0;
			switch (m_packingIdleTime)
			{
				case PackingIdleTime.Force_Transmit_12_ms:
					packingFlags |= 0 << 0;
					break;
				case PackingIdleTime.Force_Transmit_52_ms:
					packingFlags |= 1 << 0;
					break;
				case PackingIdleTime.Force_Transmit_250_ms:
					packingFlags |= 2 << 0;
					break;
				case PackingIdleTime.Force_Transmit_5000_ms:
					packingFlags |= 3 << 0;
					break;
			}
			switch (m_trailingCharacters)
			{
				case PackingTrailingCharacters.None:
					packingFlags |= 0 << 2;
					break;
				case PackingTrailingCharacters.One:
					packingFlags |= 1 << 2;
					break;
				case PackingTrailingCharacters.Two:
					packingFlags |= 2 << 2;
					break;
			}
			if (m_twobytesequence)
				packingFlags |= 1 << 4;
			if (m_sendImmediateAfterSendchars)
				packingFlags |= 1 << 5;
			w.Write(packingFlags);

			// The array must hold 12 bytes, or every later byte shifts away from where
			// LoadConfiguration expects it.
			w.Write(m_reserved36_47);

			// The 16-byte slot holds the terminal type in telnet mode and the port password
			// otherwise. The PortPassword and TerminalType setters each clear the other, so only
			// one value is kept.
			if (m_telnetMode)
				m_device.WriteString(stream, m_terminalType, 16);
			else
				m_device.WriteString(stream, m_portPassword, 16);
		}

		/// <summary>
		/// Reads one record in the SaveConfiguration layout and decodes it into the fields; the
		/// stream must be at the record's first byte. Codes that match no case fall back to Serial,
		/// Eight, no parity, One stop bit, 9600 baud and no flow control. Where a switch has no
		/// default, the field keeps its previous value.
		/// </summary>
		internal void LoadConfiguration(Stream stream)
		{
			BinaryReader r = new BinaryReader(stream);

			// byte 0
			byte b0 = r.ReadByte();
			// The masks leave each field in place instead of shifting it, so the cases compare
			// against shifted values: mask 0x0C yields 8 for seven bits and 12 for eight.
			byte protocolFlags = (byte)(b0 & 0x3);	// 0000 0011
			byte dataSizeFlags = (byte)(b0 & 0xC);	// 0000 1100
			byte parityFlags = (byte)(b0 & 0x30);	// 0011 0000
			byte stopFlags = (byte)(b0 & 0xC0);	// 1100 0000
			// Code 2 is never written by SaveConfiguration and falls to Serial.
			switch (protocolFlags)
			{
				case 0:
			m_serialProtocol = SerialProtocol.Serial;
					break;
				case 1:
			m_serialProtocol = SerialProtocol.RS485_2Wire;
					break;
				case 3:
			m_serialProtocol = SerialProtocol.RS485_4Wire;
					break;
				default:
			m_serialProtocol = SerialProtocol.Serial;
					break;
			}
			switch (dataSizeFlags)
			{
				case 8:			// 0000 1000
			m_dataBits = DataBits.Seven;
					break;
				case 12:		// 0000 1100
			m_dataBits = DataBits.Eight;
					break;
				default:
			m_dataBits = DataBits.Eight;
					break;
			}
			switch (parityFlags)
			{
				case 0:			// 0000 0000
			m_parity = Parity.None;
					break;
				case 16:		// 0001 0000
			m_parity = Parity.Odd;
					break;
				case 48:		// 0011 0000
			m_parity = Parity.Even;
					break;
				default:
			m_parity = Parity.None;
					break;
			}
			switch (stopFlags)
			{
				case 64:		// 0100 0000
			m_stopBits = StopBits.One;
					break;
				case 192:		// 1100 0000
			m_stopBits = StopBits.Two;
					break;
				default:
			m_stopBits = StopBits.One;
					break;
			}

			// byte 1
			byte b1 = r.ReadByte();
			switch (b1)
			{
				case 0:
			m_baudRate = BaudRate.Baud38400;
					break;
				case 1:
			m_baudRate = BaudRate.Baud19200;
					break;
				case 2:
			m_baudRate = BaudRate.Baud9600;
					break;
				case 3:
			m_baudRate = BaudRate.Baud4800;
					break;
				case 4:
			m_baudRate = BaudRate.Baud2400;
					break;
				case 5:
			m_baudRate = BaudRate.Baud1200;
					break;
				case 6:
			m_baudRate = BaudRate.Baud600;
					break;
				case 7:
			m_baudRate = BaudRate.Baud300;
					break;
				case 8:
			m_baudRate = BaudRate.Baud115200;
					break;
				case 9:
			m_baudRate = BaudRate.Baud57600;
					break;
				case 10:
			m_baudRate = BaudRate.Baud230400;
					break;
				case 11:
			m_baudRate = BaudRate.Baud460800;
					break;
				case 12:
			m_baudRate = BaudRate.Baud921600;
					break;
				default:
			m_baudRate = BaudRate.Baud9600;
					break;
			}

			// byte 2
			byte b2 = r.ReadByte();
			switch (b2)
			{
				case 0:
			m_flowControl = FlowControl.None;
					break;
				case 1:
			m_flowControl = FlowControl.Hardware;
					break;
				case 2:
			m_flowControl = FlowControl.Software;
					break;
				case 5:
			m_flowControl = FlowControl.Both;
					break;
				default:
			m_flowControl = FlowControl.None;
					break;
			}

			// byte 3
			m_reserved19 = r.ReadByte();

			// bytes 4-5
			m_localPort = r.ReadUInt16();

			// bytes 6-7
			m_remotePort = r.ReadUInt16();

			// bytes 8-11
			m_remoteIPAddress = new IPAddress(r.ReadUInt32());

			// byte 12
			m_conectConfig = r.ReadByte();

			// bit 5	USE HOSTLIST
			if ((m_conectConfig & (1 << 5)) != 0)
			{
				// With the host list on, the acceptance and response fields keep their values.
				// SaveConfiguration then carries bits 4, 6 and 7 over from m_conectConfig instead
				// of encoding them.
				m_useHostlist = true;
			}
			else
			{
				m_useHostlist = false;

				// Bits 6-7: 01 means accept with active DTR and 11 means accept always; 00 and 10
				// both load as No.
				switch (m_conectConfig & (3 << 6))
				{
					case 1 << 6:		// 0100 0000
						m_connectionAcceptance = ConnectionAcceptance.WithActiveDTR;
						break;
					case 3 << 6:		// 1100 0000
						m_connectionAcceptance = ConnectionAcceptance.Yes;
						break;
					default:
						m_connectionAcceptance = ConnectionAcceptance.No;
						break;
				}

				if ((m_conectConfig & (1 << 4)) != 0)			// If connection is established, send a character
					m_connectionResponse = ConnectionResponse.CharacterResponse;
				else
					m_connectionResponse = ConnectionResponse.None;
			}

			// bits 1-2		CONNECT MODEM MODE
			if ((m_conectConfig & (3 << 1)) == (3 << 1))
			{
				// Modem emulation implies no startup mode.
				m_connectionStartup = ConnectionStartup.None;
				// Mask 0x1F keeps bits 0-4, so bit 4 tells FullVerbose (22) from WithoutEcho (6),
				// and bit 0 marks CharacterResponse (23).
				switch(m_conectConfig & 0x1F)
				{
					case 22: // 1 0110
						m_modemMode = ModemEmulationMode.FullVerbose;
						break;
					case 6: //  0 0110
						m_modemMode = ModemEmulationMode.WithoutEcho;
						break;
					case 23: // 1 0111
						m_modemMode = ModemEmulationMode.CharacterResponse;
						break;
				}
			}
			else // MODEM MODE is NONE
			{
				m_modemMode = ModemEmulationMode.None;

				// Only bits 0-3 are compared. Codes 1-5 are the startup modes SaveConfiguration
				// writes, and 0 is None.
				switch (m_conectConfig & 0x0F)
				{
					case 0:				// 0000
						m_connectionStartup = ConnectionStartup.None;
						break;
					case 1:				// 0001
						m_connectionStartup = ConnectionStartup.WithAnyCharacter;
						break;
					case 2:				// 0010
						m_connectionStartup = ConnectionStartup.WithActiveDTR;
						break;
					case 3:				// 0011
						m_connectionStartup = ConnectionStartup.WithCarriageReturn;
						break;
					case 4:				// 0100
						m_connectionStartup = ConnectionStartup.ManualConnection;
						break;
					case 5:				// 0101
						m_connectionStartup = ConnectionStartup.AutoStart;
						break;
				}
			}

			// bit 3		DATAG.ENABLE
			if ((m_conectConfig & (1 << 3)) == (1 << 3))
				m_datagramMode = true;
			else
				m_datagramMode = false;

			// byte 13
			byte connectionFlags = 0;
			// Byte 13 can only be read after byte 12 is decoded, because bit 3 decides whether it
			// is the datagram type or the connection flags. Those flags set m_telnetMode and
			// m_passwordRequired, which in turn decide how the trailing string slot is read.
			if (m_datagramMode)
			{
				m_datagramType = r.ReadByte();
			}
			else
			{
				// byte 13
				connectionFlags = r.ReadByte();

				// bit 0		LED OFF   ('1' = off, '0' = blink)
				if ((connectionFlags & (1 << 0)) != 0)
					m_connectionLED = ConnectionLED.Off;
				else
					m_connectionLED = ConnectionLED.Blink;

				// bit 3		HARD DISCONNECT 	(0b0000 1000)
				if ((connectionFlags & (1 << 3)) != 0)
					m_disableHardDisconnect = true;
				else
					m_disableHardDisconnect = false;

				// bit 4		REQUIRE PASSWORD 	(0b0001 0000)
				if ((connectionFlags & (1 << 4)) != 0)
					m_passwordRequired = true;
				else
					m_passwordRequired = false;

				// bit 5		CTRL+D CLOSES CONN  (0b0010 0000)
				if ((connectionFlags & (1 << 5)) != 0)
					m_disconnectWithEOT = true;
				else
					m_disconnectWithEOT = false;

				// bit 6		TELNET MODE  		(0b0100 0000)
				if ((connectionFlags & (1 << 6)) != 0)
					m_telnetMode = true;
				else
					m_telnetMode = false;

				// bit 7		DTR LOWSTATE CLOSE  (0b1000 0000)
				if ((connectionFlags & (1 << 7)) != 0)
					m_disconnectWithDTRDrop = true;
				else
					m_disconnectWithDTRDrop = false;
			}

			// bytes 14-15 Inact.Time.Reset
			byte minutes = r.ReadByte();
			byte seconds = r.ReadByte();
			// TimeSpan's constructor normalises out-of-range parts, so a stored 0 minutes and 90
			// seconds becomes 1:30.
			m_inactivityTimeout = new TimeSpan(0, minutes, seconds);

			// byte 16
			m_sendChar01 = r.ReadByte();

			// byte 17
			m_sendChar02 = r.ReadByte();

			// byte 18
			byte flushflags = r.ReadByte();
			// These write into the FlushSettings objects created in the constructor, so
			// FlushInputBuffer and FlushOutputBuffer show the loaded flags without new instances.
			m_flushInput.m_active = (flushflags & (1 << 4)) != 0;
			m_flushInput.m_passive = (flushflags & (1 << 5)) != 0;
			m_flushInput.m_disconnect = (flushflags & (1 << 6)) != 0;
			m_flushOutput.m_active = (flushflags & (1 << 0)) != 0;
			m_flushOutput.m_passive = (flushflags & (1 << 1)) != 0;
			m_flushOutput.m_disconnect = (flushflags & (1 << 2)) != 0;
			m_enablePacking = (flushflags & (1 << 7)) != 0;

			// byte 19
			byte flags = r.ReadByte(); 

			switch (flags & 0x03)
			{
				case 0:
					m_packingIdleTime = PackingIdleTime.Force_Transmit_12_ms;
					break;
				case 1:
					m_packingIdleTime = PackingIdleTime.Force_Transmit_52_ms;
					break;
				case 2:
					m_packingIdleTime = PackingIdleTime.Force_Transmit_250_ms;
					break;
				case 3:
					m_packingIdleTime = PackingIdleTime.Force_Transmit_5000_ms;
					break;
			}

			// A trailing count of 3 (mask value 12) matches no case and leaves the previous
			// setting.
			switch (flags & 0x0C)
			{
				case 0:
					m_trailingCharacters = PackingTrailingCharacters.None;
					break;
				case 4:
					m_trailingCharacters = PackingTrailingCharacters.One;
					break;
				case 8:
					m_trailingCharacters = PackingTrailingCharacters.Two;
					break;
			}

			m_twobytesequence = (flags & (1 << 4)) != 0;

			m_sendImmediateAfterSendchars = (flags & (1 << 5)) != 0;

			// bytes 20-31 reserved
			m_reserved36_47 = r.ReadBytes(12);

			// Only one string is loaded, and telnet takes precedence. With neither telnet nor a
			// password, the 16 bytes are skipped and both strings keep their previous values.
			if (m_telnetMode)
				m_terminalType = m_device.ReadString(stream, 16);
			else if (m_passwordRequired)
				m_portPassword = m_device.ReadString(stream, 16);
			else
			{
				for (int i = 0; i < 16; ++i)
					stream.ReadByte();
			}
		}

        /// <summary>
        /// Tells the property grid whether a property is editable in the current mode. The checks
        /// run in order and the first match returns, so in datagram mode RemoteHost and RemotePort
        /// return true before the packing and acceptance checks. Other names still fall through to
        /// those checks, and a name that matches no rule is enabled.
        /// </summary>
        public override bool IsPropertyEnabled(PropertyDescriptor pd)
        {
            if (m_datagramMode == true)
            {
                if (pd.Name == "ConnectionResponse")
                    return false;
                if (pd.Name == "ActiveConnection")
                    return false;
                if (pd.Name == "RemoteHost")
                    return true;
                if (pd.Name == "RemotePort")
                    return true;
                if (pd.Name == "InactivityTimeout")
                    return false;
                if (pd.Name == "PasswordRequired")
                    return false;
                if (pd.Name == "PortPassword")
                    return false;
                if (pd.Name == "FlushInputBuffer")
                    return false;
                if (pd.Name == "FlushOutputBuffer")
                    return false;
                if (pd.Name == "DisconnectWithDTRDrop")
                    return false;
                if (pd.Name == "DisconnectWithEOT")
                    return false;
                if (pd.Name == "ModemEmulationMode")
                    return false;
                if (pd.Name == "TelnetMode")
                    return false;
                if (pd.Name == "TerminalType")
                    return false;
                if (pd.Name == "DisableHardDisconnect")
                    return false;
                if (pd.Name == "ConnectionLED")
                    return false;
                if (pd.Name == "UseHostList")
                    return false;
            }
            else
            {
                // Outside datagram mode, the modem, startup, host list, telnet and password groups
                // are checked in that order, and any group a property falls in can disable it.
                if (pd.Name == "DatagramType")
                    return false;
                if (m_modemMode != ModemEmulationMode.None)
                {
                    if (pd.Name == "ActiveConnection")
                        return false;
                    if (pd.Name == "ConnectionResponse")
                        return false;
                    if (pd.Name == "UseHostList")
                        return false;
                }
                else
                {
                    // With startup None, RemoteHost, RemotePort, UseHostList and the telnet
                    // properties are disabled. This matches the ActiveConnection setter, which
                    // clears m_useHostlist and m_telnetMode for None.
                    if (m_connectionStartup == ConnectionStartup.None)
                    {
                        if (pd.Name == "RemoteHost")
                            return false;
                        if (pd.Name == "RemotePort")
                            return false;
                        if (pd.Name == "UseHostList")
                            return false;
                        if (pd.Name == "TelnetMode")
                            return false;
                        if (pd.Name == "TerminalType")
                            return false;
                        if (pd.Name == "DisconnectWithEOT")
                            return false;
                        if (pd.Name == "UseHostList")
                            return false;
                    }
                    // Manual connection disables only UseHostList, which the ActiveConnection
                    // setter also clears for this mode.
                    if (m_connectionStartup == ConnectionStartup.ManualConnection)
                    {
                        if (pd.Name == "UseHostList")
                            return false;
                    }
                    // With the host list on, the remote address and the passive-connection
                    // properties are disabled; the UseHostList setter has already set acceptance
                    // to No.
                    if (m_useHostlist == true)
                    {
                        if (pd.Name == "RemoteHost")
                            return false;
                        if (pd.Name == "RemotePort")
                            return false;
                        if (pd.Name == "AcceptPassiveConnection")
                            return false;
                        if (pd.Name == "LocalPort")
                            return false;
                        if (pd.Name == "PasswordRequired")
                            return false;
                        if (pd.Name == "PortPassword")
                            return false;
                    }
                }
                // Telnet and the password exclude each other because both are saved in the same
                // 16-byte string slot.
                if (m_telnetMode == true)
                {
                    if (pd.Name == "PasswordRequired")
                        return false;
                    if (pd.Name == "PortPassword")
                        return false;
                }
                else
                {
                    if (pd.Name == "TerminalType")
                        return false;
                    if (pd.Name == "DisconnectWithEOT")
                        return false;
                }

                if (m_passwordRequired == false)
                {
                    if (pd.Name == "PortPassword")
                        return false;
                }
            }

            // The packing and acceptance checks below apply in every mode, datagram mode included.
            if (m_enablePacking == false)
            {
                if (pd.Name == "IdleTime")
                    return false;
                if (pd.Name == "MatchByte1")
                    return false;
                if (pd.Name == "MatchByte2")
                    return false;
                if (pd.Name == "MatchTwoByteSequence")
                    return false;
                if (pd.Name == "SendTrailingBytes")
                    return false;
                if (pd.Name == "SendFrameOnly")
                    return false;
            }

            // With acceptance No, LocalPort and the password properties are disabled even in
            // datagram mode, because those names reach this check there.
            if (m_connectionAcceptance == ConnectionAcceptance.No)
            {
                if (pd.Name == "LocalPort")
                    return false;
                if (pd.Name == "PasswordRequired")
                    return false;
                if (pd.Name == "PortPassword")
                    return false;
            }

            return true;
        }

		/// <summary>
		/// Baud rate for this port's serial line.
		/// </summary>
		[CategoryAttribute("1. Serial Settings"),
		DescriptionAttribute("Unit of signal frequency in signals per second."),
		DefaultValueAttribute(BaudRate.Baud9600),
		TypeConverterAttribute(typeof(BaudRateTypeConverter))]
		public BaudRate BaudRate
		{
			get
			{
				return m_baudRate;
			}
			set
			{
				// Rates above 115200 depend on flags read from the device: m_230BaudAvailable
				// covers 230400, and m_920BaudAvailable covers both 460800 and 921600. A rejected
				// value throws before the field or the modified flag changes.
				if (value == BaudRate.Baud230400 && !m_device.m_230BaudAvailable)
					throw new Exception("230400 baud rate is not supported on this device model.");
				if (!m_device.m_920BaudAvailable)
				{
					if (value == BaudRate.Baud460800)
						throw new Exception("460800 baud rate is not supported on this device model.");
					if (value == BaudRate.Baud921600)
						throw new Exception("921600 baud rate is not supported on this device model.");
				}
				m_baudRate = value;
				// Every setter in this class sets m_modified0, except AutoIncrementSourcePort,
				// which sets m_modified3.
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Bits per character for this port's serial line.
		/// </summary>
		[CategoryAttribute("1. Serial Settings"),
		DescriptionAttribute("The number of bits used to represent data."),
		DefaultValueAttribute(DataBits.Eight),
		TypeConverterAttribute(typeof(ReplaceUnderlineEnumTypeConverter))]
		public DataBits DataBits
		{
			get
			{
				return m_dataBits;
			}
			set
			{
				m_dataBits = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Parity for this port's serial line.
		/// </summary>
		[CategoryAttribute("1. Serial Settings"),
		DescriptionAttribute("Adds an additional bit as a checksum for error checking."),
		DefaultValueAttribute(Parity.None),
		TypeConverterAttribute(typeof(LocalizedTypeConverter))]
		public Parity Parity
		{
			get
			{
				return m_parity;
			}
			set
			{
				m_parity = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Stop bits for this port's serial line
		/// </summary>
		[CategoryAttribute("1. Serial Settings"),
		DescriptionAttribute("Used to signal the end of communication for a single packet."),
		DefaultValueAttribute(StopBits.One),
		TypeConverterAttribute(typeof(ReplaceUnderlineEnumTypeConverter))]
		public StopBits StopBits
		{
			get
			{
				return m_stopBits;
			}
			set
			{
				m_stopBits = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Flow control for this port's serial line
		/// </summary>
		[CategoryAttribute("1. Serial Settings"),
		DescriptionAttribute("Regulates the flow of data such that data isn't received faster than it can be processed."),
		DefaultValueAttribute(FlowControl.None),
		TypeConverterAttribute(typeof(ExpandEnumTypeConverter))]
		public FlowControl FlowControl
		{
			get
			{
				return m_flowControl;
			}
			set
			{
				m_flowControl = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// How the device should respond to connection conditions on its port.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("A single character is transmitted to the serial port when there is a change in connection state.  C = connected, D = disconnected, N = host unreachable."),
		DefaultValueAttribute(ConnectionResponse.None),
		TypeConverterAttribute(typeof(ExpandEnumTypeConverter))]
		public ConnectionResponse ConnectionResponse
		{
			get
			{
				return m_connectionResponse;
			}
			set
			{
				m_connectionResponse = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// When the device should initiate a connection.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("Attempt to initiate a connection automatically or when a condition is met."),
		DefaultValueAttribute(ConnectionStartup.None),
		TypeConverterAttribute(typeof(ExpandEnumTypeConverter))]
		public ConnectionStartup ActiveConnection
		{
			get
			{
				return m_connectionStartup;
			}
			set
			{
				m_connectionStartup = value;
				// None and ManualConnection clear the host list, and None also turns telnet off,
				// keeping the fields in line with what IsPropertyEnabled disables for those modes.
				if (value == ConnectionStartup.None || value == ConnectionStartup.ManualConnection)
					m_useHostlist = false;
				if (value == ConnectionStartup.None)
					m_telnetMode = false;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Connection acceptance state.
		/// </summary>
		[CategoryAttribute("3. Passive Connection"),
		DescriptionAttribute("Indicate whether or not incoming network connections are accepted for this port."),
		DefaultValueAttribute(ConnectionAcceptance.Yes),
		TypeConverterAttribute(typeof(ExpandEnumTypeConverter))]
		public ConnectionAcceptance AcceptPassiveConnection
		{
			get
			{
				return m_connectionAcceptance;
			}
			set
			{
				m_connectionAcceptance = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Modem emulation mode
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("When set, the unit presents a modem interface to the attached serial device."),
		DefaultValueAttribute(ModemEmulationMode.None),
		TypeConverterAttribute(typeof(ExpandEnumTypeConverter))]
		public ModemEmulationMode ModemEmulationMode
		{
			get
			{
				return m_modemMode;
			}
			set
			{
				m_modemMode = value;
				// Any modem mode clears startup, response and host list. SaveConfiguration's modem
				// branch encodes neither startup nor response, and IsPropertyEnabled disables
				// those properties and the host list in modem mode.
				if (value != ModemEmulationMode.None)
				{
					m_connectionStartup = ConnectionStartup.None;
					m_connectionResponse = ConnectionResponse.None;
					m_useHostlist = false;
				}
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Remote IPAddress for making connections.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("The IP address of the remote host when initiating an active connection."),
		DefaultValueAttribute(0),
		TypeConverter(typeof(IPAddressTypeConverter))]
		public IPAddress RemoteHost
		{
			get
			{
				return m_remoteIPAddress;
			}
			set
			{
				m_remoteIPAddress = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Remote port for making connections.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("The TCP or UDP port of the remote host when initiating an active connection."),
		DefaultValueAttribute(0)]
		public int RemotePort
		{
			get
			{
				return m_remotePort;
			}
			set
			{
				// Neither this nor LocalPort is range-checked; SaveConfiguration stores only the
				// low 16 bits of each.
				m_remotePort = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Whether or not to use the hostlist.  
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("If true, the unit cycles through each address in the hostlist until it finds a valid connection."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool UseHostList
		{
			get
			{
				return m_useHostlist;
			}
			set
			{
				// Setting the host list either way resets acceptance to No and response to None.
				// LoadConfiguration does not decode those two while the host list bit is set.
				m_useHostlist = value;
				m_connectionAcceptance = ConnectionAcceptance.No;
				m_connectionResponse = ConnectionResponse.None;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Local port to listen for new connections.
		/// </summary>
		[CategoryAttribute("3. Passive Connection"),
		DescriptionAttribute("The TCP or UDP port for receiving passive connections."),
		DefaultValueAttribute(10001)]
		public int LocalPort
		{
			get
			{
				return m_localPort;
			}
			set
			{
				m_localPort = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Whether or not to increment successive connections' source port.
		/// </summary>
		[CategoryAttribute("3. Passive Connection"),
		DescriptionAttribute("Auto Increment port numbers on the Source Port."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool AutoIncrementSourcePort
		{
			get
			{
				return m_autoIncrementSourcePort;
			}
			set
			{
				m_autoIncrementSourcePort = value;
				// Sets m_modified3 rather than m_modified0. This field is not part of the record
				// SaveConfiguration writes.
				m_device.m_modified3 = true;
			}
		}

		/// <summary>
		/// InactivityTimeout for this port, as String (MM:SS).
		/// </summary>
		[CategoryAttribute("5. Disconnection"),
		DescriptionAttribute("If non-zero, connection closes if there is no activity on the serial line before the set time expires (in minutes and seconds)."),
		DefaultValueAttribute("00:00")]
		public string InactivityTimeout
		{
			get
			{
				// Minutes and seconds are shown as two digits each, so 5 minutes 7 seconds reads
				// "05:07". Any hour part is not shown.
				return m_inactivityTimeout.Minutes.ToString("D2") + ":" + m_inactivityTimeout.Seconds.ToString("D2");
			}
			set
			{
				// The text is read as minutes and seconds under a zero hour field, so "05:30"
				// parses as 00:05:30. TimeSpan.Parse throws on text it cannot parse, before the
				// field changes.
				TimeSpan d = TimeSpan.Parse("00:" + value);
				if (d.Hours > 0)
					throw new Exception("Inactivity timeout must be less than an hour");
				m_inactivityTimeout = d;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// If true, a password is required for a network connection to this port.
		/// </summary>
		[CategoryAttribute("3. Passive Connection"),
		DescriptionAttribute("Whether or not a password is required for a connection to the serial port from the network."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool PasswordRequired
		{
			get
			{
				return m_passwordRequired;
			}
			set
			{
				m_passwordRequired = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// The port password.
		/// </summary>
		[CategoryAttribute("3. Passive Connection"),
		DescriptionAttribute("The password required for a connection to the serial port from the network."),
		DefaultValueAttribute("")]
		public string PortPassword
		{
			get
			{
				return m_portPassword;
			}
			set
			{
				m_portPassword = value;
				// Clears the terminal type, since both strings are saved in the same 16-byte slot.
				m_terminalType = "";
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Flush settings for the serial-to-network buffer.
		/// </summary>
		[CategoryAttribute("7. Buffer Flushing"),
		DescriptionAttribute("Whether the serial-to-network buffer is cleared upon connection or disconnection."),
		TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		public IFlushSettings FlushInputBuffer
		{
			// There is no setter; the grid expands the returned FlushSettings and shows its own
			// members.
			get { return m_flushInput; }
		}

		/// <summary>
		/// Flush settings for the network-to-serial buffer.
		/// </summary>
		[CategoryAttribute("7. Buffer Flushing"),
		DescriptionAttribute("Whether the network-to-serial buffer is cleared upon connection or disconnection."),
		TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		public IFlushSettings FlushOutputBuffer
		{
			get { return m_flushOutput; }
		}

		/// <summary>
		/// If true, connections close when the DTR flag is dropped.
		/// </summary>
		[CategoryAttribute("5. Disconnection"),
		DescriptionAttribute("Close network connection when DTR transitions from high to low."),
		DefaultValue(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool DisconnectWithDTRDrop
		{
			get
			{
				return m_disconnectWithDTRDrop;
			}
			set
			{
				m_disconnectWithDTRDrop = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// If true, the port reacts to and escapes Telnet command sequences.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("Unit reacts to EOR and binary options, which can be used for terminal emulation applications."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool TelnetMode
		{
			get
			{
				return m_telnetMode;
			}
			set
			{
				// Bit 6 of byte 13. It also decides whether the trailing string slot holds the
				// terminal type or the password.
				m_telnetMode = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// The terminal name that is automatically sent upon an outgoing connection.
		/// </summary>
		[CategoryAttribute("4. Active Connection"),
		DescriptionAttribute("In Telnet mode, the terminal name that is automatically sent upon an outgoing connection"),
		DefaultValueAttribute("")]
		public string TerminalType
		{
			get
			{
				return m_terminalType;
			}
			set
			{
				m_terminalType = value;
				// Clears the port password, which shares the same string slot.
				m_portPassword = "";
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// If true, char 0x04 will cause a connection to close.
		/// </summary>
		[CategoryAttribute("5. Disconnection"),
		DescriptionAttribute("In Telnet mode, close network connection when an EOT character (Ctrl-D) is received."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool DisconnectWithEOT
		{
			get
			{
				return m_disconnectWithEOT;
			}
			set
			{
				m_disconnectWithEOT = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// If true, the unit will keep the port open after a connection is finished until it gets an acknowledgement from the host.
		/// </summary>
		[CategoryAttribute("5. Disconnection"),
		DescriptionAttribute("If true, when the unit closes a network connection, it will keep the port open until it receives acknowledgement from the host."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool DisableHardDisconnect
		{
			get
			{
				return m_disableHardDisconnect;
			}
			set
			{
				m_disableHardDisconnect = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// How to handle the LED while active connections are present.
		/// </summary>
		[CategoryAttribute("6. Connection"),
		DescriptionAttribute("Whether the LED blinks or turns off while a connection is active."),
		DefaultValue(ConnectionLED.Blink)]
		public ConnectionLED ConnectionLED
		{
			get
			{
				return m_connectionLED;
			}
			set
			{
				// Saved as bit 0 of byte 13, set for Off. In datagram mode, byte 13 holds the
				// datagram type and this setting is not written.
				m_connectionLED = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Whether to use UDP instead of TCP for data transfer.
		/// </summary>
		[CategoryAttribute("2. UDP Datagram Mode"),
		DescriptionAttribute("If true, UDP Datagrams are used to send and receive data instead of TCP."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool DatagramMode
		{
			get
			{
				return m_datagramMode;
			}
			set
			{
				// Switching this changes how byte 13 is saved and read, and which properties
				// IsPropertyEnabled allows.
				m_datagramMode = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// UDP datagram type.
		/// </summary>
		[CategoryAttribute("2. UDP Datagram Mode"),
		DescriptionAttribute("The type of datagram, in hexadecimal form."),
		DefaultValueAttribute("00")]
		public string DatagramType
		{
			get
			{
				// Shown as two uppercase hex digits, so 31 reads "1F".
				return m_datagramType.ToString("X2");
			}
			set
			{
				// Parsed as hex with no 0x prefix, so "1F" gives 31. Values above FF throw
				// OverflowException before the field changes. MatchByte1 and MatchByte2 parse the
				// same way.
				m_datagramType = byte.Parse(value, NumberStyles.HexNumber);
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// If true, packing is enabled.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("If true, data is not transmitted over the network immediately, but is framed by buffering until certain characters are detected."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool EnablePacking
		{
			get
			{
				return m_enablePacking;
			}
			set
			{
				// Bit 7 of record byte 18. When it is false, IsPropertyEnabled disables the other
				// packing properties.
				m_enablePacking = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Idle time before sending.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("Any data remaining in the output buffer is automatically transmitted over the network when the set time expires (in milliseconds)."),
		DefaultValueAttribute(PackingIdleTime.Force_Transmit_12_ms),
		TypeConverter(typeof(ReplaceUnderlineEnumTypeConverter))]
		public PackingIdleTime IdleTime
		{
			get
			{
				return m_packingIdleTime;
			}
			set
			{
				m_packingIdleTime = value;
				m_device.m_modified0 = true;
			}
		}

        /// <summary>
        /// Stored in bits 2-3 of record byte 19 as 0, 1 or 2.
        /// </summary>
        [CategoryAttribute("8. Packing"),
		DescriptionAttribute("The number of bytes to send after the end-of-sequence character(s)."),
		DefaultValueAttribute(PackingTrailingCharacters.None),
        TypeConverter(typeof(LocalizedTypeConverter))]
		public PackingTrailingCharacters SendTrailingBytes
		{
			get
			{
				return m_trailingCharacters;
			}
			set
			{
				m_trailingCharacters = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Whether to match one or two send characters.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("If true, data is transmitted after detecting the sequence of two bytes.  If false, data is transmitted after detecting either byte."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool MatchTwoByteSequence
		{
			get
			{
				return m_twobytesequence;
			}
			set
			{
				m_twobytesequence = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Whether to send just the data frame or the entire buffer.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("When transmitting data after the byte sequence is detected, decides whether to send just the data frame or the entire buffer."),
		DefaultValueAttribute(false),
		TypeConverter(typeof(XToolBoolConverter))]
		public bool SendFrameOnly
		{
			get
			{
				return m_sendImmediateAfterSendchars;
			}
			set
			{
				// Stored as bit 5 of record byte 19; the two-byte match setting above is bit 4.
				m_sendImmediateAfterSendchars = value;
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Data packing send character 1.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("Hexidecimal representation of the first byte to detect, if non-zero."),
		DefaultValueAttribute("00")]
		public string MatchByte1
		{
			get
			{
				return this.m_sendChar01.ToString("X2");
			}
			set
			{
				m_sendChar01 = byte.Parse(value, NumberStyles.HexNumber);
				m_device.m_modified0 = true;
			}
		}

		/// <summary>
		/// Data packing send character 2.
		/// </summary>
		[CategoryAttribute("8. Packing"),
		DescriptionAttribute("Hexidecimal representation of the second byte to detect, if non-zero."),
		DefaultValueAttribute("00")]
		public string MatchByte2
		{
			get
			{
				return m_sendChar02.ToString("X2");
			}
			set
			{
				m_sendChar02 = byte.Parse(value, NumberStyles.HexNumber);
				m_device.m_modified0 = true;
			}
		}

        /// <summary>
        /// Limits the baud drop-down for the Port being edited to the rates its device reports.
        /// </summary>
        public class BaudRateTypeConverter : ReplaceUnderlineEnumTypeConverter
        {
            public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                Port p = (Port)context.Instance;
                // Takes the first count values as Enum.GetValues returns them, which is ascending
                // by underlying value. The count starts at 10, adds one for 230400 and adds two
                // for 460800 and 921600, so with both flags set the list has 13 names. Which rates
                // appear therefore depends on the numeric values of the BaudRate members.
                int numberOfBaudRates = 10;
                if (p.m_device.m_230BaudAvailable == true)
                {
                    ++numberOfBaudRates;
                }
                if (p.m_device.m_920BaudAvailable == true)
                {
                    numberOfBaudRates += 2;
                }

                string[] names = new string[numberOfBaudRates];
                Array values = Enum.GetValues(context.PropertyDescriptor.PropertyType);

                for (int i = 0; i < numberOfBaudRates; ++i)
                    names[i] = Enum.GetName(context.PropertyDescriptor.PropertyType, values.GetValue(i));

                return new TypeConverter.StandardValuesCollection(names);
            }
        }
	}
}
